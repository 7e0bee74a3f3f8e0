/*
 * Runs the administration login page: builds the localized form, checks and encrypts the typed
 * credentials, and signs the user in through the administration factory. CreateChildControls
 * decides whether the usergroup field and the forgot-password link appear and attaches the click
 * handlers. A login click goes to DoLogin, which either writes the authentication cookie and
 * redirects, or throws; the click handler turns any throw into one generic error and raises a
 * failure count kept in ViewState. OnPreRender fills the username and usergroup from the login
 * assistant cookies until that count reaches the limit, then sets focus on the first empty field.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Security;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.License;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Security;
using PellaLor.SMTP.Administration.Controls.ModalDialog;
using PellaLor.SMTP.Resources.Text;


namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// PellaLor Solution SecureLogin.
	/// </summary>
	public class SecureLogin : SMTPBasePage, ISMTPTextSection
	{
		/// <summary>
		/// Once LoginFailedCount reaches this value, OnPreRender stops filling fields from the
		/// cookies and empties all three fields instead.
		/// </summary>
		const int MAX_ALLOWED_FAILED_COUNT = 3;
		
		const int HELPID = 0;
		
		const bool ALLOW_AUTOMATIC_LOGIN_LOCALLY = false;

		private const string TEXT_SECTION = "SMTPAdministrationSecureLogin";
		private const int TextIDPageTitle = 0;
		private const int TextIDPageDescription = 1;
		private const int TextIDSolutionDescription = 2;
		private const int TextIDVisitPellaLorOnline = 3;
		private const int TextIDMicrosoftGoldPartner = 4;
		private const int TextIDMicrosoftNETConnected = 5;
		private const int TextIDUsername = 6;
		private const int TextIDPassword = 7;
		private const int TextIDLogin = 8;
		private const int TextIDEncryptingUsernamePassword = 9;
		private const int TextIDLoginFailed = 10;
		private const int TextIDForgotPassword = 11;

		/// <summary>
		/// Fixed identity returned by PageGUID.
		/// </summary>
		private static readonly Guid _pageGUID = new Guid("{BA2D81CE-3C63-4432-B393-D70BA8D795F4}");

		/// <summary>
		/// Fallback texts indexed by the TextID constants above, so their order must match those
		/// constants; GetTextResources also hands this array to the base page.
		/// </summary>
		private static readonly string[] TEXT = new string[]
		{
			"Login",
			"Log into |SOLUTION NAME|",
			"|SOLUTION NAME| is the easy-to-use anti-spam / anti-virus solution for securing all types of SMTP mail servers.|BR||SOLUTION NAME| is powered by |NUMBER OF USERS| PellaLors from |NUMBER OF COUNTRIES| countries world wide.",
			"Visit PellaLor online",
			"PellaLor is a Microsoft|REGISTEREDTRADEMARK| Gold Certified Partner. Click here for more info",
			"|SOLUTION NAME| is Microsoft|REGISTEREDTRADEMARK| .Net Connected certified by VeriTest|REGISTEREDTRADEMARK|. Click here for more info",
			"Username",
			"Password",
			"Login",
			"Encrypting data and logging in",
			"Login failed",
			"Forgot password"
		};

		protected ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected LiteralControl _lblProductCaseSmall;
		protected LiteralControl _lblProductCase;
		protected Control _plcUsergroupName;
		protected LiteralControl _lblUsergroup;
		protected ExSecureTextBox _txtUsergroup;
		protected LiteralControl _lblUsername;
		protected ExSecureTextBox _txtUsername;
		protected LiteralControl _lblPassword;
		protected ExSecureTextBox _txtPassword;
		protected ModalDialogForgotPassword _dlgForgotPassword;
		protected ModalDialogResetPassword _dlgResetPassword;
		protected LinkButton _btnForgotPassword;
		protected LiteralControl _lblRememberMe;
		protected CheckBox _chkRememberMe;
		protected ExImageButton _btnLogin;
		protected LiteralControl _lblLoginError;
		protected LiteralControl _lblDescription;
		protected LiteralControl _lblMicrosoftGoldPartner;

		private string GetText(int textID)
		{
			// The array entry is only the fallback; the three branches below insert values into
			// the {n} placeholders of the resolved text, e.g. the solution description gets name,
			// line breaks, name, a user count formatted for the current language, and a country
			// count.
			string txt = TextResource.GetText(base.LanguageID, TEXT_SECTION, textID, TEXT[textID]);
			if(textID==TextIDSolutionDescription)
				txt = string.Format(txt,
                    "PellaLor Mail Gateway", "<br/><br/>",
					"PellaLor Mail Gateway",
					Conversion.ConvertToCultureNumberFormat(7895000,base.LanguageID),
                    "225");
			else if(textID==TextIDMicrosoftGoldPartner)
				txt = string.Format(txt,
                    "®");
			else if(textID==TextIDMicrosoftNETConnected) 
				txt = string.Format(txt,
                                "PellaLor Mail Gateway", "®", "®");
			return txt;
		}

		/// <summary>
		/// Kept in ViewState, so it survives postbacks of this page but starts again at 0 on a
		/// fresh request; a missing entry reads as 0.
		/// </summary>
		private int LoginFailedCount
		{
			get
			{
				object o = ViewState["LoginFailedCount"];
				if(o!=null)
					return Convert.ToInt32(o);
				return 0;
			}
			set
			{
				ViewState["LoginFailedCount"] = value;
			}
		}

		/// <summary>
		/// The login page skips the access list, which lets users who are not yet signed in reach
		/// it.
		/// </summary>
		protected override PageAccessListEnum PageAccessList
		{
			get
			{
				return PageAccessListEnum.IgnoreAccessList;
			}
		}

		protected override int HelpID
		{
			get
			{
				return HELPID;
			}
		}

		public override Guid PageGUID
		{
			get { return _pageGUID; }
		}

		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = GetText(TextIDPageTitle);
			pageDescription = String.Format(GetText(TextIDPageDescription),
                "PellaLor Mail Gateway");
		}

		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = TEXT_SECTION;
			textList = TEXT;
		}

		/// <summary>
		/// Left empty so the temporary login cookie stays in place for OnPreRender to read.
		/// </summary>
		protected override void RemoveTemporaryLoginCookie()
		{
			//do nothing because we dont want to remove the tmp cookie after we read it
		}

		protected override void SFPage_Load(object sender, EventArgs e)
		{
			// Builds the controls here so the login and forgot-password click handlers attached in
			// CreateChildControls exist before postback events are raised.
			EnsureChildControls();

			DisablePopUps = true;
			CheckForBlockedInstallation = false;

			CheckForMissingRoutingConnectorDomainDefinitions = false;
			CheckForRoutingConnectorDefinitions = false;
			// Keeps the login form from being served from cache.
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			//Get installation details by using cache to speed up load time
			try
			{
				// Any failure while reading the cached installation is swallowed by the empty
				// catch, leaving _plcUsergroupName at its declared visibility.
				InstallationDetailsEx installation = CacheManager.GetInstallationDetails(true);
				if (installation != null && installation.Tables.Count > 0 && installation.Installation.Rows.Count > 0)
				{
					InstallationDetails.InstallationRow installationR = installation.Installation.Rows[0] as InstallationDetails.InstallationRow;

					// The usergroup field shows only for global-user login on a manual directory,
					// and only when the usergroup count is not exactly 2; with 2 usergroups it
					// stays hidden and DoLogin sends an empty usergroup ID.
					_plcUsergroupName.Visible = installationR.LoginType == ((byte)AuthenticationHandler.AuthenticationTypeEnum.GlobalUser) &&
					installationR.UserDirectoryType == ((byte)UserDirectoryTypeEnum.ManualDirectory) &&
					CacheManager.GetUsergroups(true).Count != 2;
				}
			}
			catch {}

			_lblProductCaseSmall.Text = "<img src=\"" + Configuration.WebResourcesPath + "Web/Images/SolutionReleaseLogoSmallGreyBkg.gif\" style=\"border-width:0px;float:right;padding:10px 5px 10px 5px;\"/>";
			_lblProductCase.Text = "<img src=\"" + Configuration.WebResourcesPath + "Web/Images/solutionpackageGreyBkg.jpg\" style=\"border-width:0px;padding:0px 40px 25px 40px;\"/>";
			_lblDescription.Text = GetText(TextIDSolutionDescription);
			// The link title uses the resource text directly, without the formatting that GetText
			// applies to this entry.
			_lblMicrosoftGoldPartner.Text = string.Format(@"<a title=""{0}"" href=""{1}"" target=""_blank""><img src=""images/GoldLogo.jpg"" style=""border-width:0px;""/></a>",
				TextResource.GetText(base.LanguageID, TEXT_SECTION, TextIDMicrosoftGoldPartner, TEXT[TextIDMicrosoftGoldPartner]),
				GotoPageManager.GetUrl(SolutionName, base.LanguageID));

			_lblUsergroup.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(base.LanguageID, 62) + ":";
			_lblUsername.Text = GetText(TextIDUsername) + ":";
			_lblPassword.Text = GetText(TextIDPassword) + ":";
			_lblRememberMe.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(base.LanguageID, 170) + ":";
			_btnLogin.Text = GetText(TextIDLogin);
			// Child controls are rebuilt on every request, so the handler is attached again each
			// time, including on the postback that carries the click.
			_btnLogin.Click +=new EventHandler(_btnLogin_Click);

			// Pressing Enter in any input field or the checkbox fires the login button.
			ASPNetHelper.RegisterDefaultButton(_txtUsergroup.InnerTextbox, _btnLogin);
			ASPNetHelper.RegisterDefaultButton(_txtUsername.InnerTextbox, _btnLogin);
			ASPNetHelper.RegisterDefaultButton(_txtPassword.InnerTextbox, _btnLogin);
			ASPNetHelper.RegisterDefaultButton(_chkRememberMe, _btnLogin);

			_txtUsergroup.Style["visibility"] = "visible";
			_txtUsername.Style["visibility"] = "visible";
			_txtPassword.Style["visibility"] = "visible";
			_chkRememberMe.Style["visibility"] = "visible";

			_ctrlContentTitle.Initialize("PellaLor Mail Gateway" +
				" :: " + GetText(TextIDPageTitle), HelpID, LanguageID);

			//Show forgot password only when using manual userdirectory
			if((UserDirectoryTypeEnum)((InstallationDetailsEx.InstallationRow)(CacheManager.GetInstallationDetails(true).Installation.Rows[0])).UserDirectoryType == UserDirectoryTypeEnum.ManualDirectory)
			{
				// The link and its click handler are set up only for a manual user directory;
				// otherwise the link is hidden and gets no handler.
				_btnForgotPassword.Visible = true;
				_btnForgotPassword.Style[HtmlTextWriterStyle.FontSize] = "9px";
				_btnForgotPassword.Text = GetText(TextIDForgotPassword);
				_btnForgotPassword.Click += new EventHandler(_btnForgotPassword_Click);
			}
			else
			{
				_btnForgotPassword.Visible = false;
			}

			// Pre-increment gives tab indexes 1 to 6 in the order usergroup, username, password,
			// remember-me, login, forgot-password.
			uint tabIndex = 0;
			ASPNetHelper.SetControlTabIndex(_txtUsergroup.InnerTextbox, ++tabIndex);
			ASPNetHelper.SetControlTabIndex(_txtUsername.InnerTextbox, ++tabIndex);
			ASPNetHelper.SetControlTabIndex(_txtPassword.InnerTextbox, ++tabIndex);
			ASPNetHelper.SetControlTabIndex(_chkRememberMe, ++tabIndex);
			ASPNetHelper.SetControlTabIndex(_btnLogin, ++tabIndex);
			ASPNetHelper.SetControlTabIndex(_btnForgotPassword, ++tabIndex); //Set tabindex for Forgot password

			// The reset-password dialog opens whenever the reset assistant reports its rewrite URL
			// cookie.
			if (SMTPResetPasswordAssistant.RewriteUrlCookieSet())
			{
				_dlgResetPassword.LanguageID = base.LanguageID;
				_dlgResetPassword.Visible = _dlgResetPassword.InitializeDialog = true;
			}
		}

		//When forgot password clicked - initialize dialog to show
		private void _btnForgotPassword_Click(object sender, EventArgs e)
		{
			// The dialog gets the page's current language and UsergroupID from the base page, not
			// the usergroup typed into the form.
			_dlgForgotPassword.LanguageID = base.LanguageID;
			_dlgForgotPassword.UsergroupID = UsergroupID;
			_dlgForgotPassword.Visible = _dlgForgotPassword.InitializeDialog = true;
		}

		private void _btnLogin_Click(object sender, EventArgs e)
		{
			try
			{
				string usergroup = _txtUsergroup.Text, username = _txtUsername.Text,
					password = _txtPassword.Text;
				// On success DoLogin redirects; any exception it throws, whatever its message,
				// shows the same localized error and counts one more failure.
				DoLogin(username,password,usergroup,_chkRememberMe.Checked);
				_lblLoginError.Visible = false;
			}
			catch(Exception)
			{
				_lblLoginError.Text = "<span style=\"color:red;\">" + GetText(TextIDLoginFailed) + "</span>";
				_lblLoginError.Visible = true;
				LoginFailedCount += 1;
			}
		}

		/// <exception cref="Exception" />
		private void DoLogin(string username,string password,string usergroup, bool remember)
		{
			// Without remember-me, both login assistant cookies are cleared and the fields emptied
			// before the input is checked, so this happens even when the attempt then fails.
			if(!remember)
			{
				SMTPSecurityManager.ClearLoginAssistantCookie(SolutionName);	// clear the cookie
				SMTPSecurityManager.ClearLoginAssistantCookie(SolutionName + SecurityHelper.TEMP_COOKIE_NAMEPOSTFIX);	// clear the tmp cookie

				_txtUsergroup.Text = string.Empty;
				_txtUsername.Text = string.Empty;
				_txtPassword.Text = string.Empty;
			}
			if(String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
			{
				throw new Exception("Username or password not given");
			}
			if(_plcUsergroupName.Visible && String.IsNullOrEmpty(usergroup))
			{
				throw new Exception("Usergroup not given");
			}
			// The two byte arrays are used as the two key parameters for encrypting both username
			// and password before they are sent to Login.
			byte[][] publicKey = SMTPAdministrationFactory.Current.GetPublicKey();
			Guid usergroupID = Guid.Empty;
			// Names match case-insensitively and the first match decides; a matched usergroup with
			// a DeleteTime other than MinValue resets the ID to empty and so fails as not found.
			if(_plcUsergroupName.Visible)
			{
				foreach(IUsergroup ug in CacheManager.GetUsergroups(true))
				{
					if(ug.Name.StringCompareIgnoreCase(usergroup))
					{
						usergroupID = ug.UsergroupID;
						if(ug.DeleteTime==DateTime.MinValue)
							break;
						else
						{
							usergroupID = Guid.Empty;
							break;
						}
					}
				}
				if(usergroupID==Guid.Empty)
				{
					throw new Exception("Usergroup not found");
				}
			}
			LogonUserInformationEx logonInfo = new LogonUserInformationEx();
			logonInfo.LogonInfo.AddLogonInfoRow(EncryptionProvider.Current.AsymmetricEncryptString(username,publicKey[0],publicKey[1]),
				EncryptionProvider.Current.AsymmetricEncryptString(password,publicKey[0],publicKey[1]), true, usergroupID);
			// Success requires a non-null result with at least one UserInfo row; anything else
			// falls through to the final throw.
			logonInfo = SMTPAdministrationFactory.Current.Login(logonInfo);
			if(logonInfo!=null && logonInfo.UserInfo!=null && logonInfo.UserInfo.Rows.Count>0)
			{
				LogonUserInformation.UserInfoRow userInfo = logonInfo.UserInfo.Rows[0] as LogonUserInformation.UserInfoRow;
				SecurityTypeEnum usrSecurityType = (SecurityTypeEnum)userInfo.securityType;
				// Even accepted credentials are refused for the Unknown and NonInteractiveUser
				// security types.
				if(usrSecurityType==SecurityTypeEnum.Unknown || usrSecurityType==SecurityTypeEnum.NonInteractiveUser)
				{
					throw new Exception("Validation failed :: usrSecurityType==Unknown || usrSecurityType==NonInteractiveUser");
				}
				// The ticket cookie carries the values returned by the server, and the page
				// language switches to the user's language.
				SMTPSecurityManager.WriteAuthenticationTicketCookie(userInfo.uniqueID, (SecurityTypeEnum)userInfo.securityType, userInfo.usergroupID, userInfo.languageID, userInfo.username);
				base.LanguageID = userInfo.languageID;
				if(remember)
				{
					// The remember cookie stores the username as typed plus the usergroup ID from
					// the server, and lasts 30 days.
					SMTPSecurityManager.SetLoginAssistantCookie(username, userInfo.usergroupID, SolutionName, DateTime.Now.AddDays(30));
				}
				Page.Response.Buffer = true;
				// Redirect is told not to end the response, so the return is what stops DoLogin
				// from reaching the final throw.
				Page.Response.Redirect(FormsAuthentication.GetRedirectUrl(userInfo.username, false), false /*==faster*/);
				return;
			}
			throw new Exception("Validation failed :: User not found ; username=" + username + " ; usergroup=" + usergroup);
		}

		/// <exception cref="Exception" />
		private void AutoLoginDebug()
		{
			// Builds a ticket for the solution administrator in the global usergroup, stores it
			// encrypted in the forms cookie and redirects, without calling Login.
			FormsAuthenticationTicket ticket = SMTPSecurityManager.CreateAuthenticationTicket(
				SMTPSecurityManager.SOLUTION_ADMINISTRATOR_GUID,
				SecurityTypeEnum.Secure,
				PluginUsergroupConstants.GLOBAL_USERGROUPID,
				2057,
				"Solution Administrator");
			Page.Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)));
			Page.Response.Buffer = true;
			Page.Response.Redirect(FormsAuthentication.GetRedirectUrl("Solution Administrator", false), false /*==faster*/);
		}

		#region PreRender

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			if(LoginFailedCount<MAX_ALLOWED_FAILED_COUNT)
			{
				string tmpUsername;
				Guid tmpUsergroupID;
				// The regular cookie is tried first and the temporary cookie only when it is
				// absent; a usergroup ID no longer in the cache leaves the usergroup field empty.
				bool cookieSet = SMTPSecurityManager.GetLoginAssistantCookie(out tmpUsername,out tmpUsergroupID,SolutionName);
				if(cookieSet)
				{
					IUsergroup tmpUsergroup = CacheManager.GetUsergroups(true).GetUsergroup(tmpUsergroupID);
					_txtUsername.Text = tmpUsername;
					_txtUsergroup.Text = tmpUsergroup!=null? tmpUsergroup.Name : string.Empty;
				}
				else if(!cookieSet)
				{
					cookieSet = SMTPSecurityManager.GetLoginAssistantCookie(out tmpUsername,out tmpUsergroupID,SolutionName+SecurityHelper.TEMP_COOKIE_NAMEPOSTFIX);
					if(cookieSet)
					{
						IUsergroup tmpUsergroup = CacheManager.GetUsergroups(true).GetUsergroup(tmpUsergroupID);
						_txtUsername.Text = tmpUsername;
						_txtUsergroup.Text = tmpUsergroup!=null? tmpUsergroup.Name : string.Empty;
					}
				}
				// The checkbox follows the cookie only on the first request, so the user's own
				// choice survives postbacks.
				if(!Page.IsPostBack)
				{
					_chkRememberMe.Checked = cookieSet;
				}
			}
			else
			{
				// After MAX_ALLOWED_FAILED_COUNT failures, all fields are emptied on every render
				// for the rest of this page's postbacks.
				_txtUsergroup.Text = string.Empty;
				_txtUsername.Text = string.Empty;
				_txtPassword.Text = string.Empty;
			}
			// Focus is set only when neither dialog is open, and goes to the first empty field:
			// the usergroup field if visible, then username, otherwise password.
			if(!_dlgForgotPassword.Visible && !_dlgResetPassword.Visible)
			{
				if(_plcUsergroupName.Visible && _txtUsergroup.IsEmpty)
				{
					ASPNetHelper.FocusControl(_txtUsergroup.InnerTextbox);
				}
				else if(_txtUsername.IsEmpty)
				{
					ASPNetHelper.FocusControl(_txtUsername.InnerTextbox);
				}
				else
				{
					ASPNetHelper.FocusControl(_txtPassword.InnerTextbox);
				}
			}
		}
		#endregion
	}
}
