namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration.ExchangeIntegrationManager
{
    partial class ExchangeIntegrationManagerApplication
    {
        private System.ComponentModel.IContainer components;
        private PellaLor.Common.Windows.Controls.XPPanel _pnlMain;
        private System.Windows.Forms.TabControl _tabCtrl;
        private System.Windows.Forms.TabPage _tabPageIntegration;
        private System.Windows.Forms.TabPage _tabPageServiceAccount;
        private PellaLor.Common.Windows.Controls.GlassButton _btnAddIntegration;
        private System.Windows.Forms.Label _lblAddIntegration;
        private PellaLor.Common.Windows.Controls.GlassButton _btnRemoveIntegration;
        private System.Windows.Forms.Label _lblRemoveIntegration;
        private System.Windows.Forms.ComboBox _ddlServiceAccountDomains;
        private System.Windows.Forms.TextBox _txtServiceAccountPasswordRetyped;
        private System.Windows.Forms.TextBox _txtServiceAccountPassword;
        private System.Windows.Forms.TextBox _txtServiceAccountUserName;
        private System.Windows.Forms.Label _lblServiceAccountDomain;
        private System.Windows.Forms.Label _lblServiceAccountPasswordRetyped;
        private System.Windows.Forms.Label _lblServiceAccountPassword;
        private System.Windows.Forms.Label _lblServiceAccountUserName;
        private PellaLor.Common.Windows.Controls.BusyIndicator _busyIndicator;
        private System.Windows.Forms.TabPage _tabServiceStatus;
        private System.Windows.Forms.Label _lblStopService;
        private System.Windows.Forms.Label _lblServiceStart;
        private PellaLor.Common.Windows.Controls.GlassButton _btnStopService;
        private PellaLor.Common.Windows.Controls.GlassButton _btnStartService;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel _toolStripStatusLabel;
        private PellaLor.Common.Windows.Controls.GlassButton _btnSetServiceAccount;
        private System.Windows.Forms.TabPage _tabAdministrationModule;
        private PellaLor.Common.Windows.Controls.GlassButton _btnLaunchWebserviceConfiguration;
        private System.Windows.Forms.TabPage _tabDatabase;
        private System.Windows.Forms.TabPage _tabActiveDirectory;
        private PellaLor.Common.Windows.Controls.GlassButton _btnActiveDirectoryConfirm;
        private System.Windows.Forms.CheckBox _chkActiveDirectoryAutodetectSettings;
        private System.Windows.Forms.Label _lblActiveDirectoryRetypePassword;
        private System.Windows.Forms.Label _lblActiveDirectoryPassword;
        private System.Windows.Forms.Label _lblActiveDirectoryDomain;
        private System.Windows.Forms.Label _lblActiveDirectoryUsername;
        private System.Windows.Forms.TextBox _txtActiveDirectoryPasswordRetyped;
        private System.Windows.Forms.TextBox _txtActiveDirectoryPassword;
        private System.Windows.Forms.TextBox _txtActiveDirectoryDomain;
        private System.Windows.Forms.TextBox _txtActiveDirectoryUsername;
        private System.Windows.Forms.Label _lblActiveDirectoryServer;
        private System.Windows.Forms.TextBox _txtActiveDirectoryServer;
        private System.Windows.Forms.CheckBox _chkActiveDirectoryLookupTrustedDomains;
        private PellaLor.Common.Windows.Controls.GlassButton _btnDatabaseLaunchConfiguration;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeIntegrationManagerApplication));
            this._pnlMain = new PellaLor.Common.Windows.Controls.XPPanel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this._toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._busyIndicator = new PellaLor.Common.Windows.Controls.BusyIndicator();
            this._tabCtrl = new System.Windows.Forms.TabControl();
            this._tabPageIntegration = new System.Windows.Forms.TabPage();
            this._lblRemoveIntegration = new System.Windows.Forms.Label();
            this._lblAddIntegration = new System.Windows.Forms.Label();
            this._btnRemoveIntegration = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnAddIntegration = new PellaLor.Common.Windows.Controls.GlassButton();
            this._tabPageServiceAccount = new System.Windows.Forms.TabPage();
            this._btnSetServiceAccount = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lblServiceAccountDomain = new System.Windows.Forms.Label();
            this._lblServiceAccountPasswordRetyped = new System.Windows.Forms.Label();
            this._lblServiceAccountPassword = new System.Windows.Forms.Label();
            this._lblServiceAccountUserName = new System.Windows.Forms.Label();
            this._ddlServiceAccountDomains = new System.Windows.Forms.ComboBox();
            this._txtServiceAccountPasswordRetyped = new System.Windows.Forms.TextBox();
            this._txtServiceAccountPassword = new System.Windows.Forms.TextBox();
            this._txtServiceAccountUserName = new System.Windows.Forms.TextBox();
            this._tabServiceStatus = new System.Windows.Forms.TabPage();
            this._lblStopService = new System.Windows.Forms.Label();
            this._lblServiceStart = new System.Windows.Forms.Label();
            this._btnStopService = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnStartService = new PellaLor.Common.Windows.Controls.GlassButton();
            this._tabAdministrationModule = new System.Windows.Forms.TabPage();
            this._btnLaunchWebserviceConfiguration = new PellaLor.Common.Windows.Controls.GlassButton();
            this._tabDatabase = new System.Windows.Forms.TabPage();
            this._btnDatabaseLaunchConfiguration = new PellaLor.Common.Windows.Controls.GlassButton();
            this._tabActiveDirectory = new System.Windows.Forms.TabPage();
            this._btnActiveDirectoryConfirm = new PellaLor.Common.Windows.Controls.GlassButton();
            this._chkActiveDirectoryLookupTrustedDomains = new System.Windows.Forms.CheckBox();
            this._chkActiveDirectoryAutodetectSettings = new System.Windows.Forms.CheckBox();
            this._lblActiveDirectoryRetypePassword = new System.Windows.Forms.Label();
            this._lblActiveDirectoryPassword = new System.Windows.Forms.Label();
            this._lblActiveDirectoryDomain = new System.Windows.Forms.Label();
            this._lblActiveDirectoryServer = new System.Windows.Forms.Label();
            this._lblActiveDirectoryUsername = new System.Windows.Forms.Label();
            this._txtActiveDirectoryPasswordRetyped = new System.Windows.Forms.TextBox();
            this._txtActiveDirectoryPassword = new System.Windows.Forms.TextBox();
            this._txtActiveDirectoryDomain = new System.Windows.Forms.TextBox();
            this._txtActiveDirectoryServer = new System.Windows.Forms.TextBox();
            this._txtActiveDirectoryUsername = new System.Windows.Forms.TextBox();
            this._pnlMain.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this._tabCtrl.SuspendLayout();
            this._tabPageIntegration.SuspendLayout();
            this._tabPageServiceAccount.SuspendLayout();
            this._tabServiceStatus.SuspendLayout();
            this._tabAdministrationModule.SuspendLayout();
            this._tabDatabase.SuspendLayout();
            this._tabActiveDirectory.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pnlMain
            // 
            this._pnlMain.BackColor = System.Drawing.Color.Transparent;
            this._pnlMain.BackgroundGradiant = true;
            this._pnlMain.BackgroundImage = null;
            this._pnlMain.Border = true;
            this._pnlMain.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this._pnlMain.BorderWidth = 1;
            this._pnlMain.Caption = true;
            this._pnlMain.CaptionBeginColor = System.Drawing.Color.FromArgb(255, 225, 155);
            this._pnlMain.CaptionEndColor = System.Drawing.Color.FromArgb(255, 165, 78);
            this._pnlMain.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._pnlMain.CaptionHeight = 24;
            this._pnlMain.CaptionText = "Integration Manager";
            this._pnlMain.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
            this._pnlMain.CaptionTextColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this._pnlMain.Controls.Add(this.statusStrip1);
            this._pnlMain.Controls.Add(this._busyIndicator);
            this._pnlMain.Controls.Add(this._tabCtrl);
            this._pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlMain.Font = new System.Drawing.Font("Arial", 14F);
            this._pnlMain.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._pnlMain.GradientEnd = System.Drawing.Color.DarkGray;
            this._pnlMain.GradientStart = System.Drawing.Color.Gainsboro;
            this._pnlMain.IconVisible = false;
            this._pnlMain.Location = new System.Drawing.Point(0, 0);
            this._pnlMain.Name = "_pnlMain";
            this._pnlMain.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
            this._pnlMain.PanelIcon = null;
            this._pnlMain.Size = new System.Drawing.Size(535, 416);
            this._pnlMain.Style = PellaLor.Common.Windows.Controls.XPPanel.BorderStyleEnum.Flat;
            this._pnlMain.TabIndex = 0;
            this._pnlMain.TextAntialias = true;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolStripStatusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 394);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(535, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // _toolStripStatusLabel
            // 
            this._toolStripStatusLabel.Name = "_toolStripStatusLabel";
            this._toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // _busyIndicator
            // 
            this._busyIndicator.CircleColor = System.Drawing.SystemColors.ActiveCaption;
            this._busyIndicator.Location = new System.Drawing.Point(219, 110);
            this._busyIndicator.Name = "_busyIndicator";
            this._busyIndicator.Size = new System.Drawing.Size(89, 89);
            this._busyIndicator.TabIndex = 0;
            // 
            // _tabCtrl
            // 
            this._tabCtrl.Controls.Add(this._tabPageIntegration);
            this._tabCtrl.Controls.Add(this._tabPageServiceAccount);
            this._tabCtrl.Controls.Add(this._tabServiceStatus);
            this._tabCtrl.Controls.Add(this._tabAdministrationModule);
            this._tabCtrl.Controls.Add(this._tabDatabase);
            this._tabCtrl.Controls.Add(this._tabActiveDirectory);
            this._tabCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tabCtrl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tabCtrl.Location = new System.Drawing.Point(0, 24);
            this._tabCtrl.Name = "_tabCtrl";
            this._tabCtrl.SelectedIndex = 0;
            this._tabCtrl.Size = new System.Drawing.Size(535, 392);
            this._tabCtrl.TabIndex = 0;
            this._tabCtrl.SelectedIndexChanged += new System.EventHandler(this._tabCtrl_SelectedIndexChanged);
            // 
            // _tabPageIntegration
            // 
            this._tabPageIntegration.Controls.Add(this._lblRemoveIntegration);
            this._tabPageIntegration.Controls.Add(this._lblAddIntegration);
            this._tabPageIntegration.Controls.Add(this._btnRemoveIntegration);
            this._tabPageIntegration.Controls.Add(this._btnAddIntegration);
            this._tabPageIntegration.Location = new System.Drawing.Point(4, 24);
            this._tabPageIntegration.Name = "_tabPageIntegration";
            this._tabPageIntegration.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageIntegration.Size = new System.Drawing.Size(527, 364);
            this._tabPageIntegration.TabIndex = 0;
            this._tabPageIntegration.Text = "Intergration";
            this._tabPageIntegration.UseVisualStyleBackColor = true;
            // 
            // _lblRemoveIntegration
            // 
            this._lblRemoveIntegration.AutoSize = true;
            this._lblRemoveIntegration.Location = new System.Drawing.Point(100, 122);
            this._lblRemoveIntegration.Name = "_lblRemoveIntegration";
            this._lblRemoveIntegration.Size = new System.Drawing.Size(194, 15);
            this._lblRemoveIntegration.TabIndex = 1;
            this._lblRemoveIntegration.Text = "Remove integration into Exchange";
            // 
            // _lblAddIntegration
            // 
            this._lblAddIntegration.AutoSize = true;
            this._lblAddIntegration.Location = new System.Drawing.Point(100, 39);
            this._lblAddIntegration.Name = "_lblAddIntegration";
            this._lblAddIntegration.Size = new System.Drawing.Size(169, 15);
            this._lblAddIntegration.TabIndex = 1;
            this._lblAddIntegration.Text = "Add integration into Exchange";
            // 
            // _btnRemoveIntegration
            // 
            this._btnRemoveIntegration.Image = ((System.Drawing.Image)(resources.GetObject("_btnRemoveIntegration.Image")));
            this._btnRemoveIntegration.Location = new System.Drawing.Point(8, 99);
            this._btnRemoveIntegration.Name = "_btnRemoveIntegration";
            this._btnRemoveIntegration.Size = new System.Drawing.Size(75, 61);
            this._btnRemoveIntegration.TabIndex = 0;
            this._btnRemoveIntegration.Click += new System.EventHandler(this._btnRemoveIntegration_Click);
            // 
            // _btnAddIntegration
            // 
            this._btnAddIntegration.Image = ((System.Drawing.Image)(resources.GetObject("_btnAddIntegration.Image")));
            this._btnAddIntegration.Location = new System.Drawing.Point(8, 16);
            this._btnAddIntegration.Name = "_btnAddIntegration";
            this._btnAddIntegration.Size = new System.Drawing.Size(75, 61);
            this._btnAddIntegration.TabIndex = 0;
            this._btnAddIntegration.Click += new System.EventHandler(this._btnAddIntegration_Click);
            // 
            // _tabPageServiceAccount
            // 
            this._tabPageServiceAccount.Controls.Add(this._btnSetServiceAccount);
            this._tabPageServiceAccount.Controls.Add(this._lblServiceAccountDomain);
            this._tabPageServiceAccount.Controls.Add(this._lblServiceAccountPasswordRetyped);
            this._tabPageServiceAccount.Controls.Add(this._lblServiceAccountPassword);
            this._tabPageServiceAccount.Controls.Add(this._lblServiceAccountUserName);
            this._tabPageServiceAccount.Controls.Add(this._ddlServiceAccountDomains);
            this._tabPageServiceAccount.Controls.Add(this._txtServiceAccountPasswordRetyped);
            this._tabPageServiceAccount.Controls.Add(this._txtServiceAccountPassword);
            this._tabPageServiceAccount.Controls.Add(this._txtServiceAccountUserName);
            this._tabPageServiceAccount.Location = new System.Drawing.Point(4, 24);
            this._tabPageServiceAccount.Name = "_tabPageServiceAccount";
            this._tabPageServiceAccount.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageServiceAccount.Size = new System.Drawing.Size(527, 364);
            this._tabPageServiceAccount.TabIndex = 1;
            this._tabPageServiceAccount.Text = "Service account";
            this._tabPageServiceAccount.UseVisualStyleBackColor = true;
            // 
            // _btnSetServiceAccount
            // 
            this._btnSetServiceAccount.Location = new System.Drawing.Point(444, 232);
            this._btnSetServiceAccount.Name = "_btnSetServiceAccount";
            this._btnSetServiceAccount.Size = new System.Drawing.Size(75, 23);
            this._btnSetServiceAccount.TabIndex = 4;
            this._btnSetServiceAccount.Text = "Confirm";
            this._btnSetServiceAccount.Click += new System.EventHandler(this._btnSetServiceAccount_Click);
            // 
            // _lblServiceAccountDomain
            // 
            this._lblServiceAccountDomain.AutoSize = true;
            this._lblServiceAccountDomain.Location = new System.Drawing.Point(8, 159);
            this._lblServiceAccountDomain.Name = "_lblServiceAccountDomain";
            this._lblServiceAccountDomain.Size = new System.Drawing.Size(54, 15);
            this._lblServiceAccountDomain.TabIndex = 2;
            this._lblServiceAccountDomain.Text = "Domain:";
            // 
            // _lblServiceAccountPasswordRetyped
            // 
            this._lblServiceAccountPasswordRetyped.AutoSize = true;
            this._lblServiceAccountPasswordRetyped.Location = new System.Drawing.Point(8, 110);
            this._lblServiceAccountPasswordRetyped.Name = "_lblServiceAccountPasswordRetyped";
            this._lblServiceAccountPasswordRetyped.Size = new System.Drawing.Size(106, 15);
            this._lblServiceAccountPasswordRetyped.TabIndex = 2;
            this._lblServiceAccountPasswordRetyped.Text = "Retype password:";
            // 
            // _lblServiceAccountPassword
            // 
            this._lblServiceAccountPassword.AutoSize = true;
            this._lblServiceAccountPassword.Location = new System.Drawing.Point(8, 67);
            this._lblServiceAccountPassword.Name = "_lblServiceAccountPassword";
            this._lblServiceAccountPassword.Size = new System.Drawing.Size(66, 15);
            this._lblServiceAccountPassword.TabIndex = 2;
            this._lblServiceAccountPassword.Text = "Password:";
            // 
            // _lblServiceAccountUserName
            // 
            this._lblServiceAccountUserName.AutoSize = true;
            this._lblServiceAccountUserName.Location = new System.Drawing.Point(8, 17);
            this._lblServiceAccountUserName.Name = "_lblServiceAccountUserName";
            this._lblServiceAccountUserName.Size = new System.Drawing.Size(69, 15);
            this._lblServiceAccountUserName.TabIndex = 2;
            this._lblServiceAccountUserName.Text = "Username:";
            // 
            // _ddlServiceAccountDomains
            // 
            this._ddlServiceAccountDomains.FormattingEnabled = true;
            this._ddlServiceAccountDomains.Location = new System.Drawing.Point(8, 177);
            this._ddlServiceAccountDomains.Name = "_ddlServiceAccountDomains";
            this._ddlServiceAccountDomains.Size = new System.Drawing.Size(511, 23);
            this._ddlServiceAccountDomains.TabIndex = 3;
            // 
            // _txtServiceAccountPasswordRetyped
            // 
            this._txtServiceAccountPasswordRetyped.Location = new System.Drawing.Point(8, 128);
            this._txtServiceAccountPasswordRetyped.Name = "_txtServiceAccountPasswordRetyped";
            this._txtServiceAccountPasswordRetyped.PasswordChar = '*';
            this._txtServiceAccountPasswordRetyped.Size = new System.Drawing.Size(511, 21);
            this._txtServiceAccountPasswordRetyped.TabIndex = 2;
            // 
            // _txtServiceAccountPassword
            // 
            this._txtServiceAccountPassword.Location = new System.Drawing.Point(8, 85);
            this._txtServiceAccountPassword.Name = "_txtServiceAccountPassword";
            this._txtServiceAccountPassword.PasswordChar = '*';
            this._txtServiceAccountPassword.Size = new System.Drawing.Size(511, 21);
            this._txtServiceAccountPassword.TabIndex = 1;
            // 
            // _txtServiceAccountUserName
            // 
            this._txtServiceAccountUserName.Location = new System.Drawing.Point(8, 35);
            this._txtServiceAccountUserName.Name = "_txtServiceAccountUserName";
            this._txtServiceAccountUserName.Size = new System.Drawing.Size(511, 21);
            this._txtServiceAccountUserName.TabIndex = 0;
            // 
            // _tabServiceStatus
            // 
            this._tabServiceStatus.Controls.Add(this._lblStopService);
            this._tabServiceStatus.Controls.Add(this._lblServiceStart);
            this._tabServiceStatus.Controls.Add(this._btnStopService);
            this._tabServiceStatus.Controls.Add(this._btnStartService);
            this._tabServiceStatus.Location = new System.Drawing.Point(4, 24);
            this._tabServiceStatus.Name = "_tabServiceStatus";
            this._tabServiceStatus.Size = new System.Drawing.Size(527, 364);
            this._tabServiceStatus.TabIndex = 2;
            this._tabServiceStatus.Text = "Service status";
            this._tabServiceStatus.UseVisualStyleBackColor = true;
            // 
            // _lblStopService
            // 
            this._lblStopService.AutoSize = true;
            this._lblStopService.Location = new System.Drawing.Point(100, 122);
            this._lblStopService.Name = "_lblStopService";
            this._lblStopService.Size = new System.Drawing.Size(242, 15);
            this._lblStopService.TabIndex = 4;
            this._lblStopService.Text = "Stop PellaLor Exchange Module service";
            // 
            // _lblServiceStart
            // 
            this._lblServiceStart.AutoSize = true;
            this._lblServiceStart.Location = new System.Drawing.Point(100, 39);
            this._lblServiceStart.Name = "_lblServiceStart";
            this._lblServiceStart.Size = new System.Drawing.Size(242, 15);
            this._lblServiceStart.TabIndex = 5;
            this._lblServiceStart.Text = "Start PellaLor Exchange Module service";
            // 
            // _btnStopService
            // 
            this._btnStopService.Image = ((System.Drawing.Image)(resources.GetObject("_btnStopService.Image")));
            this._btnStopService.Location = new System.Drawing.Point(8, 99);
            this._btnStopService.Name = "_btnStopService";
            this._btnStopService.Size = new System.Drawing.Size(75, 61);
            this._btnStopService.TabIndex = 2;
            this._btnStopService.Click += new System.EventHandler(this._btnStopService_Click);
            // 
            // _btnStartService
            // 
            this._btnStartService.Image = ((System.Drawing.Image)(resources.GetObject("_btnStartService.Image")));
            this._btnStartService.Location = new System.Drawing.Point(8, 16);
            this._btnStartService.Name = "_btnStartService";
            this._btnStartService.Size = new System.Drawing.Size(75, 61);
            this._btnStartService.TabIndex = 3;
            this._btnStartService.Click += new System.EventHandler(this._btnStartService_Click);
            // 
            // _tabAdministrationModule
            // 
            this._tabAdministrationModule.Controls.Add(this._btnLaunchWebserviceConfiguration);
            this._tabAdministrationModule.Location = new System.Drawing.Point(4, 24);
            this._tabAdministrationModule.Name = "_tabAdministrationModule";
            this._tabAdministrationModule.Size = new System.Drawing.Size(527, 364);
            this._tabAdministrationModule.TabIndex = 3;
            this._tabAdministrationModule.Text = "Administration Module";
            this._tabAdministrationModule.UseVisualStyleBackColor = true;
            // 
            // _btnLaunchWebserviceConfiguration
            // 
            this._btnLaunchWebserviceConfiguration.Location = new System.Drawing.Point(177, 121);
            this._btnLaunchWebserviceConfiguration.Name = "_btnLaunchWebserviceConfiguration";
            this._btnLaunchWebserviceConfiguration.Size = new System.Drawing.Size(172, 44);
            this._btnLaunchWebserviceConfiguration.TabIndex = 5;
            this._btnLaunchWebserviceConfiguration.Text = "Launch webservice configuration";
            this._btnLaunchWebserviceConfiguration.Click += new System.EventHandler(this._btnLaunchWebserviceConfiguration_Click);
            // 
            // _tabDatabase
            // 
            this._tabDatabase.Controls.Add(this._btnDatabaseLaunchConfiguration);
            this._tabDatabase.Location = new System.Drawing.Point(4, 24);
            this._tabDatabase.Name = "_tabDatabase";
            this._tabDatabase.Size = new System.Drawing.Size(527, 364);
            this._tabDatabase.TabIndex = 4;
            this._tabDatabase.Text = "Database";
            this._tabDatabase.UseVisualStyleBackColor = true;
            // 
            // _btnDatabaseLaunchConfiguration
            // 
            this._btnDatabaseLaunchConfiguration.Location = new System.Drawing.Point(177, 107);
            this._btnDatabaseLaunchConfiguration.Name = "_btnDatabaseLaunchConfiguration";
            this._btnDatabaseLaunchConfiguration.Size = new System.Drawing.Size(172, 44);
            this._btnDatabaseLaunchConfiguration.TabIndex = 6;
            this._btnDatabaseLaunchConfiguration.Text = "Launch database configuration";
            this._btnDatabaseLaunchConfiguration.Click += new System.EventHandler(this._btnDatabaseLaunchConfiguration_Click);
            // 
            // _tabActiveDirectory
            // 
            this._tabActiveDirectory.Controls.Add(this._btnActiveDirectoryConfirm);
            this._tabActiveDirectory.Controls.Add(this._chkActiveDirectoryLookupTrustedDomains);
            this._tabActiveDirectory.Controls.Add(this._chkActiveDirectoryAutodetectSettings);
            this._tabActiveDirectory.Controls.Add(this._lblActiveDirectoryRetypePassword);
            this._tabActiveDirectory.Controls.Add(this._lblActiveDirectoryPassword);
            this._tabActiveDirectory.Controls.Add(this._lblActiveDirectoryDomain);
            this._tabActiveDirectory.Controls.Add(this._lblActiveDirectoryServer);
            this._tabActiveDirectory.Controls.Add(this._lblActiveDirectoryUsername);
            this._tabActiveDirectory.Controls.Add(this._txtActiveDirectoryPasswordRetyped);
            this._tabActiveDirectory.Controls.Add(this._txtActiveDirectoryPassword);
            this._tabActiveDirectory.Controls.Add(this._txtActiveDirectoryDomain);
            this._tabActiveDirectory.Controls.Add(this._txtActiveDirectoryServer);
            this._tabActiveDirectory.Controls.Add(this._txtActiveDirectoryUsername);
            this._tabActiveDirectory.Location = new System.Drawing.Point(4, 24);
            this._tabActiveDirectory.Name = "_tabActiveDirectory";
            this._tabActiveDirectory.Size = new System.Drawing.Size(527, 364);
            this._tabActiveDirectory.TabIndex = 5;
            this._tabActiveDirectory.Text = "Active Directory";
            this._tabActiveDirectory.UseVisualStyleBackColor = true;
            // 
            // _btnActiveDirectoryConfirm
            // 
            this._btnActiveDirectoryConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnActiveDirectoryConfirm.Location = new System.Drawing.Point(447, 320);
            this._btnActiveDirectoryConfirm.Name = "_btnActiveDirectoryConfirm";
            this._btnActiveDirectoryConfirm.Size = new System.Drawing.Size(75, 23);
            this._btnActiveDirectoryConfirm.TabIndex = 10;
            this._btnActiveDirectoryConfirm.Text = "Confirm";
            this._btnActiveDirectoryConfirm.Click += new System.EventHandler(this._btnActiveDirectoryConfirm_Click);
            // 
            // _chkActiveDirectoryLookupTrustedDomains
            // 
            this._chkActiveDirectoryLookupTrustedDomains.AutoSize = true;
            this._chkActiveDirectoryLookupTrustedDomains.Location = new System.Drawing.Point(11, 290);
            this._chkActiveDirectoryLookupTrustedDomains.Name = "_chkActiveDirectoryLookupTrustedDomains";
            this._chkActiveDirectoryLookupTrustedDomains.Size = new System.Drawing.Size(160, 19);
            this._chkActiveDirectoryLookupTrustedDomains.TabIndex = 9;
            this._chkActiveDirectoryLookupTrustedDomains.Text = "Lookup trusted domains";
            this._chkActiveDirectoryLookupTrustedDomains.UseVisualStyleBackColor = true;
            // 
            // _chkActiveDirectoryAutodetectSettings
            // 
            this._chkActiveDirectoryAutodetectSettings.AutoSize = true;
            this._chkActiveDirectoryAutodetectSettings.Location = new System.Drawing.Point(11, 15);
            this._chkActiveDirectoryAutodetectSettings.Name = "_chkActiveDirectoryAutodetectSettings";
            this._chkActiveDirectoryAutodetectSettings.Size = new System.Drawing.Size(130, 19);
            this._chkActiveDirectoryAutodetectSettings.TabIndex = 9;
            this._chkActiveDirectoryAutodetectSettings.Text = "Autodetect settings";
            this._chkActiveDirectoryAutodetectSettings.UseVisualStyleBackColor = true;
            this._chkActiveDirectoryAutodetectSettings.CheckedChanged += new System.EventHandler(this._chkActiveDirectoryAutodetectSettings_CheckedChanged);
            // 
            // _lblActiveDirectoryRetypePassword
            // 
            this._lblActiveDirectoryRetypePassword.AutoSize = true;
            this._lblActiveDirectoryRetypePassword.Location = new System.Drawing.Point(11, 181);
            this._lblActiveDirectoryRetypePassword.Name = "_lblActiveDirectoryRetypePassword";
            this._lblActiveDirectoryRetypePassword.Size = new System.Drawing.Size(106, 15);
            this._lblActiveDirectoryRetypePassword.TabIndex = 5;
            this._lblActiveDirectoryRetypePassword.Text = "Retype password:";
            // 
            // _lblActiveDirectoryPassword
            // 
            this._lblActiveDirectoryPassword.AutoSize = true;
            this._lblActiveDirectoryPassword.Location = new System.Drawing.Point(11, 138);
            this._lblActiveDirectoryPassword.Name = "_lblActiveDirectoryPassword";
            this._lblActiveDirectoryPassword.Size = new System.Drawing.Size(66, 15);
            this._lblActiveDirectoryPassword.TabIndex = 7;
            this._lblActiveDirectoryPassword.Text = "Password:";
            // 
            // _lblActiveDirectoryDomain
            // 
            this._lblActiveDirectoryDomain.AutoSize = true;
            this._lblActiveDirectoryDomain.Location = new System.Drawing.Point(11, 235);
            this._lblActiveDirectoryDomain.Name = "_lblActiveDirectoryDomain";
            this._lblActiveDirectoryDomain.Size = new System.Drawing.Size(54, 15);
            this._lblActiveDirectoryDomain.TabIndex = 8;
            this._lblActiveDirectoryDomain.Text = "Domain:";
            // 
            // _lblActiveDirectoryServer
            // 
            this._lblActiveDirectoryServer.AutoSize = true;
            this._lblActiveDirectoryServer.Location = new System.Drawing.Point(11, 41);
            this._lblActiveDirectoryServer.Name = "_lblActiveDirectoryServer";
            this._lblActiveDirectoryServer.Size = new System.Drawing.Size(45, 15);
            this._lblActiveDirectoryServer.TabIndex = 8;
            this._lblActiveDirectoryServer.Text = "Server:";
            // 
            // _lblActiveDirectoryUsername
            // 
            this._lblActiveDirectoryUsername.AutoSize = true;
            this._lblActiveDirectoryUsername.Location = new System.Drawing.Point(11, 88);
            this._lblActiveDirectoryUsername.Name = "_lblActiveDirectoryUsername";
            this._lblActiveDirectoryUsername.Size = new System.Drawing.Size(69, 15);
            this._lblActiveDirectoryUsername.TabIndex = 8;
            this._lblActiveDirectoryUsername.Text = "Username:";
            // 
            // _txtActiveDirectoryPasswordRetyped
            // 
            this._txtActiveDirectoryPasswordRetyped.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._txtActiveDirectoryPasswordRetyped.Location = new System.Drawing.Point(11, 199);
            this._txtActiveDirectoryPasswordRetyped.Name = "_txtActiveDirectoryPasswordRetyped";
            this._txtActiveDirectoryPasswordRetyped.PasswordChar = '*';
            this._txtActiveDirectoryPasswordRetyped.Size = new System.Drawing.Size(511, 21);
            this._txtActiveDirectoryPasswordRetyped.TabIndex = 6;
            // 
            // _txtActiveDirectoryPassword
            // 
            this._txtActiveDirectoryPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._txtActiveDirectoryPassword.Location = new System.Drawing.Point(11, 156);
            this._txtActiveDirectoryPassword.Name = "_txtActiveDirectoryPassword";
            this._txtActiveDirectoryPassword.PasswordChar = '*';
            this._txtActiveDirectoryPassword.Size = new System.Drawing.Size(511, 21);
            this._txtActiveDirectoryPassword.TabIndex = 4;
            // 
            // _txtActiveDirectoryDomain
            // 
            this._txtActiveDirectoryDomain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._txtActiveDirectoryDomain.Location = new System.Drawing.Point(11, 253);
            this._txtActiveDirectoryDomain.Name = "_txtActiveDirectoryDomain";
            this._txtActiveDirectoryDomain.Size = new System.Drawing.Size(511, 21);
            this._txtActiveDirectoryDomain.TabIndex = 3;
            // 
            // _txtActiveDirectoryServer
            // 
            this._txtActiveDirectoryServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._txtActiveDirectoryServer.Location = new System.Drawing.Point(11, 59);
            this._txtActiveDirectoryServer.Name = "_txtActiveDirectoryServer";
            this._txtActiveDirectoryServer.Size = new System.Drawing.Size(511, 21);
            this._txtActiveDirectoryServer.TabIndex = 3;
            // 
            // _txtActiveDirectoryUsername
            // 
            this._txtActiveDirectoryUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._txtActiveDirectoryUsername.Location = new System.Drawing.Point(11, 106);
            this._txtActiveDirectoryUsername.Name = "_txtActiveDirectoryUsername";
            this._txtActiveDirectoryUsername.Size = new System.Drawing.Size(511, 21);
            this._txtActiveDirectoryUsername.TabIndex = 3;
            // 
            // ExchangeIntegrationManagerApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 416);
            this.Controls.Add(this._pnlMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ExchangeIntegrationManagerApplication";
            this.Text = "SEM Integration Manager";
            this._pnlMain.ResumeLayout(false);
            this._pnlMain.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this._tabCtrl.ResumeLayout(false);
            this._tabPageIntegration.ResumeLayout(false);
            this._tabPageIntegration.PerformLayout();
            this._tabPageServiceAccount.ResumeLayout(false);
            this._tabPageServiceAccount.PerformLayout();
            this._tabServiceStatus.ResumeLayout(false);
            this._tabServiceStatus.PerformLayout();
            this._tabAdministrationModule.ResumeLayout(false);
            this._tabDatabase.ResumeLayout(false);
            this._tabActiveDirectory.ResumeLayout(false);
            this._tabActiveDirectory.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
