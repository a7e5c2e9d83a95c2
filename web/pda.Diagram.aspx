<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_Diagram" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.UltraWebChart" TagPrefix="igchart" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" Text="&lt;&lt; Назад" />
    <h3><asp:Label ID="lblTitle" runat="server" /></h3>
    <div class="periods"><asp:PlaceHolder ID="pers" runat="server" /></div>
    <div class="charttypes"><asp:PlaceHolder ID="ctypes" runat="server" /></div>
    <igchart:UltraChart ID="UltraChart1" runat="server" />
</asp:Content>
