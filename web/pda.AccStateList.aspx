<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.AccStateList" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" NavigateUrl="pda.ControlPanel.aspx" Text="&lt;&lt; Назад" />
    <asp:PlaceHolder ID="DOC" runat="server" />
</asp:Content>
