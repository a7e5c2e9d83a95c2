<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.DocPrint" %>
<!DOCTYPE html>
<html><head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>Печать документа</title></head>
<body><form id="form1" runat="server"></form></body></html>
