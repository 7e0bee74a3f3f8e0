<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.HelpSupport" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="System.Web.UI.WebControls" Assembly="System.Web" %>
<%@ Register TagPrefix="c2" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c3" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="c4" Namespace="PellaLor.SMTP.Administration.Controls.ModalDialog" Assembly="PellaLorSMTPAdmin" %>
<c3:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c3:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:Label ID="_lblStaticWorkSpaceSubject" runat="server" />
<c2:LiteralControl ID="_lblStaticHelpSupportInformation" runat="server" />
<c2:LiteralControl ID="_lblStaticContactPellaLorSalesDescription" runat="server" />
<c3:ExImageButton ID="_btnContactSales" runat="server" />
<c2:LiteralControl ID="_lblStaticContactPellaLorSupportDescription" runat="server" />
<c3:ExImageButton ID="_btnContactSupport" runat="server" />
<c4:ModalDialogContactPellaLor ID="_dlgContactPellaLor" Visible="false" runat="server" />
</c3:Content>
</c3:ContentContainer>
