<%@ Page Language="C#" AutoEventWireup="true" Inherits="User_MsgForm" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>SelnoRex</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="labUsertext" runat="server" />
        <a href="Sendfile.aspx?userid=<%= HttpUtility.UrlEncode(Request["userid"]) %>" target="_blank">发送文件</a><br />
        <iframe src="Show.aspx?userid=<%= HttpUtility.UrlEncode(Request["userid"]) %>" style="width:100%;height:300px;"></iframe><br />
        <asp:TextBox ID="InputTextBox" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /><br />
        <asp:Button ID="btn_Send" runat="server" Text="发送" OnClick="btn_Send_Click" />
    </form>
</body>
</html>
