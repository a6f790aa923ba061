<%@ Application Codebehind="Global.asax.cs" Inherits="DrateVex.MvcApplication" Language="C#" %>
