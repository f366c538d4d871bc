/*
 * Logs a user in, either on first load from the request values UserNo and UserPass or from the
 * text boxes when the button is clicked; both paths go through UserLogin, which checks the
 * credentials with CysabexData and then either stores the id, number and password in session and
 * redirects to the user home page, or clears the password box and shows a message.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

public partial class Index : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (IsPostBack == false)
        {
            try
            {
                // A missing key yields null, which UserLogin ignores.
                UserLogin(Request["UserNo"], Request["UserPass"]);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// 登录按钮
    /// </summary>
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        UserLogin(UserNo.Text,UserPass.Text);
    }

    /// <summary>
    /// 用户登录
    /// </summary>
    private void UserLogin(string usno,string pass)
    {
        try
        {
            // A null or empty user number returns without a message, leaving the label unchanged.
            if (usno == null)
            {
                return;
            }
            if (usno == "")
            {
                return;
            }
            //登录标识
            string loginid = null;
            //登录对象
            CysabexData site = new CysabexData(Server.MapPath("."));
            if (site.UserLogin(usno, pass, out loginid) == true)
            {
                // A true result without a login id is reported the same way as a failed check.
                if (loginid == null)
                {
                    UserPass.Text = "";
                    labts.Text = "用户名、密码错误，或是用户已登录。";
                    return;
                }
                Session["SelnoRexUserId"] = loginid;
                Session["SelnoRexUserNo"] = usno;
                Session["SelnoRexUserPass"] = pass;
                //登录成功后返回
                Response.Redirect("./user/Mainhome.aspx");
            }
            else
            {
                UserPass.Text = "";
                labts.Text = "用户名、密码错误，或是用户已登录。";
            }
        }
        catch
        {
            labts.Text = "服务器故障，无法登录。";
        }
    }
}
