/*
 * Builds the signed-in user's home page. It shows the user's name, a tree of work groups with the
 * selected group's members in a grid, and timers that log the user's online stamps and move
 * pending messages into per-sender folders. Page_Load sends visitors without SelnoRexUserId in
 * session back to the index. On first load it fills the header label, the tree and the grid, and
 * writes an online stamp. labUserinfo.ToolTip holds the user id; LoadMineInfo sets it and
 * Timer_GetMsg_Tick and SetUserIcon read it back on later postbacks. The message timer turns the
 * user's UserTempMsg.xml into .webmsg files under WebLoginTemp, and SetUserIcon counts the sender
 * folders there to show an unread notice.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Xml;

public partial class User_Mainhome : System.Web.UI.Page
{
    #region 加载页面
    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a user id in session no query or file path can be keyed, so the visitor is sent
        // to the index page instead of getting a half-built page.
        if (Session["SelnoRexUserId"] == null)
        {
            Response.Redirect("../Index.aspx");
            return;
        }
        // The tree, grid and header are built only on the first request; timer and button
        // postbacks rely on the controls' saved state and change only what their own handlers
        // touch.
        if (!IsPostBack)
        {
            LoadMineInfo();         //加载自身信息
            LoadUserList();         //加载工作组列表
            TestConn();             //测试连接
        }
    }
    #endregion
    #region 加载信息
    /// <summary>
    /// 加载自身信息
    /// </summary>
    private void LoadMineInfo()
    {
        try
        {
            // The id is parked in the label's tooltip so the message timer and SetUserIcon can
            // read it back on postbacks.
            this.labUserinfo.ToolTip = Session["SelnoRexUserId"].ToString();
            CysabexData sppdata = new CysabexData(Server.MapPath(".."));
            DataTable dtUser = sppdata.GetUserDataTable("Select UserId,UserNo,UserTName,WorkGroupId,RoleId,UserOnline,IsWebLogin From UserList Where UserId ='" + this.labUserinfo.ToolTip + "'");
            // For an unknown id the label text stays as declared and Cysabex_UserTName is not set;
            // the Show page reads that session value for its own-message header.
            if (dtUser.Rows.Count == 0) 
            {
                return;
            }
            // A row with UserTName "Tom" and UserNo "007" gives "Tom(007)", which is also stored
            // in session below.
            this.labUserinfo.Text = dtUser.Rows[0]["UserTName"].ToString() + "(" + dtUser.Rows[0]["UserNo"].ToString() + ")";
            Session["Cysabex_UserTName"] = this.labUserinfo.Text;
        }
        catch
        {
        }
    }
    #region 加载组织机构
    /// <summary>
    ///  加载工作组列表
    /// </summary>
    private void LoadUserList()
    {
        try
        {
            CysabexData sppdata = new CysabexData(Server.MapPath(".."));
            // Every group is fetched once, sorted, and the whole tree is then built in memory from
            // this one table.
            DataTable dtGroup = sppdata.GetUserDataTable("Select * From WorkGroup Order By SortNum");
            if (dtGroup == null)
            {
                return;
            }
            // Top-level groups are the rows whose parent id is the string '1'; each becomes a root
            // node, and its descendants are attached from the same table by AddSubWorkGroup.
            DataRow[] drs = dtGroup.Select("PWorkGroupId ='1'", "SortNum");
            // tar stays empty until the first root is met, so only the first root by SortNum is
            // selected and has its members shown. With no root groups, tar stays empty and the
            // grid is bound to the query for an empty group id.
            string tar = "";
            for (int i = 0; i < drs.Length; i++)
            {
                TreeNode ntn = new TreeNode();
                ntn.Text = drs[i]["WorkGroupName"].ToString();
                ntn.Value = drs[i]["WorkGroupId"].ToString();
                TreeUserList.Nodes.Add(ntn);
                if (tar == "")
                {
                    ntn.Selected = true;
                    tar = drs[i]["WorkGroupId"].ToString();
                }
                AddSubWorkGroup(dtGroup, ntn);
            }
            AddUserList(tar);
            dtGroup.Dispose();
        }
        catch
        {
        }
    }
    /// <summary>
    /// 添加下级工作组
    /// </summary>
    /// <param name="Gdt"></param>
    /// <param name="PTn"></param>
    private void AddSubWorkGroup(DataTable Gdt, TreeNode PTn)
    {
        try
        {
            // Children are rows whose PWorkGroupId equals this node's value. The recursion goes
            // depth first and stops at groups with no child rows, so a chain 1 → 5 → 9 yields
            // nodes 5 and 9 under the root.
            DataRow[] drs = Gdt.Select("PWorkGroupId ='" + PTn.Value + "'", "SortNum");
            for (int i = 0; i < drs.Length; i++)
            {
                TreeNode ntn = new TreeNode();
                ntn.Text = drs[i]["WorkGroupName"].ToString();
                ntn.Value = drs[i]["WorkGroupId"].ToString();
                PTn.ChildNodes.Add(ntn);
                AddSubWorkGroup(Gdt, ntn);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// 添加人员
    /// </summary>
    /// <param name="WorkGroupId"></param>
    private void AddUserList(string WorkGroupId)
    {
        try
        {
            CysabexData sppdata = new CysabexData(Server.MapPath(".."));
            // Lists only users with UserState true in the given group, ordered by UserNo; the
            // result replaces whatever the grid showed before.
            DataTable dtuser = sppdata.GetUserDataTable("Select UserId,UserNo,UserTName,WorkGroupId,RoleId,UserOnline,IsWebLogin From UserList Where UserState = True And WorkGroupId='" + WorkGroupId + "' Order By UserNo");
            if (dtuser == null)
            {
                return;
            }
            gridUserList.DataSource = dtuser;
            gridUserList.DataBind();
        }
        catch
        {
        }
    }
    #endregion
    #region 搜索用户
    protected void btn_SearchUser_Click(object sender, EventArgs e)
    {
        // A blank or whitespace-only search leaves the grid as it is.
        if (txtSearchUser.Text.Trim() == "")
        {
            return;
        }
        try
        {
            CysabexData sppdata = new CysabexData(Server.MapPath(".."));
            // Single quotes are doubled so a name like O'Neil is matched literally as O''Neil
            // inside the SQL string.
            string keyword = txtSearchUser.Text.Replace("'", "''");
            // Matches the keyword as a substring of either the name or the number among active
            // users; the results replace the grid regardless of which tree node is selected.
            DataTable dtuser = sppdata.GetUserDataTable("Select UserId,UserNo,UserTName,WorkGroupId,RoleId,UserOnline,IsWebLogin From UserList Where UserState = True And (UserTName Like '%" + keyword + "%' Or UserNo Like '%" + keyword + "%') Order By UserNo");
            if (dtuser == null)
            {
                return;
            }
            gridUserList.DataSource = dtuser;
            gridUserList.DataBind();
        }
        catch
        {
        }
    }
    #endregion
    #endregion
    #region 定时器
    #region 测试连接
    private void TestConn()
    {
        try
        {
            // Each call appends a 19-character timestamp with no separator to <app
            // root>\UserOnlineInfo\<user id>.ulogin, so after three ticks the file holds three
            // stamps run together. AppendAllText creates the file if needed, but a missing folder
            // throws into the empty catch.
            string filename = Server.MapPath("..") + "\\UserOnlineInfo\\" + Session["SelnoRexUserId"].ToString() + ".ulogin";
            File.AppendAllText(filename, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), System.Text.Encoding.UTF8);
        }
        catch
        {
        }
    }
    /// <summary>
    /// 测试连接定时器
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void timer_UserOnline_Tick(object sender, EventArgs e)
    {
        TestConn();
    }
    #endregion
    #endregion
    #region 工作组节点改变触发
    protected void TreeUserList_SelectedNodeChanged(object sender, EventArgs e)
    {
        getuserlist_fun();
    }
    #region 刷新用户列表
    protected void btn_Refresh_Click(object sender, EventArgs e)
    {
        getuserlist_fun();
    }
    /// <summary>
    /// 刷新用户列表
    /// </summary>
    protected void getuserlist_fun()
    {
        // If no node is selected the grid keeps its current rows.
        if (TreeUserList.SelectedNode == null)
        {
            return;
        }
        AddUserList(TreeUserList.SelectedNode.Value);
    }
    #endregion
    #endregion
    #region 用户列表方法

    protected void gridUserList_ItemCommand(object source, DataGridCommandEventArgs e)
    {
        string mName = e.CommandName;
        switch (mName)
        {
            
            case "MSG":

                break;
        }
    }
    #endregion
    protected void gridUserList_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        // Header rows carry no user data, so only data rows get scripts and status icons.
        if (e.Item.ItemType == ListItemType.Header)
        {
            return;
        }
        try
        {
            // The row gets a hover background that is removed when the pointer leaves.
            e.Item.Attributes.Add("onmouseover", "this.style.backgroundImage='url(../HomeImage/dategrid_background.jpg)',this.style.fontWeight='';");
            e.Item.Attributes.Add("onmouseout", "this.style.backgroundImage='',this.style.fontWeight='';");
            #region 双击事件绑定

            try 
            {
                // The handler expects the user id in cell 0, a status code in cell 1 and a
                // True/False flag in cell 2. Other users' rows get a double-click that calls the
                // page script openmsgform with their id; the user's own row gets none.
                if (e.Item.Cells[0].Text != Session["SelnoRexUserId"].ToString())
                {
                    e.Item.Attributes.Add("ondblclick", "openmsgform('" + e.Item.Cells[0].Text + "');");
                }
            }
            catch
            {
            }

            #endregion
            #region 用户在线状态和图片设置
            // If either template control is missing, the handler ends early and the row keeps its
            // default icon and text.
            Image UserIcon = e.Item.FindControl("UserIcon") as Image;
            if (UserIcon == null)
            {
                return;
            }
            Label lab = e.Item.FindControl("userStatus") as Label;
            if (lab == null)
            {
                return;
            }
            // Status codes map as Y → online (在线), N → offline (离线), A → busy (繁忙); any other
            // value also shows offline.
            switch (e.Item.Cells[1].Text)
            {
                case "Y":
                    UserIcon.ImageUrl = "./Images/s94-1.png";
                    lab.Text = "在线";
                    break;
                case "N":
                    UserIcon.ImageUrl = "./Images/s94-2.png";
                    lab.Text = "离线";
                    break;
                case "A" :
                    UserIcon.ImageUrl = "./Images/s94-3.png";
                    lab.Text = "繁忙";
                    break;
                default:
                    UserIcon.ImageUrl = "./Images/s94-2.png";
                    lab.Text="离线";
                    break;
            }
            // A True flag in cell 2 overrides the status code with the web icon and online text,
            // so a row with N in cell 1 and True in cell 2 shows online.
            if (e.Item.Cells[2].Text == "True")
            {
                UserIcon.ImageUrl = "./Images/sWeb-1.png";
                lab.Text="在线";
            }
            #endregion
            #region 查看是否绑定右键菜单
            Label lab_OpenMSGForm = e.Item.FindControl("lab_OpenMSGForm") as Label;
            if (lab_OpenMSGForm == null)
            {
                return;
            }
            //如果是自身的话不添加右健菜单
            if (e.Item.Cells[0].Text == Session["SelnoRexUserId"].ToString())
            {
                lab_OpenMSGForm.Text = "";
            }
            #endregion
        }
        catch
        {
        }

    }

    #region 取得消息定时器
    protected void Timer_GetMsg_Tick(object sender, EventArgs e)
    {
        try
        {
            // The unread count is refreshed from the folders before this tick writes new files, so
            // messages written below are counted only on the next tick.
            SetUserIcon();
            string path = Server.MapPath("..");
            // The XML is looked for beside the app folder, not inside it: if MapPath("..") gives
            // D:\Site\SelnoRexWeb\, trimming and taking the parent gives D:\Site, and the file is
            // D:\Site\UserInfo\<id>\UserTempMsg.xml.
            path = Path.GetDirectoryName(path.TrimEnd('\\', '/')) + "\\UserInfo\\" + this.labUserinfo.ToolTip;
            if (!File.Exists(path + "\\UserTempMsg.xml"))
            {
                return;
            }
            if (!Directory.Exists(Server.MapPath(".") + "\\WebLoginTemp"))
            {
                Directory.CreateDirectory(Server.MapPath(".") + "\\WebLoginTemp");
            }
            DataSet ds = new DataSet();
            XmlReaderSettings xs = new XmlReaderSettings();
            // With no resolver, the reader does not fetch external DTDs or entities that the file
            // refers to.
            xs.XmlResolver = null;
            using (XmlReader xr = XmlReader.Create(path + "\\UserTempMsg.xml", xs))
            {
                // ReadSchema applies any inline schema. The first table is taken as the message
                // list, so a file with no tables throws into the outer catch.
                ds.ReadXml(xr, XmlReadMode.ReadSchema);
            }
            System.Data.DataTable dt = ds.Tables[0];
            // The source file is deleted once loaded and before any .webmsg is written, so a row
            // that fails to write below is not retried on a later tick.
            File.Delete(path + "\\UserTempMsg.xml");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each row has its own try, so one bad row does not stop the others from being
                // written.
                try
                {
                    // Messages are grouped in one folder per sender: WebLoginTemp\<own id>\<sender
                    // UserId>; CreateDirectory does nothing if the folder exists.
                    string tpath = Server.MapPath(".") + "\\WebLoginTemp\\" + this.labUserinfo.ToolTip + "\\" + dt.Rows[i]["UserId"].ToString();
                    Directory.CreateDirectory(tpath);
                    // Each row becomes <IDs>.webmsg, overwriting any file with the same IDs. It
                    // holds sender, recipient and date lines followed by the body. The Show page's
                    // LoadMsg skips the first two lines, shows the third as the time and the rest
                    // as the body.
                    StreamWriter sw = new StreamWriter(tpath + "\\" + dt.Rows[i]["IDs"].ToString() + ".webmsg", false, System.Text.Encoding.UTF8);
                    sw.WriteLine(dt.Rows[i]["UserId"].ToString());
                    sw.WriteLine(dt.Rows[i]["ToUserId"].ToString());
                    sw.WriteLine(dt.Rows[i]["TDate"].ToString());
                    sw.WriteLine(dt.Rows[i]["MsgDetail"].ToString());
                    sw.Close();
                    sw.Dispose();
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
    }
    #region 设置用户图标
    /// <summary>
    /// 设置用户图标
    /// </summary>
    private void SetUserIcon()
    {
        try
        {
            string sPath = Server.MapPath(".")+"\\WebLoginTemp\\" + this.labUserinfo.ToolTip ;
            // Each subfolder is one sender. If the user's WebLoginTemp folder does not exist yet,
            // this throws into the catch and the notice keeps its previous state.
            string[] dirs = Directory.GetDirectories(sPath, "*.*", SearchOption.TopDirectoryOnly);
            int msgcount = 0;
            lock (lab_TempMsgUserList)
            {
                foreach (string d in dirs)
                {
                    // A folder counts once if it holds any .webmsg, so three messages from one
                    // sender and one from another give a count of 2.
                    if (Directory.GetFiles(d, "*.webmsg", SearchOption.TopDirectoryOnly).Length == 0)
                    {
                        continue;
                    }
                    msgcount++;
                    // The click target is overwritten on each counted folder, so it ends up
                    // opening the last such folder in enumeration order.
                    lab_MsgNum.OnClientClick = "openmsgform('" + Path.GetFileName(d) + "')";
                }
            }
            // With no pending folders the notice text, its click script and the image are all
            // cleared.
            if (msgcount > 0)
            {
                lab_MsgNum.Text = "未读信息:" + msgcount.ToString() + "条";
                imgmsgshow.Visible = true;
            }
            else
            {
                lab_MsgNum.Text = "";
                lab_MsgNum.OnClientClick = "";
                imgmsgshow.Visible = false;
            }
        }
        catch
        {
        }
    }
    #endregion
    #endregion

    protected void lab_MsgNum_Click(object sender, EventArgs e)
    {
        // The client script is cleared on a server click; the next SetUserIcon run sets it again
        // if unread folders remain.
        lab_MsgNum.OnClientClick = "";
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        ClientScript.RegisterStartupScript(typeof(string), "123", "<script>alert('aaa');</script>");
    }
}
