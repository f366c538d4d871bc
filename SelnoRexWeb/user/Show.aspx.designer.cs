public partial class User_MsgForm_Show
{
    protected global::System.Web.UI.WebControls.Label userinfo;
    protected global::System.Web.UI.WebControls.Label lab_showmsg;
    protected global::System.Web.UI.Timer Timer_1;
}
