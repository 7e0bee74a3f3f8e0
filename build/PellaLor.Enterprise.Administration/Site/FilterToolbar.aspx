<%@ Page Language="C#" AutoEventWireup="false" Inherits="PellaLor.Enterprise.Administration.FilterToolbar" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfw" Namespace="PellaLor.Enterprise.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfa" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Enterprise.Administration" %>
<%@ Register TagPrefix="sfc" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Common" %>
<sf:ContentContainer id="SFContainer" runat="server" MasterPageFile="~/PellaLorMaster.ascx">
  <sf:Content id="MasterContent" runat="server">
    <asp:Label id="_lblStaticWorkspaceHeader" runat="server" />
    <asp:Label id="_lblStaticSEMToolbarHeader" runat="server" />
    <asp:Label id="_lblStaticOWAToolbarHeader" runat="server" />
    <asp:Label id="_lblStaticSEMToolBarInfo" runat="server" />
    <asp:Label id="_lblStaticSEMToolBarDownload" runat="server" />
    <sf:ExImageButton id="_btnDownloadToolbar" runat="server" />
    <asp:Label id="_lblStaticOWAToolBarInfo" runat="server" />
    <asp:Label id="_lblStaticOWAToolbarDownload" runat="server" />
    <sf:ExImageButton id="_btnInstallOWAToolbar" runat="server" />
    <asp:Label id="_lblStaticSEMToolbarConfigHeader" runat="server" />
    <asp:Label id="_lblStaticSEMToolbarConfigInfo" runat="server" />
    <asp:Label id="_lblStaticSEMToolbarLogo" runat="server" />
    <sfc:DialogUploadFileBox id="_dlgUploadBox" runat="server" HandlerNameValue="DialogUploadFilePage" OnDialogClosed="DialogUploadFileBox_DialogClosed" />
    <sfw:DialogOpenButton id="_btnSEMToolbarUpload" runat="server" DialogToOpen="_dlgUploadBox" />
    <sf:ExImageButton id="_btnSEMToolbarRevertToDefault" runat="server" />
    <sf:ExImageButton id="_btnSEMToolbarSaveSettings" runat="server" />
    <asp:Label id="_lblStaticSEMToolbarUrl" runat="server" />
    <asp:TextBox id="_txtSEMToolbarLogoUrl" runat="server" />
    <asp:Label id="_lblStaticSEMToolbarMessage" runat="server" />
    <asp:TextBox id="_txtSEMToolbarMessage" runat="server" />
    <asp:Label id="_lblStaticSEMToolbarMessageUrl" runat="server" />
    <asp:TextBox id="_txtSEMToolbarMessageUrl" runat="server" />
    <img id="_imgSEMToolbarImage" runat="server" />
    <sfa:SolutionSelector id="_solutionSelector" runat="server" />
    <sf:ExImageButton id="_btnRemoveOWAToolbar" runat="server" />
    <asp:PlaceHolder id="_placeSelectSolution" runat="server" />
    <asp:PlaceHolder id="_placeToolbarConfiguration" runat="server" />
  </sf:Content>
</sf:ContentContainer>
