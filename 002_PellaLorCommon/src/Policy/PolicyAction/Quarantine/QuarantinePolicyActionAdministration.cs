/*
 * Builds and drives the admin page for the quarantine policy action. The page has a checkbox and a
 * two-digit textbox for deleting quarantined mail after a number of days, and a weekly time grid
 * for notification times. A button asks the policy action to send the quarantine messages now. The
 * fields exist only after CreateChildControls, so the Load handler calls EnsureChildControls
 * before it reads or writes them. On Load the inputs are filled from the stored settings when
 * initialization is requested, and on postback they are validated. Reading PluginSettings copies
 * the validated inputs back into the stored settings object.
 */
namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    using System;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using PellaLor.Common.Web.Controls;

    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Web.Controls;

    /// <summary>
    ///	Represents a <see cref="PolicyActionAdministration">policy action administration</see>
    ///	control used to change and display the settings for the quarantine with an policy action.
    /// </summary>
    public sealed class QuarantinePolicyActionAdministration : PolicyActionAdministration
    {
        #region Constants

        /// <summary>
        /// The number of columns of week schedule
        /// </summary>
        private const int WEEK_VIEW_COLUMNS = 24;
        /// <summary>
        /// The number of rows of week schedule
        /// </summary>
        private const int WEEK_VIEW_ROWS = 7;
        /// <summary>
        /// The number of the image buttons of the week schedule
        /// </summary>
        private const int WEEK_VIEW_NUMBER_OF_CLICKABLE_IMAGES = WEEK_VIEW_ROWS * WEEK_VIEW_COLUMNS;

        #endregion

        #region Fields

        /// <summary>
        /// ckeckbox for optional delete of the quarantine
        /// </summary>
        private System.Web.UI.WebControls.CheckBox
            _chkDeleteMails;

        /// <summary>
        /// textbox for retentionday of the quarantine
        /// </summary>
        private ExTextBox 
            _txtRetentionDays;

        /// <summary>
        /// retentiondays prefix message
        /// </summary>
        private LiteralControl
            _lblRentionDaysPrefixMessage;
        
        /// <summary>
        /// retentiondays suffix message
        /// </summary>
        private LiteralControl
            _lblRentionDaysSuffixMessage;

        /// <summary>
        /// Error message for invalid retentiondays
        /// </summary>
        private LiteralControl _lblRetentionDaysErrorMessage;


        /// <summary>
        /// button for sending selected Quarantine message in Quarantine settings
        /// </summary>
        private ExImageButton 
            _btnSendQuarantineMessages;

        /// <summary>
        /// week view for the time selection
        /// </summary>
        private TimeSelectionControl _timeCtrl;

        #endregion

        #region Constructor

        public QuarantinePolicyActionAdministration()
            : base()
        {
        }

        /// <summary>
        /// Starts from the given settings, which the Load handler and the PluginSettings getter
        /// cast to QuarantinePolicyActionSettings.
        /// </summary>
        public QuarantinePolicyActionAdministration(ISettings settings)
            : base(settings)
        {
        }

        #endregion

        #region Properties

        #region Overridden from Plugin
        /// <summary>
        /// Defaults are a new quarantine settings object, the type that the Load handler and the
        /// PluginSettings getter cast the base settings to.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            return new QuarantinePolicyActionSettings();
        }

        public override PellaLor.Common.Plugin.v1.ISettings PluginSettings
        {
            // Reading the settings also saves the form. If the inputs validate, the retention
            // days, the enabled flag, the view type and the time grid overwrite those fields on
            // the existing object, and its other values are kept. If validation fails, the stored
            // object comes back unchanged.
            get
            {

                QuarantinePolicyActionSettings settings = base.PluginSettings as QuarantinePolicyActionSettings;

                // Only "save" if no validation problems occure
                int retentionDays;
                bool[,] notificationTime;
                if (this.ValidateSettings(out retentionDays, out notificationTime) == true)
                {
                    settings.RetentionDays = retentionDays;
                    // Fixed to Advanced because the time control is always built in the Advanced
                    // view.
                    settings.NotificationType = TimeSelectionControl.ViewTypeEnum.Advanced;
                    settings.NotificationTime = notificationTime;
                    settings.RetentionEnabled = this._chkDeleteMails.Checked;
                }

                return settings;
            }
            set
            {
                base.PluginSettings = value;
            }
        }


        #endregion

        #region Overridden from PolicyActionAdministration
        /// <summary>
        /// Only the send button and the time grid follow the administration right; the retention
        /// inputs are left as they are. The method uses child controls directly, so they must
        /// already have been created when it is called.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            this._btnSendQuarantineMessages.Enabled = administrationAllowed;
            this._timeCtrl.Enabled = administrationAllowed;
        }

        #endregion

        #region Overridden from BasePluginAdministration

        public override string ModuleDescription
        {
            get
            {
                return QuarantinePolicyActionTextResource.GetText((int)this.LanguageID, (int)QuarantinePolicyActionTextResource.Index.PolicyAction_QuarantineActionDescription);
            }
        }
        public override string ModuleFullName
        {
            get
            {
                return QuarantinePolicyActionTextResource.GetText((int)this.LanguageID, (int)QuarantinePolicyActionTextResource.Index.PolicyAction_QuarantineActionName);
            }
        }
        /// <summary>
        /// The short name and the full name are the same localized string.
        /// </summary>
        public override string ModuleShortName
        {
            get
            {
                return this.ModuleFullName;
            }
        }


        /// <summary>
        /// Runs the full check and discards the parsed values; the Load handler uses the result to
        /// decide whether to show the error line.
        /// </summary>
        public override bool ValidateSettings()
        {
            int retentionDays;
            bool[,] notificationTime;

            // Only "save" if no validation problems occure
            return this.ValidateSettings(out retentionDays, out notificationTime);
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Returns false when the textbox is empty while deletion is checked, or when its trimmed
        /// text is not a whole number from 1 to 99. The range check runs whatever the checkbox
        /// state, so an unparsable value fails even with deletion switched off. For example, " 7 "
        /// passes and yields 7, while "0" and "ab" both fail.
        /// </summary>
        private bool ValidateSettings(out int retentionDays, out bool[,] notificationTime)
        {
            bool ok = true;
            notificationTime = null;

            // Keeps 10 only when the empty-and-checked test short-circuits the parse. Otherwise
            // TryParse overwrites it, leaving 0 when parsing fails.
            retentionDays = 10;

            // want to delete mails, but no retention days
            if ((this._txtRetentionDays.IsEmpty && this._chkDeleteMails.Checked == true)
                ||
                (
                    (Int32.TryParse(this._txtRetentionDays.Text.Trim(), out retentionDays) == false
                    || retentionDays < 1
                    || retentionDays > 99)
                )
            )
            {
                ok = false;
            }
            
            // The grid selection is returned even when validation failed, but both callers use it
            // only when the result is true.
            notificationTime = this._timeCtrl.Selections;

            return ok;
        }


        protected override void CreateChildControls()
        {
            //
            // _chkDeleteMails
            //
            this._chkDeleteMails = new CheckBox();
            this._chkDeleteMails.ID = "_chkDeleteMails";
            this._chkDeleteMails.Text = "";
            // Posts back on every toggle so the server-side handler can enable or disable the days
            // textbox.
            this._chkDeleteMails.AutoPostBack = true;
            this._chkDeleteMails.CheckedChanged += new EventHandler(this._chkDeleteMails_CheckedChanged);

            //
            // _txtRetentionDays
            //
            this._txtRetentionDays = new ExTextBox();
            this._txtRetentionDays.ID = "_txtRetentionDays";
            this._txtRetentionDays.WaterMarkText = QuarantinePolicyActionTextResource.GetText((int)this.LanguageID, (int)QuarantinePolicyActionTextResource.Index.PolicyAction_Quarantine_Watermark_RetentionDays);
            // A Unit parsed from a bare number is measured in pixels.
            this._txtRetentionDays.Width = new Unit("40");
            // Two digits cover the 1 to 99 range that validation enforces; the box starts at 10.
            this._txtRetentionDays.MaxLength = 2;
            this._txtRetentionDays.Text = "10";

            //
            // _lblRetentionDaysErrorMessage
            //
            this._lblRetentionDaysErrorMessage = new LiteralControl();
            this._lblRetentionDaysErrorMessage.Text = "<br/><font color=\"red\">"
                + QuarantinePolicyActionTextResource.GetText((int)this.LanguageID, (int)QuarantinePolicyActionTextResource.Index.PolicyAction_Quarantine_RetentionDaysError)
                + "</font>";
            // Stays hidden until the Load handler finds a postback that fails validation.
            this._lblRetentionDaysErrorMessage.Visible = false;


            //
            // retentiondays Labels
            //
            this._lblRentionDaysPrefixMessage = new LiteralControl();
            // Replaces the {0} placeholder with a pipe so the sentence can be split around the
            // textbox. The first pipe found becomes the split point, including a pipe that was
            // already in the text.
            this._lblRentionDaysPrefixMessage.Text = QuarantinePolicyActionTextResource.GetText((int)this.LanguageID, (int)QuarantinePolicyActionTextResource.Index.PolicyAction_Quarantine_lblDeleteMails_Message0)
                .Replace("{0}", "|");

            // Example: "Delete after {0} days" gives the prefix "Delete after " and the suffix
            // "&nbsp; days". With the placeholder at the end, the suffix is empty. With no pipe at
            // all, the suffix control is never created and the prefix keeps the whole text.
            int i = _lblRentionDaysPrefixMessage.Text.IndexOf("|");
            if (i > -1)
            {
                this._lblRentionDaysSuffixMessage = new LiteralControl();

                //split the text in 2 parts with one at each side of the textbox
                if (i + 1 != _lblRentionDaysPrefixMessage.Text.Length) 
                    this._lblRentionDaysSuffixMessage.Text = "&nbsp;" + _lblRentionDaysPrefixMessage.Text.Substring(i + 1);
                else
                    this._lblRentionDaysSuffixMessage.Text = "";
                _lblRentionDaysPrefixMessage.Text = _lblRentionDaysPrefixMessage.Text.Substring(0, i);
            }

            //
            // _btnSendQuarantineMessages
            //
            this._btnSendQuarantineMessages = new ExImageButton();
            // The caption comes from the retention log's send-mail text.
            this._btnSendQuarantineMessages.Text = QuarantinePolicyActionTextResource.GetText((int)this.LanguageID, (int)QuarantinePolicyActionTextResource.Index.RetentionLog_Row_SendMail);
            this._btnSendQuarantineMessages.Click += new System.EventHandler(this._btnSendQuarantineMessages_Click);

            //
            // _timeCtrl
            //
            this._timeCtrl = new TimeSelectionControl(TimeSelectionControl.ViewTypeEnum.Advanced);
            // A fixed ID keeps the grid's posted state tied to the same control across postbacks.
            this._timeCtrl.ID = "_timeCtrl";

            // The layout is a one-column table holding, in order: the description, the delete
            // checkbox with the days sentence around the textbox, the error line, the grid
            // caption, the time grid and the send button. Controls must be added in this order,
            // because the literals open and close the cells around them.
            this.Controls.Add(new LiteralControl(
                "<table cellpadding=\"2\" cellspacing=\"2\" style=\"border-width:0px;width:100%;\"><tr><td colspan=\"2\">"));
            // The description format string takes bold start, bold end with a break, and a double
            // break as arguments 0 to 2.
            this.Controls.Add(new LiteralControl(
                string.Format(QuarantinePolicyActionTextResource.GetText((int)this.LanguageID, (int)QuarantinePolicyActionTextResource.Index.PolicyAction_Quarantine_PageDescription)
                    , "<b>", "</b><br/>", "<br/><br/>") + "<br/><br/>"));
            this.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">"));
            this.Controls.Add(this._chkDeleteMails);
            this.Controls.Add(this._lblRentionDaysPrefixMessage);
            this.Controls.Add(this._txtRetentionDays);
            this.Controls.Add(this._lblRentionDaysSuffixMessage);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">"));
            this.Controls.Add(this._lblRetentionDaysErrorMessage);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">"));
            this.Controls.Add(new LiteralControl("<br/><br/>"
                + QuarantinePolicyActionTextResource.GetText((int)this.LanguageID, (int)QuarantinePolicyActionTextResource.Index.PolicyAction_Quarantine_cbtnSendMail_Message)
                + ":<br/>"));
            this.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"vertical-align:top;\">"));
            this.Controls.Add(this._timeCtrl);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td><br/>"));
            this.Controls.Add(_btnSendQuarantineMessages);
            this.Controls.Add(new LiteralControl("</td></tr></table>"));

            base.CreateChildControls();
        }

        /// <summary>
        /// Calls the base first, then subscribes the Load handler that fills and checks the inputs.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            this.Load += new System.EventHandler(this.QuarantinePolicyActionAdministration_Load);
        }

        /// <summary>
        /// Event receiver for the Load event.
        /// </summary>
        /// <param name="sender">Control that caused the event</param>
        /// <param name="e">Event arguments.</param>
        private void QuarantinePolicyActionAdministration_Load(object sender, EventArgs e)
        {
            // Creates the child controls if needed, because every field used below is assigned
            // only in CreateChildControls.
            this.EnsureChildControls();

            // Stored values are loaded only when initialization is requested and settings exist.
            // Otherwise the inputs keep whatever the browser posted.
            if (this.InitializePluginControl == true && base.PluginSettings != null)
            {
                QuarantinePolicyActionSettings settings = base.PluginSettings as QuarantinePolicyActionSettings;

                this._chkDeleteMails.Checked = settings.RetentionEnabled;
                this._txtRetentionDays.Text = System.Convert.ToString(settings.RetentionDays);

                // update the enabled state of the retention days textbox
                this._chkDeleteMails_CheckedChanged(null, EventArgs.Empty);

                //
                // initialize the currently selected weekly schedule
                //
                
                // selection[row, col] = selected
                bool[,] selection = new bool[this._timeCtrl.Rows, this._timeCtrl.Columns];
                // foreach yields the stored values in order but without indices. The counter i
                // numbers them, and the conversion turns each number into a row and column using
                // the control's column count.
                int i = 0;
                foreach (bool val in settings.NotificationTime)
                {
                    int row, col;

                    Conversion.ConvertSZArrayIndexToMDAArrayIndex(
                        i, this._timeCtrl.Columns, out row, out col);

                    selection[row, col] = val;
                    i++;
                }

                this._timeCtrl.Selections = selection;
            }

            // Runs on every postback after any initialization above, so freshly loaded values are
            // the ones that get validated.
            if (Page.IsPostBack == true)
            {
                if (this.ValidateSettings() == false)
                {
                    this._lblRetentionDaysErrorMessage.Visible = true;
                }
            }
        }


        /// <summary>
        /// Ensures retention days readyonly/uneditable when an administrator does not require
        /// the quarantined mails are deleted.
        /// </summary>
        private void _chkDeleteMails_CheckedChanged(object sender, EventArgs e)
        {
            // Disabling the textbox does not relax validation, which still parses its text.
            this._txtRetentionDays.Enabled = this._chkDeleteMails.Checked;
        }

        /// <summary>
        /// Event receiver for the Click event of the send quarantine messages button
        /// </summary>
        private void _btnSendQuarantineMessages_Click(object sender, EventArgs e)
        {
            // Asks the policy action, by method name and with no arguments, to send the quarantine
            // messages.
            this.PolicyActionMethodInvocation("SendQuarantineMessage", null);
        }
        #endregion
    }
}
