<%@ Application Language="C#" Inherits="Allabex.Web.ArmRuk.Global" %>
