/*
 * The page shows and edits three groups of diagnostics settings: activity logging, error logging
 * and core logging. On the first request, SFPage_Load sets the localized captions, shows or hides
 * the extended log types based on the installed Exchange version, and raises the DoDataBind flag.
 * OnPreRender sees that flag and calls BindData, which reads the current settings from the
 * administration service and maps them onto the checkboxes and radio buttons. Each of the three
 * save buttons rebuilds the whole settings object from every control, sends it back, and raises
 * the flag again so the stored values are reloaded. The enable checkboxes post back, and a shared
 * handler turns the dependent controls in their group on or off.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Diagnostics;

namespace PellaLor.Exchange.Administration
{
    /// <summary>
    /// Code-behind for the logging administration page. It overrides hooks of EnterpriseBasePage
    /// and relies on that base for LanguageID and AppendErrorMessage.
    /// </summary>
    public class AdministrationLogging : EnterpriseBasePage
    {
        /// <summary>
        /// The controls below are declared in the page markup and bound to these fields by ID, so
        /// renaming a field means renaming the matching control ID too.
        /// </summary>
        protected ContentContainer SFContainer;
        protected PellaLor.Common.Web.Controls.Content MasterContent;
        protected ContentTitleControl _ctrlContentTitle;
        protected Label _lblStaticActivityLogginSettings;
        protected CheckBox _chkActivityLogEnabled;
        protected LiteralControl _lblStaticLogActivities;
        protected CheckBox _chkSystemStartup;
        protected CheckBox _chkSystemShutDown;
        protected CheckBox _chkActivityLogProcessed;
        protected CheckBox _chkActivityLogBlocked;
        protected CheckBox _chkActivityLogIgnored;
        protected CheckBox _chkActivityLogRetry;
        protected CheckBox _chkActivityLogPlugin;
        protected CheckBox _chkActivityLogNotifications;
        /// <summary>
        /// Made visible only for Exchange 2000, 2003 and 2007 installations, and hidden for any
        /// other version; the switch in SFPage_Load decides this.
        /// </summary>
        protected Control _plcExtendedSMTPLogTypes;
        protected CheckBox _chkActivityLogIntelligentRouting;
        protected CheckBox _chkActivityLogCatchAll;
        protected CheckBox _chkActivityLogWildcardAddress;
        protected CheckBox _chkActivityLogGreylisting;
        protected CheckBox _chkActivityDelete;
        /// <summary>
        /// The three save buttons share one click handler, so pressing any of them saves all three
        /// groups, not just the section the button sits in.
        /// </summary>
        protected ExImageButton _btnSaveActivityLog;
        protected Label _lblStaticErrorLogging;
        protected CheckBox _chkErrorLogEnabled;
        protected LiteralControl _lblStaticErrorActivities;
        protected CheckBox _chkErrorLogFile;
        protected CheckBox _chkErrorLogEvent;
        protected LiteralControl _lblStaticErrorLevel;
        /// <summary>
        /// The four error-level radio buttons map one to one onto ExceptionLevelEnum High, Medium,
        /// Low and Any, both in BindData and in the save handler.
        /// </summary>
        protected RadioButton _rdbErrorLevelImportant;
        protected RadioButton _rdbErrorLevelMedium;
        protected RadioButton _rdbErrorLevelVerbose;
        protected RadioButton _rdbErrorLevelAny;
        protected CheckBox _chkErrorDelete;
        protected ExImageButton _btnSaveErrorLog;
        protected Label _lblStaticCoreLogging;
        protected CheckBox _chkCoreLogEnabled;
        protected CheckBox _chkCoreLogDelete;
        protected ExImageButton _btnSaveCoreLog;

        /// <summary>
        /// Defaults to false, so a postback that only toggles an enable checkbox keeps what the
        /// user has entered instead of reloading from the service. It is set in SFPage_Load on the
        /// first request and after a save, then read in OnPreRender.
        /// </summary>
        private bool _doDataBind = false;

        private bool DoDataBind
        {
            get { return this._doDataBind; }
            set { this._doDataBind = value; }
        }

        /// <summary>
        /// Fixed identifier for this page, returned through PageGUID.
        /// </summary>
        private static readonly Guid _pageGUID = new Guid("{B9CB1500-B58D-4596-8527-9A120EA966EE}");

        #region Overriden Members

        /// <summary>
        /// Passed to the content title control in SFPage_Load as its help identifier.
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
            get { return _pageGUID; }
        }

        /// <summary>
        /// Looks up the page title and description in the logging text section for the requested
        /// language rather than the current one.
        /// </summary>
        public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
        {
            pageTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.SECTION_PAGE_TITLE);
			pageDescription = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.SECTION_PAGE_DESCRIPTION);
        }

        /// <summary>
        /// Limits the page to the enterprise administration access list.
        /// </summary>
        protected override PageAccessListEnum PageAccessList
        {
            get
            {
                return PageAccessListEnum.EnterpriseAdministration;
            }
        }
        #endregion

        /// <summary>
        /// The title is set on every request, while the control captions are set only on the first
        /// GET. ASP.NET view state keeps those captions across postbacks, so they do not need to be
        /// reassigned.
        /// </summary>
        protected override void SFPage_Load(object sender, EventArgs e)
        {
            _ctrlContentTitle.Initialize(ExchangeAdministrationLoggingTextSection.GetText(this.LanguageID, ExchangeAdministrationLoggingTextSection.SECTION_PAGE_HEADER) + " :: " +
                ExchangeAdministrationLoggingTextSection.GetText(this.LanguageID, ExchangeAdministrationLoggingTextSection.SECTION_PAGE_TITLE), this.HelpID, this.LanguageID);

            if (!Page.IsPostBack)
            {
                // The installation details are cast to InstallationDetailsEx to read the Exchange
                // server version. Versions 2000, 2003 and 2007 fall into the visible case; every
                // other value, including ones added later, hides the container.
                switch ((EnterpriseCacheManager.GetInstallationDetails(true) as InstallationDetailsEx).ExchangeServerVersion)
                {
                    case ExchangeServerVersionEnum.Exchange2000:
                    case ExchangeServerVersionEnum.Exchange2003:
                    case ExchangeServerVersionEnum.Exchange2007:
                        _plcExtendedSMTPLogTypes.Visible = true;
                        break;
                    default:
                        _plcExtendedSMTPLogTypes.Visible = false;
                        break;
                }

                // Captions are read from the same text section for the current LanguageID; several
                // delete checkboxes reuse SECTION_BTN_DELETE.
                this._chkActivityLogEnabled.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID, ExchangeAdministrationLoggingTextSection.TextIDEnableActivityLogging);
                this._chkSystemStartup.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_ENABLE_STARTUP);
                this._chkSystemShutDown.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_ENABLE_SHUTDOWN);
                this._chkActivityLogProcessed.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_PROCESSED);
                this._chkActivityLogBlocked.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_BLOCKED);
                this._chkActivityLogIgnored.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_IGNORED);
                this._chkActivityLogNotifications.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_NOTIFICATION);
                this._chkActivityDelete.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_BTN_DELETE);
                this._btnSaveActivityLog.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_BTN_SAVE);
                this._chkActivityLogPlugin.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_PLUGIN_ACTION);
                this._chkActivityLogRetry.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_MESSAGE_RETRY);

                this._chkActivityLogIntelligentRouting.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_INTELLIGENT_ROUTING);
                this._chkActivityLogCatchAll.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_CATCH_ALL);
                this._chkActivityLogGreylisting.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_GREYLISTING);
                this._chkActivityLogWildcardAddress.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_WILDCARD_ADDRESS);

                this._chkErrorLogEnabled.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID, ExchangeAdministrationLoggingTextSection.TextIDEnableErrorLogging);
                this._chkErrorLogFile.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_TO_FILE);
                this._chkErrorLogEvent.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_LOG_TO_EVENTLOG);
                this._rdbErrorLevelImportant.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_IMPORTANT);
                this._rdbErrorLevelMedium.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_MEDIUM);
                this._rdbErrorLevelVerbose.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_VERBOSE);
                this._rdbErrorLevelAny.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_ANY);
                this._chkErrorDelete.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_BTN_DELETE);
                this._btnSaveErrorLog.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_BTN_SAVE_SETTING);
                // The event-log checkbox is never shown, but BindData still sets it from the
                // adEventLog flag and the save handler still reads it. Whatever was loaded
                // therefore round-trips unchanged.
                this._chkErrorLogEvent.Visible = false;

                this._chkCoreLogEnabled.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_ENBALE_LOGGING);
                this._chkCoreLogDelete.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_BTN_DELETE);
                this._btnSaveCoreLog.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_BTN_SAVESETTING);

                // This asks OnPreRender to load the stored settings into the controls once the
                // captions above are in place.
                DoDataBind = true;
            }
        }

        /// <summary>
        /// InitializeComponent runs before base.OnInit so that AutoPostBack and the event handlers
        /// are attached before postback events are raised later in the page life cycle.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._chkActivityLogEnabled.AutoPostBack = true;
            this._chkActivityLogEnabled.CheckedChanged += new System.EventHandler(this.CheckBoxLogEnabled_CheckedChanged);
            this._chkErrorLogEnabled.AutoPostBack = true;
            this._chkErrorLogEnabled.CheckedChanged += new System.EventHandler(this.CheckBoxLogEnabled_CheckedChanged);
            this._chkCoreLogEnabled.AutoPostBack = true;
            this._chkCoreLogEnabled.CheckedChanged += new System.EventHandler(this.CheckBoxLogEnabled_CheckedChanged);
            this._btnSaveCoreLog.Click += new System.EventHandler(this.btnSaveLogSettings_Click);
            this._btnSaveErrorLog.Click += new System.EventHandler(this.btnSaveLogSettings_Click);
            this._btnSaveActivityLog.Click += new System.EventHandler(this.btnSaveLogSettings_Click);

        }

        /// <summary>
        /// Unlike the captions in SFPage_Load, these static labels are assigned every time the
        /// child controls are created, so they do not depend on view state. Three of them get a
        /// trailing colon added here rather than taking it from the text resource.
        /// </summary>
        protected override void CreateChildControls()
        {
            this._lblStaticActivityLogginSettings.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                ExchangeAdministrationLoggingTextSection.SECTION_ACTIVITY_LOGGING_SETTINGS);
            this._lblStaticLogActivities.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                ExchangeAdministrationLoggingTextSection.SECTION_LOG_ACTIVITIES) + ":";
            this._lblStaticErrorLogging.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                    ExchangeAdministrationLoggingTextSection.SECTION_ERROR_LOGGING);
            this._lblStaticErrorActivities.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                ExchangeAdministrationLoggingTextSection.SECTION_LOG_ACTIVITIES) + ":";
            this._lblStaticErrorLevel.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                ExchangeAdministrationLoggingTextSection.SECTION_LOG_LEVEL) + ":";

            this._lblStaticCoreLogging.Text = ExchangeAdministrationLoggingTextSection.GetText(LanguageID,
                ExchangeAdministrationLoggingTextSection.SECTION_CORE_LOGGING);

            base.CreateChildControls();
        }

        /// <summary>
        /// All three enable checkboxes share this handler. It ignores sender and recomputes every
        /// group from the current Checked values, which is why BindData can call it directly with a
        /// null sender. For example, clearing the activity checkbox disables its 13 dependent
        /// controls, clearing the error checkbox disables 7, and the core checkbox controls only
        /// its auto-delete box.
        /// </summary>
        private void CheckBoxLogEnabled_CheckedChanged(object sender, EventArgs e)
        {
            this._chkSystemStartup.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkSystemShutDown.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogProcessed.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogBlocked.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogIgnored.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogNotifications.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityDelete.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogPlugin.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogRetry.Enabled = this._chkActivityLogEnabled.Checked;

            this._chkActivityLogIntelligentRouting.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogCatchAll.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogGreylisting.Enabled = this._chkActivityLogEnabled.Checked;
            this._chkActivityLogWildcardAddress.Enabled = this._chkActivityLogEnabled.Checked;

            this._chkErrorLogFile.Enabled = this._chkErrorLogEnabled.Checked;
            this._chkErrorLogEvent.Enabled = this._chkErrorLogEnabled.Checked;
            this._rdbErrorLevelImportant.Enabled = this._chkErrorLogEnabled.Checked;
            this._rdbErrorLevelMedium.Enabled = this._chkErrorLogEnabled.Checked;
            this._rdbErrorLevelVerbose.Enabled = this._chkErrorLogEnabled.Checked;
            this._rdbErrorLevelAny.Enabled = this._chkErrorLogEnabled.Checked;
            this._chkErrorDelete.Enabled = this._chkErrorLogEnabled.Checked;

            this._chkCoreLogDelete.Enabled = this._chkCoreLogEnabled.Checked;
        }

        /// <summary>
        /// Fetches the current diagnostics settings and sets each control from them. Any exception
        /// is caught and shown through AppendErrorMessage, and controls that were set before the
        /// failure keep their new values.
        /// </summary>
        private void BindData()
        {
            try
            {
                IDiagnosticsSettings diagSettings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetDiagnosticsSettings();

                #region Activity Logging
                // The interface properties are cast to the concrete settings classes to reach
                // Activities, LogType, LogLevel and AutoDelete.
                ActivityLogSettings activitySettings = diagSettings.ActivityLogSettings as ActivityLogSettings;

                // Each activity checkbox is checked when its flag is fully present in the stored
                // mask. For example, Activities = Startup | MessageBlocked checks only the startup
                // and blocked boxes and clears all the others.
                ActivityTypeEnum activityType = activitySettings.Activities;

                this._chkActivityLogEnabled.Checked = activitySettings.Enabled;
                this._chkSystemStartup.Checked = (activityType & ActivityTypeEnum.Startup) == ActivityTypeEnum.Startup;
                this._chkSystemShutDown.Checked = (activityType & ActivityTypeEnum.Shutdown) == ActivityTypeEnum.Shutdown;
                this._chkActivityLogProcessed.Checked = (activityType & ActivityTypeEnum.MessageProcessed) == ActivityTypeEnum.MessageProcessed;
                this._chkActivityLogBlocked.Checked = (activityType & ActivityTypeEnum.MessageBlocked) == ActivityTypeEnum.MessageBlocked;
                this._chkActivityLogIgnored.Checked = (activityType & ActivityTypeEnum.MessageIgnored) == ActivityTypeEnum.MessageIgnored;
				this._chkActivityLogPlugin.Checked = (activityType & ActivityTypeEnum.Plugin) == ActivityTypeEnum.Plugin;
                this._chkActivityLogNotifications.Checked = (activityType & EnterpriseActivityTypeEnum.adNotificationEmail) == EnterpriseActivityTypeEnum.adNotificationEmail;
                this._chkActivityDelete.Checked = activitySettings.AutoDelete;
                this._chkActivityLogRetry.Checked = ((activityType & EnterpriseActivityTypeEnum.adMessageRetry) == EnterpriseActivityTypeEnum.adMessageRetry);

                this._chkActivityLogIntelligentRouting.Checked = ((activityType & ExchangeActivityTypeEnum.IntelligentRouting) == ExchangeActivityTypeEnum.IntelligentRouting);
                this._chkActivityLogCatchAll.Checked = ((activityType & ExchangeActivityTypeEnum.CatchAll) == ExchangeActivityTypeEnum.CatchAll);
                this._chkActivityLogGreylisting.Checked = ((activityType & ExchangeActivityTypeEnum.Greylist) == ExchangeActivityTypeEnum.Greylist);
                this._chkActivityLogWildcardAddress.Checked = ((activityType & ExchangeActivityTypeEnum.WildcardAddress) == ExchangeActivityTypeEnum.WildcardAddress);
                #endregion

                #region Error Logging
                ExceptionLogSettings errorSettings = diagSettings.ExceptionLogSettings as ExceptionLogSettings;

                DiagnosticsLogTypeEnum logType = errorSettings.LogType;

                this._chkErrorLogEnabled.Checked = errorSettings.Enabled;
                // LogType is a flag mask, so file and event-log output can both be on at once, and
                // each checkbox tests its own bit.
                this._chkErrorLogFile.Checked = (logType & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile;
                this._chkErrorLogEvent.Checked = (logType & DiagnosticsLogTypeEnum.adEventLog) == DiagnosticsLogTypeEnum.adEventLog;

                // No radio button is cleared first, so a level not listed here leaves the radio
                // selection as it already was.
                switch (errorSettings.LogLevel)
                {
                    case ExceptionLevelEnum.High:
                        this._rdbErrorLevelImportant.Checked = true;
                        break;
                    case ExceptionLevelEnum.Medium:
                        this._rdbErrorLevelMedium.Checked = true;
                        break;
                    case ExceptionLevelEnum.Low:
                        this._rdbErrorLevelVerbose.Checked = true;
                        break;
                    case ExceptionLevelEnum.Any:
                        this._rdbErrorLevelAny.Checked = true;
                        break;
                    default:
                        break;
                }
                this._chkErrorDelete.Checked = errorSettings.AutoDelete;
                #endregion

                #region Core logging
                // Core logging has only the enabled and auto-delete settings, with no activity or
                // level mask.
                CoreLogSettings coreSettings = diagSettings.CoreLogSettings as CoreLogSettings;
                this._chkCoreLogEnabled.Checked = coreSettings.Enabled;
                this._chkCoreLogDelete.Checked = coreSettings.AutoDelete;

                #endregion

                // Setting Checked from code does not raise CheckedChanged, so the handler is
                // called here to make the dependent controls' Enabled state match the loaded
                // values.
                CheckBoxLogEnabled_CheckedChanged(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                this.AppendErrorMessage(ex);
            }
        }

        /// <summary>
        /// Builds a fresh DiagnosticsSettings from every control on the page, whichever save button
        /// was pressed, and sends it back in one call.
        /// </summary>
        private void btnSaveLogSettings_Click(object sender, EventArgs e)
        {
            IDiagnosticsSettings diagSettings = new DiagnosticsSettings();

            #region ActivityLogging
            // Starts from Unspecified and ORs in one flag per checked box. For example, checking
            // only startup and retry gives Startup | adMessageRetry. Flags from the activity,
            // enterprise activity and Exchange activity enums all go into the same mask.
            ActivityTypeEnum activityType = ActivityTypeEnum.Unspecified;

            if (this._chkSystemStartup.Checked)
                activityType |= ActivityTypeEnum.Startup;
            if (this._chkSystemShutDown.Checked)
                activityType |= ActivityTypeEnum.Shutdown;
            if (this._chkActivityLogProcessed.Checked)
                activityType |= ActivityTypeEnum.MessageProcessed;
            if (this._chkActivityLogBlocked.Checked)
                activityType |= ActivityTypeEnum.MessageBlocked;
            if (this._chkActivityLogIgnored.Checked)
                activityType |= ActivityTypeEnum.MessageIgnored;
			if (this._chkActivityLogPlugin.Checked)
				activityType |= ActivityTypeEnum.Plugin;
            if (this._chkActivityLogNotifications.Checked)
                activityType |= EnterpriseActivityTypeEnum.adNotificationEmail;
            if (this._chkActivityLogRetry.Checked)
                activityType |= EnterpriseActivityTypeEnum.adMessageRetry;

            if (this._chkActivityLogIntelligentRouting.Checked)
                activityType |= ExchangeActivityTypeEnum.IntelligentRouting;
            if (this._chkActivityLogCatchAll.Checked)
                activityType |= ExchangeActivityTypeEnum.CatchAll;
            if (this._chkActivityLogGreylisting.Checked)
                activityType |= ExchangeActivityTypeEnum.Greylist;
            if (this._chkActivityLogWildcardAddress.Checked)
                activityType |= ExchangeActivityTypeEnum.WildcardAddress;

            // Activities is saved even when activity logging is disabled, so the chosen types are
            // kept for when it is enabled again.
            ActivityLogSettings activitySettings = new ActivityLogSettings();
            activitySettings.Activities = activityType;
            activitySettings.Enabled = this._chkActivityLogEnabled.Checked;
            activitySettings.AutoDelete = this._chkActivityDelete.Checked;

            diagSettings.ActivityLogSettings = activitySettings;
            #endregion

            #region ErrorLogging
            // Built the same way as the activity mask, starting from adUnspecified, so leaving
            // both boxes unchecked saves adUnspecified.
            DiagnosticsLogTypeEnum logType = DiagnosticsLogTypeEnum.adUnspecified;

            if (this._chkErrorLogFile.Checked)
                logType |= DiagnosticsLogTypeEnum.adFile;
            if (this._chkErrorLogEvent.Checked)
                logType |= DiagnosticsLogTypeEnum.adEventLog;

            // Falls back to High when no radio button is checked, for example after BindData met a
            // level it did not recognise.
            ExceptionLevelEnum logLevel = ExceptionLevelEnum.High;

            // The if/else chain takes the first checked radio in the order Important, Medium,
            // Verbose, Any.
            if (this._rdbErrorLevelImportant.Checked)
                logLevel = ExceptionLevelEnum.High;
            else if (this._rdbErrorLevelMedium.Checked)
                logLevel = ExceptionLevelEnum.Medium;
            else if (this._rdbErrorLevelVerbose.Checked)
                logLevel = ExceptionLevelEnum.Low;
            else if (this._rdbErrorLevelAny.Checked)
                logLevel = ExceptionLevelEnum.Any;

            ExceptionLogSettings errorSettings = new ExceptionLogSettings();
            errorSettings.LogLevel = logLevel;
            errorSettings.LogType = logType;
            errorSettings.Enabled = this._chkErrorLogEnabled.Checked;
            errorSettings.AutoDelete = this._chkErrorDelete.Checked;

            diagSettings.ExceptionLogSettings = errorSettings;
            #endregion

            #region Core logging
            // Core settings take only the two checkbox values.
            CoreLogSettings coreSettings = new CoreLogSettings();
            coreSettings.Enabled = this._chkCoreLogEnabled.Checked;
            coreSettings.AutoDelete = this._chkCoreLogDelete.Checked;

            diagSettings.CoreLogSettings = coreSettings;

            #endregion

            // The save goes through the same service instance that BindData reads from.
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetDiagnosticsSettings(diagSettings);

            // Raising the flag makes OnPreRender reload from the service, so the page shows the
            // settings as they were stored rather than as they were posted.
            this.DoDataBind = true;
        }

        /// <summary>
        /// OnPreRender runs after postback event handlers, so a flag raised by the save click is
        /// seen in the same request. The base runs first, then the bind.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (DoDataBind)
                BindData();
        }
    }
}
