/*
 * Renders the login form and signs a user in. Building the child controls sets up the labels, the
 * default button and the tab order. A click on the login button encrypts the name and password
 * with a public key from the admin client, resolves the typed usergroup to an ID when that field
 * is shown, and asks the client to log in. Success writes the authentication ticket cookie,
 * optionally a 30-day login assistant cookie, and redirects. Any failure shows an error and raises
 * a failure count kept in view state. Before rendering, login assistant cookies prefill the name
 * and usergroup while that count is below three, and focus moves to the first empty field.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Security;
using PellaLor.Common;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Controls.HttpModule;
using PellaLor.Enterprise.Administration.HttpModules;
using PellaLor.Enterprise.Data;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using System.Web.Security;
using PellaLor.Common.Plugin.v1.Server.Web.HttpHandler;
using PellaLor.Exchange.Data;


namespace PellaLor.Exchange.Administration
{
	public class SecureLogin : EnterpriseBasePage
	{
		/// <summary>
		/// Once LoginFailedCount reaches this value, OnPreRender stops prefilling from cookies and
		/// clears the fields instead, so the third failed attempt turns prefilling off.
		/// </summary>
		const int MAX_ALLOWED_FAILED_COUNT = 3;

		/// <summary>
		/// The count lives in view state, so it survives postbacks of the same page and starts
		/// again for a fresh request; a missing entry reads as 0.
		/// </summary>
		int LoginFailedCount
		{
			set { ViewState["LoginFailedCount"] = value; }
			get
			{
				object val = ViewState["LoginFailedCount"];
				if (val != null)
					return Convert.ToInt32(val);
				else
					return 0;
			}
		}

		static readonly Guid _pageGUID = new Guid("{BA2D81CE-3C63-4432-B393-D70BA8D795F4}");

		const int HELPID = 0;

		const bool ALLOW_AUTOMATIC_LOGIN_LOCALLY = false;

		/// <summary>
		/// Everyone may open the page, because unauthenticated requests for secure handlers are
		/// redirected here.
		/// </summary>
		protected override PageAccessListEnum PageAccessList
		{
			get { return PageAccessListEnum.AccessForAll; }
		}

		protected override int HelpID
		{
			get { return HELPID; }
		}

		public override Guid PageGUID
		{
			get
			{
				return _pageGUID;
			}
		}


		/// <summary>
		/// The languageID argument is not used; the page's own LanguageID is used instead, and the
		/// description resource is a format string filled with the product name.
		/// </summary>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDPageTitle);
		    pageDescription =
		        string.Format(ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDPageDescription),
		                      WhitelabelConfiguration.ProductName);
		}


		#region properties and presentation
		protected ContentContainer SFContainer;

		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected LiteralControl _lblProductCase;
		protected LiteralControl _lblUseWindowsCredentialsInfo;
		protected Control _plcUsergroupName;
		protected LiteralControl _lblUsergroup;
		protected ExSecureTextBox _txtUsergroup;
		protected LiteralControl _lblUsername;
		protected ExSecureTextBox _txtUsername;
		protected LiteralControl _lblPassword;
		protected ExSecureTextBox _txtPassword;
		protected LiteralControl _lblRememberMe;
		protected global::System.Web.UI.WebControls.CheckBox _chkRememberMe;
		protected ExImageButton _btnLogin;
		protected LiteralControl _lblLoginError;
		protected LiteralControl _lblMicrosoftGoldPartner;
		protected LiteralControl _icoEasyToUse;
		protected LiteralControl _lblDescription_1;
		protected LiteralControl _icoWorldWide;
		protected LiteralControl _lblDescription_2;

		protected override void RemoveTemporaryLoginCookie()
		{
			// we do nothing! this is the place where we're login
		}
		#endregion

		#region core implementation
		/// <summary>
		/// EnsureChildControls builds the form, including the click handler, before the rest of the
		/// load logic runs; no-cache keeps the browser from reusing a stored copy of the login
		/// form.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{

			this.EnsureChildControls();
			//Prevent popup of the sessiontimeout message during logginpage.
			this.DisablePopUps = true;
			CheckForBlockedInstallation = false;

			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
		}


		protected override void CreateChildControls()
		{
			base.CreateChildControls();

		    // Any exception while reading installation details is swallowed so the rest of the
		    // form is still built. The visibility of the usergroup row decides whether DoLogin
		    // requires and resolves a usergroup.
		    try
			{
                InstallationDetailsEx installation = EnterpriseCacheManager.GetInstallationDetails(true) as InstallationDetailsEx;
		        if (null != installation)
		        {
		            _plcUsergroupName.Visible = false;
		        }
			    _plcUsergroupName.Visible = false;
			}
			catch
			{
				//suppress
			}

			_lblProductCase.Text = "<img src=\"" + ASPNetHelper.GetSolutionWebImage("solutionpackageGreyBkg.jpg") + "\" style=\"border-width:0px;padding:0px 40px 25px 40px;\"/>";
			_lblUseWindowsCredentialsInfo.Text = "<b>" + ExchangeSecureLoginTextResources.GetText(this.LanguageID, 12) + "</b>";
			// The partner logo and its link are rendered only when the whitelabel configuration
			// enables them; otherwise the literal is empty.
			_lblMicrosoftGoldPartner.Text = WhitelabelConfiguration.IsMicrosoftGoldPartner ?  string.Format("<a title=\"{0}\" href=\"{1}\" target=\"_blank\"><img src=\"img/GoldLogo.jpg\" style=\"border-width:0px;\"/></a>", ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDMicrosoftGoldPartner), PellaLor.Common.License.GotoPageManager.GetUrl("SFEXSRV", this.LanguageID)) : String.Empty;

			_lblUsergroup.Text = CommonPhrases.GetText(this.LanguageID, 62) + ":";
			_lblUsername.Text = ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDUsername) + ":";
			_lblPassword.Text = ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDPassword) + ":";
			_lblRememberMe.Text = CommonPhrases.GetText(this.LanguageID, 170) + ":";

			_btnLogin.Text = ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDLogin);
			_btnLogin.Click += new EventHandler(_btnLogin_Click);

			string strDescription = ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDSolutionDescription);
			// The description resource is split at its first double break into two paragraphs. For
			// example, with "A<br/><br/>B" iSplitIndex is 1, which gives "A" and "B".
			int iSplitIndex = strDescription.IndexOf("<br/><br/>");
			_lblDescription_1.Text = strDescription.Substring(0, iSplitIndex);
			_lblDescription_2.Text = strDescription.Substring(iSplitIndex + "<br/><br/>".Length);

			// Pressing Enter in any input or in the checkbox triggers the login button.
			ASPNetHelper.RegisterDefaultButton(_txtUsergroup.InnerTextbox, _btnLogin);
			ASPNetHelper.RegisterDefaultButton(_txtUsername.InnerTextbox, _btnLogin);
			ASPNetHelper.RegisterDefaultButton(_txtPassword.InnerTextbox, _btnLogin);
			ASPNetHelper.RegisterDefaultButton(_chkRememberMe, _btnLogin);
			_txtUsergroup.Style["visibility"] = "visible";
			_txtUsername.Style["visibility"] = "visible";
			_txtPassword.Style["visibility"] = "visible";
			_chkRememberMe.Style["visibility"] = "visible";
			#region content title
			_ctrlContentTitle.Initialize(WhitelabelConfiguration.ProductName + " :: " + ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDPageTitle), HELPID, this.LanguageID);
			#endregion

			_icoEasyToUse.Text = "<img src=\"" + ASPNetHelper.GetSolutionWebImage("icon_easy-to-use.png") + "\" style=\"vertical-align:middle;\"/>";
			_icoWorldWide.Text = "<img src=\"" + ASPNetHelper.GetSolutionWebImage("icon_worldwide.png") + "\" style=\"vertical-align:middle;\"/>";


			// Tab order starts at 1 and follows the visual layout: usergroup 1, username 2,
			// password 3, remember me 4, login 5.
			uint iTabIndex = 0;
            ASPNetHelper.SetControlTabIndex(_txtUsergroup, ++iTabIndex);
            ASPNetHelper.SetControlTabIndex(_txtUsername, ++iTabIndex);
            ASPNetHelper.SetControlTabIndex(_txtPassword, ++iTabIndex);
            ASPNetHelper.SetControlTabIndex(_chkRememberMe, ++iTabIndex);
            ASPNetHelper.SetControlTabIndex(_btnLogin, ++iTabIndex);
		}

		/// <summary>
		/// Every exception from DoLogin, including its own validation throws, ends here as the same
		/// generic message and one more counted failure. The password box is cleared whether or not
		/// login succeeded.
		/// </summary>
		void _btnLogin_Click(object sender, EventArgs e)
		{
			try
			{
				string usergroup = _txtUsergroup.Text;
				string username = _txtUsername.Text;
			    string password = _txtPassword.Text;
				DoLogin(username, password, usergroup, _chkRememberMe.Checked);
				_lblLoginError.Visible = false;
			}
			catch (Exception)
			{
				//suppress!
				this._lblLoginError.Text = "<span style=\"color:red;\">" + ExchangeSecureLoginTextResources.GetText(this.LanguageID, ExchangeSecureLoginTextResources.TextIDLoginFailed) + "</span>";
				this._lblLoginError.Visible = true;
				LoginFailedCount++;
			}
			finally
			{
				_txtPassword.Text = string.Empty;
			}
		}


		/// <summary>
		/// Validates the input, then logs in. Each rejection is signalled by throwing, and the
		/// click handler turns it into the error label.
		/// </summary>
		private void DoLogin(string username, string password, string usergroup, bool remember)
		{
			// The visible fields are cleared before validation, so a failed attempt without
			// remember leaves the form empty.
			if (!remember)
			{
				// clear login assistant cookies if remember is set to false
				EnterpriseSecurityManager.ClearLoginAssistantCookie(WhitelabelConfiguration.ProductShortName);
				EnterpriseSecurityManager.ClearLoginAssistantCookie(EnterpriseLoginAssistantUrlRewrite.TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME);

				// clear login visible fields
				_txtUsergroup.Text = string.Empty;
				_txtUsername.Text = string.Empty;
				_txtPassword.Text = string.Empty;
			}

			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
			{
				throw new Exception("Username or password not given");
			}

			// if usergroup is visible and usergroup is not filled log erroneous message
			if (_plcUsergroupName.Visible && string.IsNullOrEmpty(usergroup))
			{
				throw new Exception("Usergroup not given");
			}

			// The public key comes as two byte arrays, which each encryption call below receives
			// as its two key parts.
			byte[][] key = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetPublicKey();

			Guid usergroupid = Guid.Empty;
			if (_plcUsergroupName.Visible)
			{
				// The first usergroup whose name matches, ignoring case, decides the result. A
				// DeleteTime other than MinValue resets the ID to empty, so a deleted group is
				// reported as not found and no further match is searched.
				foreach (IUsergroup usergr in EnterpriseCacheManager.GetUsergroups(true))
				{
					if (usergr.Name.StringCompareIgnoreCase(usergroup))
					{
						usergroupid = usergr.UsergroupID;
						if (usergr.DeleteTime == DateTime.MinValue)
							break;
						else
						{
							usergroupid = Guid.Empty;
							break;
						}
					}
				}
				if (usergroupid == Guid.Empty)
				{
					throw new Exception("Usergroup not found");
				}
			}

			// The usergroup ID stays Guid.Empty whenever the usergroup field is hidden.
			LogonUserInformationLogonInfo logon = new LogonUserInformationLogonInfo(
				PellaLor.Common.Web.Security.EncryptionProvider.Current.AsymmetricEncryptString(username, key[0], key[1]),
				PellaLor.Common.Web.Security.EncryptionProvider.Current.AsymmetricEncryptString(password, key[0], key[1]),
				true,
				usergroupid);

			LogonUserInformationUserInfo userInfo = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.Login(logon);
			
			if (userInfo != null)
			{
				// A returned user whose security type is unknown or non-interactive is rejected
				// before any ticket cookie is written.
				if (userInfo.SecurityType == SecurityTypeEnum.Unknown ||
					userInfo.SecurityType == SecurityTypeEnum.NonInteractiveUser)
				{
					throw new Exception("Validation failed :: usrSecurityType==Unknown || usrSecurityType==NonInteractiveUser");
				}

				EnterpriseSecurityManager.WriteAuthenticationTicketCookie(userInfo.UniqueID, userInfo.SecurityType, userInfo.UsergroupID, userInfo.LanguageID, userInfo.Username);

				this.LanguageID = userInfo.LanguageID;

				if (remember)
				{
					// expires in 30 days
					EnterpriseSecurityManager.SetLoginAssistantCookie(userInfo.Username, userInfo.UsergroupID, WhitelabelConfiguration.ProductShortName, DateTime.Now.AddDays(30d));
				}

				this.Response.Buffer = true;

				// GetRedirectUrl yields the ReturnUrl from the query string or the configured
				// default page. With false, the finally block in the click handler still runs
				// after the redirect.
				this.Response.Redirect(FormsAuthentication.GetRedirectUrl(userInfo.Username, false), false);
			}
			else
			{
				throw new Exception("Validation failed :: User not found ; username=" + username + " ; usergroup=" + usergroup);
			}
		}

		/// <summary>
		/// for debug use only.
		/// </summary>
		void AutoLoginDebug()
		{
			FormsAuthenticationTicket ticket = EnterpriseSecurityManager.CreateAuthenticationTicket(
				EnterpriseSecurityManager.SOLUTION_ADMINISTRATOR_GUID,
				SecurityTypeEnum.SolutionAdministrator,
				PluginUsergroupConstants.GLOBAL_USERGROUPID,
				2057,
				"Solution Administrator");
			this.Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)));
			this.Response.Buffer = true;
			this.Response.Redirect(FormsAuthentication.GetRedirectUrl("Solution Administrator", false), false);
		}

		/// <summary>
		/// This runs after the click handler, so a failure that brings the count to the limit
		/// already clears the fields on that same response.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			string username;
			Guid usergroupID;

			if (LoginFailedCount < MAX_ALLOWED_FAILED_COUNT)
			{
				// The permanent cookie under the product short name is checked first; the
				// temporary cookie is read only when the permanent one is absent.
				bool result = EnterpriseSecurityManager.GetLoginAssistantCookie(out username, out usergroupID, WhitelabelConfiguration.ProductShortName);

				if (result) // permanent login cookie
				{
					// If the cookie's usergroup ID is not in the cached list, the usergroup box
					// stays empty while the username is still filled.
					IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(usergroupID);
					_txtUsername.Text = username;
					_txtUsergroup.Text = usergroup != null ? usergroup.Name : string.Empty;
				}
				else
				{
					// 2. temporary login -> within active session -> rewrite url with "temporary cookie information"
					result = EnterpriseSecurityManager.GetLoginAssistantCookie(out username, out usergroupID, EnterpriseLoginAssistantUrlRewrite.TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME);

					if (result)
					{
						IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(usergroupID);
						_txtUsername.Text = username;
						_txtUsergroup.Text = usergroup != null ? usergroup.Name : string.Empty;
					}
				}

				// On the first request, remember me is ticked exactly when a cookie was found; on
				// postbacks the user's own choice is kept.
				if (!Page.IsPostBack)
				{
					_chkRememberMe.Checked = result;
				}
			}
			else
			{
				_txtUsergroup.Text = string.Empty;
				_txtUsername.Text = string.Empty;
				_txtPassword.Text = string.Empty;
			}

			// Focus goes to the first empty field: the usergroup when it is shown and empty,
			// otherwise the username when it is empty, otherwise the password.
			if (_plcUsergroupName.Visible && _txtUsergroup.IsEmpty)
				ASPNetHelper.FocusControl(_txtUsergroup.InnerTextbox);
			else
				if (_txtUsername.IsEmpty)
					ASPNetHelper.FocusControl(_txtUsername.InnerTextbox);
				else
					ASPNetHelper.FocusControl(_txtPassword.InnerTextbox);
		}
		#endregion
	}
}
