<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_iMap" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <asp:Literal ID="DOC" runat="server" />
    <div id="tiles"></div>
    <script type="text/javascript">
        <asp:Literal ID="literalImages" runat="server" />
    </script>
    <script type="text/javascript" src="pda.iMap.js"></script>
</asp:Content>
