/*
 * A Windows Forms toolbar control that edits a mailbox's language filter user settings: one flag
 * checkbox per supported language and two radio buttons choosing whether the checked languages are
 * the only ones received or the ones refused. The constructor builds the designer controls,
 * applies localized text, then fills the controls from the settings. Reading FilterSettings builds
 * a new settings object from the current control state, and setting it stores the settings on the
 * base and rebuilds the controls. Radio button clicks mark the data as changed, and a language
 * change re-applies all texts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook
{
    /// <summary>
    /// Represents the language filter administration options that can be displayed in a toolbar
    /// </summary>
    public class LanguageFilterOutlookAdministration : MailFilterOutlookAdministration
    {
        /// <summary>
        /// Designer component container, disposed in Dispose only when it is not null.
        /// </summary>
        private IContainer components;
        private TabControl _tabControl;
        private TabPage _tabPageConfiguration;
        private TabPage _tabPageHelp;
        private HtmlLabel _lblHelpDescription;
        private Panel _pnlRadioButtons;
        private RadioButton _rdbDontReceive;
        private RadioButton _rdbOnlyReceive;
        /// <summary>
        /// Holds one UICheckboxFlag per supported language; the FilterSettings getter reads every
        /// child as a UICheckboxFlag.
        /// </summary>
        private DataRepeaterPanel _pnlFlags;

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageFilterOutlookAdministration"/> class.
        /// </summary>
        public LanguageFilterOutlookAdministration()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageFilterOutlookAdministration"/> class.
        /// </summary>
        /// <param name="settings">Settings for the toolbox</param>
        public LanguageFilterOutlookAdministration(LanguageFilterUserSettings settings)
            : base(settings)
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // Manually run localization at load time.
            SetTextResources();

            // Runs after the texts are set; with null settings only the default radio state is
            // applied.
            InitializeSettings(settings);
        }
        #endregion

        private void InitializeSettings(LanguageFilterUserSettings settings)
        {
            // Don't-receive is the default, and stays selected when settings is null.
            _rdbOnlyReceive.Checked = false;
            _rdbDontReceive.Checked = true;

            if (settings != null && _pnlFlags != null)
            {
                // The old flags are disposed before Clear, since Controls.Clear removes controls
                // without disposing them.
                foreach (Control cons in _pnlFlags.Controls)
                {
                    cons.Dispose();
                }

                _pnlFlags.Controls.Clear();

                UICheckboxFlag cb;

                // A flag is checked when its LCID is found by binary search in LanguageIDs, which
                // must therefore be sorted ascending.
                foreach (int i in settings.SupportedLanguages)
                {
                    cb = new UICheckboxFlag(this);
                    cb.LCID = System.Convert.ToUInt32(i);
                    // Convert.ToUInt32 throws OverflowException for a negative language value.
                    cb.Checked = System.Array.BinarySearch(settings.LanguageIDs, System.Convert.ToUInt32(i)) > -1;
                    _pnlFlags.Controls.Add(cb);
                }

                // FilterState 0 selects only-receive and 1 selects don't-receive; any other value
                // leaves both unchecked.
                _rdbOnlyReceive.Checked = settings.FilterState == 0;
                _rdbDontReceive.Checked = settings.FilterState == 1;
            }
        }


        #region IMailFilterOutlookAdministration overrides
        /// <summary>
        /// Overrides <see cref="MailFilterOutlookAdministration.FilterSettings"/>
        /// </summary>
        public override IMailFilterUserSettingsOutlookToolbar FilterSettings
        {
            get
            {
                LanguageFilterUserSettings settings = new LanguageFilterUserSettings();

                // Starts at 1, so if neither button is checked the result is don't-receive.
                settings.FilterState = 1;
                if (_rdbOnlyReceive.Checked)
                {
                    settings.FilterState = 0;
                }
                else if (_rdbDontReceive.Checked)
                {
                    settings.FilterState = 1;
                }

                List<uint> languageIDs = new List<uint>(settings.SupportedLanguages.Length);

                // LanguageIDs come out in panel order, which is the SupportedLanguages order used
                // when the flags were built; binary searches on LanguageIDs depend on that order
                // being ascending.
                foreach (UICheckboxFlag cb in _pnlFlags.Controls)
                {
                    if (cb != null && cb.Checked)
                    {
                        languageIDs.Add(cb.LCID);
                    }
                }

                settings.LanguageIDs = languageIDs.ToArray();

                return settings;
            }
            set
            {
                // Values of any other type are ignored and leave both the base settings and the
                // controls unchanged.
                LanguageFilterUserSettings settings = value as LanguageFilterUserSettings;
                if (settings != null)
                {
                    // Stored on the base first, then the flags and radio buttons are rebuilt from
                    // the same object.
                    base.FilterSettings = settings;
                    InitializeSettings(settings);
                }
            }
        }
        #endregion

        #region DesignerHelperMethods
        /// <summary>
        /// Overides <see cref="DistributedPlugin{TSettings}.OnLanguageIDChanged"/>
        /// </summary>
        protected override void OnLanguageIDChanged(int newLanguageID)
        {
            // Layout is suspended so the several text changes below cause a single relayout.
            this.SuspendLayout();
            base.OnLanguageIDChanged(newLanguageID);
            SetTextResources(newLanguageID);
            this.Refresh();
            this.ResumeLayout();
        }
        /// <summary>
        /// Set the text-resources for the language-filter-administration-toolbar
        /// </summary>
        private void SetTextResources()
        {
            // Uses the toolbar's current language, as at construction time.
            SetTextResources(ToolbarEnvironment.LanguageID);
        }

        /// <summary>
        /// Set the text-resources for the language-filter-administration-toolbar with the specific languageID
        /// </summary>
        private void SetTextResources(int languageID)
        {
            // Tab pages
            _tabPageConfiguration.Text = CommonPhrases.GetText(languageID, 37);
            _tabPageHelp.Text = CommonPhrases.GetText(languageID, 31);

            _rdbOnlyReceive.Text = LanguageFilterTextResource.GetText(languageID, 2);
            _rdbDontReceive.Text = LanguageFilterTextResource.GetText(languageID, 3);

            // The heading comes from ModuleFullName, which reads ToolbarEnvironment.LanguageID
            // rather than the languageID argument, followed by a blank line and the help text.
            _lblHelpDescription.Text = string.Format("<b>{0}</b><br/><br/>{1}",
                                                     this.ModuleFullName,
                                                     LanguageFilterTextResource.GetText(languageID, 5));
        }

        #endregion

        #region ILanguageFilterOutlookAdministration Members

        /// <summary>
        /// Overrides <see cref="MailFilterOutlookAdministration.ModuleFullName"/>
        /// </summary>
        public override string ModuleFullName
        {
            get
            {
                return LanguageFilterTextResource.GetText(ToolbarEnvironment.LanguageID, 0);
            }
        }

        /// <summary>
        /// Overrides <see cref="MailFilterOutlookAdministration.ModuleDescription"/>
        /// </summary>
        public override string ModuleDescription
        {
            get
            {
                return LanguageFilterTextResource.GetText(ToolbarEnvironment.LanguageID, 1);
            }
        }

        #endregion
        #region Event handler callbacks

      

        private void OnRadioButtonClick(object sender, System.EventArgs e)
        {
            // Only radio clicks set DataChanged here; checking a flag does not.
            DataChanged = true;
        }

        #endregion
        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on the disposing path; the base handles the
            // rest.
            if (disposing)
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._tabControl = new TabControl();
            this._tabPageConfiguration = new TabPage();
            this._pnlFlags = new DataRepeaterPanel();
            this._pnlRadioButtons = new Panel();
            this._rdbDontReceive = new RadioButton();
            this._rdbOnlyReceive = new RadioButton();
            this._tabPageHelp = new TabPage();
            this._lblHelpDescription = new HtmlLabel();
            this._tabControl.SuspendLayout();
            this._tabPageConfiguration.SuspendLayout();
            this._pnlRadioButtons.SuspendLayout();
            this._tabPageHelp.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tabControl
            // 
            this._tabControl.Controls.Add(this._tabPageConfiguration);
            this._tabControl.Controls.Add(this._tabPageHelp);
            this._tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tabControl.Location = new System.Drawing.Point(0, 0);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.Size = new System.Drawing.Size(500, 450);
            this._tabControl.TabIndex = 0;
            // 
            // _tabPageConfiguration
            // 
            this._tabPageConfiguration.Controls.Add(this._pnlFlags);
            this._tabPageConfiguration.Controls.Add(this._pnlRadioButtons);
            this._tabPageConfiguration.Location = new System.Drawing.Point(4, 22);
            this._tabPageConfiguration.Name = "_tabPageConfiguration";
            this._tabPageConfiguration.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageConfiguration.Size = new System.Drawing.Size(492, 424);
            this._tabPageConfiguration.TabIndex = 0;
            this._tabPageConfiguration.Text = "Configuration";
            this._tabPageConfiguration.UseVisualStyleBackColor = true;
            // 
            // _pnlFlags
            // 
            this._pnlFlags.AutoScroll = true;
            this._pnlFlags.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlFlags.Location = new System.Drawing.Point(3, 72);
            this._pnlFlags.Name = "_pnlFlags";
            this._pnlFlags.Size = new System.Drawing.Size(486, 349);
            this._pnlFlags.TabIndex = 2;
            // 
            // _pnlRadioButtons
            // 
            this._pnlRadioButtons.Controls.Add(this._rdbDontReceive);
            this._pnlRadioButtons.Controls.Add(this._rdbOnlyReceive);
            this._pnlRadioButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this._pnlRadioButtons.Location = new System.Drawing.Point(3, 3);
            this._pnlRadioButtons.Name = "_pnlRadioButtons";
            this._pnlRadioButtons.Padding = new System.Windows.Forms.Padding(10);
            this._pnlRadioButtons.Size = new System.Drawing.Size(486, 69);
            this._pnlRadioButtons.TabIndex = 1;
            // 
            // _rdbDontReceive
            // 
            this._rdbDontReceive.AutoSize = true;
            this._rdbDontReceive.Location = new System.Drawing.Point(13, 36);
            this._rdbDontReceive.Name = "_rdbDontReceive";
            this._rdbDontReceive.Size = new System.Drawing.Size(249, 17);
            this._rdbDontReceive.TabIndex = 2;
            this._rdbDontReceive.TabStop = true;
            this._rdbDontReceive.Text = "Don\'t receive e-mails written in these languages";
            this._rdbDontReceive.UseVisualStyleBackColor = true;
            this._rdbDontReceive.Click += new System.EventHandler(this.OnRadioButtonClick);
            // 
            // _rdbOnlyReceive
            // 
            this._rdbOnlyReceive.AutoSize = true;
            this._rdbOnlyReceive.Location = new System.Drawing.Point(13, 13);
            this._rdbOnlyReceive.Name = "_rdbOnlyReceive";
            this._rdbOnlyReceive.Size = new System.Drawing.Size(245, 17);
            this._rdbOnlyReceive.TabIndex = 1;
            this._rdbOnlyReceive.TabStop = true;
            this._rdbOnlyReceive.Text = "Only receive e-mails written in these languages";
            this._rdbOnlyReceive.UseVisualStyleBackColor = true;
            this._rdbOnlyReceive.Click += new System.EventHandler(this.OnRadioButtonClick);
            // 
            // _tabPageHelp
            // 
            this._tabPageHelp.Controls.Add(this._lblHelpDescription);
            this._tabPageHelp.Location = new System.Drawing.Point(4, 22);
            this._tabPageHelp.Name = "_tabPageHelp";
            this._tabPageHelp.Padding = new System.Windows.Forms.Padding(10);
            this._tabPageHelp.Size = new System.Drawing.Size(492, 424);
            this._tabPageHelp.TabIndex = 1;
            this._tabPageHelp.Text = "Help";
            this._tabPageHelp.UseVisualStyleBackColor = true;
            // 
            // _lblHelpDescription
            // 
            this._lblHelpDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lblHelpDescription.Location = new System.Drawing.Point(10, 10);
            this._lblHelpDescription.Name = "_lblHelpDescription";
            this._lblHelpDescription.Size = new System.Drawing.Size(472, 404);
            this._lblHelpDescription.TabIndex = 0;
            // 
            // LanguageFilterOutlookAdministration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._tabControl);
            this.Name = "LanguageFilterOutlookAdministration";
            this.Size = new System.Drawing.Size(500, 450);
            this._tabControl.ResumeLayout(false);
            this._tabPageConfiguration.ResumeLayout(false);
            this._pnlRadioButtons.ResumeLayout(false);
            this._pnlRadioButtons.PerformLayout();
            this._tabPageHelp.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
