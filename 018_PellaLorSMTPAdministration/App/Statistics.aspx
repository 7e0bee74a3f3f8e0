<%@ Page Language="C#" Inherits="PellaLor.SMTP.Administration.Statistics" %>
<%@ Register TagPrefix="c0" Namespace="PellaLor.SMTP.Administration.Controls" Assembly="PellaLorSMTPAdmin" %>
<%@ Register TagPrefix="c1" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common" %>
<%@ Register TagPrefix="c2" Namespace="PellaLor.SMTP.Web.Controls" Assembly="SYNENOR" %>
<%@ Register TagPrefix="c3" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="c4" Namespace="PellaLor.SMTP.Administration.Controls.Data" Assembly="PellaLorSMTPAdmin" %>
<c1:ContentContainer ID="SFContainer" MasterPageFile="~/PellaLorMaster.ascx" runat="server">
<c1:Content ID="MasterContent" runat="server">
<c0:ContentTitleControl ID="_ctrlContentTitle" runat="server" />
<c1:TabCtrl ID="_tabCtrl" runat="server" />
<c0:AutocompleteUsergroupSelector ID="_autocompleteUsergroupSelector" runat="server" />
<c2:TableDivider ID="_tblDiv" runat="server" />
<c3:Control ID="_plcCustomPeriod" runat="server" />
<c3:LiteralControl ID="_lblCustomPeriodDescription" runat="server" />
<c3:LiteralControl ID="_lblCustomPeriodFromDate" runat="server" />
<c1:DatePicker ID="_datePickerCustomPeriodFromDate" runat="server" />
<c3:LiteralControl ID="_lblCustomPeriodToDate" runat="server" />
<c1:DatePicker ID="_datePickerCustomPeriodToDate" runat="server" />
<c1:ExImageButton ID="_btnCustomPeriodBuildStatistics" runat="server" />
<c3:Control ID="_plcMailboxes" runat="server" />
<c3:LiteralControl ID="_lblMailboxDescription" runat="server" />
<c3:LiteralControl ID="_lblMailboxFromDate" runat="server" />
<c1:DatePicker ID="_datePickerMailboxFromDate" runat="server" />
<c3:LiteralControl ID="_lblMailboxToDate" runat="server" />
<c1:DatePicker ID="_datePickerMailboxToDate" runat="server" />
<c1:ExImageButton ID="_btnMailboxBuildStatistics" runat="server" />
<c4:DataGridMailboxesStatistics ID="_dgMailboxes" runat="server" />
<c1:ExImageButton ID="_btnToggleShowType" runat="server" />
<c0:MailboxSearchControl ID="_ctrlSearchMailbox" runat="server" />
<c0:StatisticsPlaceHolder ID="_ctrlStatistics" runat="server" />
</c1:Content>
</c1:ContentContainer>
