<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_SumItemization" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" Text="&lt;&lt; Назад" />
    <asp:PlaceHolder ID="DOC" runat="server" />
</asp:Content>
