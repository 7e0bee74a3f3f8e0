<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.LatestNews" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c2" Namespace="System.Web.UI.HtmlControls" Assembly="System.Web" %>
<%@ Register TagPrefix="c3" Namespace="PellaLor.Common.Web.Controls.Data" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="c4" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<c4:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c4:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_lblSectionTitle" runat="server" />
<c1:LiteralControl ID="_lblProductTitleNews" runat="server" />
<c1:LiteralControl ID="_lblSectionDescription" runat="server" />
<c1:LiteralControl ID="_lblRssLink" runat="server" />
<c2:HtmlAnchor ID="_lnkRssFeed" runat="server" />
<c3:RepeaterLatestNews ID="_rptLatestNews" runat="server" />
<c4:Content ID="_filterContent" runat="server" />
<c1:LiteralControl ID="_litDisplay" runat="server" />
<c1:LiteralControl ID="_showAll" runat="server" />
<c1:LiteralControl ID="_litFilterByCategory" runat="server" />
<c1:LiteralControl ID="_sortOptions" runat="server" />
</c4:Content>
</c4:ContentContainer>
