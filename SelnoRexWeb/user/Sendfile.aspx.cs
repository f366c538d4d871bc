/*
 * Takes a file upload for the user named by the userid query value. It stores the file in a
 * per-sender offline-receive folder inside that user's folder under Documents\User Documents,
 * beside the app root. It then announces the file the same way the compose window does: a
 * confirmation line is queued in session under the recipient's id, and a .sisenmsg file holds the
 * file name followed by a fixed marker string.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Collections.Generic;
using System.Text;

public partial class User_MsgForm_Sendfile : System.Web.UI.Page
{
    #region 加载
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // The recipient id is kept in this label so the upload postback can use it.
            touserid.Text = Request["userid"].ToString();
        }
    }
    #endregion
    #region 发送文件
    protected void btn_SendFile_Click(object sender, EventArgs e)
    {
        try
        {
            //发送文件
            string filename = SendFilePath.FileName;
            // With no file chosen, FileName is empty and nothing is saved or sent.
            if (filename == "")
            {
                return;
            }
            string forFilePath = Server.MapPath("..");
            string userDocumentsPath = Path.Combine(Path.GetDirectoryName(forFilePath.TrimEnd('\\', '/')), "Documents", "User Documents");
            string userDocumentsFullPath = Path.GetFullPath(userDocumentsPath).TrimEnd(Path.DirectorySeparatorChar);
            // Backslashes become forward slashes and GetFullPath resolves any ".." parts. The
            // check below then requires the resolved folder's parent to be exactly User Documents,
            // so "u01" passes while "a/b" or "../x" returns without saving.
            string toUserPath = Path.Combine(userDocumentsPath, touserid.Text.Replace('\\', '/'));
            string toUserFullPath = Path.GetFullPath(toUserPath);
            if (!string.Equals(Path.GetDirectoryName(toUserFullPath), userDocumentsFullPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // The file goes into the 离线接收目录 subfolder, in a folder named after the sender's
            // SelnoRexUserNo. The next check requires the result to stay inside the recipient's
            // folder.
            forFilePath = Path.Combine(toUserPath, "离线接收目录", Session["SelnoRexUserNo"].ToString());
            if (!Path.GetFullPath(forFilePath).StartsWith(toUserFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            Directory.CreateDirectory(forFilePath);
            // A timestamp is added before the extension, so report.doc is saved as
            // report(yyyy-MM-dd HH-mm-ss).doc. The time uses hyphens because colons are not
            // allowed in Windows file names.
            forFilePath = forFilePath + "\\" + Path.GetFileNameWithoutExtension(filename) + "(" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ")" + Path.GetExtension(filename);
            SendFilePath.SaveAs(forFilePath);
            // The name is HTML-encoded because loadMineMsg on the Show page inserts queued text
            // into the page as markup.
            sendmsg_fun("文件:" + HttpUtility.HtmlEncode(Path.GetFileName(filename)) + " 发送完毕!");
            // The Show page's LoadMsg looks for this same marker string and replaces the body with
            // an offline-file notice, HTML-encoding the name there.
            sendmsg(Path.GetFileName(filename) + "3092f46f-14b4-4114-9002-377a96ecb1d8");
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
            Queue<string> msgqueue = Session[touserid.Text] as Queue<string>;
            if (msgqueue == null)
            {
                msgqueue = new Queue<string>();
            }
            msgqueue.Enqueue(txt);
            Session[touserid.Text] = msgqueue;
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
                int k = 0;
                string facetemp;
                string facetemp2;
                #region 表情替换
                while (txt.IndexOf("(/:") >= 0)
                {
                    k = txt.IndexOf("(/:");
                    facetemp = txt.Substring(k);
                    facetemp = facetemp.Substring(0, facetemp.IndexOf(")") + 1);
                    facetemp2 = facetemp.Replace("(/:", "").Replace(")", "");
                    txt = txt.Replace(facetemp, "<IMG src=\"file:///CysabexStudioFaceImagesReplace2008" + facetemp2 + "\">");
                }
                #endregion
            }
            catch
            {
            }
            string filename = Server.MapPath("..");
            // The GUID file name avoids collisions in the ServerMsgList folder beside the app
            // root.
            filename = Path.GetDirectoryName(filename.TrimEnd('\\', '/')) + "\\Server_Plug_in\\Abet_File\\ServerMsgList\\" + Guid.NewGuid().ToString("N") + ".sisenmsg";
            using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
            {
                // Same five-line layout as the compose window: "True", sender id, recipient id,
                // "False", body.
                sw.WriteLine("True");
                sw.WriteLine(Session["SelnoRexUserId"].ToString());
                sw.WriteLine(touserid.Text);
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
