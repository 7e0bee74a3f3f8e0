<%@ Application Inherits="PellaLor.Exchange.Administration.Global" Language="C#" %>
