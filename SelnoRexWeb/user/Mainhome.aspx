<%@ Page Language="C#" AutoEventWireup="true" Inherits="User_Mainhome" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>SelnoRex</title>
    <style type="text/css">.hid { display: none; }</style>
    <script type="text/javascript">
        function openmsgform(userid) {
            window.open('MsgForm.aspx?userid=' + encodeURIComponent(userid), 'msg' + userid, 'width=520,height=480,resizable=yes');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="panel_UserOnline" runat="server">
            <ContentTemplate>
                <asp:Timer ID="timer_UserOnline" runat="server" Interval="30000" OnTick="timer_UserOnline_Tick" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:Label ID="labUserinfo" runat="server" />
        <asp:UpdatePanel ID="panel_GetMsg" runat="server">
            <ContentTemplate>
                <asp:Timer ID="Timer_GetMsg" runat="server" Interval="5000" OnTick="Timer_GetMsg_Tick" />
                <asp:Image ID="imgmsgshow" runat="server" ImageUrl="./Images/s94-1.png" Visible="false" />
                <asp:LinkButton ID="lab_MsgNum" runat="server" OnClick="lab_MsgNum_Click" />
                <asp:Label ID="lab_TempMsgUserList" runat="server" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <div>
            <asp:TextBox ID="txtSearchUser" runat="server" />
            <asp:Button ID="btn_SearchUser" runat="server" Text="搜索" OnClick="btn_SearchUser_Click" />
            <asp:Button ID="btn_Refresh" runat="server" Text="刷新" OnClick="btn_Refresh_Click" />
            <asp:Button ID="Button1" runat="server" Text="测试" OnClick="Button1_Click" />
        </div>
        <asp:TreeView ID="TreeUserList" runat="server" OnSelectedNodeChanged="TreeUserList_SelectedNodeChanged" />
        <asp:DataGrid ID="gridUserList" runat="server" AutoGenerateColumns="false" ShowHeader="false"
            OnItemDataBound="gridUserList_ItemDataBound" OnItemCommand="gridUserList_ItemCommand">
            <Columns>
                <asp:BoundColumn DataField="UserId" ItemStyle-CssClass="hid" />
                <asp:BoundColumn DataField="UserOnline" ItemStyle-CssClass="hid" />
                <asp:BoundColumn DataField="IsWebLogin" ItemStyle-CssClass="hid" />
                <asp:TemplateColumn>
                    <ItemTemplate>
                        <asp:Image ID="UserIcon" runat="server" />
                        <asp:Label ID="userStatus" runat="server" />
                        <%# Eval("UserTName") %>(<%# Eval("UserNo") %>)
                        <asp:Label ID="lab_OpenMSGForm" runat="server" Text='<%# "<a href=\"javascript:openmsgform(&#39;" + Eval("UserId") + "&#39;)\">发送消息</a>" %>' />
                    </ItemTemplate>
                </asp:TemplateColumn>
            </Columns>
        </asp:DataGrid>
    </form>
</body>
</html>
