<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_CustomReport" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.UltraWebChart" TagPrefix="igchart" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="Form1" runat="server">
    <asp:HyperLink ID="Back" runat="server" Text="&lt;&lt; Назад" />
    <h3><asp:Label ID="lblTitle" runat="server" /></h3>
    <asp:PlaceHolder ID="DOC" runat="server" />
    <igchart:UltraChart ID="UltraChart1" runat="server" />
</form>
</asp:Content>
