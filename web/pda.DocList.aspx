<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_DocList" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="form1" runat="server">
    <asp:HiddenField ID="Opener" runat="server" />
    <asp:HiddenField ID="varn" runat="server" />
    <asp:HiddenField ID="pagest" runat="server" />
    <asp:PlaceHolder ID="DOC" runat="server" />
    <div class="paging"><asp:PlaceHolder ID="phPaging" runat="server" /></div>
</form>
<script type="text/javascript">
    function tostart(n) {
        document.getElementById('<%= pagest.ClientID %>').value = n;
        document.getElementById('<%= form1.ClientID %>').submit();
    }
</script>
</asp:Content>
