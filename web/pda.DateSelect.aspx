<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="pda_DateSelect" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="form1" runat="server">
    <asp:HiddenField ID="Opener" runat="server" />
    <asp:Calendar ID="Calendar1" runat="server" OnSelectionChanged="Calendar1_SelectionChanged" />
</form>
</asp:Content>
