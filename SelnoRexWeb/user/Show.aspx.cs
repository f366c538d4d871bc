/*
 * Shows the running conversation with one other user, whose id comes from the userid query value
 * and sits in userinfo.ToolTip. On each Timer_1 tick it first drains the session queue of lines
 * the signed-in user sent to that id. It then reads every .webmsg file under WebLoginTemp\<own
 * id>\<other id>, appends each one to lab_showmsg as HTML, and deletes the file. The label's text
 * is carried across ticks in its saved state, so the history only grows, and each file appears
 * once because it is removed after display.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Collections.Generic;

public partial class User_MsgForm_Show : System.Web.UI.Page
{
    #region 加载页面
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            try
            {
                // The timer is switched on only after the first load; ticks then drive all message
                // display.
                Timer_1.Enabled = true;
                CysabexData sppdata = new CysabexData(Server.MapPath(".."));
                DataTable tdt = sppdata.GetUserDataTable("Select UserId,UserNo,UserTName,WorkGroupId,RoleId,UserOnline,IsWebLogin From UserList Where UserId ='" + Request["userid"].ToString().Replace("'", "''") + "'");
                if (tdt.Rows.Count == 0) 
                {
                    return;
                }
                userinfo.Text = tdt.Rows[0]["UserTName"].ToString() + "(" + tdt.Rows[0]["UserNo"].ToString() + ")";
                tdt.Dispose();
                userinfo.ToolTip = Request["userid"].ToString();
            }
            catch
            {
            }
        }
    }
    #endregion
    #region 定时器
    protected void Timer_1_Tick(object sender, EventArgs e)
    {
        try
        {
            // Each script key is a new GUID, so the scroll call registered before loading and the
            // one after both reach the client rather than one replacing the other.
            ScriptManager.RegisterStartupScript(this.Page, typeof(Page), Guid.NewGuid().ToString("N"), "setlavscroll();", true);
            LoadMsg();
            ScriptManager.RegisterStartupScript(this.Page, typeof(Page), Guid.NewGuid().ToString("N"), "setlavscroll();", true);
        }
        catch
        {
        }
    }
    #endregion
    #region 加载信息
    /// <summary>
    /// 加载信息
    /// </summary>
    private void LoadMsg()
    {
        loadMineMsg();
        try
        {
            // This is the per-sender folder that the home page's message timer writes to; if it
            // does not exist there is nothing to show.
            string temppath = Server.MapPath(".") + "\\WebLoginTemp\\" + Session["SelnoRexUserId"].ToString() + "\\" + userinfo.ToolTip;
            if (!Directory.Exists(temppath))
            {
                return;
            }
            string[] files = Directory.GetFiles(temppath, "*.webmsg", SearchOption.TopDirectoryOnly);
            foreach (string f in files)
            {
                try
                {
                    string str = "<br />";
                    StreamReader sr = new StreamReader(f, System.Text.Encoding.UTF8);
                    // The first two lines (sender and recipient ids) are skipped, and the third,
                    // the date, goes into the blue header after the other user's name.
                    sr.ReadLine();
                    sr.ReadLine();
                    str += "<span style=\"font-size:12px;font-family:宋体;line-height:1.5; color:#0000FF;\">" + userinfo.Text + " " + sr.ReadLine() + "</span><br />";
                    string str2 = sr.ReadToEnd();
                    sr.Dispose();
                    str += str2;
                    // A body with the marker string is treated as a file notice. The marker is
                    // stripped to get the file name, which is HTML-encoded inside a link to
                    // UserDocument.aspx.
                    if (str.IndexOf("3092f46f-14b4-4114-9002-377a96ecb1d8") >= 0)
                    {
                        string filename = str2.Replace("3092f46f-14b4-4114-9002-377a96ecb1d8", "");
                        str = str.Replace(str2, "给您发送了离线文件:" + HttpUtility.HtmlEncode(filename) + "请在<a href=\"UserDocument.aspx\" target=\"UserDocument\">个人文档</a>中进行查收。");
                    }
                    // Swaps the emoticon prefix for the local folder, so an IMG src of the prefix
                    // followed by 92 becomes ./Face/92.
                    str=str.Replace("file:///CysabexStudioFaceImagesReplace2008","./Face/");
                    lab_showmsg.Text += str;
                    // The file is deleted only after its text is appended, so a read failure
                    // leaves it for the next tick.
                    File.Delete(f);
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
    /// <summary>
    /// 加载自身信息
    /// </summary>
    private void loadMineMsg()
    {
        try
        {
            //取出属于自己的队列
            Queue<string> msgqueue = Session[userinfo.ToolTip] as Queue<string>;
            if (msgqueue == null)
            {
                return;
            }
            while (msgqueue.Count > 0)
            {
                // The header uses the sender's name from session and the display time, not the
                // send time, since the queue holds only text.
                string str = "<br /><span style=\"font-size:12px;font-family:宋体;line-height:1.5; color:#FF6600;\">" + Session["Cysabex_UserTName"].ToString() + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</span><br />";
                str += "<span style=\"font-size:12px;font-family:宋体;line-height:1.5;\">" + msgqueue.Dequeue() + "</span>";
                //表情转换
                while (str.IndexOf("(/:") >= 0)
                {
                    int k = str.IndexOf("(/:");
                    string facetemp = str.Substring(k);
                    facetemp = facetemp.Substring(0, facetemp.IndexOf(")") + 1);
                    string facetemp2 = facetemp.Replace("(/:", "").Replace(")", "");
                    str = str.Replace(facetemp, "<IMG src=\"./Face/" + facetemp2 + "\">");
                }
                lab_showmsg.Text += str;
            }
            // The now-empty queue is stored back under the same key.
            Session[userinfo.ToolTip] = msgqueue;
        }
        catch
        {
        }
    }
    #endregion
}
