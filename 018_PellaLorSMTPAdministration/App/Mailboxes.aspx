<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.Mailboxes" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="c2" Namespace="PellaLor.SMTP.Administration.Controls.ModalDialog" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c3" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c4" Namespace="PellaLor.SMTP.Administration.Controls.Data" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c5" Namespace="PellaLor.Common.Web.Controls.Data" Assembly="PellaLor.Common" %>
<c1:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c1:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:TabCtrl ID="_tabCtrl" runat="server" />
<c0:AutocompleteUsergroupSelector ID="_autocompleteUsergroupSelector" runat="server" />
<c2:ModalDialogConfigureMailbox ID="_dlgConfigureMailbox" Visible="false" runat="server" />
<c2:ModalDialogMailboxListAdvancedConfiguration ID="_dlgMailboxesAdvancedConfiguration" Visible="false" runat="server" />
<c1:ModalDialogImportFile ID="_dlgImport" Visible="false" runat="server" />
<c3:Control ID="_plcMailboxes" runat="server">
<c4:DataGridMailboxes ID="_dgMailboxes" runat="server" />
<c5:DataPager ID="_pagerMailboxes" runat="server" />
<c0:MailBoxSelectionBox ID="_msbPager" runat="server" />
<c3:LiteralControl ID="_lblStaticCheckAll" runat="server" />
<c3:LiteralControl ID="_lblStaticUncheckAll" runat="server" />
<c1:ExImageButton ID="_btnCreateNewMailboxButton" runat="server" />
<c1:ExImageButton ID="_btnLeftSave" runat="server" />
<c3:LiteralControl ID="_litCreateNewMailboxSelectUsergroupWarning" runat="server" />
<c1:ExImageButton ID="_btnRefresh" runat="server" />
<c1:ExImageButton ID="_btnMailboxesAdvancedConfiguration" runat="server" />
<c1:ExImageButton ID="_btnSave" runat="server" />
</c3:Control>
<c3:Control ID="_plcDomains" runat="server">
<c2:ModalDialogConfigureDomain ID="_dlgConfigureDomain" Visible="false" runat="server" />
<c4:DataGridDomains ID="_dgDomains" runat="server" />
<c5:DataPager ID="_pagerDomains" runat="server" />
<c1:ExImageButton ID="_btnCreateNewDomain" runat="server" />
<c3:LiteralControl ID="_litCreateNewDomainSelectUsergroupWarning" runat="server" />
<c1:ExImageButton ID="_btnSaveDomainChanges" runat="server" />
</c3:Control>
<c3:Control ID="_plcSearch" runat="server">
<c4:DataGridMailboxes ID="_dgMailboxesSearchResult" runat="server" />
<c5:DataPager ID="_pagerMailboxesSearchResult" runat="server" />
<c0:MailBoxSelectionBox ID="_msbSearchPager" runat="server" />
<c0:MailboxSearchControl ID="_ctrlSearchMailbox" runat="server" />
</c3:Control>
<c3:Control ID="_plcUsergroups" runat="server">
<c2:ModalDialogConfigureUsergroup ID="_dlgConfigureUsergroup" Visible="false" runat="server" />
<c2:ModalDialogDeleteUsergroup ID="_dlgDeleteUsergroup" Visible="false" runat="server" />
<c4:DataGridUsergroups ID="_dgUsergroups" runat="server" />
<c5:DataPager ID="_pagerUsergroups" runat="server" />
<c0:MailBoxSelectionBox ID="_msbUsergroupPager" runat="server" />
<c1:ExImageButton ID="_btnCreateNewUsergroup" runat="server" />
</c3:Control>
</c1:Content>
</c1:ContentContainer>
