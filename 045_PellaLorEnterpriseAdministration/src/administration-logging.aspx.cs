/*
 * Shows the activity, error and core logging settings from the admin interface as checkboxes and
 * radio buttons, saves them back, and lists each log's files in a dropdown for viewing. On the
 * first request SFPage_Load fills every label from the text resource, points the three view
 * buttons at the client-side ViewLog function, then calls BindData. BindData unpacks the flag
 * enums into control states and runs each enable handler so the sub-options follow their master
 * checkbox. All three save buttons share one handler, which rebuilds every group from the
 * controls, saves core settings first, then activity and error settings, and rebinds.
 */
using System;
using System.Diagnostics;

namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// Page built on BasePage, overriding its load, language-text, access-check and
	/// administration-state hooks.
	/// </summary>
	public class AdministrationLogging : Controls.BasePage
	{
		/// <summary>
		/// Default texts indexed by text id. Slot 0 is null so that TEXT[n] lines up with id n in
		/// the GetText calls below. Entries are positional: inserting one shifts every later label
		/// onto the wrong control.
		/// </summary>
		private readonly string[] TEXT = new string[]
			{
				null,
				"Administration - Logging",	//1
				"Activity logging settings",//2
				"Enable activity logging.", //3
				"Log activities:", //4
				"System startup", //5
				"System shutdown",	//6
				"Processed",	//7
				"Blocked", //8
				"Ignored", //9
				"Rescan process started",
				"Rescan process ended", //11
				"Email notifications sendt",
				"Auto delete old log files",
				"Save activity log changes",
				"Log activities",	//15
				"Error logging settings",	//16
				"Enable error logging",		//17
				"Send errors to PellaLor",	//18
				"Log errors to file",	//19
				"Log errors in application event log",	//20
				"Auto delete old log files",	//21
				"Save error logging changes",	//22
				"View logs",	//23
				"View activity log",	//24
				"View activity log",	//25
				"Note: This feature only works if \"Enable activity logging\" is enabled",
				"View error log",	//27
				"View exception log",	//28
				"Note: This feature only works if \"Enable error logging\" is enabled",	//29
				"Core logging settings",	//30
				"Enable core logging",	//31
				"Auto delete old log files",	//32
				"Save core logging changes",	//33
				"Error level:",
				"Any",		//35
				"Verbose",
				"Medium",
				"Important",	//38
				"View core log",	//39
				"View core log",
				"Note: This feauture only works if \"Enable core logging\" is enabled"
			};
		/// <summary>
		/// Access-list entry assigned in CheckPageAccessList before the base check runs.
		/// </summary>
		private const DataInterface.PageAccessList PAGEACCESSLIST = DataInterface.PageAccessList.AdministrationLogging;
		/// <summary>
		/// Section key shared by every per-control text lookup and by GetLanguageText, so both read
		/// the same resource section.
		/// </summary>
		private const string TEXT_SECTION = "AdministrationLogging";

		/// <summary>
		/// Registration key for the script block. The IsClientScriptBlockRegistered check uses the
		/// same key, so the block is added at most once per page.
		/// </summary>
		private const string _JSScript_ViewLogName = "JSScript_ViewLog";
		/// <summary>
		/// Client script for the view buttons. The |PellaLor_DialogWindow_OpenDialog| token is
		/// replaced at init with the dialog's open script, and |LOGTYPE| and |LOGDATE| inside that
		/// script are filled in the browser. The type ids 0, 1 and 2 for activity, exception and
		/// core logs must match what the view dialog expects.
		/// </summary>
		private const string _JSScript_ViewLog = @"<script language=""javascript"">
<!--
function ViewLog(type, oDropdown){
	var o=document.getElementById(oDropdown.valueOf());
	if( o!=null ){
		var idx = o.selectedIndex;
		var date = o[idx].value;
		var typeID = 0;
		if( type=='ActivityLog' ){
			typeID=0;
		}
		else if( type=='ExceptionLog' ){
			typeID=1;
		}
		else if( type=='CoreLog' ){
			typeID=2;
		}
		var url=""|PellaLor_DialogWindow_OpenDialog|"";
		url=url.replace(/\|LOGTYPE\|/,String(typeID));
		url=url.replace(/\|LOGDATE\|/,String(date));
		eval(url);
	}
}
//-->
</script>";

		protected System.Web.UI.WebControls.Label _lblStaticWorkSpaceHeader;

		/// <summary>
		/// Activity group. Each checkbox below maps to one ACTIVITY_TYPE flag in both BindData and
		/// the save handler, and all of them take their Enabled state from _chkActivityLogEnabled.
		/// </summary>
		protected System.Web.UI.WebControls.Label _lblStaticActivityLoggingSettings;
		protected System.Web.UI.WebControls.CheckBox _chkActivityLogEnabled;
		protected System.Web.UI.WebControls.CheckBox _chkSystemStartup;
		protected System.Web.UI.WebControls.CheckBox _chkSystemShutDown;
		protected System.Web.UI.WebControls.CheckBox _chkActivityLogProcessed;
		protected System.Web.UI.WebControls.CheckBox _chkActivityLogBlocked;
		protected System.Web.UI.WebControls.CheckBox _chkActivityLogIgnored;
		protected System.Web.UI.WebControls.CheckBox _chkActivityRescanStarted;
		protected System.Web.UI.WebControls.CheckBox _chkActivityLogRescanEnded;
		protected System.Web.UI.WebControls.CheckBox _chkActivityDelete;
		protected System.Web.UI.WebControls.CheckBox _chkActivityLogNotifications;
		protected System.Web.UI.WebControls.Label _lblStaticLogActivities;
		protected ExImageButton _btnSaveActivityLog;

		/// <summary>
		/// Error group. The web, file and event checkboxes and the auto delete checkbox map to
		/// EXCEPTION_LOG_TYPE flags, and _chkErrorLogEnabled controls their Enabled state.
		/// </summary>
		protected System.Web.UI.WebControls.Label _lblStaticErrorLogging;
		protected System.Web.UI.WebControls.Label _lblStaticErrorActivities;
		protected System.Web.UI.WebControls.CheckBox _chkErrorLogEnabled;
		protected System.Web.UI.WebControls.CheckBox _chkErrorLogWeb;
		protected System.Web.UI.WebControls.CheckBox _chkErrorLogFile;
		protected System.Web.UI.WebControls.CheckBox _chkErrorLogEvent;
		protected System.Web.UI.WebControls.CheckBox _chkErrorDelete;
		protected ExImageButton _btnSaveErrorLog;

		/// <summary>
		/// View group. Each dropdown holds file names sorted descending, and the selected value
		/// becomes |LOGDATE| in the client script.
		/// </summary>
		protected System.Web.UI.WebControls.Label _lblStaticViewLogs;
		protected System.Web.UI.WebControls.Label _lblStaticViewActivityLog;
		protected System.Web.UI.WebControls.DropDownList _ddlActivityLogDate;
		protected ExImageButton _btnViewActivityLog;
		protected System.Web.UI.WebControls.Label _lblStaticViewActivityLogInfo;
		protected System.Web.UI.WebControls.Label _lblStaticViewErrorLog;
		protected System.Web.UI.WebControls.DropDownList _ddlErrorLogDate;
		protected ExImageButton _btnViewErrorLog;
		protected System.Web.UI.WebControls.Label _lblStaticViewErrorLogInfo;
		protected System.Web.UI.WebControls.Label _lblStaticViewCoreLog;
		protected System.Web.UI.WebControls.DropDownList _ddlCoreLogDate;
		protected ExImageButton _btnViewCoreLog;
		protected System.Web.UI.WebControls.Label _lblStaticViewCoreLogInfo;

		protected System.Web.UI.WebControls.Label _lblStaticDebugSettings;
		/// <summary>
		/// Core group, stored as a one-row DataSet with enablestatus and autodelete columns rather
		/// than as flags.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox _chkCoreLogEnabled;
		protected System.Web.UI.WebControls.CheckBox _chkCoreDelete;
		protected ExImageButton _btnSaveCoreLogSettings;

		/// <summary>
		/// Exactly one of these radio buttons maps to an EXCEPTION_LOG_LEVEL value. Their Enabled
		/// state follows _chkErrorLogEnabled.
		/// </summary>
		protected System.Web.UI.WebControls.Label _lblStaticErrorLevel;
		protected System.Web.UI.WebControls.RadioButton _rdbErrorLevelImportant;
		protected System.Web.UI.WebControls.RadioButton _rdbErrorLevelMedium;
		protected System.Web.UI.WebControls.RadioButton _rdbErrorLevelVerbose;
		protected System.Web.UI.WebControls.RadioButton _rdbErrorLevelAny;	
	
		protected Content MasterContent;
		protected ContentContainer SFContainer;
		/// <summary>
		/// Dialog whose open script is spliced into the ViewLog client script during
		/// InitializeComponent.
		/// </summary>
		protected Controls.DialogViewLog _dlgViewLog;
		
		#region Event Handlers
		protected override void SFPage_Load(object sender, System.EventArgs e)
		{
			this._helpID = 18;

			// Texts, click scripts and bound values are set only on the first request. On
			// postbacks the controls keep their posted and view-state values, so the user's edits
			// are still there when the save handler reads them.
			if(!Page.IsPostBack)
			{
				// Each call passes the control by ref, the language, the section, the text id and
				// the fallback TEXT[id]. The id and the array index must match.
				Web.Text.TextResource.GetText(ref this._lblStaticWorkSpaceHeader, this.LanguageID, AdministrationLogging.TEXT_SECTION, 1, TEXT[1]);

				Web.Text.TextResource.GetText(ref this._lblStaticActivityLoggingSettings, this.LanguageID, AdministrationLogging.TEXT_SECTION, 2, TEXT[2]);
				Web.Text.TextResource.GetText(ref this._chkActivityLogEnabled, this.LanguageID, AdministrationLogging.TEXT_SECTION, 3, TEXT[3]);
				Web.Text.TextResource.GetText(ref this._lblStaticLogActivities, this.LanguageID, AdministrationLogging.TEXT_SECTION, 4, TEXT[4]);
				Web.Text.TextResource.GetText(ref this._chkSystemStartup, this.LanguageID, AdministrationLogging.TEXT_SECTION, 5, TEXT[5]);
				Web.Text.TextResource.GetText(ref this._chkSystemShutDown, this.LanguageID, AdministrationLogging.TEXT_SECTION, 6, TEXT[6]);
				Web.Text.TextResource.GetText(ref this._chkActivityLogProcessed, this.LanguageID, AdministrationLogging.TEXT_SECTION, 7, TEXT[7]);
				Web.Text.TextResource.GetText(ref this._chkActivityLogBlocked, this.LanguageID, AdministrationLogging.TEXT_SECTION, 8, TEXT[8]);
				Web.Text.TextResource.GetText(ref this._chkActivityLogIgnored, this.LanguageID, AdministrationLogging.TEXT_SECTION, 9, TEXT[9]);
				Web.Text.TextResource.GetText(ref this._chkActivityRescanStarted, this.LanguageID, AdministrationLogging.TEXT_SECTION, 10, TEXT[10]);
				Web.Text.TextResource.GetText(ref this._chkActivityLogRescanEnded, this.LanguageID, AdministrationLogging.TEXT_SECTION, 11, TEXT[11]);
				Web.Text.TextResource.GetText(ref this._chkActivityLogNotifications, this.LanguageID, AdministrationLogging.TEXT_SECTION, 12, TEXT[12]);
				Web.Text.TextResource.GetText(ref this._chkActivityDelete, this.LanguageID, AdministrationLogging.TEXT_SECTION, 13, TEXT[13]);
				Web.Text.TextResource.GetText(ref this._btnSaveActivityLog, this.LanguageID, AdministrationLogging.TEXT_SECTION, 14, TEXT[14]);

				Web.Text.TextResource.GetText(ref this._lblStaticErrorActivities, this.LanguageID, AdministrationLogging.TEXT_SECTION, 15, TEXT[15]);
				Web.Text.TextResource.GetText(ref this._lblStaticErrorLogging, this.LanguageID, AdministrationLogging.TEXT_SECTION, 16, TEXT[16]);
				Web.Text.TextResource.GetText(ref this._chkErrorLogEnabled, this.LanguageID, AdministrationLogging.TEXT_SECTION, 17, TEXT[17]);
				Web.Text.TextResource.GetText(ref this._chkErrorLogWeb, this.LanguageID, AdministrationLogging.TEXT_SECTION, 18, TEXT[18]);
				Web.Text.TextResource.GetText(ref this._chkErrorLogFile, this.LanguageID, AdministrationLogging.TEXT_SECTION, 19, TEXT[19]);
				Web.Text.TextResource.GetText(ref this._chkErrorLogEvent, this.LanguageID, AdministrationLogging.TEXT_SECTION, 20, TEXT[20]);
				Web.Text.TextResource.GetText(ref this._chkErrorDelete, this.LanguageID, AdministrationLogging.TEXT_SECTION, 21, TEXT[21]);
				Web.Text.TextResource.GetText(ref this._btnSaveErrorLog, this.LanguageID, AdministrationLogging.TEXT_SECTION, 22, TEXT[22]);

				Web.Text.TextResource.GetText(ref this._lblStaticViewLogs, this.LanguageID, AdministrationLogging.TEXT_SECTION, 23, TEXT[23]);
				Web.Text.TextResource.GetText(ref this._lblStaticViewActivityLog, this.LanguageID, AdministrationLogging.TEXT_SECTION, 24, TEXT[24]);
				Web.Text.TextResource.GetText(ref this._btnViewActivityLog, this.LanguageID, AdministrationLogging.TEXT_SECTION, 25, TEXT[25]);
				Web.Text.TextResource.GetText(ref this._lblStaticViewActivityLogInfo, this.LanguageID, AdministrationLogging.TEXT_SECTION, 26, TEXT[26]);
				Web.Text.TextResource.GetText(ref this._lblStaticViewErrorLog, this.LanguageID, AdministrationLogging.TEXT_SECTION, 27, TEXT[27]);
				Web.Text.TextResource.GetText(ref this._btnViewErrorLog, this.LanguageID, AdministrationLogging.TEXT_SECTION, 28, TEXT[28]); 
				Web.Text.TextResource.GetText(ref this._lblStaticViewErrorLogInfo, this.LanguageID, AdministrationLogging.TEXT_SECTION, 29, TEXT[29]);

				Web.Text.TextResource.GetText(ref this._lblStaticDebugSettings, this.LanguageID, AdministrationLogging.TEXT_SECTION, 30, TEXT[30]);
				Web.Text.TextResource.GetText(ref this._chkCoreLogEnabled, this.LanguageID, AdministrationLogging.TEXT_SECTION, 31, TEXT[31]);
				Web.Text.TextResource.GetText(ref this._chkCoreDelete, this.LanguageID, AdministrationLogging.TEXT_SECTION, 32, TEXT[32]);
				Web.Text.TextResource.GetText(ref this._btnSaveCoreLogSettings, this.LanguageID, AdministrationLogging.TEXT_SECTION, 33, TEXT[33]);

				Web.Text.TextResource.GetText(ref this._lblStaticErrorLevel, this.LanguageID, AdministrationLogging.TEXT_SECTION, 34, TEXT[34]);
				Web.Text.TextResource.GetText(ref this._rdbErrorLevelAny, this.LanguageID, AdministrationLogging.TEXT_SECTION, 35, TEXT[35]);
				Web.Text.TextResource.GetText(ref this._rdbErrorLevelVerbose, this.LanguageID, AdministrationLogging.TEXT_SECTION, 36, TEXT[36]);
				Web.Text.TextResource.GetText(ref this._rdbErrorLevelMedium, this.LanguageID, AdministrationLogging.TEXT_SECTION, 37, TEXT[37]);
				Web.Text.TextResource.GetText(ref this._rdbErrorLevelImportant, this.LanguageID, AdministrationLogging.TEXT_SECTION, 38, TEXT[38]);

				Web.Text.TextResource.GetText(ref this._lblStaticViewCoreLog, this.LanguageID, AdministrationLogging.TEXT_SECTION, 39, TEXT[39]);
				Web.Text.TextResource.GetText(ref this._btnViewCoreLog, this.LanguageID, AdministrationLogging.TEXT_SECTION, 40, TEXT[40]);				
				Web.Text.TextResource.GetText(ref this._lblStaticViewCoreLogInfo, this.LanguageID, AdministrationLogging.TEXT_SECTION, 41, TEXT[41]);				

				// The first argument must be one of the three type names ViewLog maps. Any other
				// name leaves typeID at 0, the activity log. The ClientID lets the script find the
				// rendered dropdown.
				this._btnViewActivityLog.OnClick = string.Format("javascript:ViewLog('ActivityLog','{0}');", this._ddlActivityLogDate.ClientID);
				this._btnViewErrorLog.OnClick = string.Format("javascript:ViewLog('ExceptionLog','{0}');", this._ddlErrorLogDate.ClientID);
				this._btnViewCoreLog.OnClick = string.Format("javascript:ViewLog('CoreLog','{0}');", this._ddlCoreLogDate.ClientID);

				// Runs after the texts are set, so data binding only changes Checked, Enabled and
				// the dropdown items.
				BindData();
			}

			base.SetPageAdministrationState(); //Set administration settings on all properties affected by blocked management of the PellaLor server
			this._chkErrorLogWeb.Visible = false; //Remove Web as a log source, since this feature is NEVER used
		}

		/// <summary>
		/// Hands the whole default-text array and section to the base overload.
		/// </summary>
		protected override void GetLanguageText()
		{
			this.GetLanguageText(TEXT, AdministrationLogging.TEXT_SECTION);
		}

		/// <summary>
		/// Stores this page's access-list entry, then returns the base class's verdict.
		/// </summary>
		protected override bool CheckPageAccessList()
		{
			this.PageAccessList = AdministrationLogging.PAGEACCESSLIST;
			return base.CheckPageAccessList();
		}
		#endregion

		#region Private Functions
		/// <summary>
		/// Gets all logging settings and -information
		/// </summary>
		private void BindData()
		{
			// These defaults are never applied to the controls. If any read fails, the method
			// returns before binding anything.
			Diagnostics.ACTIVITY_TYPE                     activityType = Diagnostics.ACTIVITY_TYPE.adUnspecified;
			Diagnostics.EXCEPTION_LOG_TYPE                logType = Diagnostics.EXCEPTION_LOG_TYPE.NONE;
			Diagnostics.EXCEPTION_LOG_LEVEL               logLevel = Diagnostics.EXCEPTION_LOG_LEVEL.IMPORTANT;
			System.Data.DataSet                               activityLogList = null;
			System.Data.DataSet                               errorLogList = null;
			System.Data.DataSet                               coreLogList = null;
			System.Data.DataSet                               coreLogSettings = null;

			// All six reads share one try. A failure in any of them shows the error, disables the
			// save buttons and leaves every control unbound.
			try
			{
				activityType = AdminInterfaceFactory.Current.GetActivityLogSettings();
				AdminInterfaceFactory.Current.GetErrorLogSettings(out logType,out logLevel);
				activityLogList = AdminInterfaceFactory.Current.GetActivityLogFileList();
				errorLogList = AdminInterfaceFactory.Current.GetErrorLogFileList();
				coreLogList = AdminInterfaceFactory.Current.GetCoreLogFileList();
				coreLogSettings = AdminInterfaceFactory.Current.GetCoreLogSettings();

			} 
			catch( System.Exception ex)
			{
				this.AppendErrorMessage( ex );
				// Calls this class's override, which disables only the three save buttons.
				this.SetPageAdministrationState(false);
				return;
			}

			//Activity Logging
			this._chkActivityLogEnabled.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adDisabled) == Diagnostics.ACTIVITY_TYPE.adDisabled ? false : true ;

			// Each checkbox is checked when its flag bit is set. For example, a value holding
			// adStartup and adAutoDelete checks only System startup and Auto delete.
			this._chkActivityLogBlocked.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adMessageBlocked) == Diagnostics.ACTIVITY_TYPE.adMessageBlocked ;
			this._chkActivityLogIgnored.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adMessageIgnored) == Diagnostics.ACTIVITY_TYPE.adMessageIgnored ;
			this._chkActivityLogProcessed.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adMessageProcessed) == Diagnostics.ACTIVITY_TYPE.adMessageProcessed ;

			this._chkActivityRescanStarted.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adRescanStart ) == Diagnostics.ACTIVITY_TYPE.adRescanStart ;
			this._chkActivityLogRescanEnded.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adRescanStop ) == Diagnostics.ACTIVITY_TYPE.adRescanStop ;

			this._chkSystemShutDown.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adShutdown ) == Diagnostics.ACTIVITY_TYPE.adShutdown ;
			this._chkSystemStartup.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adStartup ) == Diagnostics.ACTIVITY_TYPE.adStartup ;
			this._chkActivityDelete.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adAutoDelete ) == Diagnostics.ACTIVITY_TYPE.adAutoDelete ;
			this._chkActivityLogNotifications.Checked = (activityType & Diagnostics.ACTIVITY_TYPE.adNotificationEmail ) == Diagnostics.ACTIVITY_TYPE.adNotificationEmail ;

			// Calls the handler directly with the checkbox as sender so its sender check passes.
			// The sub-options then get the enabled state that matches the loaded value. The null
			// event args are unused.
			this._chkActivityLogEnabled_CheckedChanged(this._chkActivityLogEnabled,null);

			//Error logging
			this._chkErrorLogEnabled.Checked = (logType & Diagnostics.EXCEPTION_LOG_TYPE.DISABLE_ALL) == Diagnostics.EXCEPTION_LOG_TYPE.DISABLE_ALL ? false : true ;

			// Each box is read from its own bit, so the sub-options still show their stored state
			// when DISABLE_ALL is also set.
			this._chkErrorLogEvent.Checked = (logType & Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_EVENTLOG ) == Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_EVENTLOG ;
			this._chkErrorLogFile.Checked = (logType & Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_FILE ) == Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_FILE ;
			this._chkErrorLogWeb.Checked = (logType & Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_WEB ) == Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_WEB ;

			this._chkErrorDelete.Checked = (logType & Diagnostics.EXCEPTION_LOG_TYPE.AUTO_DELETE ) == Diagnostics.EXCEPTION_LOG_TYPE.AUTO_DELETE ;

			// Same direct call as for activity logging, applied to the error sub-options and level
			// radio buttons.
			this._chkErrorLogEnabled_CheckedChanged(this._chkErrorLogEnabled, null);

			// error log level
			switch( logLevel ) 
			{
				// A level outside these four cases leaves all four radio buttons as they were.
				case Diagnostics.EXCEPTION_LOG_LEVEL.ALL:
					this._rdbErrorLevelAny.Checked = true;
					break;
				case Diagnostics.EXCEPTION_LOG_LEVEL.IMPORTANT:
					this._rdbErrorLevelImportant.Checked = true;
					break;
				case Diagnostics.EXCEPTION_LOG_LEVEL.MEDIUM:
					this._rdbErrorLevelMedium.Checked = true;
					break;
				case Diagnostics.EXCEPTION_LOG_LEVEL.VERBOSE:
					this._rdbErrorLevelVerbose.Checked = true;
					break;
			}
			
			//Core logging
			if( coreLogSettings != null )
			{
				// Reads only the first row of the first table. The column names must match the
				// ones _btnSaveCoreLogSettings_Click writes.
				System.Data.DataRow				dr = coreLogSettings.Tables[0].Rows[0];
				this._chkCoreLogEnabled.Checked = System.Convert.ToBoolean( dr["enablestatus"] );
				this._chkCoreDelete.Checked = System.Convert.ToBoolean( dr["autodelete"] );
			}	

			// Runs even when no core settings came back, so auto delete follows whatever the
			// enable checkbox currently shows.
			this._chkCoreLogEnabled_CheckedChanged(this._chkCoreLogEnabled, null);

			//Log files
			if( activityLogList != null )
			{
				// Cleared first so the rebind after a save does not append duplicate entries.
				this._ddlActivityLogDate.Items.Clear();
				System.Data.DataView		activityList = new System.Data.DataView( activityLogList.Tables["FileList"] );
				// Sorting by FileName descending puts the highest name at index 0, which is then
				// preselected. The first column of each sorted row becomes the item's text and
				// value.
				activityList.Sort = "FileName DESC";
				for( int c=0; c<activityList.Count; c++ )
					this._ddlActivityLogDate.Items.Add( activityList[c][0].ToString() );
				// An empty file list adds no items and sets no selection.
				if( activityList.Count > 0 )
					this._ddlActivityLogDate.SelectedIndex = 0;
			}

			if( errorLogList != null )
			{
				this._ddlErrorLogDate.Items.Clear();
				System.Data.DataView		errorList = new System.Data.DataView( errorLogList.Tables["FileList"] );
				errorList.Sort = "FileName DESC";
				for( int c=0; c<errorList.Count; c++ )
					this._ddlErrorLogDate.Items.Add( errorList[c][0].ToString() );
				if( errorList.Count > 0 )
					this._ddlErrorLogDate.SelectedIndex = 0;
			}

			if( coreLogList != null )
			{
				this._ddlCoreLogDate.Items.Clear();
				// Same steps as the error list, applied to the core log files.
				System.Data.DataView		errorList = new System.Data.DataView( coreLogList.Tables["FileList"] );
				errorList.Sort = "FileName DESC";
				for( int c=0; c<errorList.Count; c++ )
					this._ddlCoreLogDate.Items.Add( errorList[c][0].ToString() );
				if( errorList.Count > 0 )
					this._ddlCoreLogDate.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Overrides BasePage.SetPageAdministrationState
		/// Sets the condition of the buttons not affected by the control panel
		/// But limited by management from the PellaLor Server 
		/// </summary>
		/// <param name="adminAllowed">the status returned from then PellaLor Server</param>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			// Only the save buttons depend on the server's permission. The view buttons and the
			// checkboxes stay as they are.
			this._btnSaveCoreLogSettings.Enabled = adminAllowed;
			this._btnSaveActivityLog.Enabled = adminAllowed;
			this._btnSaveErrorLog.Enabled = adminAllowed;
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Wires handlers and registers the script before base.OnInit, so they are in place for the
		/// rest of the page lifecycle.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{   
			if( !Web.Controls.ASPNetHelper.IsClientScriptBlockRegistered(this.Page, _JSScript_ViewLogName ) )
			{
				Web.Controls.ASPNetHelper.RegisterClientScriptBlock(
					this.Page, 
					_JSScript_ViewLogName,
					_JSScript_ViewLog.Replace("|PellaLor_DialogWindow_OpenDialog|", this._dlgViewLog.GetDialogOpenScript())
					);				
			}
			this._btnSaveErrorLog.Click += new EventHandler( this._btnSaveLogSettings_Click );
			this._btnSaveActivityLog.Click += new EventHandler( this._btnSaveLogSettings_Click );
			this._btnSaveCoreLogSettings.Click += new EventHandler( this._btnSaveLogSettings_Click );
			this._chkErrorLogEnabled.AutoPostBack = true;
			this._chkErrorLogEnabled.CheckedChanged += new EventHandler( this._chkErrorLogEnabled_CheckedChanged );
			this._chkActivityLogEnabled.AutoPostBack = true;
			this._chkActivityLogEnabled.CheckedChanged += new EventHandler( this._chkActivityLogEnabled_CheckedChanged );
			this._chkCoreLogEnabled.AutoPostBack = true;
			this._chkCoreLogEnabled.CheckedChanged += new EventHandler( this._chkCoreLogEnabled_CheckedChanged );


			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Shared by all three save buttons.
		/// </summary>
		private void _btnSaveLogSettings_Click(object sender, System.EventArgs e)
		{
			// Whichever button was pressed, every group is rebuilt from the controls and saved,
			// not just that button's group.
			if( sender == this._btnSaveActivityLog ||
				sender == this._btnSaveErrorLog ||
				sender == this._btnSaveCoreLogSettings )
			{
				// Starts from NONE and ORs in one bit per checked box. For example, enabled with
				// file and auto delete gives LOG_TO_FILE | AUTO_DELETE. Unchecking enable adds
				// DISABLE_ALL but keeps the other bits, so the sub-choices come back in BindData.
				Diagnostics.EXCEPTION_LOG_TYPE			logType = Diagnostics.EXCEPTION_LOG_TYPE.NONE;
				// exception logging
				if( !this._chkErrorLogEnabled.Checked )
					logType |= Diagnostics.EXCEPTION_LOG_TYPE.DISABLE_ALL;
				if( this._chkErrorLogEvent.Checked )
					logType |= Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_EVENTLOG;
				if( this._chkErrorLogFile.Checked )
					logType |= Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_FILE;
				if( this._chkErrorLogWeb.Checked )
					logType |= Diagnostics.EXCEPTION_LOG_TYPE.LOG_TO_WEB;
				if( this._chkErrorDelete.Checked )
					logType |= Diagnostics.EXCEPTION_LOG_TYPE.AUTO_DELETE;

				// exception log level
				Diagnostics.EXCEPTION_LOG_LEVEL			logLevel = Diagnostics.EXCEPTION_LOG_LEVEL.IMPORTANT;
				// If no radio button is checked, the level stays IMPORTANT.
				if( this._rdbErrorLevelAny.Checked )
					logLevel = Diagnostics.EXCEPTION_LOG_LEVEL.ALL;
				else if( this._rdbErrorLevelImportant.Checked )
					logLevel = Diagnostics.EXCEPTION_LOG_LEVEL.IMPORTANT; 
				else if( this._rdbErrorLevelMedium.Checked )
					logLevel = Diagnostics.EXCEPTION_LOG_LEVEL.MEDIUM; 
				else if( this._rdbErrorLevelVerbose.Checked )
					logLevel = Diagnostics.EXCEPTION_LOG_LEVEL.VERBOSE;

				// activity logging
				Diagnostics.ACTIVITY_TYPE				activityType = Diagnostics.ACTIVITY_TYPE.adUnspecified;
				// Built the same way as logType. With logging disabled, adDisabled is added
				// alongside the still-checked event bits.
				if( !this._chkActivityLogEnabled.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adDisabled;
				if( this._chkSystemStartup.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adStartup;
				if( this._chkSystemShutDown.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adShutdown;
				if( this._chkActivityLogProcessed.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adMessageProcessed;
				if( this._chkActivityLogBlocked.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adMessageBlocked;
				if( this._chkActivityLogIgnored.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adMessageIgnored;
				if( this._chkActivityRescanStarted.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adRescanStart;
				if( this._chkActivityLogRescanEnded.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adRescanStop;
				if( this._chkActivityDelete.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adAutoDelete;
				if( this._chkActivityLogNotifications.Checked )
					activityType |= Diagnostics.ACTIVITY_TYPE.adNotificationEmail;

				// debug logging
				this._btnSaveCoreLogSettings_Click( this._btnSaveCoreLogSettings, EventArgs.Empty );

				// Core settings were already sent in their own try, so a core failure is reported
				// while activity and error settings are still attempted.
				try
				{
					AdminInterfaceFactory.Current.SetActivityLogSettings(activityType);
					AdminInterfaceFactory.Current.SetErrorLogSettings(logType, logLevel);

					// Rebinds only when both set calls succeed, so the controls then show what the
					// server stored, including refreshed file lists.
					this.BindData();
				}
				catch(System.Exception ex)
				{
					// On failure the controls keep the user's unsaved values and only the error
					// message is added.
					this.AppendErrorMessage( ex );
				}
			}
		}

		/// <summary>
		/// Runs on AutoPostBack when the box changes, and directly from BindData. The sender check
		/// makes it ignore any other caller.
		/// </summary>
		private void _chkErrorLogEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
			if( sender == this._chkErrorLogEnabled )
			{
				bool enabled = this._chkErrorLogEnabled.Checked;
				this._chkErrorLogWeb.Enabled = enabled;
				this._chkErrorLogFile.Enabled = enabled;
				this._chkErrorLogEvent.Enabled = enabled;
				this._rdbErrorLevelImportant.Enabled = enabled;
				this._rdbErrorLevelMedium.Enabled = enabled;
				this._rdbErrorLevelVerbose.Enabled = enabled;
				this._rdbErrorLevelAny.Enabled = enabled;
				this._chkErrorDelete.Enabled = enabled;
			}
		}

		/// <summary>
		/// Same pattern as the error handler. Every activity sub-option follows the master
		/// checkbox.
		/// </summary>
		private void _chkActivityLogEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
			if( sender == this._chkActivityLogEnabled )
			{
				bool enabled = this._chkActivityLogEnabled.Checked;
				this._chkSystemStartup.Enabled = enabled;
				this._chkSystemShutDown.Enabled = enabled;
				this._chkActivityLogProcessed.Enabled = enabled;
				this._chkActivityLogBlocked.Enabled = enabled;
				this._chkActivityLogIgnored.Enabled = enabled;
				this._chkActivityRescanStarted.Enabled = enabled;
				this._chkActivityLogRescanEnded.Enabled = enabled;
				this._chkActivityLogNotifications.Enabled = enabled;
				this._chkActivityDelete.Enabled = enabled;
			}
		}

		/// <summary>
		/// Only auto delete depends on the core enable checkbox.
		/// </summary>
		private void _chkCoreLogEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
			if( sender == this._chkCoreLogEnabled )
			{
				bool enabled = this._chkCoreLogEnabled.Checked;
				this._chkCoreDelete.Enabled = enabled;
			}
		}

		/// <summary>
		/// Runs only when the core save button is given as sender. The shared save handler passes
		/// it explicitly.
		/// </summary>
		private void _btnSaveCoreLogSettings_Click(object sender, System.EventArgs e)
		{
			if( sender == this._btnSaveCoreLogSettings )
			{
				try 
				{
					// Builds a one-table, one-row DataSet in the shape BindData reads back.
					System.Data.DataSet				dsDebug = new System.Data.DataSet();
					System.Data.DataTable			dtDebug = new System.Data.DataTable();
					dtDebug.BeginInit();
					// Column order matters because the row is filled by position: index 0 is
					// enablestatus and index 1 is autodelete.
					dtDebug.Columns.Add( new System.Data.DataColumn("enablestatus", System.Type.GetType("System.Boolean") ) );
					dtDebug.Columns.Add( new System.Data.DataColumn("autodelete", System.Type.GetType("System.Boolean") ) );
					dtDebug.EndInit();
					dsDebug.Tables.Add(dtDebug);
					System.Data.DataRow				drRow = dtDebug.NewRow();
					drRow[0] = this._chkCoreLogEnabled.Checked;
					drRow[1] = this._chkCoreDelete.Checked;
					dtDebug.BeginLoadData();
					dtDebug.Rows.Add(drRow);
					dtDebug.EndLoadData();
					// Marks the added row as unchanged before it is handed to SetCoreLogSettings.
					dtDebug.AcceptChanges();
					AdminInterfaceFactory.Current.SetCoreLogSettings(dsDebug);
				}
				catch(System.Exception ex)
				{
					// The error is shown but not rethrown, so the shared save handler goes on to
					// save activity and error settings.
					this.AppendErrorMessage( ex );
				}
			}
		}
		#endregion
	}
}
