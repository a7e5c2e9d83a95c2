<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_AccState" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="Form1" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" NavigateUrl="pda.AccStateList.aspx" Text="&lt;&lt; Назад" />
    <div>Счет: <asp:TextBox ID="tbAccount" runat="server" ReadOnly="true" onclick="document.location = 'pda.Dictionary.aspx?type=acc&varn=' + varn + '&Opener=pda.AccState.aspx'" /></div>
    <div><asp:Label ID="AccName" runat="server" /></div>
    <div>На дату: <asp:TextBox ID="tbDate" runat="server" Columns="10" ReadOnly="true" /></div>
    <asp:PlaceHolder ID="DOC" runat="server" />
</form>
</asp:Content>
