/*
 * Lets the user edit a list of POP3 mailboxes and the check interval, which are kept as
 * MailList.xml and Config.ini in the plug-in user's MailAwoke folder. Load reads both files into
 * the grid and the interval box; Add and Delete change only the in-memory table; closing writes
 * both files back and then calls the plug-in's StartScanMail. Plugin must be set before the form
 * loads, because every file path is built from its _UserId.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace DrabeTra
{
    /// <summary>
    /// 邮箱列表与检查间隔的管理窗口，关闭时保存并恢复扫描
    /// </summary>
    public class SelnoRex_MailAwoke_ManagerForm : Form
    {
        /// <summary>
        /// Supplies the user id for the file paths and is told to resume scanning when the form
        /// closes.
        /// </summary>
        public SelnoRex_MailAwoke_Plugins Plugin;
        /// <summary>
        /// Holds one row per mailbox with eight text columns, the password stored encrypted and the
        /// two flags stored as Y or N.
        /// </summary>
        private DataTable MailList;
        private DataGridView gridMail = new DataGridView();
        private NumericUpDown numTime = new NumericUpDown();
        private TextBox txtMail = new TextBox(), txtPop3 = new TextBox(), txtPort = new TextBox(), txtUserNo = new TextBox(), txtPass = new TextBox(), txtApplication = new TextBox();
        private CheckBox chkAwoke = new CheckBox(), chkRecv = new CheckBox();

        public SelnoRex_MailAwoke_ManagerForm()
        {
            this.Text = "邮件提醒设置";
            this.ClientSize = new System.Drawing.Size(560, 330);
            gridMail.SetBounds(10, 10, 540, 150);
            gridMail.Name = "gridMail";
            gridMail.ReadOnly = true;
            gridMail.AllowUserToAddRows = false;
            this.Controls.Add(gridMail);
            // The control names set here let code find each field through Controls by name.
            AddField("txtMail", "邮箱", txtMail, 10, 170);
            AddField("txtPop3", "POP3服务器", txtPop3, 10, 196);
            AddField("txtPort", "端口", txtPort, 10, 222);
            AddField("txtUserNo", "用户名", txtUserNo, 10, 248);
            AddField("txtPass", "密码", txtPass, 10, 274);
            AddField("txtApplication", "邮件程序", txtApplication, 290, 170);
            AddField("chkAwoke", "提醒", chkAwoke, 290, 196);
            AddField("chkRecv", "启动邮件程序", chkRecv, 290, 222);
            AddField("numTime", "检查间隔(分钟)", numTime, 290, 248);
            // The field starts at the usual POP3 port, which the user may change.
            txtPort.Text = "110";
            txtPass.PasswordChar = '*';
            chkAwoke.Checked = true;
            // Setting Minimum to 1 raises the default value from 0 to 1, so a new interval is one
            // minute when no Config.ini exists.
            numTime.Minimum = 1;
            numTime.Maximum = 1440;
            Button btnAdd = new Button(), btnDel = new Button();
            btnAdd.Name = "btnAdd";
            btnAdd.Text = "添加";
            btnAdd.SetBounds(395, 296, 70, 24);
            btnAdd.Click += new EventHandler(btnAdd_Click);
            btnDel.Name = "btnDel";
            btnDel.Text = "删除";
            btnDel.SetBounds(480, 296, 70, 24);
            btnDel.Click += new EventHandler(btnDel_Click);
            this.Controls.Add(btnAdd);
            this.Controls.Add(btnDel);
            this.Load += new EventHandler(ManagerForm_Load);
            this.FormClosing += new FormClosingEventHandler(ManagerForm_FormClosing);
        }

        /// <summary>
        /// Places the caption at x and the control 105 pixels to its right on the same row.
        /// </summary>
        private void AddField(string name, string text, Control c, int x, int y)
        {
            Label lab = new Label();
            lab.Text = text;
            lab.SetBounds(x, y, 100, 20);
            c.Name = name;
            c.SetBounds(x + 105, y, 160, 20);
            this.Controls.Add(lab);
            this.Controls.Add(c);
        }

        private string MailPath(string name)
        {
            // For example, a user id u1 gives StartupPath/u1/MailAwoke/MailList.xml.
            return Path.Combine(Application.StartupPath, Plugin._UserId, "MailAwoke", name);
        }

        private void ManagerForm_Load(object sender, EventArgs e)
        {
            MailList = new DataTable("MailList");
            if (File.Exists(MailPath("MailList.xml")))
            {
                // The file is written with its schema, so reading it restores the columns as well
                // as the rows.
                MailList.ReadXml(MailPath("MailList.xml"));
            }
            else
            {
                // Column order must match the value order in btnAdd_Click, because Rows.Add fills
                // the columns by position.
                foreach (string c in new[] { "Mail", "Pop3", "Port", "UserNo", "Pass", "Awoke", "Recv", "Application" })
                {
                    MailList.Columns.Add(c);
                }
            }
            gridMail.DataSource = MailList;
            int i;
            // Only the first line is read, and it must be a positive integer; otherwise the
            // interval stays at its minimum.
            if (File.Exists(MailPath("Config.ini")) && int.TryParse(File.ReadAllLines(MailPath("Config.ini"))[0], out i) && i > 0)
            {
                // A value above the box's maximum is capped, so a stored 2000 shows as 1440.
                numTime.Value = Math.Min(i, (int)numTime.Maximum);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // A row with a blank address is ignored, so every saved row has a mail address.
            if (txtMail.Text.Trim() == "")
            {
                return;
            }
            // The password is encrypted with JMout and a fixed key; whatever reads the list must
            // call JMin with the same key to log in.
            MailList.Rows.Add(txtMail.Text.Trim(), txtPop3.Text.Trim(), txtPort.Text.Trim(), txtUserNo.Text.Trim(),
                CysabexStudioClass.CysabexJM.JMout(txtPass.Text, "0123456789"),
                chkAwoke.Checked ? "Y" : "N", chkRecv.Checked ? "Y" : "N", txtApplication.Text.Trim());
        }

        private void btnDel_Click(object sender, EventArgs e)
        {
            // Delete only marks the row; the row is removed when AcceptChanges runs on close.
            if (gridMail.CurrentRow != null)
            {
                ((DataRowView)gridMail.CurrentRow.DataBoundItem).Row.Delete();
            }
        }

        private void ManagerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(MailPath("MailList.xml")));
                // Accepting changes drops rows marked deleted, so the file holds only the current
                // rows.
                MailList.AcceptChanges();
                MailList.WriteXml(MailPath("MailList.xml"), XmlWriteMode.WriteSchema);
                // The interval is written as a single line, the form that Load parses back.
                File.WriteAllText(MailPath("Config.ini"), numTime.Value.ToString() + Environment.NewLine);
            }
            catch { }
            // This runs even when saving failed, since the catch above swallows the error.
            Plugin.StartScanMail();
        }
    }
}
