<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.ControlPanel" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.WebSchedule" TagPrefix="igsch" %>
<%@ Register TagPrefix="uc" TagName="News" Src="~/blocks/AllabexNews.ascx" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="form1" runat="server">
    <h2><asp:Label ID="Label1" runat="server" /></h2>
    <div>Дата: <igsch:WebDateChooser ID="WebDateChooser2" runat="server" OnValueChanged="WebDateChooser2_ValueChanged" />
        <asp:Button ID="btShow" runat="server" Text="Показать" /></div>
    <h3>Контрольная панель на <asp:Label ID="LabelToDate" runat="server" /> (млн. руб.)</h3>
    <table class="controlpanel">
        <asp:Literal ID="ControlPanelTableRows" runat="server" />
    </table>
    <div class="right"><asp:Literal ID="BlockRight" runat="server" /></div>
    <uc:News ID="KSNews" runat="server" />
</form>
</asp:Content>
