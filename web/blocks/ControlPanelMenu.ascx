<%@ Control Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.Blocks.ControlPanelMenu" %>
<asp:Literal ID="DOC" runat="server" />
