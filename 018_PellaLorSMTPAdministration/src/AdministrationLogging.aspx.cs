/*
 * Admin web page that shows and saves four groups of diagnostics settings: activity, error, core
 * and SMTP protocol logging. OnInit wires the handlers, SFPage_Load sets the title and, on the
 * first request, the control captions. Any of the four save buttons runs one handler. That handler
 * builds a complete settings object from every control on the page and hands it to
 * SMTPAdministrationFactory. SFPage_Load and the save handler both raise the shared _doDataBind
 * flag, and OnPreRender then reloads the stored settings into the controls. The three "enabled"
 * checkboxes post back at once and switch their dependent controls on or off.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// Page class whose designer-declared control fields are filled from the markup and whose
	/// overrides plug into the SMTPBasePage request lifecycle (access check, texts, load, render).
	/// </summary>
	public class AdministrationLogging : SMTPBasePage
	{
		/// <summary>
		/// Designer-declared controls; each must match a control ID in the markup, or the field
		/// stays null and the first use in SFPage_Load or CreateChildControls throws.
		/// </summary>
		protected ContentContainer	SFContainer;
		protected Content	MasterContent;
		protected ContentTitleControl	_ctrlContentTitle;
		protected System.Web.UI.WebControls.Label	_lblStaticActivityLogginSettings;
		/// <summary>
		/// Master switch for the activity group; its Checked value decides whether the eleven
		/// activity checkboxes below are enabled.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogEnabled;
		protected System.Web.UI.LiteralControl	_lblStaticLogActivities;
		protected System.Web.UI.WebControls.CheckBox	_chkSystemStartup;
		protected System.Web.UI.WebControls.CheckBox	_chkSystemShutDown;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogMessageEnqueued;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogMessageDequeued;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogMessageBypassed;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogProcessed;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogBlocked;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogIgnored;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogRetry;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogPlugin;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityLogNotifications;
		protected System.Web.UI.WebControls.CheckBox	_chkActivityDelete;
		protected ExImageButton	_btnSaveActivityLog;
		protected System.Web.UI.WebControls.Label	_lblStaticErrorLogging;
		/// <summary>
		/// Master switch for the error group; it drives the file, event-log, level and delete
		/// controls.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox	_chkErrorLogEnabled;
		protected System.Web.UI.LiteralControl	_lblStaticErrorActivities;
		protected System.Web.UI.WebControls.CheckBox	_chkErrorLogFile;
		protected System.Web.UI.WebControls.CheckBox	_chkErrorLogEvent;
		protected System.Web.UI.LiteralControl	_lblStaticErrorLevel;
		/// <summary>
		/// The four level radio buttons are read in order by the save handler, and the first
		/// checked one wins.
		/// </summary>
		protected System.Web.UI.WebControls.RadioButton	_rdbErrorLevelImportant;
		protected System.Web.UI.WebControls.RadioButton	_rdbErrorLevelMedium;
		protected System.Web.UI.WebControls.RadioButton	_rdbErrorLevelVerbose;
		protected System.Web.UI.WebControls.RadioButton	_rdbErrorLevelAny;
		protected System.Web.UI.WebControls.CheckBox	_chkErrorDelete;
		protected ExImageButton	_btnSaveErrorLog;
		protected System.Web.UI.WebControls.Label	_lblStaticCoreLogging;
		/// <summary>
		/// Master switch for the core group; only the core delete checkbox depends on it.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox	_chkCoreLogEnabled;
		protected System.Web.UI.WebControls.CheckBox	_chkCoreLogDelete;
		protected ExImageButton	_btnSaveCoreLog;

		/// <summary>
		/// The protocol controls have no master switch and are never disabled by
		/// CheckBoxLogEnabled_CheckedChanged.
		/// </summary>
		protected System.Web.UI.WebControls.Label	_lblStaticProtocolLogging;
		protected System.Web.UI.WebControls.CheckBox	_chkProtocolSMTPInbound;
		protected System.Web.UI.WebControls.CheckBox	_chkProtocolSMTPOutbound;
		protected System.Web.UI.WebControls.CheckBox	_chkProtocolDelete;
		protected ExImageButton	_btnSaveProtocolLog;

		/// <summary>
		/// If BindData is executed, some values from the server will be written to the page
		/// </summary>
		private bool _doDataBind;

		/// <summary>
		/// Request-scoped flag: set by the first load or by a save, read once in OnPreRender; a new
		/// page instance per request starts it at false.
		/// </summary>
		private bool DoDataBind
		{
			set
			{
					_doDataBind = value;
			}
			get
			{
				return _doDataBind;
			}
		}

		/// <summary>
		/// this guid is used to access the page. pages that has the same guid has the same access
		/// this guid is also used to find the TitleDescription of the page. 
		/// </summary>
		private static readonly Guid _pageGUID = new Guid("{B9CB1500-B58D-4596-8527-9A120EA966EE}");

		/// <summary>
		/// Passed to the title control in SFPage_Load; the value 0 is handed over as is.
		/// </summary>
		protected override int HelpID
		{
			get
			{
				return 0;
			}
		}

		public override Guid PageGUID
		{
			get
			{
				// this guid is used to access the page. pages that has the same guid has the same access
				// this guid is also used to find the TitleDescription of the page.
				return _pageGUID;
			}
		}

		/// <summary>
		/// Resolves the title and description through the page's text section, so a missing
		/// translation falls back to the English defaults in TEXT.
		/// </summary>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle= SMTPAdministrationLoggingTextSection.GetText(languageID, SMTPAdministrationLoggingTextSection.TextIDPageTitle);
			pageDescription= SMTPAdministrationLoggingTextSection.GetText(languageID, SMTPAdministrationLoggingTextSection.TextIDPageDescription);
		}

		/// <summary>
		/// Hands the base page the section name and the default string table, which share their
		/// indices with the TextID constants.
		/// </summary>
		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = SMTPAdministrationLoggingTextSection.TEXT_SECTION;
			textList    = SMTPAdministrationLoggingTextSection.TEXT;
		}

		/// <summary>
		/// Limits the page to the Administration access list checked by the base page.
		/// </summary>
		protected override PageAccessListEnum PageAccessList
		{
			get
			{
				return PageAccessListEnum.Administration;
			}
		}

		/// <summary>
		/// Runs on every request; captions are set only on the first one, because control Text
		/// values set after Init are kept in ViewState across postbacks.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			// Builds a heading such as "Administration :: Logging" from two text IDs; it runs on
			// postbacks too, so the title is always present.
			_ctrlContentTitle.Initialize(SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDAdministration) + " :: " + SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDLogging), this.HelpID, this.LanguageID);

			// On postbacks the checkbox states come from the posted form, not from the server, so
			// the settings are not reloaded here.
			if (!this.Page.IsPostBack)
			{
				_chkActivityLogEnabled.Text			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDEnableActivityLogging);
				_chkSystemStartup.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDSystemStartup);
				_chkSystemShutDown.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDSystemShutdown);
				_chkActivityLogProcessed.Text		= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDMessageProcessed);
				_chkActivityLogBlocked.Text			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDMessageBlocked);
				_chkActivityLogIgnored.Text			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDMessageIgnored);
				_chkActivityLogNotifications.Text	= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDEmailNotificationsSent);
				_chkActivityDelete.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDAutoDeleteOldLogFiles);
				_btnSaveActivityLog.Text			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDSaveActivityLogSettings);
				_chkActivityLogMessageEnqueued.Text = SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDMessageEnqueued);
				_chkActivityLogMessageDequeued.Text = SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDMessageDequeued);
				_chkActivityLogMessageBypassed.Text = SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDMessageBypassed);
				_chkActivityLogPlugin.Text          = SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDPlugin);
				_chkActivityLogRetry.Text           = SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDMessageRetry);

				_chkErrorLogEnabled.Text			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDEnableErrorLogging);
				_chkErrorLogFile.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDLogErrorsToFile);
				_chkErrorLogEvent.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDLogErrorsInWindowsEventLog);
				_rdbErrorLevelImportant.Text		= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDImportant);
				_rdbErrorLevelMedium.Text			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDMedium);
				_rdbErrorLevelVerbose.Text			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDVerbose);
				_rdbErrorLevelAny.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDAny);
				_chkErrorDelete.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDAutoDeleteOldLogFiles);
				_btnSaveErrorLog.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDSaveErrorLoggingSettings);
				// Forces the event-log option visible on first load, whatever the markup default.
				_chkErrorLogEvent.Visible			= true;

				_chkCoreLogEnabled.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDEnableCoreLogging);
				_chkCoreLogDelete.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDAutoDeleteOldLogFiles);
				_btnSaveCoreLog.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDSaveCoreLoggingSettings);

				_chkProtocolSMTPInbound.Text 		= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDEnableInboundSMTPLogging);
				_chkProtocolSMTPOutbound.Text 		= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDEnableOutboundSMTPLogging);
				_chkProtocolDelete.Text 			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDAutoDeleteOldLogFiles);
				_btnSaveProtocolLog.Text 			= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDSaveProtocolLoggingSettings);

				// Tells OnPreRender to fill the controls from the stored settings on the first
				// request.
				DoDataBind							= true;
			}
		}

		/// <summary>
		/// Handlers must be attached during Init, so that the postback events (CheckedChanged,
		/// Click) raised later in the lifecycle reach them.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.InitializeComponent();
			// Called after InitializeComponent, so the wiring is in place before the base class
			// runs its own init logic.
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			_chkActivityLogEnabled.AutoPostBack	= true;
			_chkActivityLogEnabled.CheckedChanged += new System.EventHandler(this.CheckBoxLogEnabled_CheckedChanged);
			_chkErrorLogEnabled.AutoPostBack	= true;
			_chkErrorLogEnabled.CheckedChanged += new System.EventHandler(this.CheckBoxLogEnabled_CheckedChanged);
			_chkCoreLogEnabled.AutoPostBack	= true;
			_chkCoreLogEnabled.CheckedChanged += new System.EventHandler(this.CheckBoxLogEnabled_CheckedChanged);
			_btnSaveCoreLog.Click += new System.EventHandler(this.btnSaveLogSettings_Click);

			_btnSaveErrorLog.Click += new System.EventHandler(this.btnSaveLogSettings_Click);
			_btnSaveActivityLog.Click += new System.EventHandler(this.btnSaveLogSettings_Click);
			_btnSaveProtocolLog.Click += new System.EventHandler(this.btnSaveLogSettings_Click);
		}

		/// <summary>
		/// Sets the section headings each time child controls are created, independent of the
		/// first-request path in SFPage_Load; three of them get a trailing colon.
		/// </summary>
		protected override void CreateChildControls()
		{
			_lblStaticActivityLogginSettings.Text		= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDActivityLoggingSettings);
			_lblStaticLogActivities.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDLogActivities) + ":";
			_lblStaticErrorLogging.Text					= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDErrorLogging);
			_lblStaticErrorActivities.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDLogActivities) + ":";
			_lblStaticErrorLevel.Text					= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDErrorLevel) + ":";
			_lblStaticCoreLogging.Text					= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDCoreLoggingSettings);
			_lblStaticProtocolLogging.Text				= SMTPAdministrationLoggingTextSection.GetText(this.LanguageID, SMTPAdministrationLoggingTextSection.TextIDProtocolLoggingSettings);

			// Called last so the base class builds its children after the labels already carry
			// their texts.
			base.CreateChildControls();
		}

		/// <summary>
		/// Shared handler for all three master checkboxes: it ignores the sender and recomputes
		/// every group from the current states. Because of that, BindData can call it with null to
		/// sync the page after loading. Example: error logging unchecked disables the file,
		/// event-log, four level and delete controls, while the activity and core groups follow
		/// their own switches.
		/// </summary>
		private void CheckBoxLogEnabled_CheckedChanged(object sender, EventArgs e)
		{
			// Eleven activity options plus the delete checkbox follow the activity master switch.
			_chkSystemStartup.Enabled		 = _chkActivityLogEnabled.Checked;
			_chkSystemShutDown.Enabled		 = _chkActivityLogEnabled.Checked;
			_chkActivityLogProcessed.Enabled = _chkActivityLogEnabled.Checked;
			_chkActivityLogBlocked.Enabled	 = _chkActivityLogEnabled.Checked;
			_chkActivityLogIgnored.Enabled	 = _chkActivityLogEnabled.Checked;
			_chkActivityLogNotifications.Enabled = _chkActivityLogEnabled.Checked;
			_chkActivityDelete.Enabled		 = _chkActivityLogEnabled.Checked;
			_chkActivityLogMessageEnqueued.Enabled	= _chkActivityLogEnabled.Checked;
			_chkActivityLogMessageDequeued.Enabled	= _chkActivityLogEnabled.Checked;
			_chkActivityLogMessageBypassed.Enabled	= _chkActivityLogEnabled.Checked;
			_chkActivityLogPlugin.Enabled			= _chkActivityLogEnabled.Checked;
			_chkActivityLogRetry.Enabled			= _chkActivityLogEnabled.Checked;
			// Error targets, all four levels and the delete checkbox follow the error master
			// switch.
			_chkErrorLogFile.Enabled		 = _chkErrorLogEnabled.Checked;
			_chkErrorLogEvent.Enabled		 = _chkErrorLogEnabled.Checked;
			_rdbErrorLevelImportant.Enabled	 = _chkErrorLogEnabled.Checked;
			_rdbErrorLevelMedium.Enabled	 = _chkErrorLogEnabled.Checked;
			_rdbErrorLevelVerbose.Enabled	 = _chkErrorLogEnabled.Checked;
			_rdbErrorLevelAny.Enabled		 = _chkErrorLogEnabled.Checked;
			_chkErrorDelete.Enabled			 = _chkErrorLogEnabled.Checked;
			// Core logging has only the delete option as a dependent control.
			_chkCoreLogDelete.Enabled		 = _chkCoreLogEnabled.Checked;
		}

		/// <summary>
		/// Sets values in the controls on the page based on the diagnostics settings
		/// </summary>
		private void BindData()
		{
			// Any exception while reading the settings is reported through AppendErrorMessage
			// instead of failing the page. This includes a NullReferenceException when one of the
			// "as" casts yields null. Controls already set before the failure keep their new
			// values.
			try
			{
				// Reads the currently stored settings through the factory; the save handler writes
				// through the same factory, so a reload after saving shows what was stored.
				ISMTPDiagnosticsSettings diagnosticsSettings = SMTPAdministrationFactory.Current.GetDiagnosticsSettings() as ISMTPDiagnosticsSettings;

				// The activity bit set is read once and then tested flag by flag below.
				ActivityLogSettings activitySettings = diagnosticsSettings.ActivityLogSettings as ActivityLogSettings;
				ActivityTypeEnum activities = activitySettings.Activities;

				_chkActivityLogEnabled.Checked					= activitySettings.Enabled;
				// Each option is checked when its flag is present in the bit set. Example: if
				// activities holds Startup and Plugin, the Startup and Plugin boxes become checked
				// and Shutdown stays unchecked, because (activities & Shutdown) does not equal
				// Shutdown.
				_chkSystemStartup.Checked                       = (activities & ActivityTypeEnum.Startup) == ActivityTypeEnum.Startup;
				_chkSystemShutDown.Checked                      = (activities & ActivityTypeEnum.Shutdown) == ActivityTypeEnum.Shutdown;
				_chkActivityLogMessageEnqueued.Checked			= (activities & SMTPActivityTypeEnum.MessageEnqueued) == SMTPActivityTypeEnum.MessageEnqueued;
				_chkActivityLogMessageDequeued.Checked			= (activities & SMTPActivityTypeEnum.MessageDequeued) == SMTPActivityTypeEnum.MessageDequeued;
				_chkActivityLogMessageBypassed.Checked			= (activities & SMTPActivityTypeEnum.MessageBypassed) == SMTPActivityTypeEnum.MessageBypassed;
				_chkActivityLogProcessed.Checked				= (activities & ActivityTypeEnum.MessageProcessed) == ActivityTypeEnum.MessageProcessed;
				_chkActivityLogBlocked.Checked					= (activities & ActivityTypeEnum.MessageBlocked) == ActivityTypeEnum.MessageBlocked;
				_chkActivityLogIgnored.Checked					= (activities & ActivityTypeEnum.MessageIgnored) == ActivityTypeEnum.MessageIgnored;
				_chkActivityLogPlugin.Checked					= (activities & ActivityTypeEnum.Plugin) == ActivityTypeEnum.Plugin;
				_chkActivityLogNotifications.Checked			= (activities & SMTPActivityTypeEnum.NotificationEmail) == SMTPActivityTypeEnum.NotificationEmail;
				// Auto delete is a separate boolean on the settings, not a bit in the activity
				// set.
				_chkActivityDelete.Checked						= (activitySettings.AutoDelete);
				_chkActivityLogRetry.Checked					= (activities & SMTPActivityTypeEnum.MessageRetry) == SMTPActivityTypeEnum.MessageRetry;
			
				ExceptionLogSettings exceptionLogSettings		= diagnosticsSettings.ExceptionLogSettings as ExceptionLogSettings;
				// The error log target is also a bit set, so file and event-log logging can both
				// be on.
				DiagnosticsLogTypeEnum logType					= exceptionLogSettings.LogType;

				_chkErrorLogEnabled.Checked						= exceptionLogSettings.Enabled;
				_chkErrorLogFile.Checked						= (logType & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile;
				_chkErrorLogEvent.Checked						= (logType & DiagnosticsLogTypeEnum.adEventLog) == DiagnosticsLogTypeEnum.adEventLog;
				// Sets exactly one radio button for a known level; a level not listed here leaves
				// all four as they were, and then the save handler falls back to Important.
				switch (exceptionLogSettings.LogLevel)
				{
					case ExceptionLevelEnum.Important :
						_rdbErrorLevelImportant.Checked	= true;
						break;

					case ExceptionLevelEnum.Medium :
						_rdbErrorLevelMedium.Checked	= true;
						break;

					case ExceptionLevelEnum.Verbose :
						_rdbErrorLevelVerbose.Checked	= true;
						break;

					case ExceptionLevelEnum.Any :
						_rdbErrorLevelAny.Checked		= true;
						break;
				}
				// The error group has its own auto-delete flag, separate from the activity one.
				_chkErrorDelete.Checked							= exceptionLogSettings.AutoDelete;

				// Core logging is stored as two booleans only.
				CoreLogSettings coreLogSettings					= diagnosticsSettings.CoreLogSettings as CoreLogSettings;
				_chkCoreLogEnabled.Checked						= coreLogSettings.Enabled;
				_chkCoreLogDelete.Checked						= coreLogSettings.AutoDelete;

				SMTPProtocolLogSettings protocolLogSettings		= diagnosticsSettings.ProtocolLogSettings as SMTPProtocolLogSettings;
				// Inbound and outbound protocol logging are each shown as on when their log type
				// contains the file flag.
				_chkProtocolSMTPInbound.Checked					= ((protocolLogSettings.InboundLogSettings as SMTPLogSettings).LogTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile;
				_chkProtocolSMTPOutbound.Checked				= ((protocolLogSettings.OutboundLogSettings as SMTPLogSettings).LogTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile;
				// The single protocol delete checkbox is checked when either direction has the
				// auto-delete flag. Example: inbound adFile|adAutoDelete and outbound
				// adUnspecified give inbound checked, outbound unchecked, delete checked.
				_chkProtocolDelete.Checked						= (((protocolLogSettings.InboundLogSettings as SMTPLogSettings).LogTypes & DiagnosticsLogTypeEnum.adAutoDelete) == DiagnosticsLogTypeEnum.adAutoDelete) ||
																    (((protocolLogSettings.OutboundLogSettings as SMTPLogSettings).LogTypes & DiagnosticsLogTypeEnum.adAutoDelete) == DiagnosticsLogTypeEnum.adAutoDelete);

				// Brings the Enabled state of the dependent controls in line with the master
				// switches just loaded.
				CheckBoxLogEnabled_CheckedChanged(null, EventArgs.Empty);
			}
			catch (Exception exc)
			{
				// Shows the failure on the page; the controls may be left partly filled.
				AppendErrorMessage(exc);
			}
		}

		/// <summary>
		/// Shared by all four save buttons, so pressing any of them saves all four groups from the
		/// current control states, not only the group under that button.
		/// </summary>
		private void btnSaveLogSettings_Click(object sender, EventArgs e)
		{
			// Starts from a fresh settings object, so nothing of the previously stored settings is
			// merged. Every group is fully replaced by what the page holds.
			ISMTPDiagnosticsSettings diagnosticsSettings			= new SMTPDiagnosticsSettings();

			// Starts from Unspecified and ORs in one flag per checked box. Example: Startup and
			// Plugin checked give Unspecified | Startup | Plugin; with nothing checked the set
			// stays Unspecified.
			ActivityTypeEnum logType = ActivityTypeEnum.Unspecified;
			if (_chkSystemStartup.Checked)
			    logType |= ActivityTypeEnum.Startup;
			if (_chkSystemShutDown.Checked)
			    logType |= ActivityTypeEnum.Shutdown;
			if (_chkActivityLogMessageEnqueued.Checked)
				logType |= SMTPActivityTypeEnum.MessageEnqueued;
			if (_chkActivityLogMessageDequeued.Checked)
				logType |= SMTPActivityTypeEnum.MessageDequeued;
			if (_chkActivityLogMessageBypassed.Checked)
				logType |= SMTPActivityTypeEnum.MessageBypassed;
			if (_chkActivityLogProcessed.Checked)
				logType |= ActivityTypeEnum.MessageProcessed;
			if (_chkActivityLogBlocked.Checked)
				logType |= ActivityTypeEnum.MessageBlocked;
			if (_chkActivityLogIgnored.Checked)
			    logType |= ActivityTypeEnum.MessageIgnored;
			if (_chkActivityLogPlugin.Checked)
				logType |= ActivityTypeEnum.Plugin;
			if (_chkActivityLogNotifications.Checked)
				logType |= SMTPActivityTypeEnum.NotificationEmail;
			if (_chkActivityLogRetry.Checked)
				logType |= SMTPActivityTypeEnum.MessageRetry;

			// The activity flags are stored even when logging is disabled, so they reappear when
			// it is switched back on.
			ActivityLogSettings activitySettings = new ActivityLogSettings();
			activitySettings.Activities =logType;
			activitySettings.Enabled = _chkActivityLogEnabled.Checked;
			activitySettings.AutoDelete = _chkActivityDelete.Checked;
			diagnosticsSettings.ActivityLogSettings = activitySettings;

			// File and event-log targets are combined the same way; with neither checked the
			// target stays adUnspecified.
			DiagnosticsLogTypeEnum diagnosticsLogTypeEnum = DiagnosticsLogTypeEnum.adUnspecified;
			if(_chkErrorLogFile.Checked)
			    diagnosticsLogTypeEnum |= DiagnosticsLogTypeEnum.adFile;
			if(_chkErrorLogEvent.Checked)
			    diagnosticsLogTypeEnum |= DiagnosticsLogTypeEnum.adEventLog;
			// Important is the default when no level radio button is checked.
			ExceptionLevelEnum exceptionLevelEnum = ExceptionLevelEnum.Important;
			if(_rdbErrorLevelImportant.Checked)
				exceptionLevelEnum = ExceptionLevelEnum.Important;
			else if(_rdbErrorLevelMedium.Checked)
				exceptionLevelEnum = ExceptionLevelEnum.Medium;
			else if(_rdbErrorLevelVerbose.Checked)
				exceptionLevelEnum = ExceptionLevelEnum.Verbose;
			else if(_rdbErrorLevelAny.Checked)
				exceptionLevelEnum = ExceptionLevelEnum.Any;
			// Level, target set, enabled flag and auto delete make up the stored error settings.
			ExceptionLogSettings exceptionLogSettings = new ExceptionLogSettings();
			exceptionLogSettings.LogLevel =exceptionLevelEnum;
			exceptionLogSettings.LogType = diagnosticsLogTypeEnum;
			exceptionLogSettings.Enabled = _chkErrorLogEnabled.Checked;
			exceptionLogSettings.AutoDelete = _chkErrorDelete.Checked;
			diagnosticsSettings.ExceptionLogSettings = exceptionLogSettings;

			// Core settings are built from the two core checkboxes alone.
			CoreLogSettings coreLinSettings = new CoreLogSettings();
			coreLinSettings.Enabled = _chkCoreLogEnabled.Checked;
			coreLinSettings.AutoDelete = _chkCoreLogDelete.Checked;
			diagnosticsSettings.CoreLogSettings = coreLinSettings;

			// The protocol settings object comes from the new settings instance, not from the
			// server. Its inbound and outbound parts must already exist there, since they are cast
			// and written directly.
			SMTPProtocolLogSettings protocolLogSettings = diagnosticsSettings.ProtocolLogSettings as SMTPProtocolLogSettings;
			// The mask is reset before each direction so that inbound flags do not carry over into
			// outbound.
			diagnosticsLogTypeEnum = DiagnosticsLogTypeEnum.adUnspecified;
			if(_chkProtocolSMTPInbound.Checked)
			    diagnosticsLogTypeEnum |= DiagnosticsLogTypeEnum.adFile;
			// The one delete checkbox is applied to both directions. Example: inbound checked,
			// outbound unchecked and delete checked store inbound adFile|adAutoDelete and outbound
			// adAutoDelete alone.
			if(_chkProtocolDelete.Checked)
			    diagnosticsLogTypeEnum |= DiagnosticsLogTypeEnum.adAutoDelete;
			(protocolLogSettings.InboundLogSettings as SMTPLogSettings).LogTypes = diagnosticsLogTypeEnum;
			diagnosticsLogTypeEnum = DiagnosticsLogTypeEnum.adUnspecified;
			if(_chkProtocolSMTPOutbound.Checked)
			    diagnosticsLogTypeEnum |= DiagnosticsLogTypeEnum.adFile;
			if(_chkProtocolDelete.Checked)
			    diagnosticsLogTypeEnum |= DiagnosticsLogTypeEnum.adAutoDelete;
			(protocolLogSettings.OutboundLogSettings as SMTPLogSettings).LogTypes = diagnosticsLogTypeEnum;
			// Assigns the modified protocol object back onto the settings before they are handed
			// to the factory.
			diagnosticsSettings.ProtocolLogSettings = protocolLogSettings as SMTPProtocolLogSettings;

			// Stores the assembled settings; an exception here is not caught in this handler.
			SMTPAdministrationFactory.Current.SetDiagnosticsSettings(diagnosticsSettings);

			// Makes OnPreRender reload the stored values, so the page shows what was actually
			// saved.
			DoDataBind = true;
		}

		/// <summary>
		/// Runs after the postback event handlers, so a save in btnSaveLogSettings_Click is already
		/// done when BindData reads the settings back.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			if(DoDataBind)
				BindData();
		}

		/// <summary>
		/// Localized text table for this page: the TextID constants index both the translated
		/// resource entries and the default English strings in TEXT.
		/// </summary>
		internal sealed class SMTPAdministrationLoggingTextSection : ISMTPTextSection
        {
            /// <summary>
            /// Section name under which the translated texts for this page are looked up.
            /// </summary>
            internal const string TEXT_SECTION = "SMTPAdministrationLogging";

            /// <summary>
            /// Each constant must equal the position of its default string in TEXT; adding a text
            /// means appending to both in the same order.
            /// </summary>
            internal const int TextIDActivityLoggingSettings = 0;  // Activity logging settings
            internal const int TextIDEnableActivityLogging = 1;  // Enable activity logging
            internal const int TextIDLogActivities = 2;  // Log activities
            internal const int TextIDSystemStartup = 3;  // System startup
            internal const int TextIDSystemShutdown = 4;  // System shutdown
            internal const int TextIDMessageProcessed = 5;  // Message processed
            internal const int TextIDMessageBlocked = 6;  // Message blocked
            internal const int TextIDMessageIgnored = 7;  // Message ignored
            internal const int TextIDEmailNotificationsSent = 8;  // Email notifications sent
            internal const int TextIDAutoDeleteOldLogFiles = 9;  // Auto delete old log files
            internal const int TextIDSaveActivityLogSettings = 10;  // Save activity log settings
            internal const int TextIDMessageEnqueued = 11;  // Message enqueued
            internal const int TextIDMessageDequeued = 12;  // Message dequeued
            internal const int TextIDMessageBypassed = 13;  // Message bypassed
            internal const int TextIDErrorLogging = 14;  // Error logging
            internal const int TextIDEnableErrorLogging = 15;  // Enable error logging
            internal const int TextIDLogErrorsToFile = 16;  // Log errors to file
            internal const int TextIDLogErrorsInWindowsEventLog = 17;  // Log errors in Windows event log
            internal const int TextIDErrorLevel = 18;  // Error level
            internal const int TextIDImportant = 19;  // Important
            internal const int TextIDMedium = 20;  // Medium
            internal const int TextIDVerbose = 21;  // Verbose
            internal const int TextIDAny = 22;  // Any
            internal const int TextIDSaveErrorLoggingSettings = 23;  // Save error logging settings
            internal const int TextIDCoreLoggingSettings = 24;  // Core logging settings
            internal const int TextIDEnableCoreLogging = 25;  // Enable core logging
            internal const int TextIDSaveCoreLoggingSettings = 26;  // Save core logging settings
            internal const int TextIDAdministration = 27;  // Administration
            internal const int TextIDLogging = 28;  // Logging
            internal const int TextIDPageTitle = 29;  // Logging
            internal const int TextIDPageDescription = 30;  // Configures the system logging in |SOLUTION NAME|
            internal const int TextIDPlugin = 31;  // Plugin
            internal const int TextIDProtocolLoggingSettings = 32;  // Protocol logging settings
            internal const int TextIDEnableInboundSMTPLogging = 33;  // Enable inbound SMTP logging
            internal const int TextIDEnableOutboundSMTPLogging = 34;  // Enable outbound SMTP logging
            internal const int TextIDSaveProtocolLoggingSettings = 35;  // Save protocol logging settings
            internal const int TextIDMessageRetry = 36;  // Message retry

            /// <summary>
            /// Default English strings in TextID order, 37 entries for IDs 0 to 36; they serve as
            /// fallback when no translation exists.
            /// </summary>
            internal static readonly string[] TEXT =
               {
                  "Activity logging settings",  // 0 TextIDActivityLoggingSettings
                  "Enable activity logging",  // 1 TextIDEnableActivityLogging
                  "Log activities",  // 2 TextIDLogActivities
                  "System startup",  // 3 TextIDSystemStartup
                  "System shutdown",  // 4 TextIDSystemShutdown
                  "Message processed",  // 5 TextIDMessageProcessed
                  "Message blocked",  // 6 TextIDMessageBlocked
                  "Message ignored",  // 7 TextIDMessageIgnored
                  "Email notifications sent",  // 8 TextIDEmailNotificationsSent
                  "Auto delete old log files",  // 9 TextIDAutoDeleteOldLogFiles
                  "Save activity log settings",  // 10 TextIDSaveActivityLogSettings
                  "Message enqueued",  // 11 TextIDMessageEnqueued
                  "Message dequeued",  // 12 TextIDMessageDequeued
                  "Message bypassed",  // 13 TextIDMessageBypassed
                  "Error logging",  // 14 TextIDErrorLogging
                  "Enable error logging",  // 15 TextIDEnableErrorLogging
                  "Log errors to file",  // 16 TextIDLogErrorsToFile
                  "Log errors in Windows event log",  // 17 TextIDLogErrorsInWindowsEventLog
                  "Error level",  // 18 TextIDErrorLevel
                  "Important",  // 19 TextIDImportant
                  "Medium",  // 20 TextIDMedium
                  "Verbose",  // 21 TextIDVerbose
                  "Any",  // 22 TextIDAny
                  "Save error logging settings",  // 23 TextIDSaveErrorLoggingSettings
                  "Core logging settings",  // 24 TextIDCoreLoggingSettings
                  "Enable core logging",  // 25 TextIDEnableCoreLogging
                  "Save core logging settings",  // 26 TextIDSaveCoreLoggingSettings
                  "Administration",  // 27 TextIDAdministration
                  "Logging",  // 28 TextIDLogging
						"Logging",	// 29 TextIDPageTitle
						"Configures the system logging in |SOLUTION NAME|", // 30 TextIDPageDescription
						"Plugin", // 31 TextIDPlugin
						"Protocol logging settings",// 32 TextIDProtocolLoggingSettings
						"Enable inbound SMTP logging",// 33 TextIDEnableInboundSMTPLogging
						"Enable outbound SMTP logging",// 34 TextIDEnableOutboundSMTPLogging
						"Save protocol logging settings",// 35 TextIDSaveProtocolLoggingSettings
						"Message retry" // 36 TextIDMessageRetry
               };

            /// <summary>
            /// Looks up a text for the given language and passes the default string along as
            /// fallback.
            /// </summary>
            internal static string GetText(int languageID, int textID)
            {
                // TEXT[textID] is evaluated before the lookup, so an ID outside 0 to 36 throws
                // IndexOutOfRangeException even if a translation exists.
                return TextResource.GetText(languageID, SMTPAdministrationLoggingTextSection.TEXT_SECTION, textID, SMTPAdministrationLoggingTextSection.TEXT[textID]);
            }
        }
    }
}
