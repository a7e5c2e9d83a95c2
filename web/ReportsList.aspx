<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.ReportsList" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="Form1" runat="server">
    <asp:PlaceHolder ID="DOC" runat="server" />
</form>
</asp:Content>
