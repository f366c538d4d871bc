/*
 * Backs the compose window for one recipient, whose id arrives as the userid query value and is
 * kept in labUsertext.ToolTip. A send does two things. It queues the text in session under the
 * recipient's id, where the Show page's loadMineMsg later shows it as the sender's own line. It
 * also writes a .sisenmsg file, with emoticon codes turned into image tags, into a ServerMsgList
 * folder beside the app root.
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
using System.Text;
using System.Collections.Generic;

public partial class User_MsgForm : System.Web.UI.Page
{
    #region 加载

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            Response.Expires = 0;
            try
            {
                CysabexData sppdata = new CysabexData(Server.MapPath(".."));
                // A missing userid makes ToString throw into the empty catch and leaves the labels
                // empty; quotes in the id are doubled for the SQL string.
                DataTable tdt = sppdata.GetUserDataTable("Select UserId,UserNo,UserTName,WorkGroupId,RoleId,UserOnline,IsWebLogin From UserList Where UserId ='" + Request["userid"].ToString().Replace("'", "''") + "'");
                if (tdt.Rows.Count == 0) 
                {
                    return;
                }
                labUsertext.Text = tdt.Rows[0]["UserTName"].ToString() + "(" + tdt.Rows[0]["UserNo"].ToString() + ")";
                // The recipient id is kept in the tooltip so that send postbacks can address it.
                labUsertext.ToolTip = Request["userid"].ToString();
            }
            catch
            {
            }
        }
    }
    public string GetUserName
    {
        get
        {
            return labUsertext.Text;
        }
    }
    #endregion
    #region 消息发送
    protected void btn_Send_Click(object sender, EventArgs e)
    {
        try
        {
            // Line breaks become <br> first, so "hi\r\nthere" is sent as "hi<br>there".
            // Whitespace-only input trims to empty and is ignored.
            string msg = InputTextBox.Text.Trim().Replace("\r\n","<br>");
            if (msg == "")
            {
                return;
            }
            InputTextBox.Text = "";
            // The session queue gets the raw text with emoticon codes, since loadMineMsg converts
            // them itself; sendmsg converts its own copy for the server file.
            sendmsg_fun(msg);
            sendmsg(msg);
            InputTextBox.Focus();
        }
        catch
        {
        }
    }
    /// <summary>
    /// 直接发送系统全局
    /// </summary>
    /// <param name="txt"></param>
    private void sendmsg_fun(string txt)
    {
        try
        {    
            //获取个人消息队列
            Queue<string> msgqueue = Session[labUsertext.ToolTip] as Queue<string>;
            if(msgqueue == null)
            {
                msgqueue = new Queue<string>();
            }
            msgqueue.Enqueue(txt);
            Session[labUsertext.ToolTip] = msgqueue;
        }
        catch
        {
        }
    }
    /// <summary>
    /// 消息发送给服务器
    /// </summary>
    /// <param name="txt"></param>
    private void sendmsg(string txt)
    {
        try
        {
            //表情符号替换
            try
            {
                #region 表情替换
                while (txt.IndexOf("(/:") >= 0)
                {
                    //(/:92)
                    int k = txt.IndexOf("(/:");
                    string facetemp = txt.Substring(k);
                    facetemp = facetemp.Substring(0,facetemp.IndexOf(")")+1);
                    string facetemp2 = facetemp.Replace("(/:", "").Replace(")", "");
                    txt = txt.Replace(facetemp, "<IMG src=\"file:///CysabexStudioFaceImagesReplace2008" + facetemp2+  "\">");
                }
                #endregion
            }
            catch
            {
            }
            string filename = Server.MapPath("..");
            // The GUID name keeps separate sends from overwriting each other in the shared folder
            // beside the app root.
            filename = Path.GetDirectoryName(filename.TrimEnd('\\', '/')) + "\\Server_Plug_in\\Abet_File\\ServerMsgList\\" + Guid.NewGuid().ToString("N") + ".sisenmsg";
            using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
            {
                // Five lines are written in this order: "True", sender id, recipient id, "False",
                // then the converted body.
                sw.WriteLine("True");
                sw.WriteLine(Session["SelnoRexUserId"].ToString());
                sw.WriteLine(labUsertext.ToolTip);
                sw.WriteLine("False");
                sw.WriteLine(txt);
            }
        }
        catch
        {
        }
    }
    #endregion
}
