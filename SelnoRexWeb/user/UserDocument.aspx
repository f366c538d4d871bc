<%@ Page Language="C#" AutoEventWireup="true" Inherits="User_UserDocument" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>SelnoRex</title>
    <style type="text/css">.hid { display: none; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TreeView ID="treeDocument" runat="server" OnSelectedNodeChanged="treeDocument_SelectedNodeChanged" />
        <asp:Label ID="lab_dirname" runat="server" />
        <asp:DataGrid ID="grid_fileList" runat="server" AutoGenerateColumns="false"
            OnItemCommand="grid_fileList_ItemCommand" OnItemDataBound="grid_fileList_ItemDataBound">
            <Columns>
                <asp:BoundColumn DataField="FilePath" ItemStyle-CssClass="hid" HeaderStyle-CssClass="hid" />
                <asp:BoundColumn DataField="FileName" HeaderText="文件名" />
                <asp:BoundColumn DataField="FileDate" HeaderText="日期" />
                <asp:BoundColumn DataField="FileSize" HeaderText="大小" />
                <asp:ButtonColumn CommandName="Download" Text="下载" />
                <asp:ButtonColumn CommandName="Delfile" Text="删除" />
            </Columns>
        </asp:DataGrid>
    </form>
</body>
</html>
