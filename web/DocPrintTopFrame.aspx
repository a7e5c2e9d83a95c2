<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.DocPrintTopFrame" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <script type="text/javascript"><asp:Literal ID="Text0" runat="server" /></script>
</head>
<body style="margin:0">
    <form id="form1" runat="server">
        <input type="button" value="Подписи" onclick="viewsign()" />
        <input type="button" value="Назад" onclick="goback()" />
    </form>
</body>
</html>
