using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using TabCtrl=PellaLor.Common.Web.Controls.TabCtrl;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor.Web
{
    /// <summary>
    /// Class for controlling the administration hooks of the plugin.
    /// </summary>
    public sealed class WindowsUpdateMonitorServiceAdministration : PluginServiceAdministration
    {
        /// <summary>
        /// The constructor for instansiating the class.
        /// </summary>
        public WindowsUpdateMonitorServiceAdministration()
        {
        }

        /// <summary>
        /// The constructor for instansiating the class.
        /// </summary>
        public WindowsUpdateMonitorServiceAdministration(ISettings pluginSettings) : base(pluginSettings)
        {
        }

        /// <summary>
        /// Create the default settings object for the plugin
        /// </summary>
        /// <returns>
        /// The default settings object for the plugin.
        /// The Implementing Plugin has to copy the settings from the PluginSettings for editing in a subtype.
        /// </returns>
        protected override ISettings CreateDefaultSettings()
        {
            return new WindowsUpdateMonitorServiceSettings(); 
        }

        /// <summary>
        /// The Copyright string.
        /// </summary>
        /// <remarks>
        /// This value should be overloaded by the individual plugins and contain the name of the copyright owner.
        /// </remarks>
        public override string Copyright
        {
            get
            {
                // The year is computed from the UTC clock on every read.
                return "(c) PellaLor ApS, 2013-" + DateTime.UtcNow.Year;
            }
        }

        /// <summary>
        /// Method for setting the control enabled/disabled status (according to the administration activation)
        /// </summary>
        /// <param name="administrationAllowed">
        /// The administration allow status.
        /// </param>
        /// <remarks>
        /// Should be implemented in the entending client administration interface
        /// </remarks>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            // The check-time control is not set here. Its enabled state follows the monitoring
            // checkbox instead.
            _chkMonitoringEnabled.Enabled = administrationAllowed;
            _btnCheckNow.Enabled = administrationAllowed;
            _btnSaveChanges.Enabled = administrationAllowed;
        }

        /// <summary>
        /// The module description string.
        /// </summary>
        /// <remarks>
        /// This string is displayed in the progress information.
        /// </remarks>
        public override string ModuleDescription
        {
            get
            {
                return WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.ModuleDescription);
            }
        }

        /// <summary>
        /// The module long name string.
        /// </summary>
        /// <remarks>
        /// This string is displayed as the module information.
        /// </remarks>
        public override string ModuleFullName
        {
            get
            {
                return WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.ModuleName);
            }
        }

        /// <summary>
        /// The module short name string.
        /// </summary>
        /// <remarks>
        /// This string uniquely identifies the module.
        /// </remarks>
        public override string ModuleShortName
        {
            get
            {
                // The short name equals the localized full name, so it varies with LanguageID.
                return ModuleFullName;
            }
        }

        /// <summary>
        /// Creates child controls for the ASP.NET server control to use when the request is processed.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _checkTimeCtrl = new TimeSelectionControl(TimeSelectionControl.ViewTypeEnum.WeekdaysTimes);
            _checkTimeCtrl.ID = "_checkTimeCtrl";
            _checkTimeCtrl.LanguageID = LanguageID;

            _chkMonitoringEnabled = new CheckBox();
            _chkMonitoringEnabled.ID = "_chkMonitoringEnabled";
            // AutoPostBack makes a click on the checkbox post back at once, so the check-time
            // control is enabled or disabled without a save.
            _chkMonitoringEnabled.AutoPostBack = true;
            _chkMonitoringEnabled.CheckedChanged += new EventHandler(_chkMonitoringEnabled_CheckedChanged);

            _btnCheckNow = new ExImageButton();
            _btnCheckNow.ID = "_btnCheckNow";
            _btnCheckNow.Text = WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.CheckNow);
            _btnCheckNow.Click += new EventHandler(_btnCheckNow_Click);

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.ID.SaveChanges);
            _btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

            _dlgMessageBox = new ModalDialogMessageBox();
            _dlgMessageBox.ID = "_dlgMessageBox";
            _dlgMessageBox.Visible = false;
            // Ok is the default. OnInitializePluginControl switches the dialog to YesNo for the
            // Microsoft Update question.
            _dlgMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Ok;
            _dlgMessageBox.LanguageID = LanguageID;
            _dlgMessageBox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgMessageBox_OnModalDialogClose);

            _ctrlWindowsUpdateEntries = new TogglePanelsCtrl();
            _ctrlWindowsUpdateEntries.ID = "_ctrlWindowsUpdateEntries";

            _litNoWindowsUpdateEntries = new LiteralControl();
            _litNoWindowsUpdateEntries.ID = "_litNoWindowsUpdateEntries";

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, (int)CommonPhrases.ID.Configuration));
            _tabCtrl.AddTab(WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.MicrosoftUpdates));
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, (int)CommonPhrases.ID.Help));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _plcConfiguration = new Control();
            _plcConfiguration.ID = "_plcConfiguration";
            _plcConfiguration.EnableViewState = true;

            _plcWindowsUpdates = new Control();
            _plcWindowsUpdates.ID = "_plcWindowsUpdates";
            _plcWindowsUpdates.EnableViewState = true;

            _plcHelp = new Control();
            _plcHelp.ID = "_plcHelp";
            _plcHelp.EnableViewState = true;

            // The three placeholders add only rows, so they must be added between this opening
            // table markup and the closing tag added below.
            ControlCollectionExtensionHelper.Add(this, "<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">" +
                                   "<tr><td>",
                _tabCtrl,
                                    "</td></tr>" +
                                    "<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\">" +
                                        "<img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/>" +
                                    "</td></tr>");

            // This order sets the rendering order. All three placeholders are always present;
            // SetVisibleTab shows only one of them.
            Controls.Add(_plcConfiguration);
            Controls.Add(_plcWindowsUpdates);
            Controls.Add(_plcHelp);

            ControlCollectionExtensionHelper.Add(this,   "</table>");

            // Added after the table is closed, so the dialog renders outside the table.
            Controls.Add(_dlgMessageBox);

            ControlCollectionExtensionHelper.Add(_plcConfiguration, 
                                "<tr><td>" + WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.MonitoringEnabled) + ":&nbsp;",
                                _chkMonitoringEnabled,
                                "<br/><br/></td></tr>");
            ControlCollectionExtensionHelper.Add(_plcConfiguration,
                                "<tr><td>" + WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.CheckTimes) + ":<br/>",
                                _checkTimeCtrl,
                                "<br/></td></tr>");
            ControlCollectionExtensionHelper.Add(_plcConfiguration,
                                "<tr><td>",
                                _btnSaveChanges,
                                "<br/></td></tr>");
            ControlCollectionExtensionHelper.Add(_plcConfiguration,
                                "<tr><td>",
                                _btnCheckNow,
                                "<br/></td></tr>");

            ControlCollectionExtensionHelper.Add(_plcWindowsUpdates,
                                "<tr><td>");
            ControlCollectionExtensionHelper.Add(_plcWindowsUpdates,
                                _ctrlWindowsUpdateEntries);
            ControlCollectionExtensionHelper.Add(_plcWindowsUpdates,
                                _litNoWindowsUpdateEntries);
            ControlCollectionExtensionHelper.Add(_plcWindowsUpdates,
                                "</td></tr>");

            ControlCollectionExtensionHelper.Add(_plcHelp,
                                "<tr><td>" + WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.Description) + "</td></tr>");
        }

        void _dlgMessageBox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            // Only the "YES" result enables Microsoft Update; any other result does nothing.
            if (e != null && e.Result == "YES")
            {
                // The method is called by name, so the string must match the name the service side
                // handles.
                PluginMethodInvocation("EnableMicrosoftUpdate", false);
            }
        }

        void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            // Only these two fields are changed; the other settings are written back as fetched.
            WindowsUpdateMonitorServiceSettings settings = GetSettings() as WindowsUpdateMonitorServiceSettings;
            settings.UpdateTime = _checkTimeCtrl.Selections;
            settings.MonitoringEnabled = _chkMonitoringEnabled.Checked;
            SetSettings(settings);
        }

        void _btnCheckNow_Click(object sender, EventArgs e)
        {
            // This only starts the check. The dialog reports that a check started, not what it
            // found.
            PluginMethodInvocation("CheckNow", false);

            _dlgMessageBox.Message = WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.CheckStarted);
            _dlgMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Message;
            _dlgMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Ok;
            _dlgMessageBox.Visible = true;
            _dlgMessageBox.InitializeDialog = true;
        }

        void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        void SetVisibleTab(int idx)
        {
            // Exactly one placeholder is visible for index 0 to 2, and any other index hides all
            // three.
            _plcConfiguration.Visible = (idx == TabID_Configuration);
            _plcWindowsUpdates.Visible = (idx == TabID_WindowsUpdates);
            _plcHelp.Visible = (idx == TabID_Help);
        }

        void _chkMonitoringEnabled_CheckedChanged(object sender, EventArgs e)
        {
            _checkTimeCtrl.Enabled = _chkMonitoringEnabled.Checked;
        }

        /// <summary>
        /// Method for initializing the plugin settings according to the controls.
        /// </summary>
        protected override void OnInitializePluginControl()
        {
            WindowsUpdateMonitorServiceSettings settings = GetSettings() as WindowsUpdateMonitorServiceSettings;
            if (settings != null)
            {
                _checkTimeCtrl.Selections = settings.UpdateTime;
                _chkMonitoringEnabled.Checked = settings.MonitoringEnabled;
                // Called directly because setting Checked in code raises no CheckedChanged event.
                // This keeps the check-time control's enabled state in line with the loaded value.
                _chkMonitoringEnabled_CheckedChanged(null, EventArgs.Empty);

                // Only an explicit False prompts the user; any other TriState value shows no
                // question.
                if (settings.MicrosoftUpdateServiceEnabled == TriState.False)
                {
                    _dlgMessageBox.Message = WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.EnableMicrosoftUpdates);
                    _dlgMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Question;
                    _dlgMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
                    _dlgMessageBox.Visible = true;
                    _dlgMessageBox.InitializeDialog = true;
                }
            }        
            // The Configuration tab is shown again on every initialization, whatever tab was
            // selected before.
            SetVisibleTab(TabID_Configuration);
        }

        /// <summary>
        /// Validate settings
        /// </summary>
        /// <returns>
        /// True if the settings are currently valid otherwise False.
        /// </returns>
        public override bool ValidateSettings()
        {
            return true;
        }

        /// <summary>
        /// Pre render for synchronizing language changes and potentially bind information to the labels.
        /// Note: that OnPreRender is always called before Render
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // Updates are fetched only while that tab is visible, and then on every render of that
            // tab.
            if (_plcWindowsUpdates.Visible)
            {
                DataBindWindowsUpdateEntries();
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// DataBind Windows Update Entries
        /// </summary>
        private void DataBindWindowsUpdateEntries()
        {
            // The result is null when it is not a WindowsUpdateEntryList, and that case is shown
            // the same as an empty list.
            WindowsUpdateEntryList entryList = PluginMethodInvocation("GetWindowsUpdates", true) as WindowsUpdateEntryList;

            if (entryList != null &&
                entryList.Count > 0)
            {
                _ctrlWindowsUpdateEntries.Visible = true;

                // The array is indexed with the HEADER_ constants, so it needs at least four
                // entries in the order Title, Severity, SupportUrl, Description.
                string[] headers = WindowsUpdateMonitorServiceTextResource.GetMultipleEntryText(LanguageID, (int)TextID.WindowsUpdatesHeaders_0);

                // One builder serves all entries. BuildWindowsUpdateInformationContent resets its
                // Length on each call and returns a string copy of the content.
                StringBuilder sb = new StringBuilder(2048); //2KB
                foreach (WindowsUpdateEntry winUpdateEntry in entryList)
                {
                    _ctrlWindowsUpdateEntries.AddHTMLContent(Functions.HtmlEncode(winUpdateEntry.Title),
                                                              BuildWindowsUpdateInformationContent(winUpdateEntry, sb, headers),
                                                              false);
                }
            }
            else
            {
                // When entries are shown, the literal's text is never set, so only one of the two
                // controls shows content.
                _ctrlWindowsUpdateEntries.Visible = false;

                _litNoWindowsUpdateEntries.Text = WindowsUpdateMonitorServiceTextResource.GetText(LanguageID, (int)TextID.NoWindowsUpdates);
            }
        }

        /// <summary>
        /// Build the HTML Content for the Windows Update entry.
        /// </summary>
        /// <param name="entry">
        /// The Windows Update Entry.
        /// </param>
        /// <param name="html">
        /// The StringBuilder used to build the HTML content
        /// </param>
        /// <param name="headers">
        /// The text headers to write before the corresponding content
        /// The headers are specified as follows:
        /// 0. Title
        /// 1. Severity
        /// 2. SupportUrl
        /// 3. Description
        /// </param>
        /// <returns>
        /// The HTML Content
        /// </returns>
        public static string BuildWindowsUpdateInformationContent(WindowsUpdateEntry entry, StringBuilder html, string[] headers)
        {
            // Build content
            html.Length = 0;

            // Title
            html.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" style=\"border-width:0px;\">"); 
            html.Append("<tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
            html.Append(headers[HEADER_TITLE]);
            html.Append(":</td><td>");
            html.Append(Functions.HtmlEncode(entry.Title));
            html.Append("</td></tr>");

            // Description
            html.Append("<tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\" colspan=\"2\">");
            html.Append(headers[HEADER_DESCRIPTION]);
            html.Append(":</td></tr><tr><td colspan=\"2\">");
            html.Append(Functions.HtmlEncode(entry.Description));
            html.Append("</td></tr>");

            // Support URL
            html.Append("<tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
            html.Append(headers[HEADER_SUPPORTURL]);
            html.Append(":</td><td>");
            // The URL is encoded for the link target and the visible link text.
            html.AppendFormat("<a href=\"{0}\" target=\"_blank\">{1}</a>", Functions.HtmlEncode(entry.SupportUrl), Functions.HtmlEncode(entry.SupportUrl));
            html.Append("</td></tr>");

            // Severity (optional, hence it may be null or empty)
            if (!String.IsNullOrEmpty(entry.Severity))
            {
                // The Severity row is written only when the value is non-empty, and only then is
                // headers[1] read.
                html.Append("<tr><td style=\"width:1px;white-space:nowrap;font-weight:bold;\">");
                html.Append(headers[HEADER_SEVERITY]);
                html.Append(":</td><td>");
                html.Append(Functions.HtmlEncode(entry.Severity));
                html.Append("</td></tr>");
            }

            html.Append("</table>");
            return html.ToString();
        }
        #region Constants

        /// <summary>
        /// These values must match the order of the AddTab calls in CreateChildControls.
        /// </summary>
        const int TabID_Configuration = 0;
        const int TabID_WindowsUpdates = 1;
        const int TabID_Help = 2;

        /// <summary>
        /// These indexes follow the order of the header text resource, not the order in which the
        /// rows are rendered (title, description, support URL, severity).
        /// </summary>
        const int HEADER_TITLE = 0;
        const int HEADER_SEVERITY = 1;
        const int HEADER_SUPPORTURL = 2;
        const int HEADER_DESCRIPTION = 3;
        #endregion

        #region Controls

        TabCtrl _tabCtrl;

        TimeSelectionControl _checkTimeCtrl;
        CheckBox _chkMonitoringEnabled;

        Control _plcConfiguration;
        Control _plcWindowsUpdates;
        Control _plcHelp;

        ExImageButton _btnCheckNow;
        ExImageButton _btnSaveChanges;

        TogglePanelsCtrl _ctrlWindowsUpdateEntries;

        ModalDialogMessageBox _dlgMessageBox;

        LiteralControl _litNoWindowsUpdateEntries;
        #endregion

    }
}
