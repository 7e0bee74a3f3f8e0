<%@ Page Language="C#" AutoEventWireup="false" Inherits="PellaLor.Enterprise.Administration.AdministrationSecurity" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfw" Namespace="PellaLor.Enterprise.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="sfa" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Enterprise.Administration" %>
<%@ Register TagPrefix="sfc" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Common" %>
<sf:ContentContainer id="SFContainer" runat="server" MasterPageFile="~/PellaLorMaster.ascx">
  <sf:Content id="MasterContent" runat="server">
    <asp:Label id="_lblStaticPellaLorUserAccountPasswordInfo" runat="server" />
    <asp:Label id="_lblStaticPellaLorUserAccountDomain" runat="server" />
    <asp:Label id="_lblStaticPellaLorUserAccountInfo" runat="server" />
    <asp:Label id="_lblStaticPellaLorUserAccountSubject" runat="server" />
    <asp:Label id="_lblStaticEditConfigurationSubject" runat="server" />
    <asp:Label id="_lblStaticWorkSpaceHeader" runat="server" />
    <asp:Label id="_lblStaticUserGroups" runat="server" />
    <asp:Label id="_lblStaticGroupsAllowed" runat="server" />
    <sfw:SortableListBox id="_lstGroupListAll" runat="server" />
    <sfw:SortableListBox id="_lstGroupListChosen" runat="server" />
    <sf:ExImageButton id="_btnMoveAdd" runat="server" />
    <sf:ExImageButton id="_btnMoveRemove" runat="server" />
    <sf:ExImageButton id="_btnSaveChanges" runat="server" />
    <sf:ExImageButton id="_btnPellaLorUserAccountSave" runat="server" />
    <asp:Label id="_lblErrorMsg" runat="server" />
    <asp:TextBox id="_txtPellaLorUserAccountPassword" runat="server" />
    <asp:Label id="_lblStaticPellaLorUserAccountUsername" runat="server" />
    <asp:Label id="_lblStaticPellaLorUserAccountPassword" runat="server" />
    <asp:TextBox id="_txtPellaLorUserAccountUsername" runat="server" />
    <asp:DropDownList id="_ddlPellaLorUserAccountDomain" runat="server" />
    <asp:Label id="_lblStaticPellaLorUserAccountInformation" runat="server" />
    <sfa:TabCtrl id="_tabCtrl" runat="server" />
  </sf:Content>
</sf:ContentContainer>
