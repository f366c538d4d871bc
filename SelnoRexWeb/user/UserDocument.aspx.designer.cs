public partial class User_UserDocument
{
    protected global::System.Web.UI.WebControls.TreeView treeDocument;
    protected global::System.Web.UI.WebControls.Label lab_dirname;
    protected global::System.Web.UI.WebControls.DataGrid grid_fileList;
}
