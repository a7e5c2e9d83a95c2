<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_Dictionary" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="form1" runat="server">
    <asp:HiddenField ID="Opener" runat="server" />
    <asp:HiddenField ID="varn" runat="server" />
    <asp:HiddenField ID="type" runat="server" />
    <asp:HiddenField ID="pagest" runat="server" />
    <div>Номер счета начинается с: <asp:TextBox ID="filt" runat="server" /> <input type="button" value="Найти" onclick="tostart(0)" /></div>
    <asp:PlaceHolder ID="DOC" runat="server" />
    <div class="paging"><asp:PlaceHolder ID="phPaging" runat="server" /></div>
</form>
<script type="text/javascript">
    function tostart(n) {
        document.getElementById('<%= pagest.ClientID %>').value = n;
        document.getElementById('<%= form1.ClientID %>').submit();
    }
    function retrow(v) {
        var target = document.getElementById('<%= Opener.ClientID %>').value + '?varn=' + document.getElementById('<%= varn.ClientID %>').value + '&v=' + v;
        if (window.opener) { window.opener.location = target; window.close(); }
        else document.location = target;
    }
</script>
</asp:Content>
