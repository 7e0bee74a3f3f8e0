<%@ Application Inherits="PellaLor.MailGateway.Administration.Global" Language="C#" %>
