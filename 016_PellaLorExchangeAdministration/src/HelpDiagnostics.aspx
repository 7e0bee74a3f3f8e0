<%@ Page Language="C#" AutoEventWireup="false" CodeFile="HelpDiagnostics.aspx.cs" Inherits="PellaLor.Exchange.Administration.HelpDiagnostics" %>
<%@ OutputCache Location="None" %>
<%@ Register TagPrefix="sf" Namespace="PellaLor.Common.Web.Controls" Assembly="PellaLor.Common.Web" %>
<%@ Register TagPrefix="ea" Namespace="PellaLor.Enterprise.Administration.Controls" Assembly="PellaLor.Enterprise.Administration" %>
<%@ Register TagPrefix="eamd" Namespace="PellaLor.Enterprise.Administration.Controls.ModalDialog" Assembly="PellaLor.Enterprise.Administration" %>
<%@ Register TagPrefix="ui" Namespace="System.Web.UI" Assembly="System.Web" %>
<sf:ContentContainer ID="SFContainer" runat="server" MasterPageFile="~/PellaLorMaster.ascx"><sf:Content ID="MasterContent" runat="server">
		<table cellpadding="2" cellspacing="0" border="0" width="100%">
		    <tr>
		        <td colspan="2"><ea:ContentTitleControl ID="_ctrlContentTitle" runat="server" /></td>
		    </tr>
            <tr>
                <td><br/><sf:TabCtrl ID="_tabCtrl" runat="server" /></td>
                <td style="text-align:right;"><br /><ea:AutocompleteUsergroupSelector ID="_autocompleteUsergroupSelector" runat="server" /></td>
            </tr>
            <tr><td colspan="2" style="height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;"><img height="9" src="/img/tdot.gif" border="0" alt=""/></td></tr>
            <tr>
                <td colspan="2">
                    <ui:Control ID="_plcTestSpamMail" runat="server" Visible="false">
                        <ui:LiteralControl ID="_litTestSpamMailDescription" runat="server" /><br /><br />
                        <table cellpadding="0" cellspacing="4" style="border-width:0px;">
                            <tr>
                                <td style="vertical-align:top;"><ea:MailboxSearchControl ID="_ctrlTestSpamMailSearchMailbox" runat="server" IsCollapsible="false" /></td>
			                    <td><asp:TextBox ID="_txtTestSpamMailAddress" runat="server" Width="250px" MaxLength="200" Enabled="false" /></td>
			                    <td style="white-space:nowrap;">
			                        <sf:ExImageButton ID="_btnTestSpamMailChooseExistingUser" runat="server" ImageAlign="AbsBottom" />&nbsp;<sf:ExImageButton ID="_btnTestSpamMailSendTestSpam" runat="server" ImageAlign="AbsBottom" />
			                        <eamd:ModalDialogChooseMailbox ID="_dlgTestSpamMailChooseMailbox" runat="server" Visible="false" />
                                    <sf:ModalDialogMessageBox ID="_dlgSendTestSpamMessage" runat="server" Visible="false" />
			                    </td>
                            </tr>
                        </table>
                    </ui:Control><ui:Control ID="_plcExchangeDiagnostics" runat="server" Visible="false">
                        <sf:TabCtrl ID="_tabCtrlExchangeDiagnostics" runat="server" QueryStringIdentifyer="tabExDiagID" />
                        </td></tr><tr><td colspan="2" style="height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;"><img height="9" src="/img/tdot.gif" border="0" alt=""/></td></tr><tr><td colspan="2">
                        <ui:Control ID="_plcExchangeDiagnosticsVersionInfo" runat="server">
                                        <table cellpadding="2" cellspacing="0" style="border-width:0px;">
                                            <tr>
                                                <td colspan="2"><asp:Label ID="_lblPlatformTypeHeader" runat="server" CssClass="WorkSpaceSubjectTxt" EnableViewState="false" /></td>
                                            </tr>
                                            <tr>
                                                <td style="font-weight:bold;white-space:nowrap;vertical-align:top;"><ui:LiteralControl ID="_litExchangeServerTypeNameHeader" runat="server" />:</td>
                                                <td style="white-space:nowrap;vertical-align:top;"><ui:LiteralControl ID="_litExchangeServerTypeName" runat="server" /></td>
                                            </tr>
                                            <tr>
                                                <td style="font-weight:bold;white-space:nowrap;vertical-align:top;"><ui:LiteralControl ID="_litExchangeServerTypeVersionHeader" runat="server" />:</td>
                                                <td style="white-space:nowrap;vertical-align:top;"><ui:LiteralControl ID="_litExchangeServerTypeVersion" runat="server" /></td>
                                            </tr>
                                            <tr>
                                                <td style="font-weight:bold;white-space:nowrap;vertical-align:top;"><ui:LiteralControl ID="_litExchangeServerTypeReleaseDateHeader" runat="server" />:</td>
                                                <td style="white-space:nowrap;vertical-align:top;"><ui:LiteralControl ID="_litExchangeServerTypeReleaseDate" runat="server" /></td>
                                            </tr>
                                        </table>
                                        <br />
                                        <table cellpadding="2" cellspacing="0" style="border-width:0px;">
                                            <tr>
                                                <td><asp:Label ID="_lblRecommendedActionsHeader" runat="server" CssClass="WorkSpaceSubjectTxt" EnableViewState="false" />
                                                    <br /><br />
                                                    <ui:LiteralControl ID="_litRecommendedActions" runat="server" />                                                    
                                                    <sf:TogglePanelsCtrl ID="_pnlExchangeRecommendedActions" runat="server" />
                                                </td>
                                            </tr>
                                        </table>
                                        <br />
                                        <asp:Label ID="_lblExchangeReleaseHistory" runat="server" CssClass="WorkSpaceSubjectTxt" EnableViewState="false" /><br /><br />
                                        <table cellpadding="2" cellspacing="0" style="border-width:0px;">
                                            <tr><td valign="top"><sf:TabCtrl ID="_tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory" runat="server" QueryStringIdentifyer="tabExDiagHisID" /></td></tr>
                                            <tr>
                                                <td valign="top">
                                                    <ui:LiteralControl ID="_litExchangeVersionsSimple" runat="server" />
                                                    <sf:TogglePanelsCtrl ID="_pnlExchangeVersions" runat="server" />
                                                </td>
                                            </tr>
                                        </table>
                        </ui:Control>
                    </ui:Control><ui:Control ID="_plcWindowsUpdate" runat="server" Visible="false">
                        <asp:Label ID="_lblWindowsUpdate" runat="server" EnableViewState="false" /><br/><br/>
                        <sf:TogglePanelsCtrl ID="_ctrlWindowsUpdateEntries" runat="server" />
                        <ui:LiteralControl ID="_litWindowsUpdateNoEntries" runat="server" Visible="false" />
                    </ui:Control>
                </td>
			</tr>
		</table>
	</sf:Content></sf:ContentContainer>
