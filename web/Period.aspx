<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.Period" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.WebSchedule" TagPrefix="igsch" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="form1" runat="server">
    <h3>Период</h3>
    <asp:Label ID="Result" runat="server" />
    <table>
        <tr><td>Текущая дата:</td><td><igsch:WebDateChooser ID="wdcDateCurrent" runat="server" /></td></tr>
        <tr><td>Начало периода:</td><td><igsch:WebDateChooser ID="wdcDateBegin" runat="server" /></td></tr>
        <tr><td>Конец периода:</td><td><igsch:WebDateChooser ID="wdcDateEnd" runat="server" /></td></tr>
    </table>
    <asp:Button ID="Submit" runat="server" Text="Сохранить" OnClick="Submit_Click" />
</form>
</asp:Content>
