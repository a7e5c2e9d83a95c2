<%@ Control Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.Blocks.AllabexNews" %>
<asp:Literal ID="NewsBlock" runat="server" />
