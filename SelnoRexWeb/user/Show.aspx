<%@ Page Language="C#" AutoEventWireup="true" Inherits="User_MsgForm_Show" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>SelnoRex</title>
    <script type="text/javascript">
        function setlavscroll() {
            window.scrollTo(0, document.body.scrollHeight);
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Label ID="userinfo" runat="server" />
        <asp:UpdatePanel ID="panel_Msg" runat="server">
            <ContentTemplate>
                <asp:Timer ID="Timer_1" runat="server" Interval="2000" Enabled="false" OnTick="Timer_1_Tick" />
                <asp:Label ID="lab_showmsg" runat="server" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
