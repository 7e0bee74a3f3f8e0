namespace PellaLor.Common.Policy.PolicyAction.Prefix
{
    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;

    using PellaLor.Common;
    using PellaLor.Common.Web.Controls;

    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Web.Controls;

    /// <summary>
    ///	Represents a <see cref="PolicyActionAdministration">policy action administration</see>
    ///	control used to change and display the settings for the prefix email subject with an policy action.
    /// </summary>
    public sealed class PrefixSubjectPolicyActionAdministration : PolicyActionAdministration
    {
        #region Constants

        /// <summary>
        /// The size of the textbox to input the prefix subject text
        /// </summary>
        private const int TEXTBOX_WIDTH_IN_PIXELS = 250;

        /// <summary>
        /// The maximum length of the prefix subject text
        /// </summary>
        private const int TEXTBOX_MAX_LENGTH = 40;

        #endregion

        #region Fields

        /// <summary>
        /// Textbox for input the prefix message
        /// </summary>
        private ExTextBox _txtPrefixSubject;

        /// <summary>
        /// Errormessage control presenting a warning message to the 
        /// administrator if he did not provide text for the prefix subject text.
        /// </summary>
        private LiteralControl _errorMessage;

        #endregion

        #region Constructor

        public PrefixSubjectPolicyActionAdministration()
            : base()
        {
        }

        public PrefixSubjectPolicyActionAdministration(ISettings settings)
            : base(settings)
        {
        }

        #endregion

        #region Properties

        #region Overridden from Plugin
        protected override ISettings CreateDefaultSettings()
        {
            return new PrefixSubjectPolicyActionSettings();
        }

        public override PellaLor.Common.Plugin.v1.ISettings PluginSettings
        {
            get
            {

                // The cast yields null if the stored settings are another type, so the assignment
                // below relies on CreateDefaultSettings having supplied this settings type.
                PrefixSubjectPolicyActionSettings settings = base.PluginSettings as PrefixSubjectPolicyActionSettings;

                string subject;
                // Only a valid prefix overwrites the stored one; an empty or watermark-only
                // textbox leaves the previous prefix in the returned settings.
                if (this.ValidateSettings(out subject) == true)
                {
                    // this will preserve all old settings 
                    // instead of only updating the prefix setting with a new.
                    settings.Prefix = subject;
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
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            // This panel has no controls whose enabled state depends on administration rights.
            return;
        }

        #endregion

        #region Overridden from BasePluginAdministration

        public override string ModuleDescription
        {
            get
            {
                return PrefixSubjectTextResource.GetText((int)this.LanguageID, (int)PrefixSubjectTextResource.Index.PolicyAction_PrefixSubject_Description);
            }
        }
        public override string ModuleFullName
        {
            get
            {
                return PrefixSubjectTextResource.GetText((int)this.LanguageID, (int)PrefixSubjectTextResource.Index.PolicyAction_PrefixSubject_Name);
            }
        }
        public override string ModuleShortName
        {
            get
            {
                return this.ModuleFullName;
            }
        }


        /// <summary>
        /// The parsed subject is discarded here; callers only learn whether the textbox holds a
        /// usable prefix.
        /// </summary>
        public override bool ValidateSettings()
        {
            string subject;
            return this.ValidateSettings(out subject);
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Validate if the text inputted in the textbox for the prefix subject text is valid.
        /// Valid means that at least one character must excist in the textbox.
        /// </summary>
        /// <param name="subject">The prefix subject text</param>
        /// <returns>true if valid false otherwise.</returns>
        private bool ValidateSettings(out string subject)
        {
            bool result = true;
            // Trimming means a prefix of only spaces counts as empty and fails validation.
            subject = this._txtPrefixSubject.Text.Trim();

            // the textbox is out of text or maybe it were the textboxes waternark text
            // which is the case, so a valid prefix subject text must have been supplied.
            if ((subject.Length == 0) || (subject == this._txtPrefixSubject.WaterMarkText))
            {
                // On failure the out value is null rather than the rejected text, so callers
                // cannot store it by mistake.
                subject = null;
                result = false;
            }

            return result;
        }

        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            this.Load += new System.EventHandler(this.ForwardEmailPolicyActionAdministration_Load);
        }

        /// <summary>
        /// Create the textbox for displaying and contaning the subject prefix text and
        /// place the control on the asp.net page.
        /// </summary>
        protected override void CreateChildControls()
        {
            //
            // _textPrefixSubject
            //
            this._txtPrefixSubject = new ExTextBox();
            // A fixed ID keeps the posted value bound to this textbox across postbacks.
            this._txtPrefixSubject.ID = "_txtPrefixSubject";
            this._txtPrefixSubject.WaterMarkText =  PrefixSubjectTextResource.GetText((int)this.LanguageID, (int)PrefixSubjectTextResource.Index.PolicyAction_PrefixSubject_WaterMark);
            this._txtPrefixSubject.Width = Unit.Pixel(TEXTBOX_WIDTH_IN_PIXELS);
            // The 40 character limit is enforced by the browser input only; the validation below
            // checks emptiness, not length.
            this._txtPrefixSubject.MaxLength = TEXTBOX_MAX_LENGTH;

            //
            // _errorMessage
            //
            this._errorMessage = new LiteralControl("<br/><font color=\"red\">"
                + PrefixSubjectTextResource.GetText((int)this.LanguageID, (int)PrefixSubjectTextResource.Index.PolicyAction_PrefixSubject_ErrorMsg)
                + "</font>");
            // The error text is created with the other controls but hidden until a postback fails
            // validation in the Load handler.
            this._errorMessage.Visible = false; // only display the error if necessary

            
            // Controls are added in rendering order, so the literal table fragments must stay
            // interleaved around the textbox and error message exactly as shown.
            this.Controls.Add(new LiteralControl(
                "<table cellpadding=\"2\" cellspacing=\"2\" style=\"border-width:0px;width:100%;\"><tr><td colspan=\"2\">"));
            this.Controls.Add(new LiteralControl(
                string.Format(PrefixSubjectTextResource.GetText((int)this.LanguageID, (int)PrefixSubjectTextResource.Index.PolicyAction_PrefixSubject_PageDescription)
                , "<b>", "</b><br/>") + "<br/><br/>"));
            this.Controls.Add(new LiteralControl(
                "</td></tr><tr><td style=\"vertical-align:top;\">" + PrefixSubjectTextResource.GetText((int)this.LanguageID, (int)PrefixSubjectTextResource.Index.PolicyAction_PrefixSubject_PrefixText)
                + "</td><td style=\"vertical-align:top;\">"));
            this.Controls.Add(this._txtPrefixSubject);
            this.Controls.Add(this._errorMessage);
            this.Controls.Add(new LiteralControl("</td></tr></table>"));

            base.CreateChildControls();
        }

        /// <summary>
        /// Event receiver for the Load event.
        /// </summary>
        /// <param name="sender">Control that caused the event</param>
        /// <param name="e">Event arguments.</param>
        private void ForwardEmailPolicyActionAdministration_Load(object sender, EventArgs e)
        {
            // Child controls must exist before the Load handler reads or writes the textbox.
            this.EnsureChildControls();

            if (this.InitializePluginControl == true)
            {
                // Cleared first so the textbox is empty when no settings are stored.
                this._txtPrefixSubject.Text = string.Empty;

                if (base.PluginSettings != null)
                {
                    PrefixSubjectPolicyActionSettings settings = base.PluginSettings as PrefixSubjectPolicyActionSettings;

                    // If the stored settings are not this settings type the cast gives null and
                    // this line throws.
                    this._txtPrefixSubject.Text = settings.Prefix;
                }

            }

            // Validation messages are shown only on postback, so a fresh page never opens with an
            // error.
            if (Page.IsPostBack == true)
            {
                if (this.ValidateSettings() == false)
                {
                    this._errorMessage.Visible = true;
                }
            }
        }
        #endregion
    }
}
