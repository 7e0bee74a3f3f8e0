<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.AdministrationUpdate" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="System.Web.UI.WebControls" Assembly="System.Web" %>
<%@ Register TagPrefix="c2" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c3" Namespace="PellaLor.SMTP.Administration.Controls.ModalDialog" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c4" Namespace="PellaLor.SMTP.Administration.Controls.Data" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c5" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<c5:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c5:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:Label ID="_lblStaticWorkSpaceDescriptionHeader" runat="server" />
<c2:LiteralControl ID="_lblStaticWorkSpaceDescription" runat="server" />
<c3:ModalDialogUpdateEngine ID="_dlgUpdateEngine" Visible="false" runat="server" />
<c3:ModalDialogConfigureProductUpdate ID="_dlgConfigureProductUpdate" Visible="false" runat="server" />
<c4:RepeaterProductUpdateSettings ID="_repProductUpdateSettings" runat="server" />
</c5:Content>
</c5:ContentContainer>
