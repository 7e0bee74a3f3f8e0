<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.AdministrationPerformance" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<c1:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c1:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:PerformanceGraph ID="_performanceGraph" runat="server" />
<c1:PerformanceGraph ID="PerformanceGraph1" runat="server" />
</c1:Content>
</c1:ContentContainer>
