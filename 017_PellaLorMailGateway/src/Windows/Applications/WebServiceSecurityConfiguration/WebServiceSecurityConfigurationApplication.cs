/*
 * Runs an administrator-only Windows Forms editor for per-web-service security settings, read from
 * and written back through WebServiceSecurityConfigurationFacade. Execute checks rights, builds
 * the controls, then Start fills the service list and the secure word from the facade's settings
 * list. Selecting a service copies its entry into the checkboxes, combo box and IP list; moving to
 * another service first writes the edited controls back into the in-memory list at the previous
 * index. Apply or Ok rebuilds the selected entry the same way and hands the whole list, with the
 * secure word, to the facade to persist. User edits raise HasBeenChanged, which gates every
 * write-back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using PellaLor.Common;
using PellaLor.Common.Windows;
using PellaLor.Common.Windows.Controls;
using PellaLor.Common.Web.Controls.WebServices;
using PellaLor.Common.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web;

namespace PellaLor.MailGateway.Windows.Applications.WebServiceSecurityConfiguration
{
    /// <summary>
    /// Acts both as the form and as the entry point that Execute uses to run it.
    /// </summary>
    public class WebServiceSecurityConfigurationApplication : Form, IApplicationEntryPoint
    {
        private const int TOKEN_INDEX = 0;
        private const int PKI_INDEX = 1;
        private const int RESET_COMBO_BOX = -1;
        private const int SECURE_ACCESS_TYPES_ZERO_INDEX = 0;
        private const string APPLICATION_NAME = "WebServiceSecurityConfiguration";

        private bool _showSplashScreen = false;
        private bool _isStarted;
        /// <summary>
        /// Sole entry of the secured-access combo box, so Token sits at TOKEN_INDEX and the combo
        /// has no item at PKI_INDEX.
        /// </summary>
        private readonly string[] _secureAccessTypes = {"Token"};
        private int _languageID = 2057;
        /// <summary>
        /// Index of the service whose settings the controls currently show; -1 before the first
        /// selection, which the range checks in SaveSettingsInternally treat as nothing to save.
        /// </summary>
        private int _lastSelectedIndex = RESET_COMBO_BOX;
        private bool _hasBeenChanged = false;
        private List<string> _ipAddresses = new List<string>();
        /// <summary>
        /// Shared by load and save code; its order matches _lbServices, so a list box index
        /// addresses the same entry here.
        /// </summary>
        private WebServiceSecuritySettingsList _settingsList;
        private WebServiceSecurityConfigurationFacade _facade;

        private IContainer components;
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
        private PellaLor.Common.Webserver.Windows.Applications.Configuration.Controls.IPAddressCtrl _ipAddressCtrl;
        private PellaLor.Common.Windows.Controls.OutlookGroupBox _grpSecureWord;
        private GlassButton _btnSave;
        private GlassButton _btnRemoveIP;
        private GlassButton _btnAddIP;
        private GlassButton _btnApply;
        private CheckBox _chbServiceEnabled;

        public WebServiceSecurityConfigurationApplication()
        {
        }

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
            get { return ApplicationTypeEnum.AT_WindowsApplication; }
        }

        public int LanguageID
        {
            get { return this._languageID; }
            set { _languageID = value; }
        }

        public string ApplicationName
        {
            get
            {
                return APPLICATION_NAME;
            }
        }

        public int Execute(string[] args)
        {
            if (PellaLor.Common.Security.Windows.UserSecurity.IsAdministrator())
            {
                // Points configuration reads at the executable's own .config file before any
                // settings are loaded.
                Configuration.SetAppSettingsFile(System.Reflection.Assembly.GetExecutingAssembly().Location + ".config");
                // Controls must exist before Start, which sets their texts and fills them.
                InitializeComponent();
                // Loading happens before Application.Run so the list is filled when the form first
                // appears.
                Start();
                Application.EnableVisualStyles();
                Application.DoEvents();
                Application.Run(this);
            }
            else
            {
                MessageBox.Show(
                    WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDAdministratorOnly),
                    WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDAccessDenied),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            // Returns 0 whether the form ran or access was refused.
            return 0;
        }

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

        public void Start()
        {
            this.SetControlTexts();
            // None and Service enabled stay disabled until a service is selected, since there is
            // no entry for them to edit yet.
            this._chbNone.Enabled = false;
            this._chbServiceEnabled.Enabled = false;
            this.SetAllControlsState(false);
            this._cbSecuredAccessType.Items.AddRange(this._secureAccessTypes);
            this.LoadConfiguration();
        }

        private void SetControlTexts()
        {
            this._xpPanel.CaptionText = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDPanelCaptionText);
            this._grpServices.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDWebServices);
            this._grpSettings.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDSettings);
            this._grpSecureWord.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDSecureWord);
            this._chbNone.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDNone);
            this._chbSecuredAccess.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDSecuredAccess);
            this._chbIPAccess.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDIPAccess);
            this._chbServiceEnabled.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDServiceEnabled);

            this._btnAddIP.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, 3);
            this._btnRemoveIP.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, 4);
            this._btnSave.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, 5);
            this._btnCancel.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, 1);
            this._btnApply.Text = WebServiceSecurityConfigurationTextSection.GetText(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDApply);
        }

        private void LoadConfiguration()
        {
            // The facade is fetched once from its shared Current instance, with DiscoverAll set
            // before SettingsList is read.
            if (this._facade == null)
            {
                WebServiceSecurityConfigurationFacade.Current.DiscoverAll = true;
                this._facade = WebServiceSecurityConfigurationFacade.Current;
            }
            this._settingsList = _facade.SettingsList;
            // With no settings list, the warning is shown and the service list stays empty, so
            // later selection handlers have nothing to act on.
            if (this._settingsList == null)
            {
                MessageBox.Show(
                    this,
                    WebServiceSecurityConfigurationTextSection.GetText(this.LanguageID, WebServiceSecurityConfigurationTextSection.TextIDConfigurationFailed),
                    Common.Resources.Text.CommonPhrases.GetText(LanguageID, 169),
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                return;
            }

            // Services are added in list order, keeping list box indexes equal to _settingsList
            // indexes.
            foreach (WebServiceSecuritySettings settings in this._settingsList)
            {
                this._lbServices.Items.Add(settings.Name);
            }
            // If this text differs from the box's current text, TextChanged fires and sets
            // HasBeenChanged.
            this._txtSecureWord.Text = this._settingsList.SecureWord;
        }

        /// <summary>
        /// The secure word is global to the list, not per service, so it is copied in before the
        /// list is handed back; returns true in every case.
        /// </summary>
        private bool SaveConfiguration()
        {
            this._settingsList.SecureWord = this._txtSecureWord.Text;
            this._facade.SettingsList = this._settingsList;
            this._facade.SaveConfigurationSection();
            return true;
        }

        private void SetAllControlsState(bool state)
        {
            this.SetSecuredAccessControlsState(state);
            this.SetIPAccessControlsState(state);
        }

        private void SetSecuredAccessControlsState(bool state)
        {
            this._chbSecuredAccess.Enabled = state;
            // The combo box is enabled only when the group is enabled and Secured access is
            // ticked.
            this._cbSecuredAccessType.Enabled = state && this._chbSecuredAccess.Checked;
        }

        private void SetIPAccessControlsState(bool state)
        {
            this._chbIPAccess.Enabled = state;
            // The IP list, entry control and buttons follow _chbIPAccess.Checked alone, not the
            // state argument.
            this.EnableIPAccessControls(this._chbIPAccess.Checked);
        }

        private void EnableIPAccessControls(bool state)
        {
            // The chained assignment gives all four controls the same Enabled value.
            this._ipAddressCtrl.Enabled = this._lbIPAddresses.Enabled = this._btnAddIP.Enabled = this._btnRemoveIP.Enabled = state;
            this._lbIPAddresses.BackColor = (state) ? System.Drawing.Color.White : System.Drawing.Color.LightGray;
        }

        private void _chbNone_Click(object sender, EventArgs e)
        {
            this.HasBeenChanged = true;
            // Ticking None disables both protection groups; unticking it re-enables them.
            this.SetAllControlsState(!this._chbNone.Checked);
        }

        private void _chbSecuredAccess_Click(object sender, EventArgs e)
        {
            this.HasBeenChanged = true;
            this._cbSecuredAccessType.Enabled = this._chbSecuredAccess.Checked;
            if (this._cbSecuredAccessType.Enabled)
            {
                // Ticking Secured access preselects the first type, so a later save has an access
                // type to record.
                this._cbSecuredAccessType.SelectedIndex = SECURE_ACCESS_TYPES_ZERO_INDEX;
            }
        }

        private void _chbIPAccess_Click(object sender, EventArgs e)
        {
            this.HasBeenChanged = true;
            this.EnableIPAccessControls(this._chbIPAccess.Checked);
        }

        private void _btnAddIP_Click(object sender, EventArgs e)
        {
            string ipAddress = this._ipAddressCtrl.IPAddress;
            // The address is validated before the duplicate check, so an invalid entry gets the
            // invalid-address warning even if the same text is listed.
            if (this.ValidIPAddress(ipAddress))
            {
                // Duplicates are found by exact string match against the listed items.
                if (!this._lbIPAddresses.Items.Contains(ipAddress))
                {
                    this._lbIPAddresses.Items.Add(ipAddress);
                    this.HasBeenChanged = true;
                    // The entry control is cleared only after a successful add, leaving a rejected
                    // address in place for correction.
                    this._ipAddressCtrl.Clear();
                }
                else
                {
                    MessageBox.Show(
                        this,
                        WebServiceSecurityConfigurationTextSection.GetTextWithParamater(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDIPAddressOnTheList, ipAddress),
                        Common.Resources.Text.CommonPhrases.GetText(LanguageID, 169),
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Warning);
                }
            }
            else
            {
                MessageBox.Show(
                    this,
                    WebServiceSecurityConfigurationTextSection.GetTextWithParamater(LanguageID, WebServiceSecurityConfigurationTextSection.TextIDInvalidIPAddress, ipAddress),
                    Common.Resources.Text.CommonPhrases.GetText(LanguageID, 169),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private bool ValidIPAddress(string ipAddress)
        {
            return Common.Net.IPConfig.IsIPAddress(ipAddress);
        }

        private void _lbServices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Repeated notifications for the same index are ignored, so reselecting a service does
            // not write it back and reload it.
            if (this._lastSelectedIndex != this._lbServices.SelectedIndex)
            {
                this._chbServiceEnabled.Enabled = true;
                if (this.HasBeenChanged)
                {
                    // The previous service must be saved before LoadSettings, because LoadSettings
                    // clears and overwrites the controls that hold its edits. Example: after
                    // editing entry 0 and clicking entry 1, SaveSettingsInternally(0) captures the
                    // checkboxes, then LoadSettings(1) replaces them.
                    this.SaveSettingsInternally(this._lastSelectedIndex);
                }
                this.LoadSettings(this._lbServices.SelectedIndex);
                this._lastSelectedIndex = this._lbServices.SelectedIndex;

            }
        }

       /// <summary>
       /// Out-of-range indexes, such as -1 when the selection is cleared, leave the controls
       /// unchanged.
       /// </summary>
       private void LoadSettings(int i)
        {
            if (i >= 0 && i < this._settingsList.Count)
            {  
                // Resets every control first, so flags that are absent for this service stay
                // unticked and their controls disabled.
                ClearSettings();
                if (this._settingsList[i].ServiceEnabled)
                {
                    // Setting Checked from code raises CheckedChanged but not Click, so this does
                    // not itself mark the form as changed.
                    this._chbServiceEnabled.Checked = true;
                    this._chbNone.Enabled = true;
                    if (this._settingsList[i].SecurityType == WebServiceSecurityTypeEnum.SecurityType_None)
                    {
                        this._chbNone.Checked = true;
                    }
                    else
                    {
                        this._chbNone.Checked = false;
                        // SecurityType is a flag set, tested one bit at a time. Example:
                        // SecuredAccess | IPAccess ticks both Secured access and IP access.
                        if ((byte)(this._settingsList[i].SecurityType & WebServiceSecurityTypeEnum.SecurityType_SecuredAccess) == (byte)WebServiceSecurityTypeEnum.SecurityType_SecuredAccess)
                        {
                            this._chbSecuredAccess.Checked = true;
                            if (_settingsList[i].SecureAccessType == WebServiceSecuredAccessType.Token)
                            {
                                this._cbSecuredAccessType.SelectedIndex = TOKEN_INDEX;
                            }
                            else if (_settingsList[i].SecureAccessType == WebServiceSecuredAccessType.Pki && this._cbSecuredAccessType.Items.Count > PKI_INDEX)
                            {
                                this._cbSecuredAccessType.SelectedIndex = PKI_INDEX;
                            }
                        }
                        // IP access is shown as ticked only when the flag is set and the stored
                        // list holds at least one address.
                        if ((byte)(this._settingsList[i].SecurityType & WebServiceSecurityTypeEnum.SecurityType_IPAccess) == (byte)WebServiceSecurityTypeEnum.SecurityType_IPAccess
                            && this._settingsList[i].IpAddressList != null && this._settingsList[i].IpAddressList.Count > 0)
                        {
                            this._chbIPAccess.Checked = true;
                            this._lbIPAddresses.Items.AddRange(this._settingsList[i].IpAddressList.ToArray());
                        }
                        // Both groups are enabled for any enabled service whose type is not None,
                        // whichever flags are set.
                        this.SetSecuredAccessControlsState(true);
                        this.SetIPAccessControlsState(true);
                    }
                }
                else
                {
                    this._chbServiceEnabled.Checked = false;
                }
            }
        }

        /// <summary>
        /// Builds a fresh settings object from the controls and replaces the entry at index i, so
        /// stored values the controls do not show are not carried over.
        /// </summary>
        private void SaveSettingsInternally(int i)
        {
            if (i >= 0 && i < this._settingsList.Count)
            {
                WebServiceSecuritySettings newSettings = new WebServiceSecuritySettings();
                newSettings.Name = this._settingsList[i].Name;
                if (this._chbServiceEnabled.Checked)
                {
                    newSettings.ServiceEnabled = true;

                    // With None ticked, or neither protection ticked, the service is saved with
                    // SecurityType_None.
                    if (this._chbNone.Checked || (!_chbSecuredAccess.Checked && !this._chbIPAccess.Checked))
                    {
                        newSettings.SecurityType = WebServiceSecurityTypeEnum.SecurityType_None;
                    }
                    else
                    {
                        if (this._chbSecuredAccess.Checked)
                        {
                            newSettings.SecurityType = WebServiceSecurityTypeEnum.SecurityType_SecuredAccess;
                            // Only the combo box positions 0 and 1 map to an access type; for any
                            // other index SecureAccessType keeps the new object's default.
                            switch (this._cbSecuredAccessType.SelectedIndex)
                            {
                                case 0:
                                    newSettings.SecureAccessType = WebServiceSecuredAccessType.Token;
                                    break;
                                case 1:
                                    newSettings.SecureAccessType = WebServiceSecuredAccessType.Pki;
                                    break;
                            }
                        }
                        // The IP flag is OR-ed onto whatever the secured-access step set, and only
                        // when the list holds at least one address; an empty IP list saves no IP
                        // restriction.
                        if (this._chbIPAccess.Checked && this._lbIPAddresses.Items.Count > 0)
                        {
                            newSettings.SecurityType = newSettings.SecurityType | WebServiceSecurityTypeEnum.SecurityType_IPAccess;
                            List<string> ipAddresses = new List<string>(this._lbIPAddresses.Items.Count);
                            foreach (object ip in this._lbIPAddresses.Items)
                            {
                                // Items hold strings, either added from the entry control or
                                // copied from the stored list.
                                ipAddresses.Add(ip as string);
                            }
                            newSettings.IpAddressList = ipAddresses;
                        }
                    }
                }
                else
                {
                    newSettings.ServiceEnabled = false;
                }
                this._settingsList[i] = newSettings;
            }
        }

        private void ClearSettings()
        {
            this._chbNone.Checked = false;
            this._chbNone.Enabled = false;
            this._chbSecuredAccess.Checked = false;
            this._chbIPAccess.Checked = false;
            this._ipAddressCtrl.Clear();
            this._lbIPAddresses.Items.Clear();
            // -1 clears the selection; if the index actually changes, the combo box handler runs
            // and sets HasBeenChanged.
            this._cbSecuredAccessType.SelectedIndex = RESET_COMBO_BOX;
            this.SetAllControlsState(false);
            
        }

        private void _cbSecuredAccessType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.HasBeenChanged = true;
        }

        private void _btnRemoveIP_Click(object sender, EventArgs e)
        {
            // RESET_COMBO_BOX doubles as the list box's no-selection index, so Remove does nothing
            // when no address is selected.
            if (this._lbIPAddresses.SelectedIndex != RESET_COMBO_BOX)
            {
                this.HasBeenChanged = true;
                _lbIPAddresses.Items.Remove(this._lbIPAddresses.Items[this._lbIPAddresses.SelectedIndex]);
            }
        }

        private void _btnSave_Click(object sender, EventArgs e)
        {
           // Ok applies pending changes through the same path as Apply, then closes the form.
           this._btnApply_Click(sender,e);

            this.Close();
        }

        private void _txtSecureWord_TextChanged(object sender, EventArgs e)
        {
            this.HasBeenChanged = true;
        }

        private bool HasBeenChanged
        {
            get
            {
                return this._hasBeenChanged;
            }
            // The setter enables Save for whatever value is assigned, so any user edit turns on
            // the Ok button.
            set
            {
                this._hasBeenChanged = value;
                this._btnSave.Enabled = true;
            }
        }

        private void _btnApply_Click(object sender, EventArgs e)
        {
            if (this.HasBeenChanged)
            {
                // The shown service is written into the list first, since its edits exist only in
                // the controls until now; a -1 selection skips this but the secure word is still
                // saved.
                this.SaveSettingsInternally(this._lbServices.SelectedIndex);
                this.SaveConfiguration();
            }
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            
            // Closing without Apply leaves the facade's stored configuration untouched; edits kept
            // only in _settingsList are not persisted.
            this.Close();
        }

        private void _chbServiceEnabled_Click(object sender, EventArgs e)
        {
            this.HasBeenChanged = true;
            // Unticking disables None and both groups; ticking re-enables None and enables the
            // groups unless None is ticked.
            if (!this._chbServiceEnabled.Checked)
            {
                this._chbNone.Enabled = false;
                this.SetAllControlsState(false);
            }
            else
            {
                this._chbNone.Enabled = true;
                this.SetAllControlsState(!this._chbNone.Checked);
            }
        }

        private void _chbNone_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void _chbServiceEnabled_CheckedChanged(object sender, EventArgs e)
        {

            // Runs on programmatic changes too, so when LoadSettings ticks Service enabled while
            // ClearSettings has left both groups disabled, None is ticked here before LoadSettings
            // sets it from the stored type.
            if (!this._chbNone.Checked && !this._chbSecuredAccess.Enabled && !this._chbIPAccess.Enabled)
            {
                this._chbNone.Checked = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Shared singletons and the task timer are disposed only when Started is set.
            if (disposing && Started)
            {
                (SingletonDisposer.Current).Dispose();
                if (TaskTimer.Current != null)
                {
                    (TaskTimer.Current).Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Wires the Click and change handlers named above, starts Save disabled until
        /// HasBeenChanged is set, and fixes the window size by giving MinimumSize and MaximumSize
        /// the same value.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebServiceSecurityConfigurationApplication));
            this._xpPanel = new PellaLor.Common.Windows.Controls.XPPanel();
            this._grpSecureWord = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this._txtSecureWord = new System.Windows.Forms.TextBox();
            this._grpServices = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this._lbServices = new System.Windows.Forms.ListBox();
            this._btnApply = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnCancel = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnSave = new PellaLor.Common.Windows.Controls.GlassButton();
            this._grpSettings = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this._chbServiceEnabled = new System.Windows.Forms.CheckBox();
            this._ipAddressCtrl = new PellaLor.Common.Webserver.Windows.Applications.Configuration.Controls.IPAddressCtrl();
            this._btnRemoveIP = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnAddIP = new PellaLor.Common.Windows.Controls.GlassButton();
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
            this._xpPanel.CaptionBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(225)))), ((int)(((byte)(155)))));
            this._xpPanel.CaptionEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(78)))));
            this._xpPanel.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._xpPanel.CaptionHeight = 24;
            this._xpPanel.CaptionText = "Web service security configuration";
            this._xpPanel.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
            this._xpPanel.CaptionTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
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
            this._xpPanel.Style = PellaLor.Common.Windows.Controls.XPPanel.BorderStyleEnum.OfficeXP;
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
    }
}
