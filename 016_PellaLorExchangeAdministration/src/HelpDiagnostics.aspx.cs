/*
 * Runs the help and diagnostics page: every request sets localized column headers and resets
 * control visibility and client-script hooks, while only the first, non-postback load builds the
 * outer three-tab strip, wires the test spam mailbox pickers, builds the inner diagnostics tabs
 * and fills the version information. Version information comes from resolving the transport
 * executable path, reading its file version, and walking the platform GUIDs from the page data
 * until one platform's transport version matches, filling literals and two collapsible panels. The
 * send button builds a test-mail configuration from the address box, sends it, and reports success
 * or the exception message in a dialog.
 */
namespace PellaLor.Exchange.Administration {
	using System;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Collections;
	using System.Diagnostics;

	using PellaLor.Common.Web.Controls;
	using PellaLor.Common.Web.Controls.Common;
	using PellaLor.Common.Web.Controls.UploadCtrl;
	using PellaLor.Common.Web.Utilities;
	using PellaLor.Exchange.Administration.Utilities;
	using PellaLor.Exchange.Administration.Controls;
	using PellaLor.Exchange.Administration.Controls.ModalDialog;
	using PellaLor.Exchange.Administration.Exchange;
	using PellaLor.Exchange.Administration.Exchange.WindowsEventLog;
	using SSA = PellaLor.Exchange.Administration;

	public partial class HelpDiagnostics : BasePage {

		#region Declaration

		/// <summary>
		/// Filled from the platform-types table by InitializeVersionInfo and passed as an array to
		/// the release-history formatter; it is cleared before each fill so a repeated call does
		/// not duplicate GUIDs. It is a plain field, so on postbacks it stays empty because
		/// InitializeVersionInfo runs only on the first load.
		/// </summary>
		private ArrayList platformTypeGUIDList = new ArrayList();

		#endregion Declaration

		#region Event Handlers (Initialization)

		protected void Page_Load(object sender, EventArgs e) {
			// Header literals are overwritten only when the current language differs from the
			// default; otherwise the markup's own header text is kept.
			if(MasterContent.CurrentLanguage != MasterContent.DefaultLanguage) {
				this._litExchangeServerTypeNameHeader.Text = MasterContent.ResourceManager.GetString("ServerPlatform");
				this._litExchangeServerTypeVersionHeader.Text = MasterContent.ResourceManager.GetString("Version");
				this._litExchangeServerTypeReleaseDateHeader.Text = MasterContent.ResourceManager.GetString("ReleaseDate");
			}
			// Runs on every request, postbacks included, so hidden dialogs and client onclick
			// attributes are set again each time; the tab and version setup below runs only on the
			// first load.
			InitializeControls();
			if (!IsPostBack) {
				InitializeTabControl();
				InitializeTestSpamCtrlPlcTestSpamMail();
				InitializeTabCtrlExchangeDiagnostics();
			}
		}

		/// <summary>
		/// Each tab takes an existing placeholder into its Controls at index 0, so that
		/// placeholder's content renders inside the tab; the list order fixes the tab order:
		/// diagnostics, test spam mail, Windows Update.
		/// </summary>
		private void InitializeTabControl() {
			ArrayList tabArrayList = new ArrayList();
			ExTab exTab = new ExTab();
			exTab .TabHeaderText = "Exchange diagnostics";
			exTab.TabHeaderImage = "/img/icons/file_folder_png-164x154.gif";
			exTab.OnClientClick = "return onTabExDiagClick();";
			exTab.Controls.AddAt(0, _plcExchangeDiagnostics);
			tabArrayList.Add(exTab);
			ExTab exTab2 = new ExTab();
			exTab2.TabHeaderText = "Test Spam Mail";
			exTab2.TabHeaderImage = "/img/icons/document_empty-48x48.png";
			exTab2.OnClientClick = "return onTestSpamMailClick();";
			exTab2.Controls.AddAt(0, _plcTestSpamMail);
			tabArrayList.Add(exTab2);
			ExTab exTab3 = new ExTab();
			exTab3.TabHeaderText = "Windows Update";
			exTab3.TabHeaderImage = "/img/icons/smallbox-101x111.gif";
			exTab3.OnClientClick = "return onWindowsUpdateClick();";
			exTab3.Controls.AddAt(0, _plcWindowsUpdate);
			tabArrayList.Add(exTab3);
			this._tabCtrl.ExTabs = tabArrayList;
		}

		#endregion Event Handlers (Initialization)
		#region Event Handlers (Buttons)

		/// <summary>
		/// The dialog text is assigned and the dialog shown after the try/catch, so it appears on
		/// success and on failure alike; e.g. a successful send to address X shows " successfuly
		/// sent to X", while any exception shows its Message after being logged.
		/// </summary>
		protected void BtnSendTestSpamBtnClicked(object sender, ImageClickEventArgs e) {
			string strMsg = "";
			try {
				SendTestMailConfigurationData sendTestMailConfigurationData = new SendTestMailConfigurationData();
				sendTestMailConfigurationData.SpamMailRecepientAddress = this._txtTestSpamMailAddress.Text;
				// Any exception thrown while sending skips the success text, leaving strMsg to be
				// set by the matching catch below.
				SendTestMail.SendSpam(sendTestMailConfigurationData);
				strMsg = " successfuly sent to " + this._txtTestSpamMailAddress.Text;
			} catch(SendTestMailConfigurationDataException ex1) {
				LogUtil.LogProblemToEventLogger("Help and Diagnostics", "Send Test Mail", "Exception occured while sending test mail.", ex1);
				strMsg = ex1.Message;
				this._dlgSendTestSpamMessage .MessageNoWhiteSpace = strMsg;
			} catch (Exception ex2) {
				LogUtil.LogProblemToEventLogger("Help and Diagnostics", "Send Test Mail", "Exception occured while sending test mail.", ex2);
				strMsg = ex2.Message;
			}
			this._dlgSendTestSpamMessage.MessageNoWhiteSpace = strMsg;
			_dlgSendTestSpamMessage.Show();
		}

		#endregion Event Handlers (Buttons)
		#region Private Event Handlers

		private void InitializeTestSpamCtrlPlcTestSpamMail() {
			// The search control calls this client function by name, so renaming the script
			// requires changing this string.
			this._ctrlTestSpamMailSearchMailbox.OnMailboxSearchControlClientScriptToInvoke = "SMControlTestMailboxClicked";
			this._ctrlTestSpamMailSearchMailbox.Visible = true;
			// Initialize the choose existing mail dialog
			this._dlgTestSpamMailChooseMailbox.OnMailboxSearchControlClientScriptToInvoke = "onTestSpamMailChooseExistingUserMailboxClicked";
			// Double click and choose will be the same...
			this._dlgTestSpamMailChooseMailbox.OnChooseClientNameButtonScriptToInvoke = "onTestSpamMailChooseExistingUserMailboxClicked";
		}

		/// <summary>
		/// The inner tabs have no client click scripts; Version Info wraps the version placeholder
		/// and Release History wraps the versions panel, which InitializeVersionInfo then
		/// configures.
		/// </summary>
		private void InitializeTabCtrlExchangeDiagnostics() {
			ArrayList tabArrayList = new ArrayList();
			ExTab exTab = new ExTab();
			exTab.TabHeaderText = "Version Info";
			exTab .TabHeaderImage = "/img/icons/kexi_protect.png";
			exTab.Controls.AddAt(0, this._plcExchangeDiagnosticsVersionInfo);
			tabArrayList.Add(exTab);
			ExTab exTab2 = new ExTab();
			exTab2.TabHeaderText = "Release History";
			exTab2 .TabHeaderImage = " /img/icons/kmenuedit-200x200.gif";
			exTab2.Controls.AddAt(0, this._pnlExchangeVersions);
			tabArrayList.Add(exTab2);
			this._tabCtrlExchangeDiagnostics.ExTabs = tabArrayList;
			InitializeVersionInfo();
		}

		/// <summary>
		/// If no transport path is found, nothing is filled and the literals keep their markup
		/// values; any exception is logged with the client host address prefixed and leaves the
		/// controls as far as they were filled.
		/// </summary>
		private void InitializeVersionInfo() {
			string exeFile = null;
			try {
				// Get the Transport executable file
				exeFile = GetTransportExecutableFile();
				if(exeFile != null) {
					// Get the platform GUIDs
					platformTypeGUIDList.Clear();
					// Each row is cast to ArrayList by the foreach, so a row of another type
					// throws and ends up in the catch below; a GUID cell that is not a string is
					// stored as null.
					foreach(ArrayList row in this.Data.DataTablePlatformTypes.Rows) {
						platformTypeGUIDList.Add( row[this.IndexPlatformTypeAndReleaseHistory.GUID] as string);
					}
					// The four file version parts are combined into a Version below, e.g. file
					// version parts 15, 1, 2507, 6 become Version 15.1.2507.6 for the transport
					// match.
					FileVersionInfo fileVersionInfo = Util.GetFileVersionInfo(exeFile);
					IEnumerator platformTypeGUIDListEnum = platformTypeGUIDList.GetEnumerator();
					string guid;
					// Every GUID with a valid row index writes to the same literals and panels; the
					// loop stops at the first platform whose transport version matches.
					while(platformTypeGUIDListEnum.MoveNext()) {
						guid = platformTypeGUIDListEnum.Current as string;
						int platformRowIndex = this.Data.GetPlatformIndexBasedOnGUID(guid);
						// GUIDs with no row index (-1) are skipped without touching the display.
						if(platformRowIndex != -1) {
							if(Util.CheckForOfficialProductMatchByTransportVersion((new Version(fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart)), this.Data.DataTablePlatformTypes.Rows[platformRowIndex] as ArrayList, this.IndexPlatformTypeAndReleaseHistory)) {
								this._litExchangeServerTypeName.Text = this.Data.GetPlatformNameBasedOnGUID(guid);
								this._litExchangeServerTypeVersion.Text = this.Data.GetPlatformVersionNameBasedOnGUID(guid);
								this._litExchangeServerTypeReleaseDate.Text = this.Data.GetPlatformReleaseDateBasedOnGUID(guid);
								this._litRecommendedActions.Text = this.Data.GetRecommendedActionForLatestBuildBasedOnGUID(guid);
								this._pnlExchangeRecommendedActions.CollapseElementID = "trExchangeSummaryPanel";
								this._pnlExchangeRecommendedActions.DeskPageParameterName = "Help_Tools_Diagnostics_Versions_Recomendation_Actions_Panel";
								this._pnlExchangeRecommendedActions.PanelBodyControl = this._litRecommendedActions;
								this._pnlExchangeRecommendedActions.DefaultCollapsed = false;
								this._pnlExchangeRecommendedActions.PanelHeaderText = "Recommended actions";
								// The release history text is built from the current GUID together
								// with the whole GUID list, not only the matching platform.
								_litExchangeVersionsSimple.Text = Util.GetVersionInfoFormattedString(guid, IndexPlatformTypeAndReleaseHistory, platformTypeGUIDList.ToArray());
								this._pnlExchangeVersions.CollapseElementID = "trExchangeSummaryPanel";
								this._pnlExchangeVersions.DeskPageParameterName = "Help_Tools_Diagnostics_Versions_Release_Panel";
								this._pnlExchangeVersions.PanelBodyControl = this._litExchangeVersionsSimple;
								this._pnlExchangeVersions.DefaultCollapsed = false;
								this._pnlExchangeVersions.PanelHeaderText = "Exchange release history"; 
								break;
							} else {
								// Non-matching platforms still fill every field, so if no platform
								// matches, the display shows the last GUID that had a valid row
								// index.
								this._litExchangeServerTypeName.Text = this.Data.GetPlatformNameBasedOnGUID(guid);
								this._litExchangeServerTypeVersion.Text = this.Data.GetPlatformVersionNameBasedOnGUID(guid);
								this._litExchangeServerTypeReleaseDate.Text = this.Data.GetPlatformReleaseDateBasedOnGUID(guid);
								this._litRecommendedActions.Text = this.Data.GetRecommendedActionForLatestBuildBasedOnGUID(guid);
								this._pnlExchangeRecommendedActions.CollapseElementID = "trExchangeSummaryPanel";
								this._pnlExchangeRecommendedActions.DeskPageParameterName = "Help_Tools_Diagnostics_Versions_Recomendation_Actions_Panel";
								this._pnlExchangeRecommendedActions.PanelBodyControl = this._litRecommendedActions;
								this._pnlExchangeRecommendedActions.DefaultCollapsed = false;
								this._pnlExchangeRecommendedActions.PanelHeaderText = "Recommended actions";
								_litExchangeVersionsSimple.Text = Util.GetVersionInfoFormattedString(guid, IndexPlatformTypeAndReleaseHistory, platformTypeGUIDList.ToArray());
								this._pnlExchangeVersions.CollapseElementID = "trExchangeSummaryPanel";
								this._pnlExchangeVersions.DeskPageParameterName = "Help_Tools_Diagnostics_Versions_Release_Panel";
								this._pnlExchangeVersions.PanelBodyControl = this._litExchangeVersionsSimple;
								this._pnlExchangeVersions.DefaultCollapsed = false;
								this._pnlExchangeVersions.PanelHeaderText = "Exchange release history";
							}
						}
					}
				}
			} catch(Exception ex) {
				LogUtil.LogProblemToEventLogger(this.Request.UserHostAddress + " Help and Diagnostics", "InitializeVersionInfo", "Error fetching or presenting Exchange diagnostics version information.", ex);
			}
		}

		/// <summary>
		/// The send-result dialog is hidden here on every request; because postback event handlers
		/// run after Page_Load, it is shown only when the send handler calls Show.
		/// </summary>
		private void InitializeControls() {
			_litRecommendedActions.EnableViewState = true;
			_ctrlContentTitle .OnContentTitleControlClientItemClicked = "CTCheckTestInTestSpamMail";
		    this._ctrlContentTitle.ContentTitle = "Help and diagnostics";

			_plcTestSpamMail.ApplyStyleSheetSkin(this);
			_ctrlWindowsUpdateEntries.EnableViewState = false;
			_ctrlWindowsUpdateEntries.Visible = false;
			// The no-entries text is set but kept hidden, as is the Windows Update entries
			// control.
			this._litWindowsUpdateNoEntries.Text = "<br/>There are no security bulletins for the updated products.";
			this._litWindowsUpdateNoEntries.Visible = false;
			_plcExchangeDiagnosticsVersionInfo.ApplyStyleSheetSkin( this);
			_tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory.EnableViewState = false;
			this._ctrlTestSpamMailSearchMailbox.IsCollapsible = false;
			this._txtTestSpamMailAddress.Enabled = false;
			this._dlgTestSpamMailChooseMailbox.Visible = false;
			_dlgSendTestSpamMessage.Visible = false;
			// The client handler's return value is returned from onclick, so a false result from
			// the script stops the default anchor action.
			this._btnTestSpamMailSendTestSpam.ImageAnchor.Attributes.Add("onclick", "return onTestMailSendClicked();");
			this._btnTestSpamMailChooseExistingUser.ImageAnchor.Attributes.Add("onclick", "return onTestSpamMailChooseExistingUserClicked();");
		}

		#endregion Private Event Handlers
		#region Utility

		/// <summary>
		/// Returns a path that may not exist: when both lookups fail or the fallback throws, the
		/// caller gets null or the unchecked first path, and reading its version then fails inside
		/// the caller's try.
		/// </summary>
		private string GetTransportExecutableFile() {
			string strResult = null;
			try {
				string exSpecReqExeFileName = ExSpecReqUtil.GetExSpecReqExeFileName();
				// Replace removes every occurrence of "\bin", then
				// "\bin\Microsoft.Exchange.Transport.exe" is appended; e.g. "D:\Srv\bin" becomes
				// "D:\Srv", giving "D:\Srv\bin\Microsoft.Exchange.Transport.exe".
				exSpecReqExeFileName = exSpecReqExeFileName.Replace("\\bin", "");
				strResult = exSpecReqExeFileName + "\\bin\\Microsoft.Exchange.Transport.exe";
			} catch(Exception ex) {
				LogUtil.LogProblemToEventLogger(this.Request.UserHostAddress + "Help and Diagnostics", "GetTransportExecutableFile", "Exception employing custom to get the sybsystem file information.", ex);
			}
			// File.Exists returns false for null, so a failed first lookup also falls through to
			// the base-page lookup.
			if(File.Exists(strResult) == false) {
				try {
					// it could be that the product is not installed. so just go on to get a
					// generic result from the base
					strResult = base.GetFilePathOfType(BasePage.EventSubsystemFile.ExTransportExe);
				} catch(Exception ex1) {
					LogUtil.LogProblemToEventLogger(this.Request.UserHostAddress + "Help and Diagnostics", "GetTransportExecutableFile", "Exception fetching generic the sybsystem file information.", ex1);
				}
			}
			return strResult;
		}

		#endregion Utility
	}
}
