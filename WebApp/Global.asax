<%@ Application Codebehind="Global.asax.cs" Inherits="PoweredBy.Web.MvcApplication" Language="C#" %>
