<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_MapMenu" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <a href="pda.Map.aspx">&lt;&lt; Карта</a>
    <div><asp:Literal ID="DOC" runat="server" /></div>
</asp:Content>
