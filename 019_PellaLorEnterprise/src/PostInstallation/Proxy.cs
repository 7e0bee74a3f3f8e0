/*
 * Runs the proxy step of a post-installation wizard as three panels on one control. The panels are
 * a choice page with three radio buttons, a Windows-authentication page and a
 * custom-authentication page. The wizard calls Next, Back, IsFinished and ValidateData, and
 * _currentPage records which panel is shown. Next moves from the choice page to one of the
 * credential pages, and Back always returns to the choice page. Choosing no proxy, or passing
 * validation on a credential page, writes a Proxy value in the registry under LocalMachine;
 * accepted credentials are also copied into the shared dictionary given to the constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Common;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace PellaLor.Enterprise.PostInstallation
{
	public class Proxy : BaseControl
	{
		private System.Windows.Forms.Label _lblHeader1;
		private System.Windows.Forms.Label _lblHeader2;
		private System.Windows.Forms.RadioButton _rdbNoProxy;
		private System.Windows.Forms.RadioButton _rdbYesWindows;
		private System.Windows.Forms.RadioButton _rdbYesCustom;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds one panel per sub-page: index 0 is the choice page, 1 is Windows authentication
		/// and 2 is custom authentication, matching the values _currentPage takes.
		/// </summary>
		private Panel[] _pnlSubPages = new Panel[3];
		private System.Windows.Forms.Label _lblWindowsHeader1;
		private System.Windows.Forms.TextBox _txtProxyWindowsUsername;
		private System.Windows.Forms.Label _lblProxyWindowsUsername;
		private System.Windows.Forms.TextBox _txtProxyWindowsPassword;
		private System.Windows.Forms.ComboBox _ddlProxyWindowsDomains;
		private System.Windows.Forms.Label _lblProxyWindowsDomain;
		private System.Windows.Forms.Label _lblProxyWindowsPassword;
		private System.Windows.Forms.Label _lblCustomHeader1;
		private System.Windows.Forms.TextBox _txtProxyCustomUsername;
		private System.Windows.Forms.Label _lblProxyCustomUsername;
		private System.Windows.Forms.TextBox _txtProxyCustomPassword;
		private System.Windows.Forms.Label _lblProxyCustomPassword;

		/// <summary>
		/// Index of the visible sub-page, from 0 to 2; it starts at 0 so this step opens on the
		/// choice page.
		/// </summary>
		private int _currentPage;
		private System.Windows.Forms.Label _lblProxyWindowsUsernameErrorMessage;
		private System.Windows.Forms.Label _lblProxyWindowsPasswordErrorMessage;
		private System.Windows.Forms.Label _lblProxyCustomUsernameErrorMessage;
		private System.Windows.Forms.Label _lblProxyCustomPasswordErrorMessage;
		/// <summary>
		/// Resource group passed to every TextResourceHelper lookup here; the numeric id picks the
		/// string and the third argument is the fallback text.
		/// </summary>
		const string TEXT_RESOURCE = "SEM-PI-Proxy";

		public Proxy(ref System.Collections.Specialized.StringDictionary sharedData) : base(ref sharedData)
		{
			// The panels are created hidden before InitializeComponent runs; only panel 0 is made
			// visible, in InitializeSubPages.
			for (int i = 0; i < _pnlSubPages.Length; i++) {
				_pnlSubPages[i] = new Panel();
				_pnlSubPages[i].Visible = false;
			}

			InitializeComponent();

			Name = this.Name = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 25, "Proxy");

			// Tabs and sub-pages are added in the same order as _pnlSubPages, so the index passed
			// to SetSelected and SetSubPage refers to the matching panel.
			AddTab(Name);
			AddTab(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 26, "Windows authentication"));
			AddTab(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 27, "Custom authentication"));
			SetSelected(_currentPage);

			AddSubPage(Name, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 24, "Configure proxy server"));
			AddSubPage(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 26, "Windows authentication"), TextResourceHelper.GetTextResource(TEXT_RESOURCE, 24, "Configure proxy server"));
			AddSubPage(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 27, "Custom authentication"), TextResourceHelper.GetTextResource(TEXT_RESOURCE, 24, "Configure proxy server"));
			SetSubPage(_currentPage);

			HeaderLabel = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 27, "Custom authentication");

			// Set text depending on language
			// Main page
			_rdbNoProxy.Text =  TextResourceHelper.GetTextResource(TEXT_RESOURCE, 15, "No - This server does not use a proxy to connect to the internet");
			_rdbYesWindows.Text =  TextResourceHelper.GetTextResource(TEXT_RESOURCE, 18, "Yes - This server uses a proxy server with Windows Authentication.");
			_rdbYesCustom.Text =  TextResourceHelper.GetTextResource(TEXT_RESOURCE, 19, "Yes - This server uses a proxy server with custom authentication");
			_lblHeader1.Text =  TextResourceHelper.GetTextResource(TEXT_RESOURCE, 29, "Bruger din server en proxy server til at forbinde til Internettet?");
			_lblHeader2.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 30, "For PellaLor Exchange Module to function it needs access to the internet. If you use a proxy server please specify it here.");
			
			// windows authentication page
			_lblProxyWindowsDomain.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 12, "Domain:");
			_lblProxyWindowsUsername.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 13, "Username:");
			_lblProxyWindowsPassword.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 14, "Password:");

			// custom page
			_lblProxyCustomUsername.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 13, "Username:");
			_lblProxyCustomPassword.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 14, "Password:");
			_lblWindowsHeader1.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 11, "Enter the proxy server authorities data.  These data will be encrypted and saved in the registration database.");
			_lblCustomHeader1.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 11, "Enter the proxy server authorities data.  These data will be encrypted and saved in the registration database.");

			// Runs after the texts are set; it moves the designer-created controls into their
			// panels and sizes the panels to this control.
			InitializeSubPages();
			FocusControl = _rdbNoProxy;
		}

		private void InitializeSubPages()
		{
			_pnlSubPages[0].Controls.Add(_rdbYesCustom);
			_pnlSubPages[0].Controls.Add(_rdbNoProxy);
			_pnlSubPages[0].Controls.Add(_rdbYesWindows);
			_pnlSubPages[0].Controls.Add(_lblHeader1);
			_pnlSubPages[0].Controls.Add(_lblHeader2);
			_pnlSubPages[1].Controls.Add(_lblProxyWindowsDomain);
			_pnlSubPages[1].Controls.Add(_ddlProxyWindowsDomains);
			_pnlSubPages[1].Controls.Add(_lblProxyWindowsPassword);
			_pnlSubPages[1].Controls.Add(_txtProxyWindowsPassword);
			_pnlSubPages[1].Controls.Add(_lblProxyWindowsUsername);
			_pnlSubPages[1].Controls.Add(_txtProxyWindowsUsername);
			_pnlSubPages[1].Controls.Add(_lblWindowsHeader1);
			_pnlSubPages[1].Controls.Add(_lblProxyWindowsUsernameErrorMessage);
			_pnlSubPages[1].Controls.Add(_lblProxyWindowsPasswordErrorMessage);
			_pnlSubPages[2].Controls.Add(_lblProxyCustomPassword);
			_pnlSubPages[2].Controls.Add(_txtProxyCustomPassword);
			_pnlSubPages[2].Controls.Add(_lblProxyCustomUsername);
			_pnlSubPages[2].Controls.Add(_txtProxyCustomUsername);
			_pnlSubPages[2].Controls.Add(_lblCustomHeader1);
			_pnlSubPages[2].Controls.Add(_lblProxyCustomUsernameErrorMessage);
			_pnlSubPages[2].Controls.Add(_lblProxyCustomPasswordErrorMessage);

			_pnlSubPages[0].Visible = true;
			// With tabs, each panel starts 35 pixels down and is 35 pixels shorter, leaving room
			// for the tab strip; for example, a control 300 high gives panels 265 high placed at y
			// = 35.
			int tabHeight = UseTabs ? 35 : 0;

			for (int i = 0; i < _pnlSubPages.Length; i++)
			{
				_pnlSubPages[i].Size = new Size(Width, Height-tabHeight);
				_pnlSubPages[i].Location = new Point(0, tabHeight);
				Controls.Add(_pnlSubPages[i]);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._lblHeader1 = new System.Windows.Forms.Label();
			this._lblHeader2 = new System.Windows.Forms.Label();
			this._rdbNoProxy = new System.Windows.Forms.RadioButton();
			this._rdbYesWindows = new System.Windows.Forms.RadioButton();
			this._rdbYesCustom = new System.Windows.Forms.RadioButton();
			this._lblWindowsHeader1 = new System.Windows.Forms.Label();
			this._txtProxyWindowsUsername = new System.Windows.Forms.TextBox();
			this._lblProxyWindowsUsername = new System.Windows.Forms.Label();
			this._lblProxyWindowsPassword = new System.Windows.Forms.Label();
			this._txtProxyWindowsPassword = new System.Windows.Forms.TextBox();
			this._ddlProxyWindowsDomains = new System.Windows.Forms.ComboBox();
			this._lblProxyWindowsDomain = new System.Windows.Forms.Label();
			this._lblCustomHeader1 = new System.Windows.Forms.Label();
			this._txtProxyCustomUsername = new System.Windows.Forms.TextBox();
			this._lblProxyCustomUsername = new System.Windows.Forms.Label();
			this._lblProxyCustomPassword = new System.Windows.Forms.Label();
			this._txtProxyCustomPassword = new System.Windows.Forms.TextBox();
			this._lblProxyWindowsUsernameErrorMessage = new System.Windows.Forms.Label();
			this._lblProxyWindowsPasswordErrorMessage = new System.Windows.Forms.Label();
			this._lblProxyCustomUsernameErrorMessage = new System.Windows.Forms.Label();
			this._lblProxyCustomPasswordErrorMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _lblHeader1
			// 
			this._lblHeader1.Location = new System.Drawing.Point(16, 35);
			this._lblHeader1.Name = "_lblHeader1";
			this._lblHeader1.Size = new System.Drawing.Size(400, 32);
			this._lblHeader1.TabIndex = 1;
			this._lblHeader1.Text = "Do your server use a proxy server to connect to the internet?";
			// 
			// _lblHeader2
			// 
			this._lblHeader2.Location = new System.Drawing.Point(16, 75);
			this._lblHeader2.Name = "_lblHeader2";
			this._lblHeader2.Size = new System.Drawing.Size(424, 48);
			this._lblHeader2.TabIndex = 1;
			this._lblHeader2.Text = "For PellaLor Exchange Module to function it needs access to the internet. If y" +
				"ou use a proxy server please specify it here:";
			// 
			// _rdbNoProxy
			// 
			this._rdbNoProxy.Checked = true;
			this._rdbNoProxy.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._rdbNoProxy.Location = new System.Drawing.Point(32, 125);
			this._rdbNoProxy.Name = "_rdbNoProxy";
			this._rdbNoProxy.Size = new System.Drawing.Size(416, 40);
			this._rdbNoProxy.TabIndex = 1;
			this._rdbNoProxy.TabStop = true;
			this._rdbNoProxy.Text = "No - This server does not use a proxy to connect to the internet";
			// 
			// _rdbYesWindows
			// 
			this._rdbYesWindows.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._rdbYesWindows.Location = new System.Drawing.Point(32, 165);
			this._rdbYesWindows.Name = "_rdbYesWindows";
			this._rdbYesWindows.Size = new System.Drawing.Size(416, 40);
			this._rdbYesWindows.TabIndex = 2;
			this._rdbYesWindows.Text = "Yes - This server uses a proxy server with Windows Authentication.";
			// 
			// _rdbYesCustom
			// 
			this._rdbYesCustom.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._rdbYesCustom.Location = new System.Drawing.Point(32, 208);
			this._rdbYesCustom.Name = "_rdbYesCustom";
			this._rdbYesCustom.Size = new System.Drawing.Size(416, 40);
			this._rdbYesCustom.TabIndex = 3;
			this._rdbYesCustom.Text = "Yes - This server uses a proxy server with custom authentication";
			// 
			// _lblWindowsHeader1
			// 
			this._lblWindowsHeader1.Location = new System.Drawing.Point(16, 35);
			this._lblWindowsHeader1.Name = "_lblWindowsHeader1";
			this._lblWindowsHeader1.Size = new System.Drawing.Size(432, 48);
			this._lblWindowsHeader1.TabIndex = 0;
			this._lblWindowsHeader1.Text = "Indtast proxy server autoritet oplysninger. Disse oplysninger vil blive krypteret" +
				" og gemt i registreringsdatabasen";
			// 
			// _txtProxyWindowsUsername
			// 
			this._txtProxyWindowsUsername.Location = new System.Drawing.Point(136, 112);
			this._txtProxyWindowsUsername.Name = "_txtProxyWindowsUsername";
			this._txtProxyWindowsUsername.Size = new System.Drawing.Size(272, 20);
			this._txtProxyWindowsUsername.TabIndex = 1;
			this._txtProxyWindowsUsername.Text = "";
			this._txtProxyWindowsUsername.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtProxyWindowsUsername_KeyUp);
			// 
			// _lblProxyWindowsUsername
			// 
			this._lblProxyWindowsUsername.Location = new System.Drawing.Point(30, 112);
			this._lblProxyWindowsUsername.Name = "_lblProxyWindowsUsername";
			this._lblProxyWindowsUsername.Size = new System.Drawing.Size(95, 30);
			this._lblProxyWindowsUsername.TabIndex = 2;
			this._lblProxyWindowsUsername.Text = "Username:";
			// 
			// _lblProxyWindowsPassword
			// 
			this._lblProxyWindowsPassword.Location = new System.Drawing.Point(30, 152);
			this._lblProxyWindowsPassword.Name = "_lblProxyWindowsPassword";
			this._lblProxyWindowsPassword.Size = new System.Drawing.Size(90, 30);
			this._lblProxyWindowsPassword.TabIndex = 4;
			this._lblProxyWindowsPassword.Text = "Password:";
			// 
			// _txtProxyWindowsPassword
			// 
			this._txtProxyWindowsPassword.Location = new System.Drawing.Point(136, 152);
			this._txtProxyWindowsPassword.Name = "_txtProxyWindowsPassword";
			this._txtProxyWindowsPassword.PasswordChar = '*';
			this._txtProxyWindowsPassword.Size = new System.Drawing.Size(272, 20);
			this._txtProxyWindowsPassword.TabIndex = 3;
			this._txtProxyWindowsPassword.Text = "";
			this._txtProxyWindowsPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtProxyWindowsPassword_KeyUp);
			// 
			// _ddlProxyWindowsDomains
			// 
			this._ddlProxyWindowsDomains.Location = new System.Drawing.Point(136, 192);
			this._ddlProxyWindowsDomains.Name = "_ddlProxyWindowsDomains";
			this._ddlProxyWindowsDomains.Size = new System.Drawing.Size(272, 21);
			this._ddlProxyWindowsDomains.TabIndex = 5;
			// 
			// _lblProxyWindowsDomain
			// 
			this._lblProxyWindowsDomain.Location = new System.Drawing.Point(30, 192);
			this._lblProxyWindowsDomain.Name = "_lblProxyWindowsDomain";
			this._lblProxyWindowsDomain.Size = new System.Drawing.Size(90, 30);
			this._lblProxyWindowsDomain.TabIndex = 6;
			this._lblProxyWindowsDomain.Text = "Domain:";
			// 
			// _lblCustomHeader1
			// 
			this._lblCustomHeader1.Location = new System.Drawing.Point(16, 35);
			this._lblCustomHeader1.Name = "_lblCustomHeader1";
			this._lblCustomHeader1.Size = new System.Drawing.Size(432, 48);
			this._lblCustomHeader1.TabIndex = 0;
			this._lblCustomHeader1.Text = "Indtast proxy server autoritet oplysninger. Disse oplysninger vil blive krypteret" +
				" og gemt i registreringsdatabasen";
			// 
			// _txtProxyCustomUsername
			// 
			this._txtProxyCustomUsername.Location = new System.Drawing.Point(136, 112);
			this._txtProxyCustomUsername.Name = "_txtProxyCustomUsername";
			this._txtProxyCustomUsername.Size = new System.Drawing.Size(272, 20);
			this._txtProxyCustomUsername.TabIndex = 1;
			this._txtProxyCustomUsername.Text = "";
			this._txtProxyCustomUsername.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtProxyCustomUsername_KeyUp);
			// 
			// _lblProxyCustomUsername
			// 
			this._lblProxyCustomUsername.Location = new System.Drawing.Point(30, 112);
			this._lblProxyCustomUsername.Name = "_lblProxyCustomUsername";
			this._lblProxyCustomUsername.Size = new System.Drawing.Size(95, 30);
			this._lblProxyCustomUsername.TabIndex = 2;
			this._lblProxyCustomUsername.Text = "Username:";
			// 
			// _lblProxyCustomPassword
			// 
			this._lblProxyCustomPassword.Location = new System.Drawing.Point(30, 152);
			this._lblProxyCustomPassword.Name = "_lblProxyCustomPassword";
			this._lblProxyCustomPassword.Size = new System.Drawing.Size(90, 30);
			this._lblProxyCustomPassword.TabIndex = 4;
			this._lblProxyCustomPassword.Text = "Password:";
			// 
			// _txtProxyCustomPassword
			// 
			this._txtProxyCustomPassword.Location = new System.Drawing.Point(136, 152);
			this._txtProxyCustomPassword.Name = "_txtProxyCustomPassword";
			this._txtProxyCustomPassword.PasswordChar = '*';
			this._txtProxyCustomPassword.Size = new System.Drawing.Size(272, 20);
			this._txtProxyCustomPassword.TabIndex = 3;
			this._txtProxyCustomPassword.Text = "";
			this._txtProxyCustomPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtProxyCustomPassword_KeyUp);
			// 
			// _lblProxyWindowsUsernameErrorMessage
			// 
			this._lblProxyWindowsUsernameErrorMessage.ForeColor = System.Drawing.Color.Red;
			this._lblProxyWindowsUsernameErrorMessage.Location = new System.Drawing.Point(136, 136);
			this._lblProxyWindowsUsernameErrorMessage.Name = "_lblProxyWindowsUsernameErrorMessage";
			this._lblProxyWindowsUsernameErrorMessage.Size = new System.Drawing.Size(272, 16);
			this._lblProxyWindowsUsernameErrorMessage.TabIndex = 4;
			this._lblProxyWindowsUsernameErrorMessage.Text = "Required";
			this._lblProxyWindowsUsernameErrorMessage.Visible = false;
			// 
			// _lblProxyWindowsPasswordErrorMessage
			// 
			this._lblProxyWindowsPasswordErrorMessage.ForeColor = System.Drawing.Color.Red;
			this._lblProxyWindowsPasswordErrorMessage.Location = new System.Drawing.Point(136, 176);
			this._lblProxyWindowsPasswordErrorMessage.Name = "_lblProxyWindowsPasswordErrorMessage";
			this._lblProxyWindowsPasswordErrorMessage.Size = new System.Drawing.Size(272, 16);
			this._lblProxyWindowsPasswordErrorMessage.TabIndex = 5;
			this._lblProxyWindowsPasswordErrorMessage.Text = "Required";
			this._lblProxyWindowsPasswordErrorMessage.Visible = false;
			// 
			// _lblProxyCustomUsernameErrorMessage
			// 
			this._lblProxyCustomUsernameErrorMessage.ForeColor = System.Drawing.Color.Red;
			this._lblProxyCustomUsernameErrorMessage.Location = new System.Drawing.Point(136, 136);
			this._lblProxyCustomUsernameErrorMessage.Name = "_lblProxyCustomUsernameErrorMessage";
			this._lblProxyCustomUsernameErrorMessage.Size = new System.Drawing.Size(272, 16);
			this._lblProxyCustomUsernameErrorMessage.TabIndex = 4;
			this._lblProxyCustomUsernameErrorMessage.Text = "Required";
			this._lblProxyCustomUsernameErrorMessage.Visible = false;
			// 
			// _lblProxyCustomPasswordErrorMessage
			// 
			this._lblProxyCustomPasswordErrorMessage.ForeColor = System.Drawing.Color.Red;
			this._lblProxyCustomPasswordErrorMessage.Location = new System.Drawing.Point(136, 176);
			this._lblProxyCustomPasswordErrorMessage.Name = "_lblProxyCustomPasswordErrorMessage";
			this._lblProxyCustomPasswordErrorMessage.Size = new System.Drawing.Size(272, 16);
			this._lblProxyCustomPasswordErrorMessage.TabIndex = 5;
			this._lblProxyCustomPasswordErrorMessage.Text = "Required";
			this._lblProxyCustomPasswordErrorMessage.Visible = false;
			// 
			// Proxy
			// 
			this.Name = "Proxy";
			this.ResumeLayout(false);

		}
		#endregion

		#region Called from WizardWindow

		/// <summary>
		/// Returns true when the wizard may leave this step and false when it should stay. On the
		/// choice page, no proxy writes an empty Proxy value and returns true, and either proxy
		/// option switches to its credential page and returns false. On a credential page the
		/// result is that of ValidateData.
		/// </summary>
		public override bool Next() 
		{
			bool returnValue = true;

			if (_currentPage == 0)
			{
				_pnlSubPages[_currentPage].Visible = false;

				if (_rdbNoProxy.Checked == true)
				{
					WriteProxyDetails("", "", "");
					returnValue = true;
				}
				else if (_rdbYesWindows.Checked == true)
				{
					_currentPage = 1;

					// The domain list is filled only on the first visit, so later visits keep the
					// items and the user's selection.
					if (_ddlProxyWindowsDomains.Items.Count == 0)
					{
						InstallHelperProxy helper = new InstallHelperProxy();
						string[] domains = helper.GetDomainList();
						// The process's user domain and the USERDOMAIN variable are both trimmed
						// and lower-cased, so either can preselect a listed domain; if several
						// entries match, the last match stays selected.
						string[] domainsToMatch = { System.Environment.UserDomainName.Trim().ToLower(), System.Environment.GetEnvironmentVariable("USERDOMAIN").Trim().ToLower()};
						foreach (string domain in domains)
						{
							// Null and blank entries from GetDomainList are skipped and not added
							// to the list.
							if (domain != null && domain.Trim().Length != 0)
							{
								int index = _ddlProxyWindowsDomains.Items.Add(domain);
								string trimmedDomain = domain.Trim().ToLower();
								if (trimmedDomain == domainsToMatch[0] || trimmedDomain == domainsToMatch[1])
								{
									_ddlProxyWindowsDomains.SelectedIndex = index;
								}
							}
						}
					}
					FocusControl = _txtProxyWindowsUsername;
					returnValue = false;
				}
				else 
				{
					_currentPage = 2;
					returnValue = false;
					FocusControl = _txtProxyCustomUsername;
				}
				// Shows the panel of the page that is now current; in the no-proxy case this is
				// panel 0 again, so it is visible if the wizard returns to this step.
				_pnlSubPages[_currentPage].Visible = true;
			}
			else
			{
				// On a credential page Next only validates and leaves _currentPage unchanged, so
				// the calls below redraw the same page.
				returnValue = ValidateData();
			}
			SetSelected(_currentPage);
			SetSubPage(_currentPage);
			
			return returnValue;
		}

		/// <summary>
		/// When a credential page is current, it shows the choice page and returns false so the
		/// wizard stays on this step. On the choice page it returns true, letting the wizard go
		/// back further. The panel being left keeps whatever was typed into it.
		/// </summary>
		public override bool Back()
		{
			bool returnValue = true;

			if (_currentPage != 0)
			{
				_pnlSubPages[_currentPage].Visible = false;
				_currentPage = 0;
				SetSelected(_currentPage);
				SetSubPage(_currentPage);
				_pnlSubPages[_currentPage].Visible = true;
				returnValue = false;
			}
			
			return returnValue;
		}

		/// <summary>
		/// Reports true only while a credential page is shown.
		/// </summary>
		public override bool IsFinished()
		{
			if (_currentPage != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks the fields of the current credential page and, when they pass, writes them to the
		/// registry and SharedData; on the choice page it returns true and does nothing. Each empty
		/// field shows its red label. Focus goes to the first failing box, username before
		/// password.
		/// </summary>
		public override bool ValidateData()
		{
			bool ok = true;
			FocusControl = null;

			if (_currentPage == 1)
			{
				// The Windows username is trimmed before it is checked and stored, but the
				// password is taken as typed, so a password of only spaces counts as given.
				string _username = _txtProxyWindowsUsername.Text.Trim();
				string _password = _txtProxyWindowsPassword.Text;
				// A selected list item takes priority; otherwise the typed text of the combo box
				// is used, which may be empty.
				string _domain = _ddlProxyWindowsDomains.SelectedItem != null ? _ddlProxyWindowsDomains.SelectedItem.ToString() : _ddlProxyWindowsDomains.Text;

				if (_username.Length == 0)
				{
					_lblProxyWindowsUsernameErrorMessage.Visible = true;
					_lblProxyWindowsUsernameErrorMessage.Text =  TextResourceHelper.GetTextResource(TEXT_RESOURCE, 31, "Required");;
					ok = false;
					FocusControl = _txtProxyWindowsUsername;
				}
				else 
				{
					_lblProxyWindowsUsernameErrorMessage.Visible = false;
				}

				if (_password.Length == 0)
				{
					_lblProxyWindowsPasswordErrorMessage.Visible = true;
					_lblProxyWindowsPasswordErrorMessage.Text =  TextResourceHelper.GetTextResource(TEXT_RESOURCE, 31, "Required");;
					ok = false;
					if (FocusControl == null){FocusControl = _txtProxyWindowsPassword;}
				}
				else 
				{
					_lblProxyWindowsPasswordErrorMessage.Visible = false;
				}

				if (ok == true)
				{
					// The directory check runs only after both fields are filled; when it fails, a
					// message box is shown and nothing is written.
					if (ActiveDirectoryHelper.UserExists(_username, _password, _domain) == false)
					{
						MessageBox.Show(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 22, "The installation was unable to validate the credentials."), TextResourceHelper.GetTextResource(TEXT_RESOURCE, 32, "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
						ok = false;
						FocusControl = _txtProxyWindowsUsername;
					}
					else
					{
						WriteProxyDetails( _domain, _username, _password);

						SharedData["proxyDomain"] = _domain;
						SharedData["proxyUsername"] = _username;
						SharedData["proxyPassword"] = _password;
					}
				}
			}
			else if (_currentPage == 2)
			{
				// Unlike on the Windows page, the custom username is not trimmed and the domain is
				// always empty.
				string _username = _txtProxyCustomUsername.Text;
				string _password = _txtProxyCustomPassword.Text;
				string _domain = "";

				if (_username.Length == 0)
				{
					_lblProxyCustomUsernameErrorMessage.Visible = true;
					_lblProxyCustomUsernameErrorMessage.Text =  TextResourceHelper.GetTextResource(TEXT_RESOURCE, 31, "Required");;
					ok = false;
					FocusControl = _txtProxyCustomUsername;
				}
				else 
				{
					_lblProxyCustomUsernameErrorMessage.Visible = false;
				}
				
				if (_password.Length == 0)
				{
					_lblProxyCustomPasswordErrorMessage.Visible = true;
					_lblProxyCustomPasswordErrorMessage.Text =  TextResourceHelper.GetTextResource(TEXT_RESOURCE, 31, "Required");;
					ok = false;
					if (FocusControl == null){FocusControl = _txtProxyCustomPassword;}
				}
				else 
				{
					_lblProxyCustomPasswordErrorMessage.Visible = false;
				}

				if (ok == true)
				{
					// With an empty domain the stored text begins with the separator, for example
					// "|pw|bob".
					WriteProxyDetails(_domain, _username, _password);
					
					SharedData["proxyDomain"] = _domain;
					SharedData["proxyUsername"] = _username;
					SharedData["proxyPassword"] = _password;
				}
			}

			return ok;
		}

		/// <summary>
		/// Joins domain, password and username in that order with '|', encodes the text as UTF-8
		/// and stores its Base64 form in the Proxy value. When all three are empty, the value is
		/// set to an empty string instead. The key is opened for writing and has to exist already.
		/// For example, domain corp, password pw and username bob give the text corp|pw|bob before
		/// encoding.
		/// </summary>
		private void WriteProxyDetails(string domain, string username, string password)
		{
			string _value = "";

			if (domain.Length != 0 || username.Length != 0 || password.Length != 0)
			{
				byte[] data = System.Text.Encoding.UTF8.GetBytes(domain + "|" + password + "|" + username);
				_value = System.Convert.ToBase64String(data);
			}

			RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\PellaLor\\Installation", true);
			key.SetValue("Proxy", _value);
			key.Close();
		}
		#endregion

		private void txtProxyWindowsUsername_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		private void txtProxyWindowsPassword_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		private void txtProxyCustomUsername_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		private void txtProxyCustomPassword_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

	}
}
