<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.AccStateList" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" NavigateUrl="ControlPanel.aspx" Text="&lt;&lt; Назад" />
    <asp:PlaceHolder ID="DOC" runat="server" />
</asp:Content>
