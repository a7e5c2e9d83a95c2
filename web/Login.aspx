<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.LogIn" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <meta name="viewport" content="width=device-width" />
    <title><asp:Literal ID="pageTitle" runat="server" /></title>
</head>
<body>
    <form id="WebBudgetAuth" runat="server">
        <input type="hidden" id="ScrWidth" runat="server" />
        <input type="hidden" id="ScrHeight" runat="server" />
        <h2>Мобильный центр управления бюджетом</h2>
        <table>
            <tr><td>Пользователь:</td><td><asp:TextBox ID="tbUser" runat="server" /></td></tr>
            <tr><td>Пароль:</td><td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></td></tr>
            <tr><td></td><td><asp:CheckBox ID="PDAMode" runat="server" Text="Мобильная версия (КПК)" /></td></tr>
            <tr><td></td><td><asp:Button ID="btOk" runat="server" Text="Войти" /></td></tr>
        </table>
        <p style="color:red"><asp:Literal ID="lbInfo" runat="server" /></p>
    </form>
    <script type="text/javascript">
        document.getElementById('<%= ScrWidth.ClientID %>').value = screen.width;
        document.getElementById('<%= ScrHeight.ClientID %>').value = screen.height;
    </script>
</body>
</html>
