public partial class User_MsgForm
{
    protected global::System.Web.UI.WebControls.Label labUsertext;
    protected global::System.Web.UI.WebControls.TextBox InputTextBox;
}
