<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_ControlPanel" %>
<%@ Register TagPrefix="uc" TagName="News" Src="~/blocks/AllabexNews.ascx" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="form1" runat="server">
    <div>Дата: <asp:TextBox ID="tbDate1" runat="server" Columns="10" />
        <asp:Button ID="btRecalculate" runat="server" Text="Пересчитать" OnClick="btRecalculate_Click" /></div>
    <div>На <asp:Label ID="LabelToDate" runat="server" /> (млн. руб.)</div>
    <table class="controlpanel">
        <asp:Literal ID="ControlPanelTableRows" runat="server" />
    </table>
    <uc:News ID="KSNews" runat="server" />
</form>
</asp:Content>
