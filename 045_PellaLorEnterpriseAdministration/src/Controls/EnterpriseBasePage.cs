using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;

using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration.HttpModules;
using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// The WebForms page base of the Enterprise administration sites (the enterprise administration's product keys, latest news and plug-in pages,
	/// the Exchange edition's ExchangeBasePage): it lets in the users the page's access list names, loads the page (SFPage_Load) for them,
	/// and before rendering shows the licence pop-ups, the checks of the site's pre-render checker
	/// (<see cref="EnterpriseTypeProvider.BASEPAGE_PRE_RENDER_CHECKER"/>) and the pop-ups of the page's controls that
	/// provide them (<see cref="IEnterpriseBasePagePopupProvider"/>). The user is the one of the console's authentication
	/// ticket (<see cref="EnterpriseSecurityManager"/>); the service is reached through
	/// ClientAdministrationFactory&lt;IEnterpriseAdminInteraction&gt;.
	/// </summary>
	public abstract class EnterpriseBasePage : SecurePage
	{
		#region Constants

		/// <summary>
		/// Common phrase used as title of the licence pop-ups.
		/// </summary>
		private const int COMMON_PHRASE_HELP = 169;

		/// <summary>
		/// Common phrases used as title and message of the blocked installation pop-up.
		/// </summary>
		private const int COMMON_PHRASE_INSTALLATION_BLOCKED_TITLE = 29;
		private const int COMMON_PHRASE_INSTALLATION_BLOCKED_MESSAGE = 30;

		/// <summary>
		/// The page a user is sent to who may not see the page.
		/// </summary>
		private const string LOGOUT_PAGE = "/SecureLogout.aspx";

		/// <summary>
		/// The page the licence pop-ups link to.
		/// </summary>
		private const string PRODUCT_KEYS_PAGE = "/AdministrationProductKeys.aspx";

		#endregion

		#region Fields

		private Guid _usergroupID = EnterpriseSecurityManager.GetUserGroupID();

		private bool _disablePopUps;

		private bool _checkForBlockedInstallation = true;

		private readonly StringDictionary _errors = new StringDictionary();
		private readonly StringBuilder _errTxt = new StringBuilder(512);

		#endregion

		#region Abstract members

		protected abstract PageAccessListEnum PageAccessList { get; }

		protected abstract int HelpID { get; }

		public abstract Guid PageGUID { get; }

		public abstract void GetPageInformation(int languageID, out string pageTitle, out string pageDescription);

		protected abstract void SFPage_Load(object sender, EventArgs e);

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the usergroup the page shows: the user's own; a solution administrator may choose another.
		/// </summary>
		protected Guid UsergroupID
		{
			get { return _usergroupID; }
			set
			{
				if (EnterpriseSecurityManager.IsSolutionAdministrator)
				{
					_usergroupID = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to display pop up boxes for the current page.
		/// </summary>
		/// <value>No pop ups will be displayed if true.</value>
		public bool DisablePopUps
		{
			get { return _disablePopUps; }
			set
			{
				if (_disablePopUps != value)
				{
					_disablePopUps = value;

					if (_disablePopUps)
					{
						Control manager = ASPNetHelper.GetControlOnMasterPage("_popUpManager", Page);
						if (manager != null)
						{
							manager.Visible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the page tells an administrator that the installation is blocked (its licence disabled).
		/// </summary>
		protected bool CheckForBlockedInstallation
		{
			get { return _checkForBlockedInstallation; }
			set { _checkForBlockedInstallation = value; }
		}

		protected override bool AdministrationAllowed
		{
			get { return EnterpriseSecurityManager.IsAdministrationAllowed; }
		}

		protected override SecurityTypeEnum SecurityType
		{
			get { return EnterpriseSecurityManager.GetUserSecurityType(); }
		}

		#endregion

		#region SecurePage

		protected override IAdminInteraction GetAdminInterface()
		{
			return ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IAdminInteraction;
		}

		protected override int GetDefaultLanguageID()
		{
			EnterpriseAuthenticationTicket ticket = EnterpriseSecurityManager.GetAuthenticationTicket(HttpContext.Current);
			return (ticket != null) ? ticket.LanguageID : LanguageID;
		}

		#endregion

		#region Page events

		protected override void OnInit(EventArgs e)
		{
			this.Load += new EventHandler(this.EnterpriseBasePage_Load);
			base.OnInit(e);
		}

		private void EnterpriseBasePage_Load(object sender, EventArgs e)
		{
			try
			{
				if (CheckAccessAllowed())
				{
					SFPage_Load(sender, e);

					RemoveTemporaryLoginCookie();
				}
			}
			catch (Exception ex)
			{
				AppendErrorMessage(ex);
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			PopUpBoxManager popUpManager = ASPNetHelper.GetPopUpManager(Page);
			if (!_disablePopUps && (popUpManager != null))
			{
				try
				{
					CheckForValidLicense(popUpManager);
					CheckIfInstallationBlocked(popUpManager);

					IEnterpriseBasePagePreRenderChecker checker = EnterpriseTypeProvider.CreateObject(EnterpriseTypeProvider.BASEPAGE_PRE_RENDER_CHECKER) as IEnterpriseBasePagePreRenderChecker;
					if (checker != null)
					{
						checker.PerformPreRenderChecks(this, popUpManager);
					}

					BuildPopups(this);
				}
				catch (Exception ex)
				{
					AppendErrorMessage(ex);
				}
			}

			PrintErrorMessages();

			SetPageAdministrationState();

			base.OnPreRender(e);

			if (!IsAuthenticated)
			{
				DisablePopUps = true;
			}
		}

		#endregion

		#region Security

		/// <summary>
		/// Removes the temporary cookie of the login assistant once a page has been loaded.
		/// </summary>
		protected virtual void RemoveTemporaryLoginCookie()
		{
			EnterpriseSecurityManager.ClearLoginAssistantCookie(EnterpriseLoginAssistantUrlRewrite.TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME);
		}

		/// <summary>
		/// Checks the user against the page's access list; one who may not see the page is sent to the logout page.
		/// </summary>
		protected bool CheckAccessAllowed()
		{
			bool allowed = true;

			if ((PageAccessList & PageAccessListEnum.SolutionAdministration) == PageAccessListEnum.SolutionAdministration)
			{
				allowed = EnterpriseSecurityManager.IsSolutionAdministrator;
			}
			else if ((PageAccessList & PageAccessListEnum.Administration) == PageAccessListEnum.Administration)
			{
				allowed = EnterpriseSecurityManager.IsAdministrationAllowed;
			}

			if (!allowed)
			{
				Page.Response.Buffer = true;
				Page.Response.Redirect(LOGOUT_PAGE, true);
			}

			return allowed;
		}

		#endregion

		#region Pop-ups

		/// <summary>
		/// Shows the solution administrator the licence pop-ups: no licence data (a possible network problem), missing,
		/// expired and soon expiring licences, as the site's licence helper finds them.
		/// </summary>
		private void CheckForValidLicense(PopUpBoxManager popUpManager)
		{
			if (!EnterpriseSecurityManager.IsSolutionAdministrator)
			{
				return;
			}

			string title = CommonPhrases.GetText(LanguageID, COMMON_PHRASE_HELP);
			LicenseDataList licenseDataList = EnterpriseCacheManager.GetLicenseData(true);
			if ((licenseDataList == null) || (licenseDataList.Count == 0))
			{
				popUpManager.CreatePopUpBox("PossibleNetworkConnectionProblemDescription", title, EnterpriseBasePageTextResources.GetText(LanguageID, EnterpriseBasePageTextResources.TextIDPossibleNetworkConnectionProblemDescription, Guid.Empty), ASPNetHelper.GetSolutionWebImage("warningicon.png"), true);
				return;
			}

			EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject(EnterpriseTypeProvider.LICENSE_HELPER) as EnterpriseLicenseHelper;
			if (licenseHelper == null)
			{
				return;
			}

			bool showExpiredPopup;
			bool showAboutToExpirePopup;
			bool showMissingValidLicensesPopUp;
			licenseHelper.ValidateProductKeys(out showExpiredPopup, out showAboutToExpirePopup, out showMissingValidLicensesPopUp, licenseDataList, Guid.Empty);

			if (showMissingValidLicensesPopUp)
			{
				AddLicensePopup(popUpManager, "LicenseMissingLicenses", title, EnterpriseBasePageTextResources.TextIDMissingValidLicenses, "stopicon.png");
			}
			if (showExpiredPopup)
			{
				AddLicensePopup(popUpManager, "LicenseExpired", title, EnterpriseBasePageTextResources.TextIDLicenseExpired, "stopicon.png");
			}
			if (showAboutToExpirePopup)
			{
				AddLicensePopup(popUpManager, "LicenseAboutToExpire", title, EnterpriseBasePageTextResources.TextIDLicenseAboutToExpire, "warningicon.png");
			}
		}

		/// <summary>
		/// Tells an administrator that the installation is blocked, as the service's installation details say.
		/// </summary>
		private void CheckIfInstallationBlocked(PopUpBoxManager popUpManager)
		{
			if (_checkForBlockedInstallation && EnterpriseSecurityManager.IsAdministrationAllowed)
			{
				InstallationDetails installationDetails = EnterpriseCacheManager.GetInstallationDetails(true);
				if ((installationDetails != null) && installationDetails.IsLicenseDisabled)
				{
					string title = CommonPhrases.GetText(LanguageID, COMMON_PHRASE_INSTALLATION_BLOCKED_TITLE);
					string description = string.Format(CommonPhrases.GetText(LanguageID, COMMON_PHRASE_INSTALLATION_BLOCKED_MESSAGE), "PellaLor ApS", "<br/><br/>", "<br/><br/>", "<a href=\"/HelpSupport.aspx?contactsales=1\">", "PellaLor", "</a>");
					popUpManager.CreatePopUpBox("InstallationBlocked", title, description, ASPNetHelper.GetSolutionWebImage("stopicon.png"), true);
				}
			}
		}

		private void AddLicensePopup(PopUpBoxManager popUpManager, string id, string title, int textID, string icon)
		{
			string description = string.Format(EnterpriseBasePageTextResources.GetText(LanguageID, textID, Guid.Empty), "<a href=\"" + PRODUCT_KEYS_PAGE + "\">", "</a>");
			popUpManager.CreatePopUpBox(id, title, description, ASPNetHelper.GetSolutionWebImage(icon), true);
		}

		/// <summary>
		/// Lets every control of the page that provides pop-ups build them.
		/// </summary>
		private static void BuildPopups(Control control)
		{
			foreach (Control child in control.Controls)
			{
				IEnterpriseBasePagePopupProvider provider = child as IEnterpriseBasePagePopupProvider;
				if (provider != null)
				{
					provider.BuildPopups();
				}
				BuildPopups(child);
			}
		}

		#endregion

		#region Error messages

		/// <summary>
		/// Appends an exception's message (and those of its inner exceptions) to the page's error messages.
		/// </summary>
		protected void AppendErrorMessage(Exception ex)
		{
			AppendErrorMessage(ex.Message);
			if (ex.InnerException != null)
			{
				AppendErrorMessage("<br/>Inner exception:");
				AppendErrorMessage(ex.InnerException);
			}
		}

		protected void AppendErrorMessage(string errMsg)
		{
			if (!_errors.ContainsKey(errMsg))
			{
				if (_errTxt.Length != 0)
				{
					_errTxt.Append("<br/>");
				}
				_errTxt.Append(errMsg.Replace("\n", "<br/>"));
				_errors.Add(errMsg, bool.TrueString);
			}
		}

		/// <summary>
		/// Shows the error messages in the master page's error container.
		/// </summary>
		private void PrintErrorMessages()
		{
			if (_errTxt.Length != 0)
			{
				ParsingContainer errorMessageControl = ASPNetHelper.GetControlOnMasterPage("_parseCntErr", Page) as ParsingContainer;
				if (errorMessageControl != null)
				{
					errorMessageControl.Visible = true;
					errorMessageControl.Content = "<font color=\"#ff0000\">" + _errTxt.ToString() + "</font>";
				}
			}
		}

		#endregion

		/// <summary>
		/// How long a page's guide shows each of its messages, in milliseconds (as the front page's guide does).
		/// </summary>
		protected const int GUIDE_MESSAGE_TIMEOUT = 10000;

		/// <summary>
		/// The id of the caption of a page's content title among its section's texts: the first after the
		/// section's own (the mailboxes page reads "Mailboxes", EnterpriseMailboxesTextResources.TextIDMailboxes).
		/// </summary>
		protected const int TextID = 1;
	}
}
