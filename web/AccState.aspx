<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.AccState" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.WebSchedule" TagPrefix="igsch" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="Form1" runat="server">
    <h3><asp:Label ID="Label1" runat="server" /></h3>
    <div>Счет: <asp:TextBox ID="tbAccount" runat="server" ReadOnly="true" onclick="window.open('Dictionary.aspx?type=acc&varn=' + varn + '&Opener=AccState.aspx', 'dict')" />
        <asp:Label ID="AccName" runat="server" /></div>
    <div>На дату: <igsch:WebDateChooser ID="WebDateChooser1" runat="server" /></div>
    <asp:PlaceHolder ID="DOC" runat="server" />
</form>
</asp:Content>
