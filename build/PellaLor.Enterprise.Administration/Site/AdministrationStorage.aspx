<%@ Page Language="C#" AutoEventWireup="false" Inherits="PellaLor.Enterprise.Administration.AdministrationStorage" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfw" Namespace="PellaLor.Enterprise.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfa" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Enterprise.Administration" %>
<%@ Register TagPrefix="sfc" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Common" %>
<sf:ContentContainer id="SFContainer" runat="server" MasterPageFile="~/PellaLorMaster.ascx">
  <sf:Content id="MasterContent" runat="server">
    <asp:Label id="_lblStaticDataStorage" runat="server" />
    <asp:Label id="_lblStaticDataStorageInfo" runat="server" />
    <asp:PlaceHolder id="_placeHolderDataStorage" runat="server" />
    <asp:PlaceHolder id="_placeHolderConfigure" runat="server" />
    <sf:ExImageButton id="_btnSaveStorage" runat="server" />
    <asp:Label id="_lblStaticWorkSpaceHeader" runat="server" />
    <asp:PlaceHolder id="_editControl" runat="server" />
    <sfa:TabCtrl id="_tabCtrl" runat="server" />
  </sf:Content>
</sf:ContentContainer>
