<%@ Page Language="C#" Inherits="Allabex.Web.ArmRuk._default" %>
