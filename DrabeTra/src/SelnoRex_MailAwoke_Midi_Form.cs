/*
 * Shows a small top-most popup with one mailbox's address, its new-mail count and a close button.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DrabeTra
{
    /// <summary>
    /// 一个邮箱的新邮件提醒窗口
    /// </summary>
    public class SelnoRex_MailAwoke_Midi_Form : Form
    {
        /// <summary>
        /// For example, a row whose Mail is a@x and a count of 3 show the texts a@x, 您有 3 封新邮件 and
        /// 关闭 in that order.
        /// </summary>
        public SelnoRex_MailAwoke_Midi_Form(DataRow dr, int mailcount)
        {
            this.Text = "邮件提醒";
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            // With a manual start position the popup stays where the caller sets its Location.
            this.StartPosition = FormStartPosition.Manual;
            this.ClientSize = new Size(240, 90);
            Label labMail = new Label();
            labMail.Text = dr["Mail"].ToString();
            labMail.SetBounds(10, 10, 220, 20);
            Label labCount = new Label();
            labCount.Text = "您有 " + mailcount.ToString() + " 封新邮件";
            labCount.SetBounds(10, 35, 220, 20);
            Button btnClose = new Button();
            btnClose.Text = "关闭";
            btnClose.SetBounds(160, 60, 70, 24);
            btnClose.Click += delegate { this.Close(); };
            this.Controls.AddRange(new Control[] { labMail, labCount, btnClose });
        }

        /// <summary>
        /// 显示提醒窗口
        /// </summary>
        public void ShowFormTo()
        {
            // TopMost is set before Show so the popup appears above other windows; Show does not
            // block the caller.
            this.TopMost = true;
            this.Show();
        }
    }
}
