<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_Period" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="form1" runat="server">
    <asp:Label ID="Result" runat="server" />
    <asp:Panel ID="Main" runat="server">
        <div>Текущая дата:<br /><asp:TextBox ID="tbDateCurrent" runat="server" Columns="10" /> <asp:Button ID="bDateCurrent" runat="server" Text="..." /></div>
        <div>Начало периода:<br /><asp:TextBox ID="tbDateBegin" runat="server" Columns="10" /> <asp:Button ID="bDateBegin" runat="server" Text="..." /></div>
        <div>Конец периода:<br /><asp:TextBox ID="tbDateEnd" runat="server" Columns="10" /> <asp:Button ID="bDateEnd" runat="server" Text="..." /></div>
        <asp:Button ID="bSave" runat="server" Text="Сохранить" OnClick="PeriodChange" />
    </asp:Panel>
    <asp:Panel ID="DateSelect" runat="server" Visible="false">
        <asp:HiddenField ID="UniID" runat="server" />
        <asp:Calendar ID="Calendar" runat="server" OnSelectionChanged="Calendar_SelectionChanged" />
    </asp:Panel>
</form>
</asp:Content>
