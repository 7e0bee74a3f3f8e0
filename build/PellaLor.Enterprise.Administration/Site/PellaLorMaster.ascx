<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfa" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Enterprise.Administration" %>
<html>
<head><title>PellaLor Enterprise</title></head>
<body>
<sf:NoBugForm id="Nobugform1" runat="server">
  <sfa:XPMenuPanel id="_xpMenuPanel" runat="server">
    <sfa:MenuLinkCtrl runat="server" NavigateUrl="AdministrationDetails.aspx" Url="AdministrationDetails.aspx">Details</sfa:MenuLinkCtrl>
    <sfa:MenuLinkCtrl runat="server" NavigateUrl="AdministrationSecurity.aspx" Url="AdministrationSecurity.aspx">Security</sfa:MenuLinkCtrl>
    <sfa:MenuLinkCtrl runat="server" NavigateUrl="AdministrationStorage.aspx" Url="AdministrationStorage.aspx">Storage</sfa:MenuLinkCtrl>
    <sfa:MenuLinkCtrl runat="server" NavigateUrl="administration-logging.aspx" Url="administration-logging.aspx">Logging</sfa:MenuLinkCtrl>
    <sfa:MenuLinkCtrl runat="server" NavigateUrl="FilterToolbar.aspx" Url="FilterToolbar.aspx">Toolbar</sfa:MenuLinkCtrl>
  </sfa:XPMenuPanel>
  <asp:Label id="_lblMasterUsername" runat="server" />
  <asp:Label id="_lblHelp" runat="server" />
  <sf:Region id="MasterContent" runat="server" />
</sf:NoBugForm>
</body>
</html>
