<%@ Page Language="C#" AutoEventWireup="true" Inherits="User_MsgForm_Sendfile" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>SelnoRex</title>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        发送离线文件给：<asp:Label ID="touserid" runat="server" /><br />
        <asp:FileUpload ID="SendFilePath" runat="server" />
        <asp:Button ID="btn_SendFile" runat="server" Text="发送" OnClick="btn_SendFile_Click" />
    </form>
</body>
</html>
