<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.AdministrationRouting" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="c2" Namespace="PellaLor.SMTP.Administration.Controls.ModalDialog" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c3" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c4" Namespace="PellaLor.SMTP.Administration.Controls.Data" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c5" Namespace="PellaLor.Common.Web.Controls.Data" Assembly="PellaLor.Common" %>
<c1:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c1:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:TabCtrl ID="_tabCtrl" runat="server" />
<c0:AutocompleteUsergroupSelector ID="_autocompleteUsergroupSelector" runat="server" />
<c2:ModalDialogConfigureRoute ID="_dlgConfigureRoute" Visible="false" runat="server" />
<c3:Control ID="_plcInboundRoutes" runat="server" />
<c4:DataGridInboundRoutes ID="_dgInboundRoutes" runat="server" />
<c5:DataPager ID="_pagerInboundRoutes" runat="server" />
<c1:ExImageButton ID="_btnCreateNewInboundRouteButton" runat="server" />
<c1:ExImageButton ID="_btnSaveInboundRoutes" runat="server" />
<c3:Control ID="_plcOutboundRoutes" runat="server" />
<c4:DataGridOutboundRoutes ID="_dgOutboundRoutes" runat="server" />
<c5:DataPager ID="_pagerOutboundRoutes" runat="server" />
<c0:MailBoxSelectionBox ID="_msbOutbound" runat="server" />
<c1:ExImageButton ID="_btnCreateNewOutboundRouteButton" runat="server" />
<c1:ExImageButton ID="_btnSaveOutboundRoutes" runat="server" />
</c1:Content>
</c1:ContentContainer>
