<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.FormMapDetails" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.UltraWebTab" TagPrefix="igtab" %>
<!DOCTYPE html>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>Показатели района</title></head>
<body>
    <form id="Form1" runat="server">
        <h3><asp:Label ID="lbText" runat="server" /></h3>
        <igtab:UltraWebTab ID="uwta" runat="server">
            <Tabs>
                <igtab:Tab Text="Доходы" />
                <igtab:Tab Text="Расходы" />
                <igtab:Tab Text="Источники финансирования дефицита" />
            </Tabs>
        </igtab:UltraWebTab>
    </form>
</body>
</html>
