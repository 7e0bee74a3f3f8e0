<%@ Page Language="C#" AutoEventWireup="false" Inherits="PellaLor.Enterprise.Administration.AdministrationDetails" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfw" Namespace="PellaLor.Enterprise.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfa" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Enterprise.Administration" %>
<%@ Register TagPrefix="sfc" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Common" %>
<sf:ContentContainer id="SFContainer" runat="server" MasterPageFile="~/PellaLorMaster.ascx">
  <sf:Content id="MasterContent" runat="server">
    <asp:Label id="_lblStaticWorkSpaceHeader" runat="server" />
    <asp:Label id="_lblStaticProductRegistration" runat="server" />
    <asp:Label id="_lblStaticInstallationPlatform" runat="server" />
    <sf:ExImageButton id="_btnEditRegistration" runat="server" />
    <asp:Label id="_lblStaticCompany" runat="server" />
    <asp:Label id="_lblPREGCompany" runat="server" />
    <asp:Label id="_lblStaticContact" runat="server" />
    <asp:Label id="_lblPREGContact" runat="server" />
    <asp:Label id="_lblStaticEmail" runat="server" />
    <asp:Label id="_lblPREGEmail" runat="server" />
    <asp:Label id="_lblStaticCustomerID" runat="server" />
    <asp:Label id="_lblPREGCustomerID" runat="server" />
    <asp:Label id="_lblStaticInstallationID" runat="server" />
    <asp:Label id="_lblPREGInstallationID" runat="server" />
    <asp:Label id="_lblRegistrationErrorMsg" runat="server" />
    <asp:Label id="_lblStaticPlatformName" runat="server" />
    <asp:Label id="_lblPLATName" runat="server" />
    <asp:Label id="_lblStaticPlatformVersion" runat="server" />
    <asp:Label id="_lblPLATVersion" runat="server" />
    <asp:Label id="_lblStaticMailServer" runat="server" />
    <asp:Label id="_lblPLATMailname" runat="server" />
    <asp:Label id="_lblStaticMailServerVersion" runat="server" />
    <asp:Label id="_lblPLATMailVersion" runat="server" />
    <asp:Label id="_lblStaticEngineDetails" runat="server" />
    <asp:Label id="_lblStaticEngineVersion" runat="server" />
    <asp:Label id="_lblENGVersion" runat="server" />
    <asp:Label id="_lblStaticCoreVersion" runat="server" />
    <asp:Label id="_lblENGCore" runat="server" />
    <asp:Label id="_lblStaticMailboxInterface" runat="server" />
    <asp:Label id="_lblENGMail" runat="server" />
    <asp:Label id="_lblStaticUserDirectoryInterface" runat="server" />
    <asp:Label id="_lblENGUser" runat="server" />
    <asp:Label id="_lblStaticVIRUSfighterVersion" runat="server" />
    <asp:Label id="_lblVIRUSversion" runat="server" />
    <asp:Label id="_lblStaticVIRUSfighterDefinitions" runat="server" />
    <asp:Label id="_lblVIRUSdefinitions" runat="server" />
    <asp:Label id="_lblStaticOWAToolbarVersion" runat="server" />
    <asp:Label id="_lblOWAToolbarVersion" runat="server" />
    <asp:Label id="_lblStaticPellaLorFilters" runat="server" />
    <sfw:ParsingContainer id="_placeCntFilters" runat="server" />
    <asp:Label id="_lblStaticExchangeIntegrationDetails" runat="server" />
    <sfw:ParsingContainer id="_placeCntExchangeIntegrationDetails" runat="server" />
    <asp:TextBox id="_txtPREGCompany" runat="server" />
    <asp:TextBox id="_txtPREGContact" runat="server" />
    <asp:TextBox id="_txtPREGEmail" runat="server" />
  </sf:Content>
</sf:ContentContainer>
