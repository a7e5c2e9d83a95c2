<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_AdditionalReports" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="Form1" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" NavigateUrl="pda.ControlPanel.aspx" Text="&lt;&lt; Назад" />
    <asp:PlaceHolder ID="DOC" runat="server" />
</form>
</asp:Content>
