<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.Frontpage" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c2" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<c2:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c2:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:LiteralControl ID="_lblSolutionDescription" runat="server" />
<c1:LiteralControl ID="_lblRegisteredTo" runat="server" />
<c1:LiteralControl ID="_lblProductCase" runat="server" />
<c2:ExImageButton ID="_btnStatistics" runat="server" />
<c1:LiteralControl ID="_lblVisitPellaLor" runat="server" />
<c1:LiteralControl ID="_lblMicrosoftGoldPartner" runat="server" />
</c2:Content>
</c2:ContentContainer>
