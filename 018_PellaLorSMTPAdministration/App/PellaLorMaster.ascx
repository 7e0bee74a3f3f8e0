<%@ Control Language="C#" Inherits="PellaLor.SMTP.Administration.PellaLorMaster" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfm" Namespace="PellaLor.Common.Web.Controls.Menu" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="ui" Namespace="System.Web.UI" Assembly="System.Web" %>
<html>
<head><title><ui:LiteralControl ID="_lblProductName" runat="server" /></title></head>
<body>
<sf:NoBugForm ID="Nobugform1" runat="server">
<sf:HeaderCtrl ID="_headerCtrl" runat="server" />
<div class="HeaderBackground"><ui:LiteralControl ID="_litLogo" runat="server" /><ui:LiteralControl ID="_lblVersion" runat="server" /> <ui:LiteralControl ID="_lblMasterUsername" runat="server" /><sf:LanguageHeaderCtrl ID="lngHdrCtrl" runat="server" /></div>
<sf:GuideManager ID="_guideManager" runat="server" />
<sfm:MenuCtrl ID="_menuCtrl" runat="server" />
<sf:ParsingContainer ID="_parseCntErr" runat="server" />
<sf:Region ID="MasterContent" runat="server" />
<sf:PopUpBoxManager ID="_popUpManager" runat="server" />
<div><ui:LiteralControl ID="_lblCopyrightPellaLor" runat="server" /></div>
</sf:NoBugForm>
</body>
</html>
