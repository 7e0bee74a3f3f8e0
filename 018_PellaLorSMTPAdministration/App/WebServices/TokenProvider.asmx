<%@ WebService Language="C#" Class="PellaLor.SMTP.Administration.Controls.Webservices.v1.TokenProvider, PellaLorSMTPAdmin" %>
