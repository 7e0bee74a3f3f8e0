<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.PluginPageContainer" %>
<%@ Register TagPrefix="c0" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c1" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<c1:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c1:Content ID="MasterContent" runat="server">
<c0:Control ID="_plcPluginPageControl" runat="server" />
</c1:Content>
</c1:ContentContainer>
