public partial class Index
{
    protected global::System.Web.UI.WebControls.TextBox UserNo;
    protected global::System.Web.UI.WebControls.TextBox UserPass;
    protected global::System.Web.UI.WebControls.Label labts;
}
