public partial class User_MsgForm_Sendfile
{
    protected global::System.Web.UI.WebControls.Label touserid;
    protected global::System.Web.UI.WebControls.FileUpload SendFilePath;
}
