<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="WebLogin.Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>登录</title>
</head>
<body>
    <form id="form1" runat="server">
        用户名：<asp:TextBox ID="username" runat="server"></asp:TextBox><br />
        密码：<asp:TextBox ID="pwd" runat="server" TextMode="Password"></asp:TextBox><br />
        <asp:Button ID="blogin" runat="server" Text="登录" OnClick="blogin_Click" />
    </form>
</body>
</html>
