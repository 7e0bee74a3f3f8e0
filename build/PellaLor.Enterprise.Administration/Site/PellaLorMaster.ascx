<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfa" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Enterprise.Administration" %>
<%@ Register TagPrefix="sfc" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfw" Namespace="PellaLor.Enterprise.Web.Controls" Assembly="PellaLor.Common" %>
<html>
<head><title>PellaLor Enterprise</title></head>
<body>
<sf:NoBugForm id="Nobugform1" runat="server">
  <sfa:XPMenuPanel id="_xpMenuPanel" runat="server">
    <sfc:MenuLinkCtrl runat="server" NavigateUrl="AdministrationDetails.aspx" Url="AdministrationDetails.aspx">Details</sfc:MenuLinkCtrl>
    <sfc:MenuLinkCtrl runat="server" NavigateUrl="AdministrationSecurity.aspx" Url="AdministrationSecurity.aspx">Security</sfc:MenuLinkCtrl>
    <sfc:MenuLinkCtrl runat="server" NavigateUrl="AdministrationStorage.aspx" Url="AdministrationStorage.aspx">Storage</sfc:MenuLinkCtrl>
    <sfc:MenuLinkCtrl runat="server" NavigateUrl="administration-logging.aspx" Url="administration-logging.aspx">Logging</sfc:MenuLinkCtrl>
    <sfc:MenuLinkCtrl runat="server" NavigateUrl="FilterToolbar.aspx" Url="FilterToolbar.aspx">Toolbar</sfc:MenuLinkCtrl>
  </sfa:XPMenuPanel>
  <asp:Label id="_lblMasterUsername" runat="server" />
  <asp:Label id="_lblHelp" runat="server" />
  <sfw:ParsingContainer id="_parseCntErr" runat="server" />
  <sf:Region id="MasterContent" runat="server" />
</sf:NoBugForm>
</body>
</html>
