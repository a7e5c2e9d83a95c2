<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.Diagram" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.UltraWebChart" TagPrefix="igchart" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <h3><asp:Label ID="lblTitle" runat="server" /></h3>
    <div class="periods">Период: <asp:PlaceHolder ID="pers" runat="server" /></div>
    <div class="charttypes">Вид: <asp:PlaceHolder ID="ctypes" runat="server" /></div>
    <igchart:UltraChart ID="UltraChart1" runat="server" />
</asp:Content>
