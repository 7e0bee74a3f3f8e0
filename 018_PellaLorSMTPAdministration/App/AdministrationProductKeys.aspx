<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.AdministrationProductKeys" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="PellaLor.SMTP.Administration.Controls.Data" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c2" Namespace="System.Web.UI.WebControls" Assembly="System.Web" %>
<%@ Register TagPrefix="c3" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c4" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="c5" Namespace="PellaLor.SMTP.Administration.Controls.ModalDialog" Assembly="PellaLorSMTPAdmin" %>
<c4:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c4:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:DataGridProductKeys ID="_dgProductKeys" runat="server" />
<c2:Label ID="_lblStatusDescription" runat="server" />
<c3:LiteralControl ID="_lblStatusKeyInUse" runat="server" />
<c3:LiteralControl ID="_lblStatusKeyReserved" runat="server" />
<c3:LiteralControl ID="_lblStatusKeyExpired" runat="server" />
<c4:ExImageButton ID="_btnAddProductKey" runat="server" />
<c5:ModalDialogAddProductKey ID="_dlgAddProductKey" Visible="false" runat="server" />
<c2:Label ID="_plcPellaLorMailboxInfo" runat="server" />
<c2:Label ID="_plcMailboxInfoSeparator" runat="server" />
<c2:Label ID="_plcVIRUSfighterMailboxInfo" runat="server" />
<c4:ExImageButton ID="_btnUpdate" runat="server" />
<c3:LiteralControl ID="_lblBuyProductKey" runat="server" />
<c3:LiteralControl ID="_lblBuyProductKeyDescription" runat="server" />
</c4:Content>
</c4:ContentContainer>
