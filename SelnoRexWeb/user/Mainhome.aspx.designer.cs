public partial class User_Mainhome
{
    protected global::System.Web.UI.WebControls.Label labUserinfo;
    protected global::System.Web.UI.WebControls.TreeView TreeUserList;
    protected global::System.Web.UI.WebControls.DataGrid gridUserList;
    protected global::System.Web.UI.WebControls.TextBox txtSearchUser;
    protected global::System.Web.UI.WebControls.LinkButton lab_MsgNum;
    protected global::System.Web.UI.WebControls.Image imgmsgshow;
    protected global::System.Web.UI.WebControls.Label lab_TempMsgUserList;
}
