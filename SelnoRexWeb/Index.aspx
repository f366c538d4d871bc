<%@ Page Language="C#" AutoEventWireup="true" Inherits="Index" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>SelnoRex</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            用户编号：<asp:TextBox ID="UserNo" runat="server" /><br />
            密码：<asp:TextBox ID="UserPass" runat="server" TextMode="Password" /><br />
            <asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" />
            <asp:Label ID="labts" runat="server" ForeColor="Red" />
        </div>
    </form>
</body>
</html>
