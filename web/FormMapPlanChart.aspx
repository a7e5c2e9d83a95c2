<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.FormMapPlanChart" %>
<%@ Register Assembly="Infragistics" Namespace="Infragistics.WebUI.UltraWebChart" TagPrefix="igchart" %>
<!DOCTYPE html>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>Исполнение плана по районам</title></head>
<body>
    <form id="Form1" runat="server">
        <igchart:UltraChart ID="exGraph" runat="server" ChartType="BarChart" />
    </form>
</body>
</html>
