<%@ Page Language="C#" MasterPageFile="~/PDAMain.master" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.pda_Map" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <asp:Literal ID="DOC" runat="server" />
    <asp:Literal ID="IPhoneMode" runat="server" Visible="false">
        <script type="text/javascript">
            function mapclick(e) {
                e = e || window.event;
                var img = document.getElementById('map'), r = img.getBoundingClientRect();
                var k = img.naturalWidth / img.width;
                document.location = 'pda.Map.aspx?' + Math.round((e.clientX - r.left) * k) + ',' + Math.round((e.clientY - r.top) * k);
            }
        </script>
    </asp:Literal>
</asp:Content>
