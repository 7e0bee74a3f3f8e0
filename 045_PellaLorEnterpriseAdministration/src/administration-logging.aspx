<%@ Page Language="c#" MasterPageFile="~/master/PellaLor_Enterprise_MP.Master" AutoEventWireup="false"
    CodeBehind="administration-logging.aspx.cs" Inherits="PellaLor.Enterprise.Administration.AdministrationLogging" %>

<asp:Content ID="ContentControl" runat="server" ContentPlaceHolderID="FormPlaceHolder">
        <div class="MasterContentArea">
            <div class="BackgroundBorderDefault">

                    <div class="WorkSpaceAreaPageHeader">
                        <asp:Label ID="_lblStaticWorkSpaceHeader" runat="server" CssClass="StaticText"></asp:Label>
                    </div>
                    <asp:Panel runat="server">
                        <table cellspacing="0" width="100%" border="0">
                            <tr>
                                <td width="10">
                                    &nbsp;
                                </td>
                                <td>
                                    <hr class="TabPageSeperator" />
                                    <asp:Label ID="_lblStaticActivityLoggingSettings" runat="server" CssClass="PageSectionHeader"></asp:Label>
                                    &nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <asp:CheckBox ID="_chkActivityLogEnabled" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <br>
                                    <asp:Label ID="_lblStaticLogActivities" runat="server" CssClass="StaticText"></asp:Label>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkSystemStartup" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkSystemShutDown" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkActivityLogProcessed" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkActivityLogBlocked" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkActivityLogIgnored" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkActivityRescanStarted" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkActivityLogRescanEnded" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkActivityLogNotifications" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <asp:CheckBox ID="_chkActivityDelete" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <br>
                                    <asp:Panel runat="server">
                                        <div class="PageControlArea">
                                            <table cellspacing="0" width="100%" border="0">
                                                <tr>
                                                    <td valign="top" width="10px">
                                                        <sf:ExImageButton ID="_btnSaveActivityLog" runat="server" ImageUrl="../Res/SF.GIF" OffsetY="253"
                                                            Width="11px" Height="11px" EnableViewState="false"></sf:ExImageButton>
                                                    </td>
                                                    <td style="padding-left: 6px">
                                                        <asp:HyperLink CssClass="StyleButton" ID="_btnSaveActivityLogOld" runat="server"></asp:HyperLink>
                                                    </td>
                                                </tr>
                                            </table>
                                        </div>
                                    </asp:Panel>
                            </tr>
                            <tr>
                                <td width="10">
                                    &nbsp;
                                </td>
                                <td>
                                    <hr class="TabPageSeperator" />
                                    <asp:Label ID="_lblStaticErrorLogging" runat="server" CssClass="PageSectionHeader"></asp:Label>
                                    &nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <asp:CheckBox ID="_chkErrorLogEnabled" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <br>
                                    <asp:Label ID="_lblStaticErrorActivities" runat="server" CssClass="StaticText"></asp:Label><br>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkErrorLogWeb" runat="server"></asp:CheckBox>
                                    <br>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkErrorLogFile" runat="server"></asp:CheckBox>
                                    <br>
                                    &nbsp; &nbsp;
                                    <asp:CheckBox ID="_chkErrorLogEvent" runat="server"></asp:CheckBox>
                                    <br>
                                    <br>
                                    <asp:CheckBox ID="_chkErrorDelete" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <br>
                                    <asp:Panel runat="server">
                                        <div class="PageControlArea">
                                            <table cellspacing="0" width="100%" border="0">
                                                <tr>
                                                    <td valign="top" width="10px">
                                                        <sf:ExImageButton ID="_btnSaveErrorLog" runat="server" ImageUrl="../Res/SF.GIF" OffsetY="253"
                                                            Width="11px" Height="11px" EnableViewState="false"></sf:ExImageButton>
                                                    </td>
                                                    <td style="padding-left: 6px">
                                                        <asp:HyperLink CssClass="StyleButton" ID="_btnSaveErrorLogOld" runat="server"></asp:HyperLink>
                                                    </td>
                                                </tr>
                                            </table>
                                        </div>
                                    </asp:Panel>
                            </tr>
                            <tr>
                                <td width="10">
                                    &nbsp;
                                </td>
                                <td>
                                    <hr class="TabPageSeperator" />
                                    <asp:Label ID="_lblStaticViewLogs" runat="server" CssClass="PageSectionHeader"></asp:Label>
                                    &nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <table width="100%" cellspacing="0" border="0">
                                        <tr>
                                            <td nowrap width="10">
                                                &nbsp;
                                            </td>
                                            <td>
                                                <span class="StaticText">
                                                    <asp:Label ID="_lblStaticViewActivityLog" runat="server" CssClass="StaticText"></asp:Label>
                                                    <br>
                                                    &nbsp;
                                                    <asp:DropDownList ID="_ddlActivityLogDate" runat="server" CssClass="StyleSmallDropDownList">
                                                    </asp:DropDownList>
                                                </span>
                                            </td>
                                            <td valign="top" nowrap>
                                                <asp:Panel runat="server">
                                                    <div class="PageControlArea">
                                                        <table cellspacing="0" width="100%" border="0">
                                                            <tr>
                                                                <td valign="top" width="10px">
                                                                    <sf:ExImageButton ID="_btnViewActivityLog" runat="server" ImageUrl="../Res/SF.GIF" OffsetX="42"
                                                                        OffsetY="253" Width="11px" Height="11px" EnableViewState="false"></sf:ExImageButton>
                                                                </td>
                                                                <td style="padding-left: 6px">
                                                                    <asp:HyperLink CssClass="StyleButton" ID="_btnViewActivityLogOld" runat="server"></asp:HyperLink>
                                                                </td>
                                                            </tr>
                                                        </table>
                                                    </div>
                                                </asp:Panel>
                                            </tr>
                                        </tr>
                                        <tr>
                                            <td>
                                                &nbsp;
                                            </td>
                                            <td>
                                                <asp:Label ID="_lblStaticViewActivityLogInfo" runat="server" CssClass="InfoText"></asp:Label>
                                            </td>
                                        </tr>
                                        <tr>
                                            <td>
                                                &nbsp;
                                            </td>
                                            <td>
                                                &nbsp;
                                            </td>
                                        </tr>
                                        <tr>
                                            <td nowrap>
                                                &nbsp;
                                            </td>
                                            <td>
                                                <asp:Label ID="_lblStaticViewErrorLog" runat="server" CssClass="StaticText"></asp:Label>
                                                <br>
                                                &nbsp;
                                                <asp:DropDownList ID="_ddlErrorLogDate" runat="server" CssClass="StyleSmallDropDownList">
                                                </asp:DropDownList>
                                            </td>
                                            <td valign="top" nowrap>
                                                <asp:Panel runat="server">
                                                    <div class="PageControlArea">
                                                        <table cellspacing="0" width="100%" border="0">
                                                            <tr>
                                                                <td valign="top" width="10px">
                                                                    <sf:ExImageButton ID="_btnViewErrorLog" runat="server" ImageUrl="../Res/SF.GIF" OffsetX="42"
                                                                        OffsetY="253" Width="11px" Height="11px" EnableViewState="false"></sf:ExImageButton>
                                                                </td>
                                                                <td style="padding-left: 6px">
                                                                    <asp:HyperLink CssClass="StyleButton" ID="_btnViewErrorLogOld" runat="server"></asp:HyperLink>
                                                                </td>
                                                            </tr>
                                                        </table>
                                                    </div>
                                                </asp:Panel>
                                            </tr>
                                        </tr>
                                        <tr>
                                            <td>
                                                &nbsp;
                                            </td>
                                            <td>
                                                <asp:Label ID="_lblStaticViewErrorLogInfo" runat="server" CssClass="InfoText"></asp:Label>
                                            </td>
                                        </tr>
                                        <tr>
                                            <td colspan="3">
                                                &nbsp;
                                            </td>
                                        </tr>
                                        <tr>
                                            <td nowrap>
                                                &nbsp;
                                            </td>
                                            <td>
                                                <asp:Label ID="_lblStaticViewCoreLog" runat="server" CssClass="StaticText"></asp:Label>
                                                <br>
                                                &nbsp;
                                                <asp:DropDownList ID="_ddlCoreLogDate" runat="server" CssClass="StyleSmallDropDownList">
                                                </asp:DropDownList>
                                            </td>
                                            <td valign="top" nowrap>
                                                <asp:Panel runat="server">
                                                    <div class="PageControlArea">
                                                        <table cellspacing="0" width="100%" border="0">
                                                            <tr>
                                                                <td valign="top" width="10px">
                                                                    <sf:ExImageButton ID="_btnViewCoreLog" runat="server" ImageUrl="../Res/SF.GIF" OffsetX="42"
                                                                        OffsetY="253" Width="11px" Height="11px" EnableViewState="false"></sf:ExImageButton>
                                                                </td>
                                                                <td style="padding-left: 6px">
                                                                    <asp:HyperLink CssClass="StyleButton" ID="_btnViewCoreLogOld" runat="server"></asp:HyperLink>
                                                                </td>
                                                            </tr>
                                                        </table>
                                                    </div>
                                                </asp:Panel>
                                            </tr>
                                        </tr>
                                        <tr>
                                            <td>
                                                &nbsp;
                                            </td>
                                            <td>
                                                <asp:Label ID="_lblStaticViewCoreLogInfo" runat="server" CssClass="InfoText"></asp:Label>
                                            </td>
                                        </tr>
                                    </table>
                                </td>
                            </tr>
                            <tr>
                                <td width="10">
                                    &nbsp;
                                </td>
                                <td>
                                    <hr class="TabPageSeperator" />
                                    <asp:Label ID="_lblStaticDebugSettings" runat="server" CssClass="PageSectionHeader"></asp:Label>
                                    &nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <asp:CheckBox ID="_chkCoreLogEnabled" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <br>
                                    <asp:CheckBox ID="_chkCoreDelete" runat="server"></asp:CheckBox>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <br>
                                    <asp:Panel runat="server">
                                        <div class="PageControlArea">
                                            <table cellspacing="0" width="100%" border="0">
                                                <tr>
                                                    <td valign="top" width="10px">
                                                        <sf:ExImageButton ID="_btnSaveCoreLogSettings" runat="server" ImageUrl="../Res/SF.GIF" OffsetY="253"
                                                            Width="11px" Height="11px" EnableViewState="false"></sf:ExImageButton>
                                                    </td>
                                                    <td style="padding-left: 6px">
                                                        <asp:HyperLink CssClass="StyleButton" ID="_btnSaveCoreLogSettingsOld" runat="server"></asp:HyperLink>
                                                    </td>
                                                </tr>
                                            </table>
                                        </div>
                                    </asp:Panel>
                            </tr>
                            <tr>
                                <td width="10">
                                    &nbsp;
                                </td>
                                <td>
                                    <hr class="TabPageSeperator" />
                                    <asp:Label ID="_lblStaticErrorLevel" runat="server" CssClass="StaticText"></asp:Label>
                                    &nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <asp:RadioButton GroupName="ErrorLevel" ID="_rdbErrorLevelAny" runat="server"></asp:RadioButton>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <asp:RadioButton GroupName="ErrorLevel" ID="_rdbErrorLevelVerbose" runat="server">
                                    </asp:RadioButton>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <asp:RadioButton GroupName="ErrorLevel" ID="_rdbErrorLevelMedium" runat="server">
                                    </asp:RadioButton>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td>
                                    <asp:RadioButton GroupName="ErrorLevel" ID="_rdbErrorLevelImportant" runat="server">
                                    </asp:RadioButton>
                                </td>
                            </tr>
                            <tr>
                                <td>
                                </td>
                                <td height="30px">
                                    &nbsp;
                                </td>
                            </tr>
                        </table>
                    </asp:Panel>
            </div>
        </div>
    <admin:DialogViewLog ID="_dlgViewLog" runat="server"></admin:DialogViewLog>
</asp:Content>
