/*
 * Runs a wizard page that lets the installer either name an existing directory account or create a
 * new one for a service to run under, plus static helpers that prepare that account further. The
 * control keeps three subpage panels, and _currentSubPage says which is shown. Next moves from the
 * choice panel (0) to the existing-account (1) or create-account (2) panel, filling that panel's
 * domain list on first entry; from panel 1 or 2 it calls ValidateData. ValidateData checks the
 * fields, then tests the credentials or creates the user over LDAP, and on success writes four
 * ServiceAccount* keys into the shared StringDictionary. The page itself never calls the public
 * static helpers, which add groups, group memberships, server permissions and encrypted
 * credentials.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Management;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Security.Cryptography;

using PellaLor.Enterprise.Tools;
using System.IO;
using PellaLor.Enterprise.Tools.IO;

namespace PellaLor.Enterprise.PostInstallation {
	public class ServiceAccount : BaseControl {
		/// <summary>
		/// Key passed with a numeric id to every TextResourceHelper.GetTextResource call here; the
		/// third argument is the English text used as the fallback.
		/// </summary>
		private const string TEXT_RESOURCE = "SEM-PI-ServiceAccount";
		/// <summary>
		/// userAccountControl bits that CreateUserAccount ORs in or masks out.
		/// </summary>
		private const int ADS_UF_DONT_EXPIRE_PASSWD = 0x10000;
		private const int ADS_UF_NORMAL_ACCOUNT = 0x200;
		private const int ADS_UF_ACCOUNTDISABLE = 0x2;

		/// <summary>
		/// Index of the visible panel: 0 is the choice page, 1 is the existing-account page, 2 is
		/// the create-account page. Back, Next, IsFinished and ValidateData all branch on it.
		/// </summary>
		private int _currentSubPage;

		private Label _lblHeader1;
		private System.ComponentModel.Container components = null;
		private RadioButton _rboExistingAccount;
		private TextBox _txtStatements;
		private Label _lblAccountType;
		private RadioButton _rboCreateAccount;
		private System.Windows.Forms.Label _lblCreateUsername;
		private System.Windows.Forms.TextBox _txtCreateUsername;
		private System.Windows.Forms.Label _lblCreatePassword;
		private System.Windows.Forms.Label _lblCreateUsernameErrorMessage;
		private System.Windows.Forms.Label _lblCreatePasswordErrorMessage;
		private System.Windows.Forms.ComboBox _ddlCreateDomains;
		private System.Windows.Forms.Label _lblCreateDomain;
		private Label _lblCreateHeader1;
		private Label _lblCreateHeader2;
		private System.Windows.Forms.TextBox _txtCreatePassword;
		private System.Windows.Forms.Label _lblExistingUsername;
		private System.Windows.Forms.TextBox _txtExistingUsername;
		private System.Windows.Forms.Label _lblExistingPassword;
		private System.Windows.Forms.Label _lblExistingUsernameErrorMessage;
		private System.Windows.Forms.Label _lblExistingPasswordErrorMessage;
		private System.Windows.Forms.ComboBox _ddlExistingDomains;
		private System.Windows.Forms.Label _lblExistingDomain;
		private Label _lblExistingHeader1;
		private Label _lblExistingHeader2;
		private System.Windows.Forms.TextBox _txtExistingPassword;
		/// <summary>
		/// Panels are created in the constructor before InitializeComponent, so that
		/// InitializeSubPages can later move the designer controls into them.
		/// </summary>
		private Panel[] _pnlSubPages = new Panel[4];
		private bool _configureServiceAccount;

		/// <summary>
		/// The constructor order matters: panels first, then the designer controls, then tabs and
		/// subpage titles, then InitializeSubPages, which needs both the panels and the controls.
		/// After that, localized text replaces the designer defaults.
		/// </summary>
		public ServiceAccount(ref StringDictionary sharedData) : base(ref sharedData) {
			for(int i = 0; i < _pnlSubPages.Length; i++) {
				_pnlSubPages[i] = new Panel();
				_pnlSubPages[i].Visible = false;
			}

			// Required for Win Forms Designer support
			InitializeComponent();
			this.Name = this.Name = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 54, "Service Account");
			// tab names
			AddTab(this.Name);
			AddTab("Use existing service account");
			AddTab("Create service account");
			// subpage names and descriptions
			AddSubPage(this.Name, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 19, "Please select how you want to specify your service account:"));
			AddSubPage(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 55, "Existing service account"), TextResourceHelper.GetTextResource(TEXT_RESOURCE, 12, "Enter the service account username and password."));
			AddSubPage(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 13, "Create service account"), TextResourceHelper.GetTextResource(TEXT_RESOURCE, 12, "Enter the service account username and password."));
			// Selects the tab and subpage for index 0, the field's default value, so the wizard
			// opens on the choice page.
			SetSelected(_currentSubPage);
			SetSubPage(_currentSubPage);

			HeaderLabel = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 54, "Service Account");

			InitializeSubPages();

			// FocusControl is reassigned as the user moves through the page: Next points it at the
			// username box of the chosen panel, and ValidateData points it at the first field that
			// failed.
			FocusControl = _rboCreateAccount;

			_lblAccountType.Text					= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	19, "Please select how you want to specify your service account:");
			_lblHeader1.Text						= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	59, "When accessing your Exchange installation, SEM needs to run in an authorized context. To do so SEM is executed in the context of a service account. Before you decide which service account to use, consider the following statements:");
			// Overrides the short designer text in _txtStatements with the full localized list of
			// statements.
			_txtStatements.Text						= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	16, "- The service account should NEVER be the administrator account.\nThe administrator account has access to the whole system and should never be used to run services.\n\n- The service account should NEVER be an active user account.\n |br|Choosing an active user for the service account will give this user access to vital systems.\n\n|br|- The service account’s password should NEVER expire.\n|br|If you set the service account password to expire, the service will stop functioning if the account password has expired.|br|\n\n|br|- The service account can NOT change password.\n |br|If you change the password of the service account, the service will stop functioning.");
			_rboCreateAccount.Text					= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	60, "Create new service account");
			_rboExistingAccount.Text				= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	61, "Use existing service account");
			_lblExistingDomain.Text					= TextResourceHelper.GetTextResource(TEXT_RESOURCE, 56, "Domain:");
			_lblExistingUsername.Text				= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	57, "Username:");
			_lblExistingPassword.Text				= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	58, "Password:");
			_lblExistingHeader1.Text				= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	55, "Existing service account");
			_lblExistingHeader2.Text				= TextResourceHelper.GetTextResource(TEXT_RESOURCE, 12, "Enter the service account username and password");
			_lblCreateHeader1.Text					= TextResourceHelper.GetTextResource(TEXT_RESOURCE, 13, "Create service account");
			_lblCreateHeader2.Text					= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	12, "Enter the service account username and password");
			_lblCreateDomain.Text					= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	56, "Domain:");
			_lblCreateUsername.Text					= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	57, "Username:");
			_lblCreatePassword.Text					= TextResourceHelper.GetTextResource(TEXT_RESOURCE,	58, "Password:");

		}

		/// <summary>
		/// Moves each designer control onto its panel, shows only panel 0, and docks every panel
		/// below the tab strip.
		/// </summary>
		private void InitializeSubPages() {
			_pnlSubPages[0].Controls.Add(_rboCreateAccount);
			_pnlSubPages[0].Controls.Add(_rboExistingAccount);
			_pnlSubPages[0].Controls.Add(_txtStatements);
			_pnlSubPages[0].Controls.Add(_lblAccountType);
			_pnlSubPages[0].Controls.Add(_lblHeader1);

			_pnlSubPages[1].Controls.Add(_lblExistingHeader2);
			_pnlSubPages[1].Controls.Add(_lblExistingHeader1);
			_pnlSubPages[1].Controls.Add(_lblExistingDomain);
			_pnlSubPages[1].Controls.Add(_ddlExistingDomains);
			_pnlSubPages[1].Controls.Add(_lblExistingPasswordErrorMessage);
			_pnlSubPages[1].Controls.Add(_lblExistingUsernameErrorMessage);
			_pnlSubPages[1].Controls.Add(_txtExistingPassword);
			_pnlSubPages[1].Controls.Add(_lblExistingPassword);
			_pnlSubPages[1].Controls.Add(_txtExistingUsername);
			_pnlSubPages[1].Controls.Add(_lblExistingUsername);

			_pnlSubPages[2].Controls.Add(_lblCreateHeader2);
			_pnlSubPages[2].Controls.Add(_lblCreateHeader1);
			_pnlSubPages[2].Controls.Add(_lblCreateDomain);
			_pnlSubPages[2].Controls.Add(_ddlCreateDomains);
			_pnlSubPages[2].Controls.Add(_lblCreatePasswordErrorMessage);
			_pnlSubPages[2].Controls.Add(_lblCreateUsernameErrorMessage);
			_pnlSubPages[2].Controls.Add(_txtCreatePassword);
			_pnlSubPages[2].Controls.Add(_lblCreatePassword);
			_pnlSubPages[2].Controls.Add(_txtCreateUsername);
			_pnlSubPages[2].Controls.Add(_lblCreateUsername);

			_pnlSubPages[0].Visible = true;

			// Reserves 35 pixels for the tab strip only when tabs are used. Example: with tabs and
			// a control height of 400, each panel is 365 high and starts at y = 35.
			int tabHeight = UseTabs ? 35 : 0;
			for(int i = 0; i < _pnlSubPages.Length; i++) {
				_pnlSubPages[i].Size = new Size(this.Width, this.Height - tabHeight);
				_pnlSubPages[i].Location = new Point(0, tabHeight);
				this.Controls.Add(_pnlSubPages[i]);
			}

		    // Prefills the existing-account username with the logged-on user. If that name is
		    // administrator in any letter case, the box is left empty instead, in line with the
		    // warning ValidateData shows for that name.
		    _txtExistingUsername.Text = (System.Environment.UserName.ToLower() == "administrator" ? "" : System.Environment.UserName);
		}

		/// <summary>
		/// Flag that callers can set and read; the page only stores it.
		/// </summary>
		public bool ConfigureServiceAccount {
			get { return _configureServiceAccount; }
			set { _configureServiceAccount = value; }
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Disposes only the designer container; the panels and their controls are released
			// through this.Controls when the base class disposes.
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this._lblHeader1 = new System.Windows.Forms.Label();
			this._rboExistingAccount = new System.Windows.Forms.RadioButton();
			this._txtStatements = new System.Windows.Forms.TextBox();
			this._lblAccountType = new System.Windows.Forms.Label();
			this._rboCreateAccount = new System.Windows.Forms.RadioButton();
			this._lblCreateUsername = new System.Windows.Forms.Label();
			this._txtCreateUsername = new System.Windows.Forms.TextBox();
			this._txtCreatePassword = new System.Windows.Forms.TextBox();
			this._lblCreatePassword = new System.Windows.Forms.Label();
			this._lblCreateUsernameErrorMessage = new System.Windows.Forms.Label();
			this._lblCreatePasswordErrorMessage = new System.Windows.Forms.Label();
			this._ddlCreateDomains = new System.Windows.Forms.ComboBox();
			this._lblCreateDomain = new System.Windows.Forms.Label();
			this._lblCreateHeader1 = new System.Windows.Forms.Label();
			this._lblCreateHeader2 = new System.Windows.Forms.Label();
			this._lblExistingUsername = new System.Windows.Forms.Label();
			this._txtExistingUsername = new System.Windows.Forms.TextBox();
			this._txtExistingPassword = new System.Windows.Forms.TextBox();
			this._lblExistingPassword = new System.Windows.Forms.Label();
			this._lblExistingUsernameErrorMessage = new System.Windows.Forms.Label();
			this._lblExistingPasswordErrorMessage = new System.Windows.Forms.Label();
			this._ddlExistingDomains = new System.Windows.Forms.ComboBox();
			this._lblExistingDomain = new System.Windows.Forms.Label();
			this._lblExistingHeader1 = new System.Windows.Forms.Label();
			this._lblExistingHeader2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _lblHeader1
			// 
			this._lblHeader1.Location = new System.Drawing.Point(8, 24);
			this._lblHeader1.Name = "_lblHeader1";
			this._lblHeader1.Size = new System.Drawing.Size(448, 56);
			this._lblHeader1.TabIndex = 0;
			this._lblHeader1.Text = "When accessing your Exchange installation, SEM needs to run in an authorized cont" +
				"ext. To do so SEM is executed in the context of a service account. Before you de" +
				"cide which service account to use, consider the following statements:";
			// 
			// _rboExistingAccount
			// 
			this._rboExistingAccount.Checked = true;
			this._rboExistingAccount.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._rboExistingAccount.Location = new System.Drawing.Point(24, 316);
			this._rboExistingAccount.Name = "_rboExistingAccount";
			this._rboExistingAccount.Size = new System.Drawing.Size(400, 24);
			this._rboExistingAccount.TabIndex = 13;
			this._rboExistingAccount.TabStop = true;
			this._rboExistingAccount.Text = "I have a service account I want to use.";
			// 
			// _txtStatements
			// 
			this._txtStatements.AutoSize = false;
			this._txtStatements.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(122)), ((System.Byte)(150)), ((System.Byte)(223)));
			this._txtStatements.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._txtStatements.ForeColor = System.Drawing.Color.White;
			this._txtStatements.Location = new System.Drawing.Point(12, 80);
			this._txtStatements.Multiline = true;
			this._txtStatements.Name = "_txtStatements";
			this._txtStatements.ReadOnly = true;
			this._txtStatements.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this._txtStatements.Size = new System.Drawing.Size(450, 192);
			this._txtStatements.TabIndex = 11;
			this._txtStatements.Text = "- The service account should NEVER be the administrator account. \r\nThe administrator account has access to the whole system and should never be used to run services.\r\n\r\n- The service account should NEVER be an active user account. \r\nChoosing an active us";

			// 
			// _lblAccountType
			// 
			this._lblAccountType.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lblAccountType.Location = new System.Drawing.Point(8, 280);
			this._lblAccountType.Name = "_lblAccountType";
			this._lblAccountType.Size = new System.Drawing.Size(420, 30);
			this._lblAccountType.TabIndex = 10;
			this._lblAccountType.Text = "Please select how you want to specify your service account:";
			// 
			// _rboCreateAccount
			// 
			this._rboCreateAccount.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._rboCreateAccount.Location = new System.Drawing.Point(24, 343);
			this._rboCreateAccount.Name = "_rboCreateAccount";
			this._rboCreateAccount.Size = new System.Drawing.Size(400, 24);
			this._rboCreateAccount.TabIndex = 14;
			this._rboCreateAccount.Text = "I want to create a new service account.";
			// 
			// _lblCreateUsername
			// 
			this._lblCreateUsername.Location = new System.Drawing.Point(38, 128);
			this._lblCreateUsername.Name = "_lblCreateUsername";
			this._lblCreateUsername.Size = new System.Drawing.Size(95, 30);
			this._lblCreateUsername.TabIndex = 0;
			this._lblCreateUsername.Text = "Username:";
			// 
			// _txtCreateUsername
			// 
			this._txtCreateUsername.Location = new System.Drawing.Point(136, 128);
			this._txtCreateUsername.Name = "_txtCreateUsername";
			this._txtCreateUsername.Size = new System.Drawing.Size(300, 20);
			this._txtCreateUsername.TabIndex = 1;
			this._txtCreateUsername.Text = "PellaLor";
			// 
			// _txtCreatePassword
			// 
			this._txtCreatePassword.Location = new System.Drawing.Point(136, 176);
			this._txtCreatePassword.Name = "_txtCreatePassword";
			this._txtCreatePassword.PasswordChar = '*';
			this._txtCreatePassword.Size = new System.Drawing.Size(300, 20);
			this._txtCreatePassword.TabIndex = 3;
			this._txtCreatePassword.Text = "";
			// 
			// _lblCreatePassword
			// 
			this._lblCreatePassword.Location = new System.Drawing.Point(38, 176);
			this._lblCreatePassword.Name = "_lblCreatePassword";
			this._lblCreatePassword.Size = new System.Drawing.Size(100, 30);
			this._lblCreatePassword.TabIndex = 2;
			this._lblCreatePassword.Text = "Password:";
			// 
			// _lblCreateUsernameErrorMessage
			// 
			this._lblCreateUsernameErrorMessage.ForeColor = System.Drawing.Color.Red;
			this._lblCreateUsernameErrorMessage.Location = new System.Drawing.Point(136, 152);
			this._lblCreateUsernameErrorMessage.Name = "_lblCreateUsernameErrorMessage";
			this._lblCreateUsernameErrorMessage.Size = new System.Drawing.Size(300, 23);
			this._lblCreateUsernameErrorMessage.TabIndex = 4;
			this._lblCreateUsernameErrorMessage.Text = "Required";
			this._lblCreateUsernameErrorMessage.Visible = false;
			// 
			// _lblCreatePasswordErrorMessage
			// 
			this._lblCreatePasswordErrorMessage.ForeColor = System.Drawing.Color.Red;
			this._lblCreatePasswordErrorMessage.Location = new System.Drawing.Point(136, 200);
			this._lblCreatePasswordErrorMessage.Name = "_lblCreatePasswordErrorMessage";
			this._lblCreatePasswordErrorMessage.Size = new System.Drawing.Size(300, 23);
			this._lblCreatePasswordErrorMessage.TabIndex = 5;
			this._lblCreatePasswordErrorMessage.Text = "Required";
			this._lblCreatePasswordErrorMessage.Visible = false;
			// 
			// _ddlCreateDomains
			// 
			this._ddlCreateDomains.Location = new System.Drawing.Point(136, 224);
			this._ddlCreateDomains.Name = "_ddlCreateDomains";
			this._ddlCreateDomains.Size = new System.Drawing.Size(300, 21);
			this._ddlCreateDomains.TabIndex = 6;
			// 
			// _lblCreateDomain
			// 
			this._lblCreateDomain.Location = new System.Drawing.Point(38, 224);
			this._lblCreateDomain.Name = "_lblCreateDomain";
			this._lblCreateDomain.Size = new System.Drawing.Size(72, 30);
			this._lblCreateDomain.TabIndex = 7;
			this._lblCreateDomain.Text = "Domain:";
			// 
			// _lblCreateHeader1
			// 
			this._lblCreateHeader1.Location = new System.Drawing.Point(24, 32);
			this._lblCreateHeader1.Name = "_lblCreateHeader1";
			this._lblCreateHeader1.Size = new System.Drawing.Size(368, 23);
			this._lblCreateHeader1.TabIndex = 8;
			this._lblCreateHeader1.Text = "Create service account";
			// 
			// _lblCreateHeader2
			// 
			this._lblCreateHeader2.Location = new System.Drawing.Point(30, 72);
			this._lblCreateHeader2.Name = "_lblCreateHeader2";
			this._lblCreateHeader2.Size = new System.Drawing.Size(416, 23);
			this._lblCreateHeader2.TabIndex = 9;
			this._lblCreateHeader2.Text = "Please enter the service account\'s username and password.";
			// 
			// _lblExistingUsername
			// 
			this._lblExistingUsername.Location = new System.Drawing.Point(38, 128);
			this._lblExistingUsername.Name = "_lblExistingUsername";
			this._lblExistingUsername.Size = new System.Drawing.Size(95, 30);
			this._lblExistingUsername.TabIndex = 0;
			this._lblExistingUsername.Text = "Username:";
			// 
			// _txtExistingUsername
			// 
			this._txtExistingUsername.Location = new System.Drawing.Point(136, 128);
			this._txtExistingUsername.Name = "_txtExistingUsername";
			this._txtExistingUsername.Size = new System.Drawing.Size(300, 20);
			this._txtExistingUsername.TabIndex = 1;
			this._txtExistingUsername.Text = "";
			// 
			// _txtExistingPassword
			// 
			this._txtExistingPassword.Location = new System.Drawing.Point(136, 176);
			this._txtExistingPassword.Name = "_txtExistingPassword";
			this._txtExistingPassword.PasswordChar = '*';
			this._txtExistingPassword.Size = new System.Drawing.Size(300, 20);
			this._txtExistingPassword.TabIndex = 3;
			this._txtExistingPassword.Text = "";
			// 
			// _lblExistingPassword
			// 
			this._lblExistingPassword.Location = new System.Drawing.Point(38, 176);
			this._lblExistingPassword.Name = "_lblExistingPassword";
			this._lblExistingPassword.Size = new System.Drawing.Size(100, 30);
			this._lblExistingPassword.TabIndex = 2;
			this._lblExistingPassword.Text = "Password:";
			// 
			// _lblExistingUsernameErrorMessage
			// 
			this._lblExistingUsernameErrorMessage.ForeColor = System.Drawing.Color.Red;
			this._lblExistingUsernameErrorMessage.Location = new System.Drawing.Point(136, 152);
			this._lblExistingUsernameErrorMessage.Name = "_lblExistingUsernameErrorMessage";
			this._lblExistingUsernameErrorMessage.Size = new System.Drawing.Size(300, 23);
			this._lblExistingUsernameErrorMessage.TabIndex = 4;
			this._lblExistingUsernameErrorMessage.Text = "Required";
			this._lblExistingUsernameErrorMessage.Visible = false;
			// 
			// _lblExistingPasswordErrorMessage
			// 
			this._lblExistingPasswordErrorMessage.ForeColor = System.Drawing.Color.Red;
			this._lblExistingPasswordErrorMessage.Location = new System.Drawing.Point(136, 200);
			this._lblExistingPasswordErrorMessage.Name = "_lblExistingPasswordErrorMessage";
			this._lblExistingPasswordErrorMessage.Size = new System.Drawing.Size(300, 23);
			this._lblExistingPasswordErrorMessage.TabIndex = 5;
			this._lblExistingPasswordErrorMessage.Text = "Required";
			this._lblExistingPasswordErrorMessage.Visible = false;
			// 
			// _ddlExistingDomains
			// 
			this._ddlExistingDomains.Location = new System.Drawing.Point(136, 224);
			this._ddlExistingDomains.Name = "_ddlExistingDomains";
			this._ddlExistingDomains.Size = new System.Drawing.Size(300, 21);
			this._ddlExistingDomains.TabIndex = 6;
			// 
			// _lblExistingDomain
			// 
			this._lblExistingDomain.Location = new System.Drawing.Point(38, 224);
			this._lblExistingDomain.Name = "_lblExistingDomain";
			this._lblExistingDomain.Size = new System.Drawing.Size(72, 30);
			this._lblExistingDomain.TabIndex = 7;
			this._lblExistingDomain.Text = "Domain:";
			// 
			// _lblExistingHeader1
			// 
			this._lblExistingHeader1.Location = new System.Drawing.Point(24, 32);
			this._lblExistingHeader1.Name = "_lblExistingHeader1";
			this._lblExistingHeader1.Size = new System.Drawing.Size(368, 23);
			this._lblExistingHeader1.TabIndex = 8;
			this._lblExistingHeader1.Text = "Existing service account";
			// 
			// _lblExistingHeader2
			// 
			this._lblExistingHeader2.Location = new System.Drawing.Point(30, 72);
			this._lblExistingHeader2.Name = "_lblExistingHeader2";
			this._lblExistingHeader2.Size = new System.Drawing.Size(416, 23);
			this._lblExistingHeader2.TabIndex = 9;
			this._lblExistingHeader2.Text = "Please enter the service account\'s username and password.";
			// 
			// ServiceAccount
			// 
			this.Name = "Service Account";
			this.ResumeLayout(false);

		}
		#endregion

		#region ' implementation '
		/// <summary>
		/// From panel 1 or 2, Back returns to the choice panel and gives false, so the page handles
		/// the step itself. Only on panel 0 does it give true.
		/// </summary>
		public override bool Back() {
			bool ret = true;
			if(_currentSubPage != 0) {
				_pnlSubPages[_currentSubPage].Visible = false;
				_currentSubPage = 0;
				SetSelected(_currentSubPage);
				SetSubPage(_currentSubPage);
				_pnlSubPages[_currentSubPage].Visible = true;
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// On panel 0, Next shows panel 1 or 2 according to the checked radio button and gives
		/// false. On panel 1 or 2 it gives the result of ValidateData. In every case the tab and
		/// subpage selection is refreshed to the current index at the end.
		/// </summary>
		public override bool Next() {
			bool ret = true;
			if(_currentSubPage == 0) {
				_pnlSubPages[_currentSubPage].Visible = false;
				if (_rboExistingAccount.Checked) {
					_currentSubPage = 1;
					// The domain list is fetched only while the combo is empty, so going Back and
					// then Next again keeps the list and the user's selection.
					if(_ddlExistingDomains.Items.Count == 0) {
						string[] domains = new InstallHelperProxy().GetDomainList();
						// Both the process's UserDomainName and the USERDOMAIN variable are
						// trimmed and lower-cased, and a domain from the list is selected when it
						// matches either one.
						string[] userdomains = new string[]{System.Environment.UserDomainName.Trim().ToLower(), System.Environment.GetEnvironmentVariable("USERDOMAIN").Trim().ToLower()};
						foreach(string domain in domains) {
							if(domain != null && domain.Trim().Length > 0) {
								int cur = _ddlExistingDomains.Items.Add(domain.Trim());
								string normalizedDomain = domain.Trim().ToLower();
								// Comparison is on trimmed, lower-cased text. Example: the list
								// entry " CORP " is added as "CORP" and is selected when
								// UserDomainName is "corp". If several entries match, the last one
								// added stays selected.
								if(normalizedDomain == userdomains[0] || normalizedDomain == userdomains[1]) {
									_ddlExistingDomains.SelectedIndex = cur;
								}
							}
						}
						// Falls back to the first entry when no listed domain matched the user's
						// domain. When the list is empty, SelectedIndex stays -1 and ValidateData
						// stops at its no-domain check.
						if(_ddlExistingDomains.SelectedIndex == -1 && _ddlExistingDomains.Items.Count != 0) {
							_ddlExistingDomains.SelectedIndex = 0;
						}
					}
					FocusControl = _txtExistingUsername;
					ret = false;
				} else if (_rboCreateAccount.Checked) {
					_currentSubPage = 2;
					if(_ddlCreateDomains.Items.Count == 0) {
						string[] domains = new InstallHelperProxy().GetDomainList();
						string[] userdomains = new string[]{System.Environment.UserDomainName.Trim().ToLower(), System.Environment.GetEnvironmentVariable("USERDOMAIN").Trim().ToLower()};
						foreach(string domain in domains) {
							if(domain != null && domain.Trim().Length > 0) {
								int cur = _ddlCreateDomains.Items.Add(domain.Trim());
								string normalizedDomain = domain.Trim().ToLower();
								if(normalizedDomain == userdomains[0] || normalizedDomain == userdomains[1]) {
									_ddlCreateDomains.SelectedIndex = cur;
								}
							}
						}
						if(_ddlCreateDomains.SelectedIndex == -1 && _ddlCreateDomains.Items.Count != 0) {
							_ddlCreateDomains.SelectedIndex = 0;
						}
					}
					FocusControl = _txtCreateUsername;
					ret = false;
				}
				// Shows whichever panel _currentSubPage now points at, which is panel 0 again if
				// neither branch ran.
				_pnlSubPages[_currentSubPage].Visible = true;
			} else {
				ret = ValidateData();
			}
			SetSelected(_currentSubPage);
			SetSubPage(_currentSubPage);
			return ret;
		}

		/// <summary>
		/// Reports the page as finished once the user has left the choice panel.
		/// </summary>
		public override bool IsFinished() {
			bool ret = false;
			if(_currentSubPage != 0) {
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Gives true when panel 0 is showing, because neither branch runs. On panels 1 and 2 it
		/// gives false if the domain is missing, a field is blank, or the user declines a warning.
		/// It also gives false if an exception reaches the outer catch, which shows its message.
		/// </summary>
		public override bool ValidateData() {
			bool ret = true;
			try {
				// Clearing FocusControl lets the first failing check claim focus; the password
				// check sets focus only if the username check did not.
				FocusControl = null;
				if(_currentSubPage == 1) {
					string username = _txtExistingUsername.Text.Trim();
					string password = _txtExistingPassword.Text.Trim();
					string domain = "";

					// Returns before the field checks, so the Required labels keep whatever state
					// they had from an earlier attempt.
					if(_ddlExistingDomains.SelectedIndex == -1) {
						MessageBox.Show(this, "Error", "No domain selected", MessageBoxButtons.OK, MessageBoxIcon.Error);
						ret = false;
						FocusControl = _ddlExistingDomains;
						return ret;
					}
					domain = _ddlExistingDomains.SelectedItem.ToString();

					// Username and password were trimmed above, so input made only of spaces
					// counts as empty, and the trimmed values are what get stored.
					if(username.Length == 0) {
						_lblExistingUsernameErrorMessage.Visible = true;
						_lblExistingUsernameErrorMessage.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 62, "Required");
						ret = false;
						FocusControl = _txtExistingUsername;
					} else {
						_lblExistingUsernameErrorMessage.Visible = false;
					}
					if(password.Length == 0) {
						_lblExistingPasswordErrorMessage.Visible = true;
						_lblExistingPasswordErrorMessage.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 62, "Required");
						ret = false;
						if(FocusControl == null) {
							FocusControl = _txtExistingPassword;
						}
					} else {
						_lblExistingPasswordErrorMessage.Visible = false;
					}

					// check if administrator
					if(username.ToLower() == "administrator") {
						if(
							MessageBox.Show(
							TextResourceHelper.GetTextResource(TEXT_RESOURCE, 52, "The Administrator account should never be used as a service account.\n Continue?"),
							TextResourceHelper.GetTextResource(TEXT_RESOURCE, 63, "Warning"),
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button2
							) != DialogResult.Yes
							) {
							ret = false;
							FocusControl = _txtExistingUsername;
						}
					}

					// check if account account exists
					if(ret) {
						ret = PellaLor.Enterprise.Common.ActiveDirectoryHelper.UserExists(username, password, domain);
						if(!ret) {
							MessageBox.Show(
								TextResourceHelper.GetTextResource(TEXT_RESOURCE, 53, "Unable to validate the specified credentials."),
								TextResourceHelper.GetTextResource(TEXT_RESOURCE, 63, "Warning"),
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning
								);
							if(MessageBox.Show(
								TextResourceHelper.GetTextResource(TEXT_RESOURCE, 64, "Ignore error and continue?\nWarning this may cause the installation to fail."),
								TextResourceHelper.GetTextResource(TEXT_RESOURCE, 65, "Ignore error"),
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Warning,
								MessageBoxDefaultButton.Button2) == DialogResult.No) {
								ret = false;
								FocusControl = _txtExistingUsername;
							} else {
								ret = true;
							}
						}
						if(ret) {
							// These four keys, with ExistingAccount as the type, are what later
							// steps read from the shared dictionary. They are written only when
							// validation succeeds or the user chose to ignore the error.
							SharedData["ServiceAccountUsername"] = username;
							SharedData["ServiceAccountPassword"] = password;
							SharedData["ServiceAccountDomain"] = domain;
							SharedData["ServiceAccountType"] = "ExistingAccount";
						}
					}
				} else if(_currentSubPage == 2) {
					string username = _txtCreateUsername.Text.Trim();
					string password = _txtCreatePassword.Text.Trim();
					string domain = "";

					if(_ddlCreateDomains.SelectedIndex == -1) {
						MessageBox.Show(this, "Error", "No domain selected", MessageBoxButtons.OK, MessageBoxIcon.Error);
						ret = false;
						FocusControl = _ddlCreateDomains;
						return ret;
					}
					// The create-account path makes the same domain and Required checks as panel 1
					// but has no administrator prompt.
					domain = _ddlCreateDomains.SelectedItem.ToString();

					if(username.Length == 0) {
						_lblCreateUsernameErrorMessage.Visible = true;
						_lblCreateUsernameErrorMessage.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 62, "Required");
						ret = false;
						FocusControl = _txtCreateUsername;
					} else {
						_lblCreateUsernameErrorMessage.Visible = false;
					}
					if(password.Length == 0) {
						_lblCreatePasswordErrorMessage.Visible = true;
						_lblCreatePasswordErrorMessage.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 62, "Required");
						ret = false;
						if(FocusControl == null) {
							FocusControl = _txtCreatePassword;
						}
					} else {
						_lblCreatePasswordErrorMessage.Visible = false;
					}

					// create the account
					if(ret) {
						try {
							// The SharedData keys are written only if CreateUserAccount returns
							// without throwing, so a failed creation leaves the dictionary
							// unchanged.
							CreateUserAccount(username, password, domain);
							SharedData["ServiceAccountUsername"] = username;
							SharedData["ServiceAccountPassword"] = password;
							SharedData["ServiceAccountDomain"] = domain;
							SharedData["ServiceAccountType"] = "NewAccount";
						} catch (PasswordException) {
							MessageBox.Show(
								TextResourceHelper.GetTextResource(TEXT_RESOURCE, 51, "The installation encountered an error while creating the user account. Please try again or create the account manually using the Active Directory Users and Computers management console."),
								TextResourceHelper.GetTextResource(TEXT_RESOURCE, 63, "Warning"),
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning
								);
							ret = false;
						} catch (Exception err) {
							MessageBox.Show(
								TextResourceHelper.GetTextResource(TEXT_RESOURCE, 51, "The installation encountered an error while creating the user account. Please try again or create the account manually using the Active Directory Users and Computers management console.") + System.Environment.NewLine + System.Environment.NewLine + err.Message,
								TextResourceHelper.GetTextResource(TEXT_RESOURCE, 63, "Warning"),
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning
								);
							ret = false;
						}
					}
				}
			} catch (Exception err) {
				MessageBox.Show(err.Message);
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Creates the user in the Users container of the domain's default naming context, sets its
		/// password, then updates its userAccountControl flags, committing after each step.
		/// SetPassword needs the object to exist, so the first CommitChanges must come before it.
		/// If any step after the first commit fails, the user is deleted and the exception is
		/// rethrown. All three entries are closed in the finally block.
		/// </summary>
		private void CreateUserAccount(string username, string password, string domain) {
			DirectoryEntry rootDSE = null;
			DirectoryEntry users = null;
			DirectoryEntry newUser = null;
			bool created = false;
			try {
				try {
					rootDSE = new DirectoryEntry("LDAP://" + domain + "/rootDSE");
					users = new DirectoryEntry("LDAP://CN=Users," + rootDSE.Properties["defaultNamingContext"][0]);
					try {
						// create the user object
						newUser = users.Children.Add("CN=" + username, "user");
						newUser.Properties["sAMAccountName"].Add(username);
						newUser.Properties["userPrincipalName"].Add(username);
						newUser.Properties["displayName"].Add("PellaLor Service Account");
						newUser.Properties["sn"].Add("Service Account");
						newUser.Properties["givenName"].Add("PellaLor");
						newUser.CommitChanges();
						// Set only after the first commit succeeds; the cleanup below relies on it
						// to know whether an object exists to remove.
						created = true;
					} catch (Exception ex) {
						throw new Exception("Failed to create Active Directory user", ex);
					}
					try {
						// set password
						newUser.Invoke("SetPassword", new object[]{password});
						newUser.CommitChanges();
					} catch (Exception ex) {
						// The separate exception type lets ValidateData show a specific message
						// for password failures.
						throw new PasswordException("Unable to set password. Make sure password is compliant with domain password policies", ex);
					}
					try {
						// set password never expires option
						int val = (int) newUser.Properties["userAccountControl"].Value;
						// Example: a new account holding 0x202 (normal plus disabled) becomes
						// (0x202 | 0x200 | 0x10000) & ~0x2 = 0x10200, which is enabled, normal,
						// and set so the password does not expire.
						newUser.Properties["userAccountControl"].Value = (val | ADS_UF_NORMAL_ACCOUNT | ADS_UF_DONT_EXPIRE_PASSWD) & ~ADS_UF_ACCOUNTDISABLE;
						newUser.CommitChanges();
					} catch (Exception ex) {
						throw new Exception("Failed to set password expiration", ex);
					}
				} catch (Exception ex) {
					// cleanup after error
					if(created) {
						DirectoryEntry removeNewUser = users.Children.Find("cn=" + username, "user");
						removeNewUser.DeleteTree();
						removeNewUser.Close();
						removeNewUser.Dispose();
					}
					throw ex;
				}
			} finally {
				if(newUser != null) {
					newUser.Close();
					newUser.Dispose();
				}
				if(users != null) {
					users.Close();
					users.Dispose();
				}
				if(rootDSE != null) {
					rootDSE.Close();
					rootDSE.Dispose();
				}
			}
		}

		/// <summary>
		/// Creates the group under a fixed name by calling CreateGroup.
		/// </summary>
		public static void CreateSEMAdministrationGroup(string domain) {
			CreateGroup(domain, "PellaLor Administration Group");
		}

		/// <summary>
		/// Looks through the direct children of the Users container for any object whose
		/// displayName equals groupname, and returns if one exists. Otherwise it adds a group whose
		/// CN, sAMAccountName and displayName all equal groupname. Any exception is discarded, so
		/// the caller gets no sign of success or failure.
		/// </summary>
		public static void CreateGroup(string domain, string groupname) {
			DirectoryEntry rootDSE = null;
			DirectoryEntry users = null;
			DirectoryEntry group = null;
			try {
				rootDSE = new DirectoryEntry("LDAP://" + domain + "/rootDSE");

				string defaultNamingContext = Convert.ToString(rootDSE.Properties["defaultNamingContext"][0]);

				users = new DirectoryEntry("LDAP://CN=Users," + defaultNamingContext);
				foreach(DirectoryEntry userObj in users.Children) {
					// Matching is exact and case-sensitive on displayName, not on CN, so an object
					// named differently but with this display name also counts as present.
					if(userObj.Properties["displayName"].Value != null && Convert.ToString(userObj.Properties["displayName"].Value) == groupname) {
						return;
					}
				}

				// create the group object
				group = users.Children.Add("CN=" + groupname, "Group");
				group.Properties["sAMAccountName"].Add(groupname);
				group.Properties["displayName"].Add(groupname);
				group.Properties["description"].Add("PellaLor Security Administration group");
				group.CommitChanges();
			} catch (Exception) {
			} finally {
				if(group != null) {
					group.Dispose();
					group = null;
				}
				if(users != null) {
					users.Dispose();
					users = null;
				}
				if(rootDSE != null) {
					rootDSE.Dispose();
					rootDSE = null;
				}
			}
		}

		/// <summary>
		/// Runs the generated permission script only when Environment.ExchangeVersionNumber is
		/// below 80; otherwise it does nothing and returns true. Script failures propagate to the
		/// caller as exceptions.
		/// </summary>
		public static bool RunIdentityScript(string username, string domain) {
			bool ret = true;
			try {
				if(Environment.ExchangeVersionNumber < 80) {
					RunVBIdentityScript(username, domain);
				}
			} catch(Exception err) {
				ret = false;
				throw err;
			}
			return ret;
		}

		/// <summary>
		/// Adds the user to three groups, skipping any group that already contains it. These are
		/// the local administrators group, the fixed administration group that CreateGroup can
		/// create, and one server group chosen by version. Exceptions from the lookups pass to the
		/// caller.
		/// </summary>
		public static bool ConfigureUserAccount(string username) {
			bool ret = true;
			int exchVersion = 60;
			try {
				exchVersion = Environment.ExchangeVersionNumber;

				// add to administrator group
				string groupname = new InstallHelperProxy().GetAdministratorsGroupName();
				// Cuts the name at its first NUL character. Example: "Administrators\0\0" becomes
				// "Administrators".
				if(groupname.IndexOf("\0", StringComparison.Ordinal) > -1) {
					groupname = groupname.Substring(0, groupname.IndexOf("\0", StringComparison.Ordinal));
				}
				if(!PellaLor.Enterprise.Common.ActiveDirectoryHelper.IsADUserInGroup(username, groupname)) {
					PellaLor.Enterprise.Common.ActiveDirectoryHelper.AddADUserToGroup(username, groupname);
				}

				// add to PellaLor administrator group
				if(!PellaLor.Enterprise.Common.ActiveDirectoryHelper.IsADUserInGroup(username, "PellaLor Administration Group")) {
					PellaLor.Enterprise.Common.ActiveDirectoryHelper.AddADUserToGroup(username, "PellaLor Administration Group");
				}

				// add to Exchange Domain Servers or Exchange Servers (Exchange SBS)
				if(exchVersion < 80 && !PellaLor.Enterprise.Common.ActiveDirectoryHelper.IsADUserInGroup(username, "Exchange Domain Servers")) {
					PellaLor.Enterprise.Common.ActiveDirectoryHelper.AddADUserToGroup(username, "Exchange Domain Servers");
				} else if(exchVersion >= 80 && !PellaLor.Enterprise.Common.ActiveDirectoryHelper.IsADUserInGroup(username, "Exchange Servers")) {
					PellaLor.Enterprise.Common.ActiveDirectoryHelper.AddADUserToGroup(username, "Exchange Servers");
				}
			} catch(Exception err) {
				ret = false;
				throw err;
			}
			return ret;
		}

		/// <summary>
		/// Doubles each quote so the value can sit inside a quoted VBScript string. Example: a"b
		/// becomes a""b. Null becomes an empty string.
		/// </summary>
		private static string EscapeVbString(string value) {
			return value == null ? "" : value.Replace("\"", "\"\"");
		}

		/// <summary>
		/// Writes a VBScript to the temp folder, runs it through SimpleLaunchWsh, deletes the file,
		/// and throws if ExitCode is not zero.
		/// </summary>
		private static void RunVBIdentityScript(string username, string domain) {
			// SetExchServerFullPerm reads the target object's security descriptor, adds an access
			// entry for the trustee, reorders the DACL and writes the descriptor back. ReorderDacl
			// rebuilds the list as explicit deny, explicit deny-object, explicit allow, explicit
			// allow-object, then inherited entries. ServerP opens the server through
			// CDOEXM.ExchangeServer and stores its ADsPath in sServerADPath for the next call.
			string script = @"

	Function SetExchServerFullPerm(sServer , sTrustee )
'    On Error GoTo ErrHandler
    Dim oAce                 ' variable for the new ACE
    Dim oDacl                ' variable for the DACL of the object
    Dim oSD                  ' variable for the Security Descriptor of the object
    Dim oADObj       ' Variable to contiain the Directory object
    
    ' Create an ACE object
    Set oAce = CreateObject(""AccessControlEntry"")
    
    ' Retreive the Security Descriptor for the given Directory Object
    Set oADObj = GetObject(sServer)
    Set oSD = oADObj.Get(""ntSecurityDescriptor"")
    
    ' Retrieve the Discrestionary ACL for the Object
    Set oDacl = oSD.DiscretionaryAcl
    
    ' Set the IADsAccessControlEntry::Trustee attribute
    oAce.Trustee = sTrustee
    
    ' Set the IADsAccessControlEntry::AccessMask attribute
    oAce.AccessMask = 983551
    
    ' Set the IADsAccessControlEntry::AceType attribute
    oAce.AceType = 0
    
    ' Set the IADsAccessControlEntry::AceFlags attribute
    oAce.AceFlags = 2
    
    oAce.InheritedObjectType = ""{BF967ABA-0DE6-11D0-A285-00AA003049E2}""
    
    ' Place the Ace on the DACL
    oDacl.AddAce oAce
    
    'Reorder the DACL
    ReorderDacl oDacl
    
    ' Place the DACL back onto the SD
    oSD.DiscretionaryAcl = oDacl
    
    ' Stuff the SD back onto the object
    oADObj.Put ""ntSecurityDescriptor"", oSD
    oADObj.SetInfo
    
    ' Clean up
    Set oAce = Nothing
    Set oDacl = Nothing
    Set oSD = Nothing
    Set oADObj = Nothing
    SetExchServerFullPerm = True
    Exit Function
ErrHandler:
    SetExchServerFullPerm = False
End Function

' Sub to reorder an ACL
' Comments in the subroutine explain how the ACL should be ordered.
' The IADsAccessControlList::AddAce method makes not attempt to properly
' order the ACE being added.
'
Sub ReorderDacl(dacl)
   '
   ' Initialize all of the new ACLs
   '
   ' VBS methods of creating the ACL bins
   '
   Set newdacl = CreateObject(""AccessControlList"")
   Set ImpDenyDacl = CreateObject(""AccessControlList"")
   Set InheritedDacl = CreateObject(""AccessControlList"")
   Set ImpAllowDacl = CreateObject(""AccessControlList"")
   Set InhAllowDacl = CreateObject(""AccessControlList"")
   Set ImpDenyObjectDacl = CreateObject(""AccessControlList"")
   Set impAllowObjectDacl = CreateObject(""AccessControlList"")
   '
   ' Sift the DACL into 5 bins:
   ' Inherited Aces
   ' Implicit Deny Aces
   ' Implicit Deny Object Aces
   ' Implicit Allow Aces
   ' Implicit Allow object aces
   '
   For Each ace In dacl
      '
      ' Sort the orignal ACEs into thier appropriate
      ' ACLs
      '
      If ((ace.AceFlags And ADS_ACEFLAG_INHERITED_ACE) = ADS_ACEFLAG_INHERITED_ACE) Then
         '
         ' Don't really care about the order of inherited aces.  Since we are
         ' adding them to the top of a new list, when they are added back
         ' to the Dacl for the object, they will be in the same order as
         ' they were orginally.  Just a positive side affect of adding items
         ' of a LIFO ( Last In First Out) type list.
         '
         InheritedDacl.AddAce ace
      Else
         '
         ' We have an Implicit ACE, lets put it the proper pool
         '
         Select Case ace.AceType
         Case ADS_ACETYPE_ACCESS_ALLOWED
            '
            ' We have an implicit allow ace
            '
            ImpAllowDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_DENIED
            '
            ' We have a implicit Deny ACE
            '
            ImpDenyDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_ALLOWED_OBJECT
            '
            ' We have an object allowed ace
            ' Does it apply to a property? or an Object?
            '
            impAllowObjectDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_DENIED_OBJECT
            '
            ' We have a object Deny ace
            '
            ImpDenyObjectDacl.AddAce ace
         Case Else
            '
            ' Missed a bin?
            '
         End Select
      End If
   Next
   '
   ' Combine the ACEs in the proper order
   ' Implicit Deny
   ' Implicit Deny Object
   ' Implicit Allow
   ' Implicit Allow Object
   ' Inherited aces
   '
   ' Implicit Deny
   '
   For Each ace In ImpDenyDacl
       newdacl.AddAce ace
   Next
   '
   ' Implicit Deny Object
   '
   For Each ace In ImpDenyObjectDacl
        newdacl.AddAce ace
   Next
   '
   ' Implicit Allow
   '
   For Each ace In ImpAllowDacl
        newdacl.AddAce ace
   Next
   '
   ' Implicit Allow Object
   '
   For Each ace In impAllowObjectDacl
      newdacl.AddAce ace
   Next
   '
   ' Inherited Aces
   '
   For Each ace In InheritedDacl
        newdacl.AddAce ace
   Next
   '
   ' Clean up
   '
   Set InheritedDacl = Nothing
   Set ImpAllowDacl = Nothing
   Set ImpDenyObjectDacl = Nothing
   Set ImpDenyDacl = Nothing
   '
   ' Set the appropriate revision level
   '  for the DACL
   '
   newdacl.AclRevision = dacl.AclRevision
   '
   ' Replace the Security Discriptor
   '
   Set dacl = Nothing
   Set dacl = newdacl
End Sub
Dim sServerADPath
Function ServerP(sServer)
    IsExchange2003 = False
    On Error Resume Next
    Dim iServer : set iServer = CreateObject(""CDOEXM.ExchangeServer"")
    Dim sTemp
    iServer.DataSource.Open sServer
    sServerADPath = iServer.Fields(""ADsPath"")
End Function

";
			string mPath = Path.GetTempPath() + "_0x1248445_.vbs";
			StreamWriter sw = new StreamWriter(mPath, false);
			script += "ServerP(\"" + System.Environment.MachineName + "\")" + System.Environment.NewLine;
			script += "SetExchServerFullPerm sServerADPath,\"" + EscapeVbString(domain) + "\\" + EscapeVbString(username) + "\"";
			sw.WriteLine(script);
			sw.Close();
			// The path is wrapped in double quotes so a temp folder containing spaces stays one
			// argument.
			SimpleLaunchWsh p = new SimpleLaunchWsh('"' + mPath + '"', "", true);
			p.Launch();
			// The file is deleted before the exit code is checked, so it is removed on both the
			// success and the failure path.
			File.Delete(mPath);
			if(p.ExitCode != 0) {
				throw new Exception("Failed to set access attributes: ExitCode=" + p.ExitCode);
			}
		}

		/// <summary>
		/// Encrypts username, password and domain separately with the RSA public key from
		/// AdminInterface.Current, hex-encodes each result, and sends them as one row of a
		/// Credentials table. Gives false on any exception and true otherwise.
		/// </summary>
		public static bool SetUserAccountInfo(string username, string password, string domain) {
			bool ret = true;
			try {
				// The key comes as two hex strings: element 0 holds the exponent and element 1 the
				// modulus.
				string[] publicKey = AdminInterface.Current.GetPublicKey();
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
				RSAParameters rsap = new RSAParameters();
				rsap.Exponent = CommonFunc.ConvertHexStringToBytes(publicKey[0]);
				rsap.Modulus = CommonFunc.ConvertHexStringToBytes(publicKey[1]);
				// Importing only the exponent and modulus replaces the key made by the
				// constructor, leaving a public key that can encrypt but not decrypt.
				rsa.ImportParameters(rsap);

				// false selects PKCS#1 v1.5 padding, so each value may be at most the modulus size
				// minus 11 bytes. Example: with a 1024-bit modulus the limit is 117 ASCII bytes,
				// and each output is 128 bytes, or 256 hex characters.
				username = CommonFunc.ConvertBytesToHexString(rsa.Encrypt(System.Text.Encoding.ASCII.GetBytes(username), false));
				password = CommonFunc.ConvertBytesToHexString(rsa.Encrypt(System.Text.Encoding.ASCII.GetBytes(password), false));
				domain = CommonFunc.ConvertBytesToHexString(rsa.Encrypt(System.Text.Encoding.ASCII.GetBytes(domain), false));

				System.Data.DataSet ds = new System.Data.DataSet();
				System.Data.DataTable dt = ds.Tables.Add("Credentials");

				dt.BeginInit();
				dt.Columns.Add("username", Type.GetType("System.String"));
				dt.Columns.Add("password", Type.GetType("System.String"));
				dt.Columns.Add("domain", Type.GetType("System.String"));
				dt.EndInit();

				System.Data.DataRow dr = dt.NewRow();
				dr[0] = username;
				dr[1] = password;
				dr[2] = domain;

				dt.BeginLoadData();
				dt.Rows.Add(dr);
				dt.EndLoadData();
				// AcceptChanges marks the single row Unchanged before the DataSet is passed on.
				dt.AcceptChanges();

				AdminInterface.Current.SetUserAccountInfo(ds, true);

			} catch {
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Nested exception type that CreateUserAccount throws only when setting the password
		/// fails.
		/// </summary>
		public class PasswordException : Exception {
			public PasswordException(string message) : base(message) {}
			public PasswordException(string message, Exception innerException) : base(message, innerException) {}
		}
		#endregion
	}
}
