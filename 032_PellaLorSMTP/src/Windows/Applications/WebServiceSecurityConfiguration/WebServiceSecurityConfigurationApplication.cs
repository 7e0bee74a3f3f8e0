/*
 * A Windows Forms dialog for administrators that edits the security settings of each web service
 * and one shared secure word. For each service it holds whether the service is enabled and whether
 * access is open, secured by an access type, limited to a list of IP addresses, or both. Execute
 * builds the controls, and Start sets their texts and loads the settings list from the facade.
 * Changing the service selection writes the previous service's controls back into the in-memory
 * list, then shows the new one. Apply and Ok write back the selected service and save the whole
 * list; Cancel closes without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ServiceProcess;

using PellaLor.Common;
using PellaLor.Common.Windows;

namespace PellaLor.SMTP.Windows.Applications.WebServiceSecurityConfiguration
{
    using Common.Windows.Controls;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Net;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Security.Windows;
    using PellaLor.Common.Threading;
    using PellaLor.Common.Web;
    using PellaLor.Common.Web.Controls.WebServices;
    using PellaLor.Common.Webserver;
    using PellaLor.Common.Webserver.Windows.Applications.Configuration.Controls;
    using PellaLor.SMTP.Resources.Text.Windows.WebServices;
    using System.Collections.Generic;

    public class WebServiceSecurityConfigurationApplication : System.Windows.Forms.Form, IApplicationEntryPoint
    {
        const string APPLICATION_NAME = "WebServiceSecurityConfiguration";

        private System.ComponentModel.IContainer components;
        private XPPanel _xpPanel;
        private ListBox _lbServices;
        private OutlookGroupBox _grpSettings;
        private GlassButton _btnCancel;
        private ListBox _lbIPAddresses;
        private CheckBox _chbIPAccess;
        private ComboBox _cbSecuredAccessType;
        private CheckBox _chbSecuredAccess;
        private CheckBox _chbNone;
        private TextBox _txtSecureWord;
        private OutlookGroupBox _grpServices;
        private IPAddressCtrl _ipAddressCtrl;
        private OutlookGroupBox _grpSecureWord;
        private GlassButton _btnSave;
        private GlassButton _btnRemoveIP;
        private GlassButton _btnAddIP;
        private GlassButton _btnApply;
        private CheckBox _chbServiceEnabled;

        /// <summary>
        /// Positions in the secured access type combo box. They must follow the order of the items
        /// added from _secureAccessTypes, because loading and saving convert between the index and
        /// WebServiceSecuredAccessType through them.
        /// </summary>
        const int TOKEN_INDEX = 0;
        const int PKI_INDEX = 1;
        const int RESET_COMBO_BOX = -1;

        /// <summary>
        /// Only one entry is added to the combo box, so PKI_INDEX is never a valid index unless
        /// more items are added. LoadSettings checks the item count before selecting it.
        /// </summary>
        private readonly string[] _secureAccessTypes = new string[]
            {"Token"};

        const int SECURE_ACCESS_TYPES_ZERO_INDEX = 0;

        private bool _showSplashScreen;

        #region Constructor finalizer and Start method

        bool _isStarted;
        /// <summary>
        /// Set by user edits through the HasBeenChanged property. It decides whether a selection
        /// change or Apply writes the controls back into _settingsList.
        /// </summary>
        bool _hasBeenChanged;
        /// <summary>
        /// Language passed to every text lookup in SetControlTexts and in the message boxes.
        /// </summary>
        private int _languageID = 2057;
        /// <summary>
        /// Index of the service whose settings the controls currently show. The value -1 means none
        /// has been shown yet, and SaveSettingsInternally ignores it through its range check.
        /// </summary>
        private int _lastSelectedIndex = -1;
        private List<string> _ipAddresses = new List<string>();
        /// <summary>
        /// Shared with the facade. Changes edit this list in memory, and SaveConfiguration hands it
        /// back to the facade to be saved.
        /// </summary>
        private WebServiceSecuritySettingsList _settingsList;
        private WebServiceSecurityConfigurationFacade _facade;

        #region Constructor
        public WebServiceSecurityConfigurationApplication()
        {
        }
        #endregion

        #region Dispose and finalizer

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            // The process-wide singletons and the task timer are torn down only when Started is
            // true.
            if (disposing && Started)
            {
                SingletonDisposer.Current.Dispose();
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion _xpPanel

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebServiceSecurityConfigurationApplication));
            this._xpPanel = new XPPanel();
            this._grpSecureWord = new OutlookGroupBox(this.components);
            this._txtSecureWord = new System.Windows.Forms.TextBox();
            this._grpServices = new OutlookGroupBox(this.components);
            this._lbServices = new System.Windows.Forms.ListBox();
            this._btnApply = new GlassButton();
            this._btnCancel = new GlassButton();
            this._btnSave = new GlassButton();
            this._grpSettings = new OutlookGroupBox(this.components);
            this._chbServiceEnabled = new System.Windows.Forms.CheckBox();
            this._ipAddressCtrl = new IPAddressCtrl();
            this._btnRemoveIP = new GlassButton();
            this._btnAddIP = new GlassButton();
            this._lbIPAddresses = new System.Windows.Forms.ListBox();
            this._chbIPAccess = new System.Windows.Forms.CheckBox();
            this._cbSecuredAccessType = new System.Windows.Forms.ComboBox();
            this._chbSecuredAccess = new System.Windows.Forms.CheckBox();
            this._chbNone = new System.Windows.Forms.CheckBox();
            this._xpPanel.SuspendLayout();
            this._grpSecureWord.SuspendLayout();
            this._grpServices.SuspendLayout();
            this._grpSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // _xpPanel
            // 
            this._xpPanel.BackgroundGradiant = true;
            this._xpPanel.BackgroundImage = null;
            this._xpPanel.Border = true;
            this._xpPanel.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this._xpPanel.BorderWidth = 1;
            this._xpPanel.Caption = true;
            this._xpPanel.CaptionBeginColor = System.Drawing.Color.FromArgb(255, 225, 155);
            this._xpPanel.CaptionEndColor = System.Drawing.Color.FromArgb(255, 165, 78);
            this._xpPanel.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._xpPanel.CaptionHeight = 24;
            this._xpPanel.CaptionText = "Web service security configuration";
            this._xpPanel.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
            this._xpPanel.CaptionTextColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this._xpPanel.Controls.Add(this._grpSecureWord);
            this._xpPanel.Controls.Add(this._grpServices);
            this._xpPanel.Controls.Add(this._btnApply);
            this._xpPanel.Controls.Add(this._btnCancel);
            this._xpPanel.Controls.Add(this._btnSave);
            this._xpPanel.Controls.Add(this._grpSettings);
            this._xpPanel.Font = new System.Drawing.Font("Arial", 14F);
            this._xpPanel.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._xpPanel.GradientEnd = System.Drawing.SystemColors.InactiveCaption;
            this._xpPanel.GradientStart = System.Drawing.SystemColors.InactiveCaptionText;
            this._xpPanel.IconVisible = false;
            this._xpPanel.Location = new System.Drawing.Point(0, 0);
            this._xpPanel.Name = "_xpPanel";
            this._xpPanel.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
            this._xpPanel.PanelIcon = null;
            this._xpPanel.Size = new System.Drawing.Size(469, 375);
            this._xpPanel.Style = XPPanel.BorderStyleEnum.Flat;
            this._xpPanel.TabIndex = 0;
            this._xpPanel.TextAntialias = true;
            // 
            // _grpSecureWord
            // 
            this._grpSecureWord.BackColor = System.Drawing.Color.Transparent;
            this._grpSecureWord.Controls.Add(this._txtSecureWord);
            this._grpSecureWord.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._grpSecureWord.Icon = null;
            this._grpSecureWord.Image = null;
            this._grpSecureWord.IsTransparent = true;
            this._grpSecureWord.LineColor = System.Drawing.SystemColors.Highlight;
            this._grpSecureWord.Location = new System.Drawing.Point(187, 292);
            this._grpSecureWord.Name = "_grpSecureWord";
            this._grpSecureWord.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grpSecureWord.Size = new System.Drawing.Size(278, 48);
            this._grpSecureWord.TabIndex = 8;
            this._grpSecureWord.Text = "Secure word";
            // 
            // _txtSecureWord
            // 
            this._txtSecureWord.Location = new System.Drawing.Point(6, 21);
            this._txtSecureWord.Name = "_txtSecureWord";
            this._txtSecureWord.Size = new System.Drawing.Size(263, 20);
            this._txtSecureWord.TabIndex = 7;
            this._txtSecureWord.TextChanged += new System.EventHandler(this._txtSecureWord_TextChanged);
            // 
            // _grpServices
            // 
            this._grpServices.BackColor = System.Drawing.Color.Transparent;
            this._grpServices.Controls.Add(this._lbServices);
            this._grpServices.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._grpServices.Icon = null;
            this._grpServices.Image = null;
            this._grpServices.IsTransparent = true;
            this._grpServices.LineColor = System.Drawing.SystemColors.Highlight;
            this._grpServices.Location = new System.Drawing.Point(3, 27);
            this._grpServices.Name = "_grpServices";
            this._grpServices.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grpServices.Size = new System.Drawing.Size(178, 324);
            this._grpServices.TabIndex = 4;
            this._grpServices.Text = "Web services";
            // 
            // _lbServices
            // 
            this._lbServices.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._lbServices.FormattingEnabled = true;
            this._lbServices.Location = new System.Drawing.Point(7, 20);
            this._lbServices.Name = "_lbServices";
            this._lbServices.Size = new System.Drawing.Size(165, 290);
            this._lbServices.TabIndex = 0;
            this._lbServices.SelectedIndexChanged += new System.EventHandler(this._lbServices_SelectedIndexChanged);
            // 
            // _btnApply
            // 
            this._btnApply.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._btnApply.Location = new System.Drawing.Point(382, 346);
            this._btnApply.Name = "_btnApply";
            this._btnApply.Size = new System.Drawing.Size(75, 23);
            this._btnApply.TabIndex = 3;
            this._btnApply.Text = "Apply";
            this._btnApply.Click += new System.EventHandler(this._btnApply_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._btnCancel.Location = new System.Drawing.Point(301, 346);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 3;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // _btnSave
            // 
            this._btnSave.Enabled = false;
            this._btnSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._btnSave.Location = new System.Drawing.Point(220, 346);
            this._btnSave.Name = "_btnSave";
            this._btnSave.Size = new System.Drawing.Size(75, 23);
            this._btnSave.TabIndex = 2;
            this._btnSave.Text = "Ok";
            this._btnSave.Click += new System.EventHandler(this._btnSave_Click);
            // 
            // _grpSettings
            // 
            this._grpSettings.BackColor = System.Drawing.Color.Transparent;
            this._grpSettings.Controls.Add(this._chbServiceEnabled);
            this._grpSettings.Controls.Add(this._ipAddressCtrl);
            this._grpSettings.Controls.Add(this._btnRemoveIP);
            this._grpSettings.Controls.Add(this._btnAddIP);
            this._grpSettings.Controls.Add(this._lbIPAddresses);
            this._grpSettings.Controls.Add(this._chbIPAccess);
            this._grpSettings.Controls.Add(this._cbSecuredAccessType);
            this._grpSettings.Controls.Add(this._chbSecuredAccess);
            this._grpSettings.Controls.Add(this._chbNone);
            this._grpSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._grpSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this._grpSettings.Icon = null;
            this._grpSettings.Image = null;
            this._grpSettings.IsTransparent = true;
            this._grpSettings.LineColor = System.Drawing.SystemColors.Highlight;
            this._grpSettings.Location = new System.Drawing.Point(187, 27);
            this._grpSettings.Name = "_grpSettings";
            this._grpSettings.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grpSettings.Size = new System.Drawing.Size(278, 259);
            this._grpSettings.TabIndex = 1;
            this._grpSettings.Text = "Settings";
            // 
            // _chbServiceEnabled
            // 
            this._chbServiceEnabled.AutoSize = true;
            this._chbServiceEnabled.Location = new System.Drawing.Point(7, 25);
            this._chbServiceEnabled.Name = "_chbServiceEnabled";
            this._chbServiceEnabled.Size = new System.Drawing.Size(103, 17);
            this._chbServiceEnabled.TabIndex = 9;
            this._chbServiceEnabled.Text = "Service enabled";
            this._chbServiceEnabled.UseVisualStyleBackColor = true;
            this._chbServiceEnabled.CheckedChanged += new System.EventHandler(this._chbServiceEnabled_CheckedChanged);
            this._chbServiceEnabled.Click += new System.EventHandler(this._chbServiceEnabled_Click);
            // 
            // _ipAddressCtrl
            // 
            this._ipAddressCtrl.IPAddress = "...";
            this._ipAddressCtrl.Location = new System.Drawing.Point(7, 146);
            this._ipAddressCtrl.MinimumSize = new System.Drawing.Size(182, 20);
            this._ipAddressCtrl.Name = "_ipAddressCtrl";
            this._ipAddressCtrl.Size = new System.Drawing.Size(182, 20);
            this._ipAddressCtrl.TabIndex = 8;
            // 
            // _btnRemoveIP
            // 
            this._btnRemoveIP.Location = new System.Drawing.Point(195, 175);
            this._btnRemoveIP.Name = "_btnRemoveIP";
            this._btnRemoveIP.Size = new System.Drawing.Size(75, 23);
            this._btnRemoveIP.TabIndex = 6;
            this._btnRemoveIP.Text = "Remove";
            this._btnRemoveIP.Click += new System.EventHandler(this._btnRemoveIP_Click);
            // 
            // _btnAddIP
            // 
            this._btnAddIP.Location = new System.Drawing.Point(195, 146);
            this._btnAddIP.Name = "_btnAddIP";
            this._btnAddIP.Size = new System.Drawing.Size(75, 23);
            this._btnAddIP.TabIndex = 5;
            this._btnAddIP.Text = "Add";
            this._btnAddIP.Click += new System.EventHandler(this._btnAddIP_Click);
            // 
            // _lbIPAddresses
            // 
            this._lbIPAddresses.FormattingEnabled = true;
            this._lbIPAddresses.Location = new System.Drawing.Point(7, 175);
            this._lbIPAddresses.Name = "_lbIPAddresses";
            this._lbIPAddresses.Size = new System.Drawing.Size(182, 82);
            this._lbIPAddresses.TabIndex = 4;
            // 
            // _chbIPAccess
            // 
            this._chbIPAccess.AutoSize = true;
            this._chbIPAccess.Location = new System.Drawing.Point(7, 120);
            this._chbIPAccess.Name = "_chbIPAccess";
            this._chbIPAccess.Size = new System.Drawing.Size(74, 17);
            this._chbIPAccess.TabIndex = 3;
            this._chbIPAccess.Text = "IP Access";
            this._chbIPAccess.UseVisualStyleBackColor = true;
            this._chbIPAccess.Click += new System.EventHandler(this._chbIPAccess_Click);
            // 
            // _cbSecuredAccessType
            // 
            this._cbSecuredAccessType.FormattingEnabled = true;
            this._cbSecuredAccessType.Location = new System.Drawing.Point(129, 85);
            this._cbSecuredAccessType.Name = "_cbSecuredAccessType";
            this._cbSecuredAccessType.Size = new System.Drawing.Size(121, 21);
            this._cbSecuredAccessType.TabIndex = 2;
            this._cbSecuredAccessType.SelectedIndexChanged += new System.EventHandler(this._cbSecuredAccessType_SelectedIndexChanged);
            // 
            // _chbSecuredAccess
            // 
            this._chbSecuredAccess.AutoSize = true;
            this._chbSecuredAccess.Location = new System.Drawing.Point(7, 87);
            this._chbSecuredAccess.Name = "_chbSecuredAccess";
            this._chbSecuredAccess.Size = new System.Drawing.Size(103, 17);
            this._chbSecuredAccess.TabIndex = 1;
            this._chbSecuredAccess.Text = "Secured access";
            this._chbSecuredAccess.UseVisualStyleBackColor = true;
            this._chbSecuredAccess.Click += new System.EventHandler(this._chbSecuredAccess_Click);
            // 
            // _chbNone
            // 
            this._chbNone.AutoSize = true;
            this._chbNone.Location = new System.Drawing.Point(7, 55);
            this._chbNone.Name = "_chbNone";
            this._chbNone.Size = new System.Drawing.Size(52, 17);
            this._chbNone.TabIndex = 0;
            this._chbNone.Text = "None";
            this._chbNone.UseVisualStyleBackColor = true;
            this._chbNone.CheckedChanged += new System.EventHandler(this._chbNone_CheckedChanged);
            this._chbNone.Click += new System.EventHandler(this._chbNone_Click);
            // 
            // WebServiceSecurityConfigurationApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 362);
            this.Controls.Add(this._xpPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(476, 400);
            this.MinimumSize = new System.Drawing.Size(476, 400);
            this.Name = "WebServiceSecurityConfigurationApplication";
            this.Text = "WebServiceSecurityConfigurationApplication";
            this._xpPanel.ResumeLayout(false);
            this._grpSecureWord.ResumeLayout(false);
            this._grpSecureWord.PerformLayout();
            this._grpServices.ResumeLayout(false);
            this._grpSettings.ResumeLayout(false);
            this._grpSettings.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion


        #region IApplicationEntryPoint Members

        public bool ShowSplashScreen
        {
            get
            {
                return _showSplashScreen;
            }
            set
            {
                _showSplashScreen = value;
            }
        }

        public ApplicationTypeEnum ApplicationType
        {
            get
            {
                return ApplicationTypeEnum.BuiltInTasks;
            }
        }

        public int LanguageID
        {
            get
            {
                return _languageID;
            }
            set
            {
                _languageID = value;
            }
        }

        public string ApplicationName
        {
            get
            {
                return APPLICATION_NAME;
            }
        }
        #region Entry point
        /// <summary>
        /// Runs the dialog only for an administrator; otherwise it shows a logon warning. It
        /// returns 0 in both cases. Application.Run blocks until the form is closed.
        /// </summary>
        public int Execute(string[] args)
        {
            if (UserSecurity.IsAdministrator())
            {
                // Test environment systems                
                Configuration.SetAppSettingsFile(System.Reflection.Assembly.GetExecutingAssembly().Location + ".config");


                // InitializeComponent must run before Start, because Start sets texts and states
                // on the controls it creates.
                InitializeComponent();
                Start();

                Application.EnableVisualStyles();
                Application.DoEvents();

                Application.Run(this);
            }
            else
            {
                MessageBox.Show(
                    WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.WrongLogon)
                    , WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.WrongLogonTitle)
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
            }

            return 0;
        }
        #endregion
        #endregion

        #region Start
        public bool Started
        {
            get
            {
                return _isStarted;
            }
            set
            {
                _isStarted = value;
            }
        }

        /// <summary>
        /// Disables every settings control until a service is selected, fills the access type combo
        /// box, and loads the service names and the secure word.
        /// </summary>
        public void Start()
        {
            SetControlTexts();

            _chbNone.Enabled = false;
            _chbServiceEnabled.Enabled = false;

            SetAllControlsState(false);

            _cbSecuredAccessType.Items.AddRange(_secureAccessTypes);

            LoadConfiguration();

        }

        private void SetControlTexts()
        {
            _xpPanel.CaptionText = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.WebServiceSecurityCaption);
            _grpServices.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.Services);
            _grpSettings.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.Settings);
            _grpSecureWord.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.SecureWord);

            _chbNone.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.None);
            _chbSecuredAccess.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.SecuredAccess);
            _chbIPAccess.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.IPAccess);
            _chbServiceEnabled.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.ServiceEnabled);

            _btnAddIP.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.ADD);
            _btnRemoveIP.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.REMOVE);

            _btnSave.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.OK);
            _btnCancel.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.CANCEL);
            _btnApply.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.Apply);
        }


        #region Private Functions related to loading and saving data

        /// <summary>
        /// Gets the facade lazily from Current, setting DiscoverAll before the first use. If the
        /// facade has no settings list, it warns and leaves the service list empty. Saving then
        /// does nothing, because SaveConfiguration returns false on a null list.
        /// </summary>
        private void LoadConfiguration()
        {
            if (_facade == null)
            {
                WebServiceSecurityConfigurationFacade.Current.DiscoverAll = true;
                _facade = WebServiceSecurityConfigurationFacade.Current;
            }
            _settingsList = _facade.SettingsList;
            if (null == _settingsList)
            {
                MessageBox.Show(
                    this
                    , WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.WarningConfigReadFails)
                    , CommonPhrases.GetText(LanguageID, CommonPhrases.WarningCaption)
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Warning
                    );
                return;
            }

            foreach (WebServiceSecuritySettings oneItemOnSettingsList in _settingsList)
            {
                // List box positions match positions in _settingsList, and LoadSettings and
                // SaveSettingsInternally rely on this to index the list.
                _lbServices.Items.Add(oneItemOnSettingsList.Name);
            }

            // A non-empty secure word changes the text, which raises TextChanged. That marks the
            // form as changed and enables the Ok button before any user edit.
            _txtSecureWord.Text = _settingsList.SecureWord;
        }

        /// <summary>
        /// Copies the secure word into the list, gives the list back to the facade and saves the
        /// configuration section. It returns false only when no list was loaded.
        /// </summary>
        private bool SaveConfiguration()
        {
            if (_settingsList == null)
            {
                return false;
            }

            _settingsList.SecureWord = _txtSecureWord.Text;

            _facade.SettingsList = _settingsList;

            _facade.SaveConfigurationSection();

            return true;
        }

        #endregion

        #region helper functions for event handlers

        private void SetAllControlsState(bool state)
        {
            SetSecuredAccessControlsState(state);
            SetIPAccessControlsState(state);
        }

        /// <summary>
        /// The combo box can be enabled only when the secured access box is both enabled and
        /// checked.
        /// </summary>
        private void SetSecuredAccessControlsState(bool state)
        {
            _chbSecuredAccess.Enabled = state;
            _cbSecuredAccessType.Enabled = state ? _chbSecuredAccess.Checked : false;
        }

        /// <summary>
        /// The IP controls follow the IP access check state, not the state argument. An unchecked
        /// box keeps them disabled even when its own checkbox is enabled.
        /// </summary>
        private void SetIPAccessControlsState(bool state)
        {
            _chbIPAccess.Enabled = state;
            EnableIPAccessControls(_chbIPAccess.Checked);
        }

        private void EnableIPAccessControls(bool state)
        {
            // The grey background shows that the address list is disabled.
            _ipAddressCtrl.Enabled = _lbIPAddresses.Enabled = _btnAddIP.Enabled = _btnRemoveIP.Enabled = state;
            _lbIPAddresses.BackColor = state ? Color.White : Color.LightGray;
        }
        #endregion

        #endregion Start



        /// <summary>
        /// The setter enables the Ok button whatever value it is given.
        /// </summary>
        private bool HasBeenChanged
        {
            get
            {
                return _hasBeenChanged;
            }
            set
            {
                _hasBeenChanged = value;
                _btnSave.Enabled = true;
            }
        }


        /// <summary>
        /// Click handlers run only on user clicks, not when LoadSettings sets Checked in code. So
        /// loading a service does not mark the form changed through the checkboxes.
        /// </summary>
        private void _chbNone_Click(object sender, EventArgs e)
        {
            HasBeenChanged = true;
            // Checking None disables the secured access and IP access controls; unchecking it
            // enables them again.
            SetAllControlsState(!_chbNone.Checked);
        }

        private void _chbSecuredAccess_Click(object sender, EventArgs e)
        {
            HasBeenChanged = true;
            _cbSecuredAccessType.Enabled = _chbSecuredAccess.Checked;
            if (_cbSecuredAccessType.Enabled)
            {
                // Choosing the first type raises SelectedIndexChanged on the combo box, which also
                // marks the form changed.
                _cbSecuredAccessType.SelectedIndex = SECURE_ACCESS_TYPES_ZERO_INDEX;
            }
        }

        private void _chbIPAccess_Click(object sender, EventArgs e)
        {
            HasBeenChanged = true;
            EnableIPAccessControls(_chbIPAccess.Checked);
        }

        #region Handling the IP address list

        /// <summary>
        /// Adds the address from the IP control only if IPConfig accepts it and the list does not
        /// already contain it; it then clears the input. A duplicate or invalid address shows a
        /// warning and changes nothing.
        /// </summary>
        private void _btnAddIP_Click(object sender, EventArgs e)
        {
            string newAddress = _ipAddressCtrl.IPAddress;
            if (ValidIPAddress(newAddress))
            {
                if (!_lbIPAddresses.Items.Contains(newAddress))
                {
                    _lbIPAddresses.Items.Add(newAddress);
                    HasBeenChanged = true;
                    _ipAddressCtrl.Clear();
                }
                else
                {
                    MessageBox.Show(
                        this
                        , WebServiceSecurityConfigurationTextSection.GetTextWithParamater(LanguageID, WebServiceSecurityConfigurationTextSection.IPAccessAlreadyContains, newAddress)
                        , CommonPhrases.GetText(LanguageID, CommonPhrases.WarningCaption)
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Warning
                        );

                }
            }
            else
            {
                MessageBox.Show(
                    this
                    , WebServiceSecurityConfigurationTextSection.GetTextWithParamater(LanguageID, WebServiceSecurityConfigurationTextSection.InvalidIPAddressString, newAddress)
                    , CommonPhrases.GetText(LanguageID, CommonPhrases.WarningCaption)
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Warning
                    );
            }
        }

        private bool ValidIPAddress(string ipAddress)
        {
            return IPConfig.IsIPAddress(ipAddress);
        }
        #endregion

        /// <summary>
        /// The order matters: the old service's controls must be saved before LoadSettings clears
        /// them for the new service. With no change flagged, edits are not written back. The flag
        /// is not reset here, so after the first change every later selection writes back the
        /// previous service.
        /// </summary>
        private void _lbServices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_lastSelectedIndex != _lbServices.SelectedIndex)
            {
                _chbServiceEnabled.Enabled = true;

                if (HasBeenChanged)
                {
                    SaveSettingsInternally(_lastSelectedIndex);
                }
                LoadSettings(_lbServices.SelectedIndex);
                _lastSelectedIndex = _lbServices.SelectedIndex;
                
            }
        }

        /// <summary>
        /// For example, an enabled service with SecurityType Secured|IPChecked, type Token and two
        /// addresses shows None unchecked, Secured access checked with combo index 0, IP access
        /// checked and both addresses listed. It then enables both control groups. An Open service
        /// checks None and returns early, so its secured and IP controls stay disabled.
        /// </summary>
        private void LoadSettings(int i)
        {
            if (i >= 0 && i < _settingsList.Count)
            {
                // Resets every control and disables them, so values from the previously shown
                // service do not carry over.
                ClearSettings();
                // set the check boxes to the proper values               

                if (_settingsList[i].ServiceEnabled)
                {
                    // A change of Checked raises CheckedChanged. With None unchecked and both
                    // groups just disabled, that handler checks None, and the lines below set None
                    // to its real value.
                    _chbServiceEnabled.Checked = true;
                    _chbNone.Enabled = true;
                    if (_settingsList[i].SecurityType == WebServiceSecurityTypeEnum.Open)
                    {
                        _chbNone.Checked = true;
                        return;
                    }
                    else
                    {
                        _chbNone.Checked = false;
                        if (_settingsList[i].SecurityType.HasFlag(WebServiceSecurityTypeEnum.Secured))
                        {
                            _chbSecuredAccess.Checked = true;
                            if (_settingsList[i].SecureAccessType == WebServiceSecuredAccessType.Token)
                            {
                                _cbSecuredAccessType.SelectedIndex = TOKEN_INDEX;
                            }
                            else if (_settingsList[i].SecureAccessType == WebServiceSecuredAccessType.PKI && _cbSecuredAccessType.Items.Count > PKI_INDEX)
                            {
                                _cbSecuredAccessType.SelectedIndex = PKI_INDEX;
                            }
                        }
                        // An empty or null address list does not check IP access, even when the
                        // IPChecked flag is set.
                        if (_settingsList[i].SecurityType.HasFlag(WebServiceSecurityTypeEnum.IPChecked) && 
                            _settingsList[i].IpAddressList != null &&
                            _settingsList[i].IpAddressList.Count > 0)
                        {
                            _chbIPAccess.Checked = true;
                            _lbIPAddresses.Items.AddRange(_settingsList[i].IpAddressList.ToArray());
                        }
                    }
                    SetSecuredAccessControlsState(true);
                    SetIPAccessControlsState(true);
                }
                else
                {
                    _chbServiceEnabled.Checked = false;
                }
            }
        }

        /// <summary>
        /// Builds a new settings object from the controls and replaces entry i. Properties not set
        /// here keep the new object's defaults, so an open or disabled service stores no access
        /// type or addresses. For example, Secured access with combo index 0 and two listed
        /// addresses stores Secured|IPChecked, Token and a copy of both addresses. Indices outside
        /// the list, such as -1, are ignored.
        /// </summary>
        private void SaveSettingsInternally(int i)
        {
            if (i >= 0 && i < _settingsList.Count)
            {
                WebServiceSecuritySettings actualSetting = new WebServiceSecuritySettings();
                actualSetting.Name = _settingsList[i].Name;
                if (_chbServiceEnabled.Checked)
                {
                    actualSetting.ServiceEnabled = true;
                    // Service enabled with neither secured nor IP access checked is stored as
                    // Open, as is a checked None.
                    if (_chbNone.Checked || (_chbSecuredAccess.Checked == false && _chbIPAccess.Checked == false))
                    {
                        actualSetting.SecurityType = WebServiceSecurityTypeEnum.Open;
                    }
                    else
                    {
                        if(_chbSecuredAccess.Checked)
                        {
                            actualSetting.SecurityType = WebServiceSecurityTypeEnum.Secured;
                            if (_cbSecuredAccessType.SelectedIndex == TOKEN_INDEX)
                            {
                                actualSetting.SecureAccessType = WebServiceSecuredAccessType.Token;
                            }
                            else if (_cbSecuredAccessType.SelectedIndex == PKI_INDEX)
                            {
                                actualSetting.SecureAccessType = WebServiceSecuredAccessType.PKI;
                            }
                        }
                        // Sets IP access to whether the list has entries and branches on that
                        // result. So IP access with an empty list is not saved and the box ends up
                        // unchecked.
                        if (_chbIPAccess.Checked = (_lbIPAddresses.Items.Count > 0))
                        {
                            actualSetting.SecurityType = actualSetting.SecurityType | WebServiceSecurityTypeEnum.IPChecked;
                            List<string> tempIpAddressList = new List<string>(_lbIPAddresses.Items.Count);
                            foreach (object item in _lbIPAddresses.Items)
                            {
                                tempIpAddressList.Add(item as string);
                            }
                            actualSetting.IpAddressList = tempIpAddressList;
                        }
                    }
                }
                else
                {
                    actualSetting.ServiceEnabled = false;
                }
                _settingsList[i] = actualSetting;
            }
        }

        private void ClearSettings()
        {
            _chbNone.Checked = false;
            _chbNone.Enabled = false;
            _chbSecuredAccess.Checked = false;
            _chbIPAccess.Checked = false;
            _ipAddressCtrl.Clear();
            _lbIPAddresses.Items.Clear();
            // Index -1 clears the combo box selection. If a type was selected, this raises
            // SelectedIndexChanged, which marks the form changed.
            _cbSecuredAccessType.SelectedIndex = RESET_COMBO_BOX;
            SetAllControlsState(false);
        }

        private void _cbSecuredAccessType_SelectedIndexChanged(object sender, EventArgs e)
        {
            HasBeenChanged = true;
        }

        private void _btnRemoveIP_Click(object sender, EventArgs e)
        {
            // Nothing happens unless an address is selected in the list.
            if (_lbIPAddresses.SelectedIndex != -1)
            {
                HasBeenChanged = true;
                _lbIPAddresses.Items.Remove(_lbIPAddresses.Items[_lbIPAddresses.SelectedIndex]);
            }
        }

        /// <summary>
        /// Ok applies any changes and then closes the form.
        /// </summary>
        private void _btnSave_Click(object sender, EventArgs e)
        {
            _btnApply_Click(sender, e);
            Close();
        }

        private void _txtSecureWord_TextChanged(object sender, EventArgs e)
        {
            HasBeenChanged = true;
        }


        /// <summary>
        /// Writes back only the selected service, since other services were written back when the
        /// selection moved away from them. It then saves the whole list.
        /// </summary>
        private void _btnApply_Click(object sender, EventArgs e)
        {
            if (HasBeenChanged)
            {
                SaveSettingsInternally(_lbServices.SelectedIndex);
                SaveConfiguration();
            }
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Turning a service off disables None and every security control. Turning it on enables
        /// None and, unless None is checked, the security controls. For a CheckBox, CheckedChanged
        /// runs before Click. So checking a service whose security controls are disabled first
        /// checks None, and the service starts out as open.
        /// </summary>
        private void _chbServiceEnabled_Click(object sender, EventArgs e)
        {
            HasBeenChanged = true;

            if (!_chbServiceEnabled.Checked)
            {
                _chbNone.Enabled = false;
                SetAllControlsState(false);
            }
            else
            {
                _chbNone.Enabled = true;
                SetAllControlsState(!_chbNone.Checked);
            }
        }

        private void _chbNone_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void _chbServiceEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // When the security controls are all disabled and None is unchecked, None is checked,
            // so no state is left with no access mode checked.
            if (_chbNone.Checked == false && _chbSecuredAccess.Enabled == false && _chbIPAccess.Enabled == false)
            {
                _chbNone.Checked = true;
            }
        }
    }
}
