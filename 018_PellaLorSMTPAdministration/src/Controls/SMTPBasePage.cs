/*
 * Base class for the SMTP administration pages, built on SecurePage. It hooks Load to check page
 * access, pick the usergroup to show (from the query string, a cookie or the default), fill the
 * master page's user label, add a hidden blocked-installation dialog and then call the derived
 * page's SFPage_Load. During PreRender it raises pop-up warnings for solution administrators about
 * connector and license problems, prints collected error messages and shows the
 * blocked-installation dialog when the cached installation details say so. Errors are collected
 * through AppendErrorMessage across the request and rendered once in PreRender. View state can
 * optionally be GZip-compressed into a hidden SF_VSTATE field.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.SMTP.Administration;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Net;


namespace PellaLor.SMTP.Administration.Controls {
	/// <summary>
	/// Derived pages supply the access list, help ID, page GUID, text resources and SFPage_Load.
	/// They can set _isRedirect or the Check* flags before PreRender to skip parts of the common
	/// processing.
	/// </summary>
	public abstract class SMTPBasePage : SecurePage {
		#region Constants

		/// <summary>
		/// The warning icon path.
		/// </summary>
		private const string WARNING_ICON_PATH = "/Images/warningicon.gif";
		/// <summary>
		/// The stop icon path.
		/// </summary>
		private const string STOP_ICON_PATH = "/Images/stopicon.gif";

		/// <summary>
		/// ID of the querystring parameter to use to get the the GUID of the usergroup to display.
		/// </summary>
		internal const string GET_REQUEST_USERGROUP_IDENTIFIER = "ug";

		/// <summary>
		/// The solution's name: the name of the login assistant's cookie (with SecurityHelper.TEMP_COOKIE_NAMEPOSTFIX, the
		/// temporary one that SMTPLoginAssistantUrlRewrite sets) and the solution's page on the vendor's site.
		/// </summary>
		protected const string SolutionName = "SFSMTP";

		/// <summary>
		/// The product's name, as the pages' texts name the solution (|SOLUTION NAME|).
		/// </summary>
		protected static readonly string SCAN_TITLE = WhitelabelConfiguration.ProductName;

		/// <summary>
		/// Common phrase used as title of the popup boxes.
		/// </summary>
		private const int COMMON_PHRASE_HELP = 169;
		/// <summary>
		/// Common phrase used as title of the blocked installation dialog.
		/// </summary>
		private const int COMMON_PHRASE_INSTALLATION_BLOCKED_TITLE = 29;
		/// <summary>
		/// Common phrase used as message of the blocked installation dialog.
		/// </summary>
		private const int COMMON_PHRASE_INSTALLATION_BLOCKED_MESSAGE = 30;
		#endregion

		#region Properties
		/// <summary>
		/// When true, AppendErrorMessage(Exception) also appends the stack trace of each exception
		/// in the chain.
		/// </summary>
		private	bool					_trace;
		/// <summary>
		/// Derived pages set this when they are about to redirect; Load then skips the user label,
		/// the dialog and SFPage_Load, and PreRender skips pop-ups, error printing and
		/// SetPageAdministrationState.
		/// </summary>
		protected bool					_isRedirect = false;

		/// <summary>
		/// Set when the page instance is built and set again in BasePage_Load once access has been
		/// granted.
		/// </summary>
		private Guid					_usergroupID = SMTPSecurityManager.GetUserGroupID();

		/// <summary>
		/// Unset means the CompressViewState getter falls through to the application setting; the
		/// setter only ever stores True or False.
		/// </summary>
		private TriState				_compressViewState = TriState.Unset;

		/// <summary>
		/// When false, PreRender creates no pop-ups for missing or failed inbound/outbound
		/// connectors.
		/// </summary>
		private bool					_checkForRoutingConnectorDefinitions = true;
		/// <summary>
		/// When false, PreRender does not set the SFCheckForMissingRouters cookie.
		/// </summary>
		private bool					_checkForMissingRoutingConnectorDomainDefinitions = true;
		/// <summary>
		/// Cleared by the blocked-installation dialog's close handler so the dialog is not shown
		/// again during that request.
		/// </summary>
		private bool					_checkForBlockedInstallation = true;

		/// <summary>
		/// Backing field for DisablePopUps; the setter acts only when the value actually changes.
		/// </summary>
		private bool					_disablePopUps = false;

		/// <summary>
		/// Holds every message already appended, so the same text is shown only once per request.
		/// </summary>
		private StringDictionary _errors = new System.Collections.Specialized.StringDictionary();
		/// <summary>
		/// Accumulates the HTML error text, with messages joined by "&lt;br/&gt;", until
		/// PrintErrorMessages renders it.
		/// </summary>
		private StringBuilder _errTxt = new System.Text.StringBuilder(512);

		/// <summary>
		/// Created in BasePage_Load only when access is granted and no redirect is pending, so it
		/// stays null on other paths and PreRender then skips the blocked check.
		/// </summary>
		private ModalDialogMessageBox	_dlgBlockedInstallation;

		/// <summary>
		/// Flags for the roles that may open the page; CheckAccessAllowedInternal compares them
		/// with the current user's security type.
		/// </summary>
		protected abstract PageAccessListEnum PageAccessList {
			get;
		}

		/// <summary>
		/// Help topic ID for the page.
		/// </summary>
		protected abstract int HelpID {
			get;
		}

		/// <summary>
		/// Identifies the concrete page.
		/// </summary>
		public abstract Guid PageGUID {
			get;
		}

		/// <summary>
		/// Gets or sets the usergroup to display. Only solution administrators can change it.
		/// </summary>
		protected Guid UsergroupID {
			// Returns the value picked in BasePage_Load, or the one from page construction if Load
			// has not run yet.
			get {
				return _usergroupID;
			}
			// For users who are not solution administrators the assignment is silently ignored, so
			// the field keeps its current value.
			set {
				if (SMTPSecurityManager.IsSolutionAdministrator) {
					// With exactly two usergroups and the override allowed, the SFUsergroupID
					// cookie is expired rather than written, so a later request does not pick up a
					// stale selection.
					if ((CacheManager.GetUsergroups(true).Count == 2) && OverrideUsergroupID()) {
						HttpCookie cookieUsergroup = Page.Request.Cookies["SFUsergroupID"];
						if (cookieUsergroup != null) {
							// A past expiry date makes the browser drop the cookie when it
							// receives it back in the response.
							cookieUsergroup.Expires = DateTime.Now.AddDays(-1);
							Page.Response.Cookies.Add(cookieUsergroup);
						}
					}
					else {
						// Otherwise the chosen usergroup is remembered in a session cookie read by
						// BasePage_Load on later requests.
						HttpCookie cookieUsergroup = new HttpCookie("SFUsergroupID", value.ToString());
						Page.Response.Cookies.Add(cookieUsergroup);
					}
					_usergroupID = value;
				}
			}
		}

		/// <summary>
		/// Priority is the compressviewstate query string parameter, then a value set through the
		/// setter, then the CompressViewState application setting.
		/// </summary>
		protected bool CompressViewState {
			get {
				if (Page.Request.QueryString["compressviewstate"] != null) {
					// Convert.ToBoolean accepts only "true" or "false" (any case); other text
					// throws FormatException.
					return Convert.ToBoolean(Page.Request.QueryString["compressviewstate"]);
				}

				if (_compressViewState != TriState.Unset) {
					return (_compressViewState == TriState.True);
				}

				return Convert.ToBoolean(ASPNetHelper.AppSettings["CompressViewState"]);
			}
			set {
				// Setting the property overrides the application setting but never the query
				// string.
				if (value) {
					_compressViewState = TriState.True;
				}
				else {
					_compressViewState = TriState.False;
				}
			}
		}

		protected bool CheckForRoutingConnectorDefinitions {
			get {
				return _checkForRoutingConnectorDefinitions;
			}
			set {
				_checkForRoutingConnectorDefinitions = value;
			}
		}

		protected bool CheckForMissingRoutingConnectorDomainDefinitions {
			get {
				return _checkForMissingRoutingConnectorDomainDefinitions;
			}
			set {
				_checkForMissingRoutingConnectorDomainDefinitions = value;
			}
		}

		protected bool CheckForBlockedInstallation {
			get {
				return _checkForBlockedInstallation;
			}
			set {
				_checkForBlockedInstallation = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to display pop up boxes for the current page.
		/// </summary>
		/// <value>No pop ups will be displayed if true.</value>
		public bool DisablePopUps {
			get {
				return _disablePopUps;
			}
			set {
				// Only a change from false to true has an effect: the master page's _popUpManager
				// control is hidden; setting it back to false does not show it again.
				if (_disablePopUps != value) {
					_disablePopUps = value;

					if (_disablePopUps) {
						// Returns null on pages whose master has no pop-up manager, in which case
						// nothing is hidden.
						Control manager = ASPNetHelper.GetControlOnMasterPage("_popUpManager", Page);
						if (manager != null) {
							manager.Visible = false;
						}
					}
				}
			}
		}

		#endregion

		#region Abstract methods

		/// <summary>
		/// Gives the title and description of the page in the given language.
		/// </summary>
		public abstract void GetPageInformation(int languageID, out string pageTitle, out string pageDescription);

		/// <summary>
		/// Gives the text section name and its base texts for the derived page.
		/// </summary>
		protected abstract void GetTextResources(out string textSection, out string[] textList);

		/// <summary>
		/// Page-specific load logic, called from BasePage_Load only after access and usergroup
		/// handling and only when no redirect is pending.
		/// </summary>
		protected abstract void SFPage_Load(object sender, System.EventArgs e);

		#endregion

		#region Protected methods


		/// <summary>
		/// Virtual method for SMTPbased pages where you can customize the language that is used for
		/// the default text.
		/// </summary>
		/// <returns>The language to use, if default text is used.</returns>
		protected override int GetDefaultLanguageID() {
			// Default texts follow the language of the current SMTP user.
			return SMTPSecurityManager.GetLanguageID();
		}

		protected override IAdminInteraction GetAdminInterface() {
			// The "as" cast yields null when the current factory does not implement
			// IAdminInteraction.
			return SMTPAdministrationFactory.Current as IAdminInteraction;
		}

		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load handler is attached before any
		/// Load event can fire.
		/// </summary>
		override protected void OnInit(System.EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.BasePage_Load);
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Derived pages may override to keep or remove other cookies; the base version runs after
		/// SFPage_Load has succeeded.
		/// </summary>
		protected virtual void RemoveTemporaryLoginCookie() {
			// Remove temporary cookie if needed
			SMTPSecurityManager.ClearLoginAssistantCookie("SFSMTPTMP");
		}

		#endregion

		#region Security

		#region Methods
		/// <summary>
		/// Same access check as CheckAccessAllowedInternal, but it also updates the page's
		/// administration state before returning.
		/// </summary>
		protected bool CheckAccessAllowed() {
			bool allowed = CheckAccessAllowedInternal();
			SetPageAdministrationState();
			return allowed;
		}


		/// <summary>
		/// All means no check. A page flagged for SolutionAdministrator admits solution and
		/// customer administrators; otherwise a CustomerAdministrator flag admits customer
		/// administrators only. Any other flag combination is allowed.
		/// </summary>
		protected bool CheckAccessAllowedInternal() {
			bool allowed = true;

			if (PageAccessList != PageAccessListEnum.All) {
				SecurityTypeEnum securityType = SMTPSecurityManager.GetUserSecurityType();

				// The SolutionAdministrator bit is tested first, so a page that carries both bits
				// follows this branch.
				if ((PageAccessList & PageAccessListEnum.SolutionAdministrator) == PageAccessListEnum.SolutionAdministrator) {
					if (!(securityType == SecurityTypeEnum.SolutionAdministrator) && !(securityType == SecurityTypeEnum.CustomerAdministrator)) {
						allowed = false;
					}
				}
				else if ((PageAccessList & PageAccessListEnum.CustomerAdministrator) == PageAccessListEnum.CustomerAdministrator) {
					if (securityType != SecurityTypeEnum.CustomerAdministrator) {
						allowed = false;
					}
				}
			}

			// A refused user is sent to the logout page instead of seeing the page content.
			if (allowed == false) {
				// Redirect to /SecureLogout
				Page.Response.Buffer = true;
				// Buffering is switched on first so nothing already written reaches the client
				// before the redirect; passing true ends the response.
				Page.Response.Redirect("/SecureLogout.aspx", true);
			}

			return allowed;
		}

		#endregion

		#endregion

		/// <summary>
		/// Load handler that runs all common steps; any exception inside, including one from
		/// SFPage_Load, is collected with AppendErrorMessage and shown in PreRender.
		/// </summary>
		private void BasePage_Load(object sender, System.EventArgs e) {
			// Starts every request with the error area hidden; PrintErrorMessages shows it again
			// only if messages were collected.
			HideErrorMessages();

			#region Load the page

			try {
				if (CheckAccessAllowedInternal()) {
					// Resets the usergroup to the one from the security manager before any
					// administrator override.
					_usergroupID = SMTPSecurityManager.GetUserGroupID();

					if (SMTPSecurityManager.IsSolutionAdministrator) {
						if ((CacheManager.GetUsergroups(true).Count == 2) && OverrideUsergroupID()) {
							// Going through the setter expires the SFUsergroupID cookie, because
							// the same two-usergroup condition holds inside the setter.
							_usergroupID = UsergroupID = PluginUsergroupConstants.DEFAULT_USERGROUPID;
						}
						else {
							bool getFromCookie = true;
							// Only a GET request may switch usergroup via the "ug" parameter;
							// postbacks keep the cookie value.
							if ((Page.Request.RequestType == "GET") && (Page.Request.QueryString[GET_REQUEST_USERGROUP_IDENTIFIER] != null)) {
								try {
									// new Guid throws FormatException on malformed text, which the
									// empty catch absorbs so the cookie is used instead.
									UsergroupID = new Guid(Page.Request.QueryString[GET_REQUEST_USERGROUP_IDENTIFIER]);
									getFromCookie = false;
								}
								catch {
									// Error in guid, get it from cookie.
								}
							}

							if (getFromCookie) {
								// A malformed cookie value makes new Guid throw here; the outer
								// catch turns that into an error message.
								object cookieUsergroup = HttpContext.Current.Request.Cookies["SFUsergroupID"];
								if (cookieUsergroup != null) {
									_usergroupID = new Guid((cookieUsergroup as HttpCookie).Value);
								}
							}
						}
					}

					#region Info label

					// Fills the master page's username literal; skipped when a redirect is
					// pending.
					if (_isRedirect == false) {
						// Setup licensee info label
						LiteralControl literalUsername = (LiteralControl) ASPNetHelper.GetControlOnMasterPage("_lblMasterUsername", Page);
						if (literalUsername != null) {
							string licenseeInfo = null;
							string logoSmallClass = "LogoSmallTxt";

							// Hosted customer administrators get a fixed label; every other user
							// sees their user ID.
							if (SMTPSecurityManager.IsHostedSolution == false ||
								SMTPSecurityManager.GetUserSecurityType() != SecurityTypeEnum.CustomerAdministrator) {
						
								string username, userID;
								if (SMTPSecurityManager.GetCurrentUsername(out username, out userID)) {
									// With forms login the user ID becomes a link to the logout
									// page followed by the localized "Log out" text.
									if (IsFormsLogin) {
										licenseeInfo = String.Format("<a href=\"/SecureLogout.aspx\">{0} <font size=\"1\">[{1}]</font></a>", Functions.HtmlEncode(userID), SMTPBasePageTextResources.GetText(LanguageID, SMTPBasePageTextResources.TextIDLogOut));
										logoSmallClass = "logoutLabel";
									}
									else {
										// The user ID is HTML-encoded so it cannot inject markup
										// into the label.
										licenseeInfo = Functions.HtmlEncode(userID);
									}
								}
							}
							else {
								licenseeInfo = String.Format("<a href=\"/SecureLogout.aspx\">Hosted SMTP Administrator <font size=\"1\">[{0}]</font></a>", SMTPBasePageTextResources.GetText(LanguageID, SMTPBasePageTextResources.TextIDLogOut));
								logoSmallClass = "logoutLabel";
							}

							// When no user name could be found, licenseeInfo stays null and the
							// label is hidden.
							if (licenseeInfo != null && licenseeInfo.Length != 0) {
								literalUsername.Visible = true;
								literalUsername.Text = String.Concat("<br/><span class=\"", logoSmallClass, "\">", licenseeInfo, "</span>");
							}
							else {
								literalUsername.Visible = false;
							}
						}
					}
					#endregion

					if (_isRedirect == false) {
						#region Blocked installation dialog
						// The dialog is rebuilt on every request and added hidden; PreRender makes
						// it visible only when the installation is blocked.
						_dlgBlockedInstallation = new ModalDialogMessageBox();
						_dlgBlockedInstallation.OnModalDialogClose += new ModalDialogResultEventHandler(dlgBlockedInstallation_OnModalDialogClose);
						_dlgBlockedInstallation.ID = "_dlgBlockedInstallation";
						_dlgBlockedInstallation.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
						_dlgBlockedInstallation.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OK;
						_dlgBlockedInstallation.Title = CommonPhrases.GetText(LanguageID, COMMON_PHRASE_INSTALLATION_BLOCKED_TITLE);
						// The localized message receives six format arguments in order: a name,
						// two line breaks, the opening of a link to the sales contact page, a name
						// and the closing tag.
						_dlgBlockedInstallation.Message = String.Format(CommonPhrases.GetText(LanguageID, COMMON_PHRASE_INSTALLATION_BLOCKED_MESSAGE), "PellaLor ApS", "<br/><br/>", "<br/><br/>", "<a href=\"/helpsupport.aspx?contactsales=1\">", "PellaLor", "</a>");
						_dlgBlockedInstallation.Width = Unit.Pixel(500);
						_dlgBlockedInstallation.Height = Unit.Pixel(500);

						Control masterContent = ASPNetHelper.GetMasterContent(Page);
						if (masterContent != null) {
							// If the master page has no content container the dialog is never
							// added to the page, even though PreRender may still set it visible.
							_dlgBlockedInstallation.Visible = false;
							_dlgBlockedInstallation.InitializeDialog = true;
							masterContent.Controls.Add(_dlgBlockedInstallation);
						}
						#endregion

						// Called after the dialog is in the control tree, so the derived page can
						// rely on the common setup.
						SFPage_Load(sender, e);

						// Reached only when SFPage_Load returns normally; an exception skips it
						// and leaves the temporary cookie in place.
						RemoveTemporaryLoginCookie();
					}
				}
			}
			catch (Exception ex) {
				// Collected exceptions are rendered later by PrintErrorMessages in PreRender.
				AppendErrorMessage(ex);
			}
			#endregion
		}

		/// <summary>
		/// With the default true, a solution administrator on a system with exactly two usergroups
		/// is always placed on the default usergroup; pages return false to allow choosing.
		/// </summary>
		protected virtual bool OverrideUsergroupID() {
			return true;         
		}

		/// <summary>
		/// Delegates to the SMTP security manager.
		/// </summary>
		protected override bool AdministrationAllowed {
			get {
				return SMTPSecurityManager.IsAdministrationAllowed;
			}
		}

		/// <summary>
		/// Reads the current user's security type on each access.
		/// </summary>
		protected override SecurityTypeEnum SecurityType {
			get {
				return SMTPSecurityManager.GetUserSecurityType();
			}
		}

		/// <summary>
		/// Runs after postback events, so flags changed by event handlers (such as the dialog
		/// close) are honoured here.
		/// </summary>
		protected override void OnPreRender(EventArgs e) {
			if (_isRedirect == false) {
				// Load popupblox manager		
				PopUpBoxManager popUpManager = ASPNetHelper.GetPopUpManager(Page);
				try {
					
					#region Setup popup blox messages
					// All connector and license pop-ups are reserved for solution administrators.
					if (SMTPSecurityManager.IsSolutionAdministrator == true) {
						#region Check for missing routers
						if (_checkForMissingRoutingConnectorDomainDefinitions == true) {
							// The cookie is added only when the request lacks it and expires after
							// five minutes, so it is set again no more often than that.
							if (Array.IndexOf(HttpContext.Current.Request.Cookies.AllKeys, "SFCheckForMissingRouters") == -1) {
								HttpCookie responseCookie = new HttpCookie("SFCheckForMissingRouters", "1");
								responseCookie.Expires = DateTime.Now.AddMinutes(5);
								HttpContext.Current.Response.Cookies.Add(responseCookie);
							}
						}
						#endregion

						#region Check for routing connectors
						if (_checkForRoutingConnectorDefinitions == true) {
							// A null routing list skips all connector checks.
							RoutingList routingList = CacheManager.GetRoutingList(true);
							// A direction with no enabled entries gets a stop pop-up; only if some
							// are enabled is a failed entry checked for a warning. Both share the
							// id InboundConnectorError, so one box per direction.
							if ((routingList != null) && (routingList.GetRouteEntries(RoutingTypeEnum.Inbound, RoutingStateEnum.Enabled).Count == 0)) {
								// Text index 1 of TEXT_BASE, "Connector error", is the title of
								// all connector pop-ups.
								string title = SMTPBasePageTextResources.GetText(LanguageID, 1);
								// The format arguments fill a line break, then the opening and
								// closing of a link to the routing page's inbound tab (tabID=0).
								string description = String.Format(SMTPBasePageTextResources.GetText(LanguageID, 2), "<br/>", "<a href=\"/AdministrationRouting.aspx?tabID=0\">", "</a>");

								// With the inbound routers missing we create a stop icon
								popUpManager.CreatePopUpBox("InboundConnectorError", title, description, "/images/stopicon.gif", true);
							}
							else if ((routingList != null) && (routingList.GetRouteEntries(RoutingTypeEnum.Inbound, RoutingStateEnum.Failed).Count != 0)) {
								string title = SMTPBasePageTextResources.GetText(LanguageID, 1);
								string description = String.Format(SMTPBasePageTextResources.GetText(LanguageID, 5), "<br/>", "<a href=\"/AdministrationRouting.aspx?tabID=0\">", "</a>");


								// With failing inbound routers we create a warning icon
								popUpManager.CreatePopUpBox("InboundConnectorError", title, description, "/images/warningicon.gif", true);
							}

							// Same two-step check for outbound entries, linking to tabID=1.
							if ((routingList != null) && (routingList.GetRouteEntries(RoutingTypeEnum.Outbound, RoutingStateEnum.Enabled).Count == 0)) {
								string title = SMTPBasePageTextResources.GetText(LanguageID, 1);
								string description = String.Format(SMTPBasePageTextResources.GetText(LanguageID, 3), "<br/>", "<a href=\"/AdministrationRouting.aspx?tabID=1\">", "</a>");

								// With the outbound routers missing we create a stop icon
								popUpManager.CreatePopUpBox("OutboundConnectorError", title, description, "/images/stopicon.gif", true);
							}
							else if ((routingList != null) && (routingList.GetRouteEntries(RoutingTypeEnum.Outbound, RoutingStateEnum.Failed).Count != 0)) {
								string title = SMTPBasePageTextResources.GetText(LanguageID, 1);
								string description = String.Format(SMTPBasePageTextResources.GetText(LanguageID, 6), "<br/>", "<a href=\"/AdministrationRouting.aspx?tabID=1\">", "</a>");

								// With failing outbound routers we create a warning icon
								popUpManager.CreatePopUpBox("OutboundConnectorError", title, description, "/images/warningicon.gif", true);
							}
						} 
						#endregion

						// Filled by ValidateProductKeys; left false if it is not called.
						bool showExpiredPopup = false;
						bool showAboutToExpirePopup = false;
						bool showMissingValidLicensesPopUp = false;
						#region Check product key
						// Check if the licensee has valid license keys
						LicenseDataList licenseDataList = CacheManager.GetLicenseData(true);
						if (licenseDataList != null) {								
							if (SMTPSecurityManager.IsSolutionAdministrator == true) {
								// An empty license list is reported as a possible network problem
								// instead of missing licenses.
								if (licenseDataList.Count == 0) {
									string title = Common.Resources.Text.CommonPhrases.GetText(LanguageID, COMMON_PHRASE_HELP);
									string description = SMTPBasePageTextResources.GetText(LanguageID, SMTPBasePageTextResources.TextIDPossibleNetworkConnectionProblemDescription);
									popUpManager.CreatePopUpBox("PossibleNetworkConnectionProblemDescription", title, description, WARNING_ICON_PATH, true);
								}
								else {
									// Guid.Empty asks ValidateProductKeys to count users of the
									// usergroup given by Guid.Empty.
									ValidateProductKeys(out showExpiredPopup, out showAboutToExpirePopup, out showMissingValidLicensesPopUp, licenseDataList, Guid.Empty);

									if (showMissingValidLicensesPopUp) {
										#region Missing licenses popup
										string title = Common.Resources.Text.CommonPhrases.GetText(LanguageID, COMMON_PHRASE_HELP);
										string description = SMTPBasePageTextResources.GetText(LanguageID, SMTPBasePageTextResources.TextIDMissingValidLicenses);
										// Each license pop-up is forced to 120 pixels high; the
										// ones below follow the same pattern.
										popUpManager.CreatePopUpBox("LicenseMissingLicenses", title, description, STOP_ICON_PATH, true).Height = Unit.Pixel(120);
										#endregion
									}

									if (showExpiredPopup) {
										#region Expired licenses popup
										string title = Common.Resources.Text.CommonPhrases.GetText(LanguageID, COMMON_PHRASE_HELP);
										string description = SMTPBasePageTextResources.GetText(LanguageID, SMTPBasePageTextResources.TextIDLicenseExpired);
										popUpManager.CreatePopUpBox("LicenseExpired", title, description, STOP_ICON_PATH, true).Height = Unit.Pixel(120);
										#endregion
									}

									if (showAboutToExpirePopup) {
										#region License about to expire popup
										string title = Common.Resources.Text.CommonPhrases.GetText(LanguageID, COMMON_PHRASE_HELP);
										string description = SMTPBasePageTextResources.GetText(LanguageID, SMTPBasePageTextResources.TextIDLicenseAboutToExpire);
										popUpManager.CreatePopUpBox("LicenseAboutToExpire", title, description, WARNING_ICON_PATH, true).Height = Unit.Pixel(120);
										#endregion
									}
								}
							}
						}
						#endregion
					}
					#endregion
				}
				catch (Exception ex) {
					// Errors in the pop-up setup are shown like load errors, and the following
					// steps still run.
					AppendErrorMessage(ex);
				}
			
				#region Print errormessages
				// Print errormessages
				PrintErrorMessages();
				#endregion
			}

			if (_isRedirect == false) {
				// Repeated here so any state changed during the request is applied before
				// rendering.
				SetPageAdministrationState();
			}
			
			#region Check for blocked installation
			// Runs even when a redirect is pending, but _dlgBlockedInstallation is null unless
			// Load created it.
			if (SMTPSecurityManager.IsAdministrationAllowed) {
				if (_checkForBlockedInstallation && (_dlgBlockedInstallation != null)) {
					InstallationDetailsEx installationDetails = CacheManager.GetInstallationDetails(true);
					// Only the first installation row is read; a table with no rows leaves the
					// dialog hidden.
					if ((installationDetails != null) && (installationDetails.Installation.Rows.Count > 0)) {
						if (Convert.ToBoolean(installationDetails.Installation.Rows[0]["InstallationBlocked"])) {
							_dlgBlockedInstallation.Visible = true;
						}
					}
				}
			}
			#endregion
			
			// Always call base
			base.OnPreRender(e);

			// Unauthenticated requests get their pop-ups hidden after everything else has been
			// created.
			if (IsAuthenticated == false) {
				DisablePopUps = true;
			}
		}

		#region Private helper methods
		
		/// <summary>
		/// Check if we should display possible problems with licensing.
		/// </summary>
		/// <param name="licenseDataList"></param>
		/// <param name="licenseData"></param>
		/// <param name="popUpManager"></param>
		/// <returns>True if any warnings has been displayed.</returns>
		private bool DisplayPossibleProblemWithLicense(LicenseDataList licenseDataList, LicenseData licenseData, PopUpBoxManager popUpManager) {
			bool showExpiredPopup = false;
			bool showAboutToExpirePopup = false;
			bool showMissingValidLicensesPopUp = false;

			bool licenseExpiredWarning = false;
			// The network warning is added without a usergroup, so it uses the plain text
			// overload.
			if (licenseData.ProductKeys.Count == 0) {
				AddPopup(popUpManager, SMTPBasePageTextResources.TextIDPossibleNetworkConnectionProblemDescription, "PossibleNetworkConnectionProblemDescription", WARNING_ICON_PATH, 200, 150);
			}
			else {
				ValidateProductKeys(out showExpiredPopup, out showAboutToExpirePopup, out showMissingValidLicensesPopUp, licenseDataList, licenseData.ExtendedProperties.UsergroupID);
				if (showMissingValidLicensesPopUp) {
					AddPopup(popUpManager, SMTPBasePageTextResources.TextIDMissingValidLicenses, "LicenseMissingLicenses", STOP_ICON_PATH, 200, 120, licenseData.ExtendedProperties.UsergroupID);
					licenseExpiredWarning = true;
				}
			}
			

			if (showExpiredPopup) {
				AddPopup(popUpManager, SMTPBasePageTextResources.TextIDLicenseExpired, "LicenseExpired", STOP_ICON_PATH, 200, 120, licenseData.ExtendedProperties.UsergroupID);					
				licenseExpiredWarning = true;					
			}

			if (showAboutToExpirePopup) {
				AddPopup(popUpManager, SMTPBasePageTextResources.TextIDLicenseAboutToExpire, "LicenseAboutToExpire", WARNING_ICON_PATH, 200, 120, licenseData.ExtendedProperties.UsergroupID);					
				licenseExpiredWarning = true;
			}

			return licenseExpiredWarning;
		}

		/// <summary>
		/// Adds a pop-up with no usergroup, which selects the plain GetText overload.
		/// </summary>
		private void AddPopup(PopUpBoxManager popUpManager, int textID, string id, string iconUrl, int width, int height) {
			AddPopup(popUpManager, textID, id, iconUrl, width, height, Guid.Empty);
		}

		/// <summary>
		/// Guid.Empty picks the plain text; any other usergroup picks the hosted overload, whose
		/// links may carry the usergroup ID. The title is always the common help phrase.
		/// </summary>
		private void AddPopup(PopUpBoxManager popUpManager, int textID, string id, string iconUrl, int width, int height, Guid usergroupID) {
			
			string title = Common.Resources.Text.CommonPhrases.GetText(LanguageID, COMMON_PHRASE_HELP);
			string description = string.Empty;
			if (usergroupID == Guid.Empty) {
				description = SMTPBasePageTextResources.GetText(LanguageID, textID);
			}
			else {
				description = SMTPBasePageTextResources.GetText(LanguageID, textID, usergroupID);
			}
			// Unlike the PreRender pop-ups, this size comes from the caller's width and height.
			popUpManager.CreatePopUpBox(id, title, description, iconUrl, true, width, height);
		}

		#region Private helper method for validation of product keys

		/// <summary>
		/// Validates product keys 
		/// </summary>
		/// <param name="showExpiredPopup">Set to true if a popup about at least one expired license should be shown.</param>
		/// <param name="showAboutToExpirePopup">Set to true if a popup about at least one license that expires in the near future should be shown.</param>
		/// <param name="showMissingValidLicensesPopUp">Set to true if a popup about a missing valid license should be shown.</param>
		/// <param name="licenseDataList">The license data list containing all relevant license data.</param>
		private void ValidateProductKeys(out bool showExpiredPopup, out bool showAboutToExpirePopup, out bool showMissingValidLicensesPopUp, LicenseDataList licenseDataList, Guid usergroupID) {
			showExpiredPopup = false;
			showAboutToExpirePopup = false;
			showMissingValidLicensesPopUp = false;

			// Kept true, so the second license type is always checked alongside the first.
			bool vfserverLicensePresent = true; // As the license check_status will not detect the lack of TOPServer 5.0 or higher installed.
			
			// add license types to be checked here
			List<Common.License.LicenseKeyTypeEnum> licenseTypeCheckList = new List<Common.License.LicenseKeyTypeEnum>(2);
			licenseTypeCheckList.Add(PellaLor.SMTP.License.SMTPLicenseKeyTypeEnum.SMTPGatewayServer);
			if (vfserverLicensePresent) {
				licenseTypeCheckList.Add(PellaLor.SMTP.License.SMTPLicenseKeyTypeEnum.VIRUSfighterServer);
			}

			foreach (PellaLor.SMTP.License.SMTPLicenseKeyTypeEnum licenseTypeToValidate in licenseTypeCheckList) {
				Common.License.LicenseKeyCheckStateEnum checkStatus;

				// Each license type starts its count at zero.
				uint requiredProductCount = 0;
				// The cached user list is filtered to the given usergroup; each user is counted
				// once per type whose state bit is set.
				foreach (PellaLor.Common.Plugin.v1.UserDirectory.IPluginUser user in CacheManager.GetUserList(true).GetUsergroupUsers(usergroupID)) {
					if (licenseTypeToValidate == PellaLor.SMTP.License.SMTPLicenseKeyTypeEnum.SMTPGatewayServer) {
						// count all users with filtering enabled
						if ((user.UserState & PellaLor.Common.UserDirectory.UserStateEnum.FilteringEnabled) == PellaLor.Common.UserDirectory.UserStateEnum.FilteringEnabled)  {
							requiredProductCount++;
						}
					}
					else if (licenseTypeToValidate == PellaLor.SMTP.License.SMTPLicenseKeyTypeEnum.VIRUSfighterServer) {
						// count all users with TOPServer enabled
						if ((user.UserState & PellaLor.Common.UserDirectory.UserStateEnum.TOPServerEnabled) == PellaLor.Common.UserDirectory.UserStateEnum.TOPServerEnabled) {
							requiredProductCount++;
						}
					}
				}

				// The count is passed in and the call writes back into the same variable; the loop
				// resets it to zero for the next type.
				licenseDataList.HasValidLicense(licenseTypeToValidate, requiredProductCount, out checkStatus, out requiredProductCount, usergroupID);
				// Figure out what messages to be displayed

				if ((checkStatus & Common.License.LicenseKeyCheckStateEnum.HasNoValidLicenseKey) == Common.License.LicenseKeyCheckStateEnum.HasNoValidLicenseKey) {
					showMissingValidLicensesPopUp = true;
				}
				else if ((checkStatus & Common.License.LicenseKeyCheckStateEnum.HasAboutToExpire) == Common.License.LicenseKeyCheckStateEnum.HasAboutToExpire &&
					(checkStatus & Common.License.LicenseKeyCheckStateEnum.HasAllExpired) != Common.License.LicenseKeyCheckStateEnum.HasAllExpired) {
					showAboutToExpirePopup = true;
				}
				else if ((checkStatus & Common.License.LicenseKeyCheckStateEnum.HasExpired) == Common.License.LicenseKeyCheckStateEnum.HasExpired) {
					// An expired virus filtering license is not shown
					if (licenseTypeToValidate != PellaLor.SMTP.License.SMTPLicenseKeyTypeEnum.VIRUSfighterServer) {
						showExpiredPopup = true;
					}
				}
			}
		}

		#endregion
		#endregion
		
		#region EventHandlers ************
		/// <summary>
		/// Will disable popup boxes on eventual indicator pages.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void dlgBlockedInstallation_OnModalDialogClose(object sender, ModalDialogResultEventArgs e) {			
			// Close events run before PreRender, so clearing the flag here keeps the dialog hidden
			// for the rest of this request.
			CheckForBlockedInstallation = false;
		}
		#endregion
		
		/// <summary>
		/// Appends a message box to the exception message message with blockquotes.
		/// </summary>
		/// <param name="ex"></param>
		protected void AppendErrorMessage(Exception ex) {
			AppendErrorMessage(ex.Message);
			if (_trace) {
				AppendErrorMessage(ex.StackTrace);
			}
			if (ex.InnerException != null) {
				AppendErrorMessage("<br/>Inner exception:");
				AppendErrorMessage(ex.InnerException);
			}
		}

		/// <summary>
		/// Looks for SFContainer on the page and then for _parseCntErr inside its first child;
		/// returns null when SFContainer is missing. SFContainer must have at least one child
		/// control.
		/// </summary>
		private ParsingContainer GetErrorMessageControl() {
			Control reference = Page.FindControl("SFContainer");
			if (reference != null) {
				reference = reference.Controls[0];
				ParsingContainer errorMessageControl = (ParsingContainer) reference.FindControl("_parseCntErr");
				return errorMessageControl;
			}

			return null;
		}

		/// <summary>
		/// Safe to call on pages without the error container; nothing happens then.
		/// </summary>
		protected void HideErrorMessages() {
			ParsingContainer	errorMessageControl = GetErrorMessageControl();
			if (errorMessageControl != null) {
				errorMessageControl.Visible = false;
			}
		}

		/// <summary>
		/// Does nothing when no messages were appended; otherwise shows the container and wraps the
		/// text in a bordered red-text table row.
		/// </summary>
		protected void PrintErrorMessages() {
			if (_errTxt.Length != 0) {
				ParsingContainer	errorMessageControl = GetErrorMessageControl();
				if (errorMessageControl != null) {
					errorMessageControl.Visible = true;
					errorMessageControl.Content = String.Format("<tr><td align=\"center\" colspan=\"4\" width=\"100%\"><table cellspacing=\"0\" cellpadding=\"0\" width=\"1\" style=\"border-width:0px;\"><tr><td valign=\"top\" bgcolor=\"#ffffff\"><img src=\"/images/template/workspacetopleftcorner.gif\" align=\"right\" style=\"border-width:0px;\"/></td><td valign=\"top\" bgcolor=\"#ffffff\"><img src=\"/images/tdot.gif\" align=\"right\" style=\"border-width:0px;\"/></td><td valign=\"top\" bgcolor=\"#ffffff\"><img src=\"/images/template/workspacetoprightcorner.gif\" align=\"right\" style=\"border-width:0px;\"/></td></tr><tr><td valign=\"top\" bgcolor=\"#ffffff\"><img src=\"/images/tdot.gif\" align=\"right\" style=\"border-width:0px;\"></td><td valign=\"top\" noWrap align=\"left\" width=\"100%\" bgcolor=\"#ffffff\"><font color=\"#ff0000\">{0}</font></td><td valign=\"top\" bgcolor=\"#ffffff\"><img src=\"/images/tdot.gif\" align=\"left\" style=\"border-width:0px;\"/></td></tr><tr><td valign=\"top\" bgcolor=\"#ffffff\"><img src=\"/images/template/workspacebottomleftcorner.gif\" align=\"right\" style=\"border-width:0px;\"/></td><td valign=\"top\" bgcolor=\"#ffffff\"><img src=\"/images/tdot.gif\" align=\"right\" style=\"border-width:0px;\"/></td><td valign=\"top\" bgcolor=\"#ffffff\"><img src=\"/images/template/workspacebottomrightcorner.gif\" align=\"right\" style=\"border-width:0px;\"/></td></tr><tr><td colSpan=\"3\"><img height=\"5\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr></table></td></tr>", _errTxt.ToString());
				}
			}
		}

		/// <summary>
		/// Duplicate check uses the raw message; StringDictionary keys are case-insensitive, so
		/// messages differing only in case are shown once.
		/// </summary>
		protected void AppendErrorMessage(string errMsg) {
			if (_errors.ContainsKey(errMsg) == false) {
				if (_errTxt.Length != 0) {
					_errTxt.Append("<br/>");
				}
				// Newlines in the message become HTML line breaks; the text itself is not
				// HTML-encoded.
				_errTxt.Append(errMsg.Replace("\n", "<br/>"));
				_errors.Add(errMsg, bool.TrueString);
			}
			
		}

		#region View state handling
		/// <summary>
		/// Reverses SavePageStateToPersistenceMedium: base64 decode, gunzip, re-encode as base64
		/// and deserialize. A missing or empty SF_VSTATE field falls back to the standard view
		/// state.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			string compressedBase64ViewState = Page.Request.Form["SF_VSTATE"];

			if (compressedBase64ViewState == null || compressedBase64ViewState.Length == 0)
			{
				return base.LoadPageStateFromPersistenceMedium();
			}
			else
			{
				byte[] uncompressedViewStateByteArray;

				// Decompress state
				_zipCompressor.DecompressBuffer(Convert.FromBase64String(compressedBase64ViewState), out uncompressedViewStateByteArray);

				// Load viewstate, validating its signature
				LosFormatter wt = new LosFormatter(true, "SF_VSTATE");

				return wt.Deserialize(Convert.ToBase64String(uncompressedViewStateByteArray));
			}
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			// Compression is decided per request from CompressViewState; a post without SF_VSTATE
			// is still read through the base path.
			if (CompressViewState == true)
			{
				// The LosFormatter output is base64 text, so it is decoded to raw bytes before
				// compression and encoded again afterwards.
				LosFormatter wt = new LosFormatter(true, "SF_VSTATE");

				using (StringWriter sw = new StringWriter())
				{
					wt.Serialize(sw, viewState);

					byte[] zippedViewStateBuffer;
					_zipCompressor.CompressBuffer(Convert.FromBase64String(sw.ToString()), out zippedViewStateBuffer);

					// Write to response and page outputstream below:
					ASPNetHelper.RegisterHiddenField(Page, "SF_VSTATE", Convert.ToBase64String(zippedViewStateBuffer));
				}
			}
			else
			{
				base.SavePageStateToPersistenceMedium(viewState);
			}
		}

		/// <summary>
		/// One GZip compressor instance is shared by all pages and requests.
		/// </summary>
		private static readonly ICompressor	_zipCompressor = CompressorFactory.GetCompressor(CompressionTypeEnum.GZip);
		#endregion
		
		#region SMTPBasePageTextResources Class Definition

		/// <summary>
		/// Default English texts for this base page, looked up by section SMTPBasePage with an
		/// index into TEXT_BASE. Text IDs double as indices, so each constant must match the
		/// position of its text in TEXT_BASE.
		/// </summary>
		protected sealed class SMTPBasePageTextResources : ISMTPTextSection {
			#region internal variables
			/// <summary>
			/// The constant "SMTPBasePage"
			/// </summary>
			internal const string TEXT_SECTION_BASE = "SMTPBasePage";

			/// <summary>
			/// The constant to refer to "Log out"
			/// </summary>
			internal const int TextIDLogOut = 7;

			/// <summary>
			/// The constant to refer to "A possible network connection problem has been detected.|BR|Use the Connectivity Test application located in the Start Menu to check for possible network connectivity issues."
			/// </summary>
			internal const int TextIDPossibleNetworkConnectionProblemDescription = 8;

			/// <summary>
			/// The constant to refer to "One or more of your licenses has expired|BR||LINK|Click here to review your current licenses|/LINK|"
			/// </summary>
			internal const int TextIDLicenseExpired = 9;

			/// <summary>
			/// The constant to refer to "One or more of your licenses is about to expire|BR||LINK|Click here to review your current licenses|/LINK|"
			/// </summary>
			internal const int TextIDLicenseAboutToExpire = 10;

			/// <summary>
			/// The constant to refer to "You have more filter enabled mailboxes than your license allows|BR||LINK|Click here to review your current licenses|/LINK|"
			/// </summary>
			internal const int TextIDMissingValidLicenses = 11;
			
			/// <summary>
			/// The constant to refer to "One of your customers has more filter enabled mailboxes than his license allows|BR||LINK|Click here to review their current licenses|/LINK|"
			/// </summary>
			internal const int TextIDMissingValidLicensesForUsergroup = 12;
			
			/// <summary>
			/// The constant to refer to "One of your customers has licenses which are about to expire|BR||Link|Click here to review their current licenses|/LINK|"
			/// </summary>
			internal const int TextIDLicenseAboutToExpireForUsergroup = 13;

			/// <summary>
			/// The constant to refer to "One of your customers has expired licenses|BR||LINK|Click here to review their current licenses|/LINK|"
			/// </summary>
			internal const int TextIDLicenseExpiredForUsergroup = 14;
			#endregion

			#region TEXT_BASE declaration

			/// <summary>
			/// The base text for SMTPBasePage
			/// </summary>
			internal static readonly string[] TEXT_BASE = {
															  "Help",
															  "Connector error",
															  "No inbound connectors configured|BR||LINK|Click here to configure connectors|/LINK|",
															  "No outbound connectors configured|BR||LINK|Click here to configure connectors|/LINK|",
															  "No outbound connector configured to handle the domain |DOMAINNAME||BR||LINK|Click here to configure connectors|/LINK|",
															  "Inbound connector failure|BR||LINK|Click here to configure connectors|/LINK|",
															  "Outbound connector failure|BR||LINK|Click here to configure connectors|/LINK|",
															  "Log out",
															  "A possible network connection problem has been detected.|BR|Use the Connectivity Test application located in the Start Menu to check for possible network connectivity issues.",
															  "One or more of your licenses has expired|BR||LINK|Click here to review your current licenses|/LINK|",
															  "One or more of your licenses is about to expire|BR||LINK|Click here to review your current licenses|/LINK|",
															  "You have more filter enabled mailboxes than your license allows|BR||LINK|Click here to review your current licenses|/LINK|",
															  "One of your customers has more filter enabled mailboxes than his license allows|BR||LINK|Click here to review their current licenses|/LINK|",
															  "One of your customers has licenses which are about to expire|BR||Link|Click here to review their current licenses|/LINK|",
															  "One of your customers has expired licenses|BR||LINK|Click here to review their current licenses|/LINK|"
														  };

			#endregion

			/// <summary>
			/// Intern the base text for SMTPBasePage.
			/// </summary>
			static SMTPBasePageTextResources() {
				// Interning at type load lets identical default strings share one instance with
				// other interned copies.
				for (int index = 0, length = TEXT_BASE.Length; index != length; ++index) {
					TEXT_BASE[index] = String.Intern(TEXT_BASE[index]);
				}
			}

			/// <summary>
			/// Private so the class is used only through its static members.
			/// </summary>
			private SMTPBasePageTextResources() {
				// empty	
			}


			#region internal methods
			/// <summary>
			/// Looks up the localized text with TEXT_BASE[textID] as default; textID must be
			/// between 0 and 14. License texts get a line break and a link to the product key page
			/// as format arguments; other texts are returned unformatted.
			/// </summary>
			internal static string GetText(int languageID, int textID) {
				string text = TextResource.GetText(languageID, TEXT_SECTION_BASE, textID, TEXT_BASE[textID]);

				if (textID == SMTPBasePageTextResources.TextIDPossibleNetworkConnectionProblemDescription) {
					// Only the line break argument is supplied for this text.
					text = String.Format(text, "<br/><br/>");
				}
				else if (textID == SMTPBasePageTextResources.TextIDLicenseExpired) {
					text = String.Format(text, "<br/><br/>", "<a href=\"/AdministrationProductKeys.aspx\">", "</a>");
				}
				else if (textID == SMTPBasePageTextResources.TextIDLicenseAboutToExpire) {
					text = String.Format(text, "<br/><br/>", "<a href=\"/AdministrationProductKeys.aspx\">", "</a>");
				}
				else if (textID == SMTPBasePageTextResources.TextIDMissingValidLicenses) {
					text = String.Format(text, "<br/><br/>", "<a href=\"/AdministrationProductKeys.aspx\">", "</a>");
				}

				return text;
			}

			/// <summary>
			/// Hosted variant: the per-usergroup texts link to the hosted product key page with the
			/// usergroup ID in the "ug" parameter. The plain expired and about-to-expire texts link
			/// there without a usergroup; other texts are returned unformatted.
			/// </summary>
			internal static string GetText(int languageID, int textID, Guid usergroupID) {
				string text = TextResource.GetText(languageID, TEXT_SECTION_BASE, textID, TEXT_BASE[textID]);

				if (textID == SMTPBasePageTextResources.TextIDLicenseAboutToExpireForUsergroup ||
					textID == SMTPBasePageTextResources.TextIDLicenseExpiredForUsergroup) {
					// For example, usergroupID 1a2b…(any GUID) gives the link
					// "/hosted/AdministrationProductKeysHosted.aspx?ug=" followed by that GUID's
					// standard string form.
					text = String.Format(text, "<br/><br/>", String.Format("<a href=\"/hosted/AdministrationProductKeysHosted.aspx?{0}={1}\">", GET_REQUEST_USERGROUP_IDENTIFIER, usergroupID.ToString()), "</a>");
				}
				else if (textID == SMTPBasePageTextResources.TextIDLicenseAboutToExpire ||
					textID == SMTPBasePageTextResources.TextIDLicenseExpired) {
					text = String.Format(text, "<br/><br/>", "<a href=\"/hosted/AdministrationProductKeysHosted.aspx\">", "</a>");
				}
				else if (textID == SMTPBasePageTextResources.TextIDMissingValidLicensesForUsergroup) {
					text = String.Format(text, "<br/><br/>", String.Format("<a href=\"/hosted/AdministrationProductKeysHosted.aspx?{0}={1}\">", GET_REQUEST_USERGROUP_IDENTIFIER, usergroupID.ToString()), "</a>");
				}
				else if (textID == SMTPBasePageTextResources.TextIDMissingValidLicenses) {
					// This text always links with the global usergroup ID, whatever usergroupID
					// was passed.
					text = String.Format(text, "<br/><br/>", String.Format("<a href=\"/hosted/AdministrationProductKeysHosted.aspx?{0}={1}\">", GET_REQUEST_USERGROUP_IDENTIFIER, PluginUsergroupConstants.GLOBAL_USERGROUPID.ToString()), "</a>");
				}				
				return text;
			}

			#endregion
		}
		#endregion
	}
}
