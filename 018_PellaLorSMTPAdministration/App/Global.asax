<%@ Application Inherits="PellaLor.SMTP.Administration.Global" Language="C#" %>
