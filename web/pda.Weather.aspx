<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_Weather" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <h3>Погода</h3>
    <asp:Literal ID="DOC" runat="server" />
</asp:Content>
