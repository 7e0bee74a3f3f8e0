/*
 * Serves as the shared base for the administration pages. During Page_Load it handles admin and
 * login redirects, resolves the user group and access list, and enforces page access. It then
 * reads the trace and language settings and primes the localized texts before handing off to the
 * virtual SFPage_Load. During OnPreRender, for authenticated requests that are not menu postbacks,
 * it runs license, integration, update, news, installation ID and blocking checks, and queues each
 * finding in a popup table that BuildPopUps turns into PopupWin controls. Errors gathered through
 * AppendErrorMessage are deduplicated into one HTML string that PrintErrorMessages writes into the
 * error container, and view state can optionally be stored compressed in a hidden __VSTATE field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;
using System.Collections;
using System.Text;
using System.Security.Cryptography;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// BasePage.
	/// </summary>
	public class BasePage : SecurePage
	{
		/// <summary>
		/// Section name under which the TEXT_BASE entries are looked up in TextResourceBase.
		/// </summary>
		protected const string TEXT_SECTION_BASE = "BasePage";
	    public static readonly string TEXT_SECTION_COMMON = "CommonText";
	    public static readonly string[] TEXT_COMMON = new string[]{};
		/// <summary>
		/// Each entry's position is the text ID passed to TextResourceBase.GetText, with the entry
		/// itself as the default text, so entries must not be reordered or removed. Slot 0 is null
		/// and GetLanguageText skips it. Index 20 feeds the logout link, 1 to 3 the license popup,
		/// 4 and 15 to 18 the integration popups, 6 to 11 the update and news popups, 12 and 13 the
		/// installation ID popup, 14 the help tooltip and 19 the blocked popup.
		/// </summary>
		protected readonly string[] TEXT_BASE = new string[]
		{
			null, 
			"SEM License information", 
			"Your license has expired<br><a href=\"ProductKeysView.aspx\">Click here to review your current licenses</a>", 
			"Your license is about to expire<br><a href=\"ProductKeysView.aspx\">Click here to review your current licenses</a>", 
			"SEM Integration information", 
			"It does not seem SEM is integrated correctly into Exchange<br><a href=\"HelpDiagnostic.aspx\">Click here to run Diagnostic</a>", 
			"Update available for Core<br><a href=\"AdministrationUpdate.aspx\">Click here to get the update</a>", 
			"Update available for SEM<br><a href=\"AdministrationUpdate.aspx\">Click here to get the update</a>", 
			"Update available for OWA<br><a href=\"AdministrationUpdate.aspx\">Click here to get the update</a>", 
			"Update available", 
			"Latest news updated", 
			"A new article is available in Latest News<br/><a href=\"News.aspx\">Click here to read the article</a>", 
			"InstallationID error", 
			"Your InstallationID is wrongly formatted. Please use the System Diagnostics tool to fix the problem", 
			"Help", 
			"It does not seem SEM is integrated correctly into the <b>|type|</b><br><a href=\"HelpDiagnostic.aspx\">Click here to diagnose</a>", 
			"Exchange Mailbox store", 
			"Exchange Public Folder store", 
			"SMTP service", 
			"Your installation has been blocked by PellaLor. Please contact PellaLor Support to resolve this issue.", 
			"Log out"
		};

		/// <summary>error messages</summary>
		private StringDictionary _errors = new StringDictionary();
		/// <summary>error text built from error messages</summary>
		private StringBuilder _errTxt = new StringBuilder(512);
		/// <summary>
		/// Pending popups keyed by popup ID. ShowPopUp keeps the first entry for an ID, and
		/// BuildPopUps turns the whole set into controls during OnPreRender.
		/// </summary>
		private Hashtable _popUpMessages = new Hashtable();
		#region Fields

		/// <summary>
		/// Read only by SavePageStateToPersistenceMedium to choose compressed storage; loading does
		/// not consult it.
		/// </summary>
		private bool _compressViewState = false;
		/// <summary>
		/// The check flags default to on, and OnPreRender reads each one to decide whether its
		/// check runs.
		/// </summary>
		private bool _checkForValidLicense = true;
	    private bool _checkIntegrationStatus = true;
	    private bool _checkForUpdates = true;
		private bool _checkForLatestNews = true;
		private bool _checkForValidInstallationID = true;
		/// <summary>
		/// Access rights of the current user, matched bitwise against _pageAccessList in
		/// CheckPageAccessList and restored from session in Page_Load.
		/// </summary>
		private DataInterface.PageAccessList _userAccessList = DataInterface.PageAccessList.Administration;
        /// <summary>
        /// -2 marks the group as not yet resolved, so the UserGroupID getter looks it up once per
        /// page instance; -1 is what the getter stores when no group applies.
        /// </summary>
        private int _userGroupID = -2;
		/// <summary>
		/// When true, AppendErrorMessage(Exception) also appends the stack trace; the value comes
		/// from the trace query value or from session.
		/// </summary>
		protected bool _trace = false;
	    private int _langID = TextResourceBase.DEFAULT_LANGUAGE;
	    /// <summary>
	    /// -1 means no help link; a page sets its own ID to have the help icon rendered in
	    /// OnPreRender.
	    /// </summary>
	    protected int _helpID = -1;

		#endregion

		#region Public Methods
		
		/// <summary>
		/// Check for valid VIRUSfighter license
		/// </summary>
		/// <returns>bool</returns>
		protected bool HasValidVIRUSfighterLicense
		{
			get
			{
                // Returns true as soon as one ProductKey row has ProductType 8 and the current
                // local time lies strictly between ValidFrom and ValidTo. A null or table-less key
                // set, or no matching row, gives false.
                PellaLor.Enterprise.Data.ProductKeys pk = DataInterface.GetProductKeys();
				if (pk != null 
					&& pk.Tables != null 
					&& pk.Tables.Count != 0 
					&& pk != null 
					&& pk.Tables != null 
					&& pk.Tables.Count != 0)
				{
					// Valid license keys
					DateTime utc = DateTime.Now;
					foreach (PellaLor.Enterprise.Data.ProductKeys.ProductKeyRow row in 
                         pk.ProductKey.Rows)
					{
						if (row.ProductType == 8 
							&& row.ValidFrom < utc 
							&& row.ValidTo > utc)
						{
							return true;
						}
					}
				}

				return false;
			}
		}
		
		/// <summary>
		/// If true, the ViewState will be compressed before stored in the page.
		/// </summary>
		protected bool CompressViewState
		{
			get
			{
				return _compressViewState;
			}
			set
			{
				_compressViewState = value;
			}
		}

		/// <summary>
		/// ID for the language currently used by the user.
		/// </summary>
		protected int LanguageID
		{
			get
			{
				return _langID;
			}
			set
			{
				_langID = value;

				// The cookie expires at DateTime.MaxValue, so Page_Load on later requests picks
				// the language up even without a langid query value.
				HttpCookie langCookie = new HttpCookie("SFLanguageID", Convert.ToString(this._langID));
				langCookie.Expires = DateTime.MaxValue;
				Page.Response.Cookies.Add(langCookie);
			}
		}
		
		/// <summary>
		/// Set this flag to false, if you don't want to check the 
		/// InstallationID for validity.
		/// </summary>
		protected bool CheckForValidInstallationID
		{
			get
			{
				return _checkForValidInstallationID;
			}
			set
			{
				_checkForValidInstallationID = value;
			}
		}

		/// <summary>
		/// Set this flag to false, if you do not want validate the license.
		/// </summary>
		protected bool CheckForValidLicense
		{
			get
			{
				return _checkForValidLicense;
			}
			set
			{
				_checkForValidLicense = value;
			}
		}

		/// <summary>
		/// Set this flag to false, if you do not want validate the integration status.
		/// </summary>
		protected bool CheckIntegrationStatus
		{
			get
			{
				return _checkIntegrationStatus;
			}
			set
			{
				_checkIntegrationStatus = value;
			}
		}

		/// <summary>
		/// Check for latest updates.
		/// </summary>
		protected bool CheckForUpdates
		{
			get
			{
				return _checkForUpdates;
			}
			set
			{
				_checkForUpdates = value;
			}
		}

		/// <summary>
		/// Check for latest news updates.
		/// </summary>
		protected bool CheckForLatestNews
		{
			get
			{
				return _checkForLatestNews;
			}
			set
			{
				_checkForLatestNews = value;
			}
		}

		/// <summary>
		/// Access mask of the page itself; CheckPageAccessList requires every bit of the user's
		/// list to be present in it.
		/// </summary>
		protected DataInterface.PageAccessList PageAccessList
		{
			get
			{
				return _pageAccessList;
			}
			set
			{
				_pageAccessList = value;
			}
		}
		
		/// <summary>
		/// AccessList for administrator for SEM2004 
		/// </summary>

		protected DataInterface.PageAccessList UserAccessList
		{
			get { return _userAccessList; }
            set
            {
                _userAccessList = value;
                // Stored as an int so Page_Load can cast it back to the enum on the next request.
                Session["UserAccessList"] = (int)_userAccessList;

                // Track user access for menu highlighting.
                XPMenuPanel menu = (XPMenuPanel)ASPNetHelper.GetControlOnMasterPage("_xpMenuPanel", this.Page);
                // The master page menu receives the same list when it exists, so its highlighting
                // follows the current access.
                if (menu != null)
                {
                    menu.UserAccessList = _userAccessList;
                }
            }
		}
		
		/// <summary>
		/// UserGroup ID for administrator for SEM2004 
		/// </summary>

		protected int UserGroupID
		{
            get
            {
                // Resolution runs only while the field still holds -2; later reads during the same
                // request return the cached value.
                if (_userGroupID == -2)
                {
                    // Only authenticated users under hosted exchange get a group; everyone else
                    // ends at -1.
                    if (Request.IsAuthenticated && DataInterface.IsHostedExchange())
                    {
                        // The session keeps the group across requests. On a miss the group is
                        // looked up by the user's unique ID, and that first lookup also loads the
                        // user's access list through the UserAccessList setter, which stores it in
                        // session too.
                        object userGroupID = Session["UserGroupID"];
                        if(userGroupID == null)
                        {
                            string userUniqueId = DataInterface.GetUserUniqueID();
                            if(userUniqueId != null)
                            {
                                _userGroupID = DataInterface.GetUserGroupID(userUniqueId);
                                Session["UserGroupID"] = _userGroupID;
                                UserAccessList = DataInterface.GetAccessList(userUniqueId);
                            }
                            else
                            {
						        // Nothing is written to session here, so the next request tries
						        // the lookup again.
						        _userGroupID = -1;
                            }
                        }
                        else
                        {
                            // The session value is reused as is; the access list is not reloaded
                            // here but comes back from session in Page_Load.
                            _userGroupID = Convert.ToInt32(userGroupID);
                        }
                    }
                    else
                    {
                        _userGroupID = -1;
                    }
                }

                return _userGroupID;
            }
			set 
            { 
                _userGroupID = value;
                // Session is written only under hosted exchange, matching the only case in which
                // the getter reads it.
                if (DataInterface.IsHostedExchange())
                {
                    Session["UserGroupID"] = _userGroupID;
                }
            }
		}

		#endregion

		/// <summary>
		/// Retrieves the AdminInterface instance for this instance.
		/// </summary>
		/// <returns>AdminInterface instance to use.</returns>
		protected override Exchange.IAdminInteraction GetAdminInterface()
		{
			return AdminInterfaceFactory.Current;
		}
		
		/// <summary>
		/// Load the Page
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Errors start hidden; PrintErrorMessages shows the container again only if messages
			// were collected.
			HideErrorMessages();
			try
			{
				object val = null;

				// Check for administrator and login requests
				{
					string request;

					// An admin or login query value sends the user to the login page with that
					// value as the type. Convert.ToInt32 throws on non-numeric input, and the
					// catch below turns that into an error message. Redirect with false lets the
					// request finish instead of ending it at once, hence the explicit return.
					request = Page.Request.QueryString["admin"];
					val = request;
					if (val != null)
					{
						Page.Response.Redirect("SecurityLogin.aspx?type=" + Convert.ToInt32(val), false);
						return;
					}
					request = Page.Request.QueryString["login"];
					val = request;
					if (val != null)
					{
						Page.Response.Redirect("SecurityLogin.aspx?type=" + Convert.ToInt32(val), false);
						return;
					}
				}

				// Reading the property resolves the group, and possibly the access list, before
				// the access check needs them.
				_userGroupID = UserGroupID;

			    // Restores the list stored by the UserAccessList setter; going through the setter
			    // also re-syncs the menu.
			    if ((val = Session["UserAccessList"]) != null)
					UserAccessList =  (DataInterface.PageAccessList)val;

				// A page whose access mask does not cover the user's list sends the user to the
				// front page.
				if(!CheckPageAccessList())
				{
					Page.Response.Redirect("frontpage.aspx", false);
					return;
				}

				// Check for postback from menu
				if (Page.IsPostBack)
				{
					// A postback raised from the menu panel sets _isRedirect and stops here. That
					// skips SFPage_Load, the OnPreRender checks and the help link for this
					// request.
					String controlName = Page.Request.Params.Get("__EVENTTARGET");
					
					if (controlName != null && 
						controlName != String.Empty && 
						controlName.IndexOf("_xpMenuPanel") != -1)
					{
						_isRedirect = true;
						return;
					}
				}

				// Check for debug trace flags
				{
					// A trace value of 1 turns tracing on and any other number turns it off, and
					// the choice is kept in session. Without the query value, the session value
					// applies.
					string request = Page.Request.QueryString["trace"];
					val = request;
					if (val != null) 
					{
						_trace = (Convert.ToInt16(val) == 1);
						Session["EXCEPTIONTRACE"] = _trace;
					}
					else if ((val = Session["EXCEPTIONTRACE"]) != null)
						_trace = Convert.ToBoolean(val);
				}

				// Check for language request
				// If not found, check Cookie
				{
					// Language precedence is the query value (written back to the cookie by the
					// LanguageID setter), then the existing cookie (the field is set directly so
					// the cookie is not rewritten), then the group's default language, which is
					// also written to the cookie.
					string request = Page.Request.QueryString["langid"];
					val = request;
					if (val != null)
					{
						LanguageID = Convert.ToInt32(val);
					}
					else if (System.Web.HttpContext.Current.Request.Cookies["SFLanguageID"] != null)
					{
						_langID = Convert.ToInt32(System.Web.HttpContext.Current.Request.Cookies["SFLanguageID"].Value);
					}
					else
					{
						LanguageID = AdminInterfaceFactory.Current.GetDefaultLanguage(_userGroupID);
					}
				}

				// Download text from database if configured.
				if (ASPNetHelper.AppSettings["GetLanguageText"] != null)
				{
					{
						// With txtsave present, every text pair from the admin interface is loaded
						// into TextResourceBase, saved as one string and sent back as an ASCII
						// plain-text attachment named semlanguage.txt, after which the response is
						// ended.
						string request = Page.Request.QueryString["txtsave"];
						val = request;
						if (val != null)
						{
							string[,] allText = AdminInterfaceFactory.Current.GetAllText();
							StringDictionary hashText = new StringDictionary();
							// allText is an n-by-2 array whose Length is 2n, so halving it gives
							// the row count; three rows have Length 6 and the loop runs three
							// times. StringDictionary.Add throws on a repeated key, and keys are
							// compared without regard to case.
							for (int i = 0; i < (allText.Length / 2); i++)
							{
								hashText.Add(allText[i,0], allText[i,1]);
							}

							PellaLor.Enterprise.Web.Text.TextResourceBase.Load(hashText);
							string saveTxt = PellaLor.Enterprise.Web.Text.TextResourceBase.Save();

							string strFilename = "semlanguage.txt";
							int nLength = saveTxt.Length;

							Page.Response.Clear(); 
							Page.Response.Buffer = true;
							Page.Response.BufferOutput = true;
							Page.Response.ContentEncoding = System.Text.Encoding.ASCII;
							Page.Response.AddHeader("Content-Type", "text/plain");
							Page.Response.AddHeader("Content-Length", nLength.ToString());
							Page.Response.AddHeader("Content-Disposition", "attachment; filename=" + strFilename + "; size=" + nLength);
							Page.Response.Write(saveTxt);
							Page.Response.Flush();
							Page.Response.End();
						}
					}
					// The virtual page hook runs first, then the shared sections. Each call primes
					// TextResourceBase with the default texts for the current language.
					GetLanguageText();
					GetLanguageText(TEXT_BASE, TEXT_SECTION_BASE);
					GetLanguageText(TEXT_COMMON, TEXT_SECTION_COMMON);
					GetLanguageText(DataFunctions.TEXT, DataFunctions.TEXT_SECTION); // DataFunctions
					GetLanguageText(ListSorter.TEXT, ListSorter.TEXT_SECTION); // ListSorter
					GetLanguageText(Searcher.TEXT, Searcher.TEXT_SECTION); // Searcher
				}

				// Show the username on the masterpage if it is present on the form
				Label label = (Label)ASPNetHelper.GetControlOnMasterPage("_lblMasterUsername", this.Page);
				if (label != null)
				{
					string label_text = null;
                    string label_style = "LogoSmallTxt";
                    // The user name is shown unless this is hosted exchange with the hosted
                    // administration access list. In that case a fixed administrator label with a
                    // logout link is shown instead.
                    if (!DataInterface.IsHostedExchange() 
						|| UserAccessList != DataInterface.PageAccessList.HostedAdministration)
					{
						string memberType, memberName;
						if (DataInterface.GetCurrentUsername(out memberType, out memberName))
						{
							// Forms login users get their name as a logout link, followed by
							// localized text 20 and styled as subMenuLabel; otherwise the plain
							// name is shown with the default style.
							if (PellaLor.Enterprise.Web.Controls.SecurePage.IsFormsLogin)
							{
								label_text = string.Format(@"<a href=""SecurityLogout.aspx"">{0}"
									+ @" <font size=""1"">[{1}]</a></font>", 
									memberName, PellaLor.Enterprise.Web.Text.TextResourceBase
									.GetText(this.LanguageID, TEXT_SECTION_BASE, 
										20, TEXT_BASE[20]));
								label_style = "subMenuLabel";
							}
							else
							{
								label_text = memberName;
							}
						}
					}
					else
					{
						label_text = string.Format(@"<a href=""SecurityLogout.aspx"">"
							+ @"Hosted Exchange Administrator <font size=""1"">[{0}]</a></font>", 
							PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(this.LanguageID
								, TEXT_SECTION_BASE, 20, TEXT_BASE[20]));
                        label_style = "subMenuLabel";

					}
					// An empty result hides the label; otherwise the style is applied and a line
					// break is put in front of the text.
					if (label_text != null && label_text.Length != 0)
					{
						System.Web.UI.WebControls.Style style = new System.Web.UI.WebControls.Style();
						style.CssClass = label_style;
						label.ApplyStyle(style);

						label.Visible = true;
						label.Text = "<br/>" + label_text;
					}
					else
					{
						label.Visible = false;
					}
				}

			    // SFPage_Load is the hook subclasses override for their own load work. It runs
			    // only after every step above has succeeded, and never on menu postbacks.
			    if (!_isRedirect)
                    SFPage_Load(sender, e);
			}
			catch (Exception ex)
			{
				// Any failure above, including one thrown by SFPage_Load, becomes a visible error
				// message rather than an unhandled exception.
				AppendErrorMessage(ex);
			}
		}

		/// <summary>
		/// Default page mask; a page replaces it through the PageAccessList property.
		/// </summary>
		protected DataInterface.PageAccessList _pageAccessList = (DataInterface.PageAccessList)7;
		
		/// <summary>
		/// _isRedirect indicates whether we are going to revisit the same page
		/// after a caused postback or whether the page is called from outside.
		/// </summary>
		protected bool _isRedirect = false;

		
		/// <summary>
		/// SemAdminPage_Load
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void SFPage_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Passes when every bit set in the user's list is also set in the page's mask. With a page
		/// mask of 7 and a user list of 2, 7 &amp; 2 is 2 and access is granted; a user list of 8
		/// gives 0 and is refused. A user list of 0 always passes.
		/// </summary>
		protected virtual bool CheckPageAccessList()
		{
			if((_pageAccessList & _userAccessList) == _userAccessList)
				return(true);
			else
				return(false);

		}

		/// <summary>
		/// This method executes right before the rendering of the page.
		/// </summary>
		/// <param name="e"></param>
		override protected void OnPreRender(EventArgs e)
		{
			// All checks and popups run only for authenticated requests that are not menu
			// postbacks. The block is wrapped so that a failing data call silently skips the
			// remaining checks.
			if(!_isRedirect && Request.IsAuthenticated)
			{
				try
				{
					#region Check installation details
					// Details are fetched once and shared by the license, integration,
					// installation ID and blocked checks, each of which tolerates null.
					PellaLor.Enterprise.Data.InstallationDetailsEx details
						= DataInterface.GetInstallationDetails(false);

					#region Check if SEM license is valid
					if (_checkForValidLicense)
					{
						bool hasVF = false;
						bool licenseOK = true;
						bool licenseWarn = true;

						if (details != null)
						{
							// Keys with ProductType 8 count only when the installation row reports
							// a non-empty VIRUSfighterVersion.
							hasVF = (details.Tables["Installation"]
								.Rows[0]["VIRUSfighterVersion"].ToString().Length != 0);
						}

						DateTime utc = DateTime.Now;
						// Upper bound of the 7-day warning window.
						DateTime utc7 = DateTime.Now.AddDays(7);
						PellaLor.Enterprise.Data.ProductKeys pk = DataInterface.GetProductKeys();
						if (pk != null 
							&& pk.Tables != null 
							&& pk.Tables.Count != 0)
						{
							// licenseOK stays true only when no current key matched, which selects
							// the expired message. A matching key that expires within 7 days
							// selects the warning and stops the loop. A matching key valid for
							// longer clears both flags, but the loop continues, so a later key
							// that expires soon still produces the warning. For example, keys
							// valid for 30 days and 3 days give the warning, while a single 30-day
							// key gives no popup.
							foreach(PellaLor.Enterprise.Data.ProductKeys.ProductKeyRow row in pk.ProductKey.Rows)
							{
								if ((row.ProductType == 2 
									|| (row.ProductType == 8 
										&& hasVF != false)) 
									&& row.ValidFrom < utc 
									&& row.ValidTo > utc)
								{
									if (row.ValidTo <= utc7)
									{
										licenseWarn = true;
										licenseOK = false;
										break;
									}
                                    licenseWarn = false;
									licenseOK = false;
								}
							}

							if (licenseOK || licenseWarn)
							{
								string msgTitle = null;
								string msgIconUrl = null;
								string popUpHeader = PellaLor.Enterprise.Web.Text.TextResourceBase
									.GetText(this._langID, TEXT_SECTION_BASE
										, 1, TEXT_BASE[1]);
								if(licenseOK)
								{
									msgTitle = PellaLor.Enterprise.Web.Text.TextResourceBase
										.GetText(this._langID, TEXT_SECTION_BASE
											, 2, TEXT_BASE[2]);
									msgIconUrl = "images/stopicon.gif";
								}
								else if (licenseWarn)
								{
									msgTitle = PellaLor.Enterprise.Web.Text.TextResourceBase
										.GetText(this._langID, TEXT_SECTION_BASE
											, 3, TEXT_BASE[3]);
									msgIconUrl = "images/warningicon.gif";
								}
								// Text 1 is the header and 2 or 3 the message. Passing autoHide
								// false makes BuildPopUps set HideAfter to -1 for this popup.
								this.ShowPopUp("LicenseError", popUpHeader, msgTitle
									, msgIconUrl, false, true);
							}
						}
					}

					#endregion

					#region Check if installed correctly into exchange
					if (_checkIntegrationStatus
						&& details != null)
					{
						// Any row holding 'Not integrated' in an integration column raises that
						// column's popup. Text 15 serves as the message template and 16, 17 or 18
						// as its argument.
						if (details.Tables["Integration"]
							.Select("IntegrationMailBoxStatus='Not integrated'").Length != 0)
						{
							string msgTitle = PellaLor.Enterprise.Web.Text.TextResourceBase
								.GetText(this._langID, TEXT_SECTION_BASE
									, 4, TEXT_BASE[4]);
							string msgText = string.Format(PellaLor.Enterprise.Web.Text.TextResourceBase
								.GetText(this._langID, TEXT_SECTION_BASE, 15, TEXT_BASE[15]), 
								PellaLor.Enterprise.Web.Text.TextResourceBase
									.GetText(this._langID, TEXT_SECTION_BASE, 16, TEXT_BASE[16]));
							this.ShowPopUp("IntegrationMailboxError", msgTitle
								, msgText, "images/stopicon.gif", false, true);
						}
						if (details.Tables["Integration"]
							.Select("IntegrationPublicFolderStatus='Not integrated'").Length != 0)
						{
							// The public folder popup appears only when some user list row of
							// UserType 3 has filtering or antivirus enabled. The list is cached
							// under MAILBOXES_USERLIST with a five-minute sliding expiration, so
							// repeated page loads reuse it.
							PellaLor.Enterprise.Data.UserListEx pfs = (Page.Cache["MAILBOXES_USERLIST"] as PellaLor.Enterprise.Data.UserListEx);
							if (pfs == null)
							{
								pfs = AdminInterfaceFactory.Current.GetUserList();
								Page.Cache.Add("MAILBOXES_USERLIST", pfs, null
									, System.Web.Caching.Cache.NoAbsoluteExpiration
									, new TimeSpan(0, 5, 0)
									, System.Web.Caching.CacheItemPriority.Default, null);
							}
							if (pfs != null 
								&& pfs.Tables[0].Select("(FilterEnabled='True' OR AntivirusEnabled='True') AND UserType=3").Length != 0)
							{
								string msgTitle = PellaLor.Enterprise.Web.Text.TextResourceBase
									.GetText(this._langID, TEXT_SECTION_BASE
										, 4, TEXT_BASE[4]);
								string msgText = string.Format(PellaLor.Enterprise.Web.Text.TextResourceBase
									.GetText(this._langID, TEXT_SECTION_BASE, 15, TEXT_BASE[15]), 
									PellaLor.Enterprise.Web.Text.TextResourceBase
										.GetText(this._langID, TEXT_SECTION_BASE, 17, TEXT_BASE[17]));
								this.ShowPopUp("IntegrationPublicFolderError", msgTitle
									, msgText, "images/stopicon.gif", false, true);
							}
						}
						if (details.Tables["Integration"]
							.Select("IntegrationSMTPStatus='Not integrated'").Length != 0)
						{
							string msgTitle = PellaLor.Enterprise.Web.Text.TextResourceBase
								.GetText(this._langID, TEXT_SECTION_BASE
									, 4, TEXT_BASE[4]);
							string msgText = string.Format(PellaLor.Enterprise.Web.Text.TextResourceBase
								.GetText(this._langID, TEXT_SECTION_BASE, 15, TEXT_BASE[15]), 
								PellaLor.Enterprise.Web.Text.TextResourceBase
									.GetText(this._langID, TEXT_SECTION_BASE, 18, TEXT_BASE[18]));
							this.ShowPopUp("IntegrationSMTPError", msgTitle
								, msgText, "images/stopicon.gif", false, true);
						}
					}
					#endregion

					#region Check for latest SEM update availability
					if (_checkForUpdates)
					{
						// The cookie drives a cycle. With no cookie, it is set to 1 for five
						// minutes. With value 1, the check runs and the cookie becomes 2 for five
						// minutes. With value 2, the check is skipped until the cookie expires,
						// and then the cycle starts over. So a browser triggers at most one check
						// per window.
						if (Page.Request.Cookies["SFCheckForUpdate"] != null)
						{
							int iteration = Convert.ToInt32(Page.Request.Cookies["SFCheckForUpdate"].Value);
							if(iteration == 1)
							{
								try
								{
									// Each product is checked only when its settings flag is
									// false, and OWA also requires OWAInstalled. A popup appears
									// only if UpdateInfo has a row with AutoUpdate true and
									// UpdateType 0.
									System.Data.DataSet us = AdminInterfaceFactory.Current.GetUpdateSettings();
									System.Data.DataTable dt = us.Tables["UpdateSettings"];
									System.Data.DataRow dr = dt.Rows[0];
									if(!Convert.ToBoolean(dr["UpdateCore"]))
									{
										System.Data.DataSet updateInfo = AdminInterfaceFactory.Current
											.CheckForUpdate(UpdateProductTypeEnum.Core, this.LanguageID);
										if(updateInfo != null 
											&& updateInfo.Tables != null 
											&& updateInfo.Tables.Count != 0 
											&& updateInfo.Tables[0].Rows.Count != 0)
										{
											// Must have at least one update available to indicate to the administrator
											System.Data.DataRow[] infoUpdates = updateInfo.Tables["UpdateInfo"]
												.Select("AutoUpdate=true AND UpdateType=0");
											if(infoUpdates.Length != 0)
											{
												// RemovePopUp runs first because ShowPopUp ignores
												// an ID that is already queued; this way any earlier
												// entry is replaced.
												RemovePopUp("_updatecoreavailable");
												ShowPopUp("_updatecoreavailable"
													, TextResourceBase.GetText(this.LanguageID
														, TEXT_SECTION_BASE, 9, TEXT_BASE[9])
													, TextResourceBase.GetText(this.LanguageID
														, TEXT_SECTION_BASE, 6, TEXT_BASE[6])
													, "images/informationicon.gif"
													, true, true);
											}
										}
									}
									if(!Convert.ToBoolean(dr["UpdateSEM"]))
									{
										System.Data.DataSet updateInfo = AdminInterfaceFactory.Current
											.CheckForUpdate(UpdateProductTypeEnum.SEM, this.LanguageID);
										if(updateInfo != null 
											&& updateInfo.Tables != null 
											&& updateInfo.Tables.Count != 0 
											&& updateInfo.Tables[0].Rows.Count != 0)
										{
											// Must have at least one update available to indicate to the administrator
											System.Data.DataRow[] infoUpdates = updateInfo.Tables["UpdateInfo"]
												.Select("AutoUpdate=true AND UpdateType=0");
											if(infoUpdates.Length != 0)
											{
												RemovePopUp("_updatesemavailable");
												ShowPopUp("_updatesemavailable"
													, TextResourceBase.GetText(this.LanguageID
														, TEXT_SECTION_BASE, 9, TEXT_BASE[9])
													, TextResourceBase.GetText(this.LanguageID
														, TEXT_SECTION_BASE, 7, TEXT_BASE[7]), "images/informationicon.gif"
													, true, true);
											}
										}
									}
									if(!Convert.ToBoolean(dr["UpdateOWA"])
										&& Convert.ToBoolean(dr["OWAInstalled"]))
									{
										System.Data.DataSet updateInfo = AdminInterfaceFactory.Current
											.CheckForUpdate(UpdateProductTypeEnum.OWA, this.LanguageID);
										if(updateInfo != null 
											&& updateInfo.Tables != null 
											&& updateInfo.Tables.Count != 0 
											&& updateInfo.Tables[0].Rows.Count != 0)
										{
											// Must have at least one update available to indicate to the administrator
											System.Data.DataRow[] infoUpdates = updateInfo.Tables["UpdateInfo"]
												.Select("AutoUpdate=true AND UpdateType=0");
											if(infoUpdates.Length != 0)
											{
												RemovePopUp("_updateowaavailable");
												ShowPopUp("_updateowaavailable"
													, TextResourceBase.GetText(this.LanguageID
														, TEXT_SECTION_BASE, 9, TEXT_BASE[9])
													, TextResourceBase.GetText(this.LanguageID
														, TEXT_SECTION_BASE, 8, TEXT_BASE[8]), "images/informationicon.gif"
													, true, true);
											}
										}
									}
								}
								catch(Exception)
								{
								}

								// Failures in the update queries are swallowed above, so the
								// cookie still advances to 2 and the check does not repeat until
								// the cookie expires.
								HttpCookie updateCookie = new HttpCookie("SFCheckForUpdate"
									, Convert.ToString(iteration + 1));
								updateCookie.Expires = System.DateTime.Now.AddMinutes(5);
								Page.Response.Cookies.Add(updateCookie);
							}
						}
						else
						{
							// A request without the cookie only starts the cycle; the check itself
							// waits for a request that carries value 1.
							HttpCookie updateCookie = new HttpCookie("SFCheckForUpdate", "1");
							updateCookie.Expires = System.DateTime.Now.AddMinutes(5);
							Page.Response.Cookies.Add(updateCookie);
						}
					}
					#endregion

					#region Check for latest news
					if (_checkForLatestNews)
					{
						// Uses the same cookie cycle as the update check, under its own cookie
						// name.
						if (Page.Request.Cookies["SFCheckForNews"] != null)
						{
							int iteration = Convert.ToInt32(Page.Request.Cookies["SFCheckForNews"].Value);
							if(iteration == 1)
							{
								HttpCookie newMD5Cookie = null;
								// The RSS text is hashed with MD5 over its ASCII bytes and written
								// as uppercase hex without dashes. The hash serves only as a
								// change marker compared against the SFNewsMD5 cookie.
								MD5CryptoServiceProvider md5p = new MD5CryptoServiceProvider();
								string encRSSContents = BitConverter.ToString(
									md5p.ComputeHash(System.Text.Encoding.ASCII.GetBytes(
										DataInterface.GetRSSContents()
									))).Replace("-", "");
								bool saveMd5 = false;

								if (Page.Request.Cookies["SFNewsMD5"] == null)
								{
									saveMd5 = true;
								}
								else
								{
									saveMd5 = encRSSContents != Page.Request.Cookies["SFNewsMD5"].Value;
								}

								// A missing or different hash means new content. The hash is
								// stored for 30 days and the news popup is queued, so the same
								// feed does not alert again while the cookie lives.
								if (saveMd5)
								{
									newMD5Cookie = new HttpCookie("SFNewsMD5"
										, encRSSContents);
									newMD5Cookie.Expires = System.DateTime.Now.AddDays(30);
									Page.Response.Cookies.Add(newMD5Cookie);

									RemovePopUp("_latestnewsavailable");
									ShowPopUp("_latestnewsavailable"
										, TextResourceBase.GetText(this.LanguageID
											, TEXT_SECTION_BASE, 10, TEXT_BASE[10])
										, TextResourceBase.GetText(this.LanguageID
											, TEXT_SECTION_BASE, 11, TEXT_BASE[11])
										, "images/informationicon.gif", true, true);
								}

								HttpCookie infoCookie = new HttpCookie("SFCheckForNews", Convert.ToString(iteration + 1));
								infoCookie.Expires = System.DateTime.Now.AddMinutes(5);
								Page.Response.Cookies.Add(infoCookie);
							}
						}
						else
						{
							HttpCookie infoCookie = new HttpCookie("SFCheckForNews", "1");
							infoCookie.Expires = System.DateTime.Now.AddMinutes(5);
							Page.Response.Cookies.Add(infoCookie);
						}
					}
					#endregion

					#region Check for valid InstallationID
					if (_checkForValidInstallationID
						&& details != null)
					{
						// An Identity containing '{' triggers the installation ID warning.
						if (details.Installation[0].Identity.IndexOf("{") != -1)
						{
							string msgTitle = PellaLor.Enterprise.Web.Text.TextResourceBase
								.GetText(this._langID, TEXT_SECTION_BASE, 12, TEXT_BASE[12]);
							string msgText = PellaLor.Enterprise.Web.Text.TextResourceBase
								.GetText(this._langID, TEXT_SECTION_BASE, 13, TEXT_BASE[13]);
							this.ShowPopUp("InstallationIDError", msgTitle
								, msgText, "images/warningicon.gif", false, true);
						}
					}
					#endregion
					#region Check for if installation is blocked
					// A blocked installation always raises a stop popup that stays open,
					// independent of the check flags.
					if (details != null && details.Installation[0].InstallationBlocked)
					{
						string msgTitle = PellaLor.Enterprise.Web.Text.TextResourceBase
							.GetText(this._langID, TEXT_SECTION_BASE, 1, TEXT_BASE[1]);
						string msgText = PellaLor.Enterprise.Web.Text.TextResourceBase
							.GetText(this._langID, TEXT_SECTION_BASE, 19, TEXT_BASE[19]);
						this.ShowPopUp("InstallationBlocked", msgTitle
							, msgText, "images/stopicon.gif", false, true);
					}
					#endregion
					#endregion
				}
				catch (Exception)
				{
					// ignore any failures to retrieve installation details
				}

				// For hosted exchange users other than hosted administrators, no popup controls
				// are built, even if entries were queued.
				if (!DataInterface.IsHostedExchange()
					|| UserAccessList == DataInterface.PageAccessList.HostedAdministration)
				{
					BuildPopUps();
				}

				// Collected messages are rendered here, after Page_Load and the page's own code
				// have had their chance to append.
				PrintErrorMessages();
			}

			// Render help
			#region Render help
			if(!_isRedirect)
			{
				Label lblHelp = (Label)ASPNetHelper.GetControlOnPage("_lblHelp", this.Page);
				// The help icon appears only when the page set _helpID and the _lblHelp label
				// exists. The link carries version, language and help ID, opens in a window named
				// _sfhelp and uses text 14 as its alt text.
				if (this._helpID != -1 
					&& lblHelp != null) 
				{
					lblHelp.Text = @"<a href=""" + DataInterface.GetHelpUrl() 
						+ @"?lid=9001" 
						+ @"&version=" + DataFunctions.PellaLorVersion()
						+ @"&langid=" + this._langID + @"&helpid=" + this._helpID 
						+ @""" target=""_sfhelp""><img src=""images/help.gif"" border=""0"" alt="""
						+ PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(this._langID, TEXT_SECTION_BASE, 14, TEXT_BASE[14])
						+ @"""></a>";
				}
			}
			#endregion

			base.OnPreRender (e);
		}

		/// <summary>
		/// Override to retrieve the page specific texts.
		/// </summary>
		protected virtual void GetLanguageText()
		{
		}

		/// <summary>
		/// Retrieves and stores texts from database to the language cache collection.
		/// </summary>
		/// <param name="TEXT">Text resource texts to store</param>
		/// <param name="TEXT_SECTION">Text resource section name to store to</param>
		protected void GetLanguageText(string[] TEXT, string TEXT_SECTION)
		{
			// Each non-null entry is requested with its array index as the text ID and itself as
			// the default. The returned text is discarded; the call is made for its effect inside
			// TextResourceBase.
			int arrLen = TEXT.Length;
			for (int i = 0; i < arrLen; i++)
			{
				if (TEXT[i] != null)
				{
					PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(this._langID, TEXT_SECTION, i, TEXT[i]);
				}
			}
		}

		/// <summary>
		/// Appends an exception to <see cref="_errTxt"/> exception text.
		/// </summary>
		/// <param name="ex"></param>
		protected void AppendErrorMessage(Exception ex)
		{
			// The stack trace is added only when tracing is on. Both parts go through the string
			// overload, so repeats are dropped.
			AppendErrorMessage(ex.Message);
			if (this._trace)
			{
				AppendErrorMessage(ex.StackTrace);
			}
		}

		private ParsingContainer GetErrorMessageControl()
		{
			// The error container is looked up inside the first child of SFContainer, which must
			// therefore have at least one child. Without SFContainer, null is returned and callers
			// skip the display.
			Control sfContainer = Page.FindControl("SFContainer");
			if (sfContainer != null)
			{
				sfContainer = sfContainer.Controls[0];
				return (ParsingContainer) sfContainer.FindControl("_parseCntErr");
			}
			return null;
		}
		
		/// <summary>
		/// Hides the errormessage control.
		/// </summary>
		protected void HideErrorMessages()
		{
			ParsingContainer errorMessage = GetErrorMessageControl();
			if (errorMessage != null)
			{
				errorMessage.Visible = false;
			}
		}

		/// <summary>
		/// Prints all added error messages in <c>ErrorMessages</c>.
		/// </summary>
		/// <seealso cref="AppendErrorMessage(System.Exception)"/>
		/// <seealso cref="AppendErrorMessage(string)"/>
		/// <seealso cref="_errors"/>
		/// <seealso cref="_errTxt"/>
		protected void PrintErrorMessages()
		{
			// Nothing is shown when no message was appended. Otherwise the collected HTML is
			// inserted as is into a framed table with red text.
			if(_errTxt.Length != 0)
			{
				ParsingContainer errorMessage = GetErrorMessageControl();
				if (errorMessage != null)
				{
					errorMessage.Visible = true;
					errorMessage.Content = string.Format(
						@"<TR><TD align=""center"" colSpan=""4"" width=""100%""><TABLE cellSpacing=""0"" cellPadding=""0"" "
						+ @"width=""1"" border=""0""><TR><TD vAlign=""top"" bgColor=""#ffffff""><IMG "
						+ @"src=""images/workspacelefttopcorner.gif"" align=""right"" border=""0""></TD><TD vAlign=""top"" "
						+ @"bgColor=""#ffffff""><IMG src=""images/tdot.gif"" align=""right"" border=""0""></TD><TD vAlign=""top"" "
						+ @"bgColor=""#ffffff""><IMG src=""images/workspacerighttopcorner.gif"" align=""right"" border=""0""></TD></TR><TR><TD vAlign=""top"" "
						+ @"bgColor=""#ffffff""><IMG src=""images/tdot.gif"" align=""right"" border=""0""></TD><TD vAlign=""top"" noWrap align=""left"" width=""100%"" "
						+ @"bgColor=""#ffffff""><font color=""#ff0000"">{0}</font></TD><TD vAlign=""top"" bgColor=""#ffffff""><IMG src=""images/tdot.gif"" align=""left"" "
						+ @"border=""0""></TD></TR><TR><TD vAlign=""top"" bgColor=""#ffffff""><IMG src=""images/workspaceleftbottomcorner.gif"" "
						+ @"align=""right"" border=""0""></TD><TD vAlign=""top"" bgColor=""#ffffff""><IMG src=""images/tdot.gif"" align=""right"" border=""0""></TD>"
						+ @"<TD vAlign=""top"" bgColor=""#ffffff""><IMG src=""images/workspacerightbottomcorner.gif"" align=""right"" border=""0""></TD>"
						+ @"</TR><TR><TD colSpan=""3""><IMG height=""5"" src=""images/tdot.gif"" border=""0""></TD></TR></TABLE></TD></TR>"
						, _errTxt.ToString());
				}
			}
		}

		/// <summary>
		/// Appends an error message to <see cref="_errTxt"/> exception text.
		/// </summary>
		/// <param name="errMsg">error message to append.</param>
		protected void AppendErrorMessage(string errMsg)
		{
			// Messages are deduplicated on their original text, which StringDictionary compares
			// without regard to case. Entries are separated by '<br/>', and newlines become
			// '<br/>'. Appending 'A\nB', then 'C', then 'C' again yields 'A<br/>B<br/>C'.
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
		/// Removes a popup from the list.
		/// </summary>
		/// <param name="popupID">
		/// ID of the popup that need to be removed.
		/// </param>
		protected void RemovePopUp(string popupID)
		{
			// If popup window does not exist do not do anything
			if (!_popUpMessages.ContainsKey(popupID))
			{
				return;
			}

			//remove the popup window
			_popUpMessages.Remove(popupID);
		}

		/// <summary>
		/// Shows a pop up message above it the page.
		/// </summary>
		/// <param name="title">Title of the pop up</param>
		/// <param name="message">Message in the body of the pop up</param>
		protected void ShowPopUp(string title, string message)
		{
			// A null icon means the message is rendered without the icon table.
			ShowPopUp(title, message, null);
		}

        /// <summary>
        /// Shows a pop up message above it the page.
        /// </summary>
        /// <param name="title">Title of the pop up</param>
        /// <param name="message">Message in the body of the pop up</param>
        /// <param name="iconUrl">Url of image icon, or null for no image.</param>
        protected void ShowPopUp(string title, string message, string iconUrl)
		{
			// The title doubles as the popup ID, so of two calls with the same title only the
			// first is queued. These popups both auto-hide and auto-show.
			this.ShowPopUp(title, title, message, iconUrl, true, true);
		}

        /// <summary>
        /// Shows a pop up message above it the page.
        /// </summary>
        /// <param name="title">Title of the pop up</param>
        /// <param name="message">Message in the body of the pop up</param>
        /// <param name="iconUrl">Url of image icon, or null for no image.</param>
        /// <param name="autoHide">
        /// to show that automatically hide after display a while 
        /// </param>
		protected void ShowPopUp(string title, string message, string iconUrl, bool autoHide)
		{
			this.ShowPopUp(title, title, message, iconUrl, autoHide, true);
		}
		
        /// <summary>
        /// Shows a pop up message above the page.
        /// </summary>
        /// <param name="popupID">ID for the popup window</param>
        /// <param name="title">Title of the pop up</param>
        /// <param name="message">Message in the body of the pop up</param>
        /// <param name="iconUrl">Url of image icon, or null for no image.</param>
        /// <param name="autoHide">
        /// to show that automatically hide after display a while 
        /// </param>
        /// <param name="autoShow">
        /// if its true then popup will automatically pop up on the screen or
        /// it will only pop up if it has been yet displayed to the user from 
        /// client side script
        /// </param>
		protected void ShowPopUp(string popupID, string title, string message, string iconUrl, bool autoHide, bool autoShow)
		{
			// The first entry for an ID wins; callers that need to replace an entry call
			// RemovePopUp first.
			if (_popUpMessages.ContainsKey(popupID))
			{
				return;
			}

			_popUpMessages.Add(popupID, new PopUpMessageInfo(title, message, iconUrl, autoHide, autoShow));
		}

		/// <summary>
		/// Build the pop up windows
		/// </summary>
		private void BuildPopUps()
		{
			//find if there are any pending popUpMessages
			int popUpSize = this._popUpMessages.Count;
			if(popUpSize != 0)
			{
				int i = 0;
				// scroll starts at -10, so the first popup's OffsetY grows by 0. Each later
				// popup's OffsetY is raised by the height of the popup before it plus 10; with
				// heights of 100, every popup after the first is raised by 110.
				int scroll = -10;
				
				//declare an array for popup window
				_popupWindows = new PopupWin[popUpSize];

				StringBuilder filter = new StringBuilder();
				filter.Append("<script type=\"text/javascript\">\n//<![CDATA[\nsfPopUpIDs = new Array();");
				// Hashtable enumeration order decides both the sfPopUp index and the order of
				// entries in the script. The script array holds the popup IDs, while the controls
				// get the generated IDs sfPopUp0, sfPopUp1 and so on.
				foreach (string popupID in _popUpMessages.Keys)
				{
					PopUpMessageInfo msgInfo = this._popUpMessages[popupID] as PopUpMessageInfo;
					msgInfo.PopUpID = "sfPopUp" + i;
					filter.AppendFormat("sfPopUpIDs.push('{0}');", popupID);
					
					string message = null;
					// With an icon, the message is wrapped in a one-row table holding the icon, a
					// 10-pixel spacer and the text.
					if (msgInfo.IconUrl != null)
					{
						message = string.Format("<table cellpadding=0 cellspacing=0 border=0>"
							+ "<tr><td valign=\"top\"><img src=\"{0}\" border=0></td>"
							+ "<td><img src=\"images/tdot.gif\" width=10 border=0></td>"
							+ "<td>{1}</td></tr></table>"
							, msgInfo.IconUrl, msgInfo.Message);
					}
					else
					{
						message = msgInfo.Message;
					}

					//show SEM warning pop-up
					_popupWindows[i] = new PopupWin();
					_popupWindows[i].ID = msgInfo.PopUpID;
					Controls.Add(_popupWindows[i]);
					_popupWindows[i].ColorStyle = PopupColorStyle.highlight;
					_popupWindows[i].ActionType = PopupAction.OnLoad;
					_popupWindows[i].Title = msgInfo.Title;
					_popupWindows[i].OffsetY += scroll + 10;
					_popupWindows[i].Message = message;
					_popupWindows[i].ShowLink = false;
					_popupWindows[i].TextAlign = PopupWinTextAlign.Left;
					_popupWindows[i].Visible = true;
					_popupWindows[i].AutoShow = msgInfo.AutoShow;
					// Popups queued with autoHide false get HideAfter -1.
					if (!msgInfo.AutoHide)
					{
						_popupWindows[i].HideAfter = -1;
					}

					scroll = Convert.ToInt32(_popupWindows[i].Height.Value);
					i++;
				}
				filter.Append(";\n//]]>\n</script>");
				// The script is registered once per page under SFPOPUPIDS, which exposes
				// sfPopUpIDs to client script.
				if (!ASPNetHelper.IsClientScriptBlockRegistered(this.Page, "SFPOPUPIDS"))
				{
					ASPNetHelper.RegisterClientScriptBlock(this.Page, "SFPOPUPIDS", filter.ToString());
				}
			}
		}
		
		/// <summary>
		/// Contains all the pop up messages
		/// </summary>
		private PopupWin[] _popupWindows;

		#region Private classes
		/// <summary>
		/// This class holds popup window message
		/// </summary>
		private class PopUpMessageInfo
		{
			/// <summary>
			/// Its true only if the popup should be autoshown else its 
			/// false
			/// </summary>
			internal bool AutoShow;
			internal bool AutoHide;
			internal string Title;
			internal string Message;
			internal string IconUrl;
			/// <summary>
			/// Client control ID, assigned by BuildPopUps as sfPopUp plus the enumeration index; it
			/// stays null until then.
			/// </summary>
			internal string PopUpID;
			
			/// <summary>
			/// Initiallize the variables
			/// </summary>
			/// <param name="title"></param>
			/// <param name="message"></param>
			/// <param name="autohide">
			/// To show that the popup is automatically hide afterdisplaying 
			/// a while
			/// </param>
			/// <param name="autoshow">
			/// If its true then popup will automatically pop-up on the screen or
			/// it will only pop-up if it has been yet displayed to the user via
			/// client side script
			/// </param>
			internal PopUpMessageInfo(string title, string message, string iconUrl, bool autohide, bool autoshow)
			{
				this.Title = title;
				this.Message = message;
				this.IconUrl = iconUrl;
				this.AutoHide = autohide;
				this.AutoShow = autoshow;
				this.PopUpID = null;
			}
		}
		#endregion

		#region ViewState Compression

		/// <summary>
		/// Retrieves the persisted state and decompresses it if 
		/// the <see cref="CompressViewState"/> property is set to true.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// Only the compressed path writes __VSTATE. When the field is missing or empty, the
			// standard view state is loaded, so this method does not depend on CompressViewState.
			string vs = Request.Form["__VSTATE"];
			
			if (vs == null || vs.Length == 0)
			{
				return base.LoadPageStateFromPersistenceMedium();
			}

			// Decode it and use the uncompress method instead.
			byte[] data = System.Convert.FromBase64String(vs);
			// Reverses the save path: the decompressed bytes are turned back into the base64 text
			// LosFormatter wrote, then deserialized with the same constructor arguments used when
			// saving.
			data = PellaLor.Enterprise.Tools.IO.Zip.MemoryZip.Decompress(data);
			return new System.Web.UI.LosFormatter(true, "__VSTATE").Deserialize(
				System.Convert.ToBase64String(data));
		}

		/// <summary>
		/// Compresses the page state using GzipStream
		/// if the <see cref="CompressViewState"/> property is set to true.
		/// </summary>
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			if (CompressViewState)
			{
				// LosFormatter produces base64 text. It is decoded to bytes so that compression
				// works on the raw serialized data, and the result is re-encoded as base64 for the
				// hidden field.
				LosFormatter formatter = new System.Web.UI.LosFormatter(true, "__VSTATE");
				System.IO.StringWriter writer = new System.IO.StringWriter();
				formatter.Serialize(writer, viewState);
				string uncompressor = writer.ToString();

				byte[] uncompFormData = System.Convert.FromBase64String(uncompressor);
				byte[] compressor = PellaLor.Enterprise.Tools.IO.Zip.MemoryZip.Compress(uncompFormData);

				ASPNetHelper.RegisterHiddenField(this.Page, "__VSTATE", 
					System.Convert.ToBase64String(compressor));
			}
			else
			{
				base.SavePageStateToPersistenceMedium(viewState);
			}
		}
		#endregion
	}
}
