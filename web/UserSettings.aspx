<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.UserSettings" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.WebSchedule" TagPrefix="igsch" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>Настройки пользователя</title>
    <script type="text/javascript">
        function val(id) { return document.getElementById(id).value; }
        // Сохранить даты через AjaxPro; возвращает строку "текущая [начало-конец]"
        function DoSaveDates() {
            var res = UserSettings.SaveDates(val('wdcCurrent1'), val('wdcBegin1'), val('wdcEnd1'), document.getElementById('cbChange').checked);
            if (res.error) { alert(res.error); return null; }
            return res.value;
        }
        // При ежедневной смене даты текущая дата не вводится
        function CheckChange() {
            document.getElementById('wdcCurrent1').disabled = document.getElementById('cbChange').checked;
        }
        function SetDDLshow() { return true; }
    </script>
</head>
<body onload="CheckChange()">
    <form id="Form1" runat="server">
        <p><asp:Label ID="lbUser" runat="server" /></p>
        <p><asp:CheckBox ID="cbChange" runat="server" Text="Менять текущую дату каждый день" /></p>
        <table>
            <tr><td><asp:Label ID="Label2" runat="server" Text="Текущая дата:" /></td><td><igsch:WebDateChooser ID="wdcCurrent1" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label1" runat="server" Text="Начало периода:" /></td><td><igsch:WebDateChooser ID="wdcBegin1" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label4" runat="server" Text="Конец периода:" /></td><td><igsch:WebDateChooser ID="wdcEnd1" runat="server" /></td></tr>
        </table>
        <asp:Button ID="btOk" runat="server" Text="Сохранить" />
        <asp:Button ID="btCancel" runat="server" Text="Отмена" />
    </form>
</body>
</html>
