<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_DocViewEDS" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script type="text/javascript" src="/sign/sign.js"></script>
    <script type="text/javascript">
        <asp:Literal ID="Text0" runat="server" />
        function signDocument() {
            if (typeof text0 == 'undefined') { alert('Документ нельзя подписать'); return; }
            document.getElementById('<%= Sign.ClientID %>').value = ArmSign.sign(text0);
            document.getElementById('<%= Form1.ClientID %>').submit();
        }
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="Content" runat="server">
<form id="Form1" runat="server">
    <asp:HyperLink ID="hlBack" runat="server" Text="&lt;&lt; Назад" />
    <h3><asp:Label ID="DocTitle" runat="server" /></h3>
    <asp:Literal ID="table_signs" runat="server" />
    <asp:HiddenField ID="Sign" runat="server" />
    <p><input type="button" value="Подписать" onclick="signDocument()" /></p>
    <asp:PlaceHolder ID="DOC" runat="server" />
</form>
</asp:Content>
