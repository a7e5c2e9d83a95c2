<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.SumItemization" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <asp:PlaceHolder ID="DOC" runat="server" />
</asp:Content>
