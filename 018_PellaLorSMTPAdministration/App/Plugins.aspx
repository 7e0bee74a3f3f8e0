<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.Plugins" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="c2" Namespace="PellaLor.SMTP.Administration.Controls.ModalDialog" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c3" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c4" Namespace="PellaLor.SMTP.Administration.Controls.Data" Assembly="PellaLorSMTPAdmin" %>
<c1:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c1:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:TabCtrl ID="_tabCtrl" runat="server" />
<c0:AutocompleteUsergroupSelector ID="_autocompleteUsergroupSelector" runat="server" />
<c3:Control ID="_plcPluginServices" runat="server">
<c2:ModalDialogConfigurePluginService ID="_dlgConfigurePluginService" Visible="false" runat="server" />
<c4:RepeaterPluginServices ID="_repPluginServices" runat="server" />
</c3:Control>
<c3:Control ID="_plcPluginMailProcessors" runat="server" />
<c3:Control ID="_plcPluginMailFilters" runat="server" />
<c3:Control ID="_plcPluginPolicyActions" runat="server" />
<c3:Control ID="_plcPluginHelp" runat="server">
<c3:LiteralControl ID="_lblHelpDescription" runat="server" />
</c3:Control>
</c1:Content>
</c1:ContentContainer>
