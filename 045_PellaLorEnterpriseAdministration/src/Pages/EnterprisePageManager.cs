/*
 * Splits the shared master page template into four fixed fragments once at construction, maps
 * context names to page handlers, and serves GET requests through ProcessRequest. A request's
 * context name selects a handler from the map. Authentication and security level are checked
 * before the handler runs, and its status code is applied to the response. Only an OK result gets
 * the news ticker check script and is wrapped in the master page fragments. Subclasses supply the
 * edition-specific handlers through the abstract factory methods, which the constructor calls
 * while it fills the map.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;
using System.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced;
using PellaLor.Enterprise.Administration.Pages.Administration.Logging;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes;
using PellaLor.Enterprise.Administration.Pages.Configuration.Policies;
using PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups;
using PellaLor.Enterprise.Administration.Pages.Help.About;
using PellaLor.Enterprise.Administration.Pages.Help.Contact;
using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
using PellaLor.Enterprise.Administration.Pages.Configuration.Plugins;
using PellaLor.Enterprise.Administration.Pages.Help.Diagnostics;
using PellaLor.Enterprise.Administration.Pages.Login;
using PellaLor.Enterprise.Administration.Pages.Notifications;
using PellaLor.Enterprise.Administration.Pages.Overview.Home;
using PellaLor.Enterprise.Administration.Pages.Overview.LatestNews;
using PellaLor.Enterprise.Administration.Pages.Overview.Quarantine;
using PellaLor.Enterprise.Administration.Pages.Overview.QuarantineUnlock;
using PellaLor.Enterprise.Administration.Pages.Statistics;
using PellaLor.Enterprise.Administration.Pages.Administration.Update;
using PellaLor.Enterprise.Platform;
using WhitelabelConfiguration = PellaLor.Common.WhitelabelConfiguration;
using PellaLor.Common.License;
using PellaLor.Common.Net;
using PellaLor.Common.Resources;
using PellaLor.Enterprise.Administration.ErrorPage;
using PellaLor.Common.Platform;

namespace PellaLor.Enterprise.Administration.Pages
{
	public abstract class EnterprisePageManager
	{
		/// <summary>
		/// Fragments of the master page around its placeholders, filled once by
		/// InitializeMasterPage and handed to WriteContent in template order on every successful
		/// request.
		/// </summary>
		private readonly string _masterPageCustomJavaScriptPrefix;
		private readonly string _masterPageCustomJavaScriptPostFix;
		private readonly string _masterPageMenuPostfix;
		private readonly string _masterPagePostfix;

		/// <summary>
		/// Maps each context name to its handler; filled during construction and read by
		/// GetPageHandler.
		/// </summary>
		protected readonly Dictionary<string, EnterprisePageHandler> _pageHandlerMap;

		protected EnterprisePageManager()
		{
			InitializeMasterPage(out _masterPageCustomJavaScriptPrefix, out _masterPageCustomJavaScriptPostFix, out _masterPageMenuPostfix, out _masterPagePostfix);
			_pageHandlerMap = new Dictionary<string, EnterprisePageHandler>();
			// The abstract Get...PageHandler methods and any InitializePageHandlerMap override run
			// here, before a subclass constructor body, so they must not rely on fields that body
			// sets.
			InitializePageHandlerMap(_pageHandlerMap);
		}

		/// <summary>
		/// Fills in the title, version and product name, then cuts the template at
		/// {CUSTOMJAVASCRIPT}, {MENU} and {BODY}, which must appear in that order. Example:
		/// "A{CUSTOMJAVASCRIPT}B{MENU}C{BODY}D" yields prefix "A", JavaScript postfix "B", menu
		/// postfix "C" and postfix "D". If a marker is missing or out of order, IndexOf returns -1
		/// and Substring throws, so construction fails.
		/// </summary>
		private static void InitializeMasterPage(out string masterPageCustomJavaScriptPrefix, out string masterPageCustomJavaScriptPostFix, out string masterPageMenuPostfix, out string masterPagePostfix)
		{
			const string CustomJavaScript = "{CUSTOMJAVASCRIPT}";
			const string Menu = "{MENU}";
			const string Content = "{BODY}";
			// {VERSION} gets the version number with its dots removed, so "1.2.3" becomes "123".
			// {PRODUCTNAME} gets the name followed by " v" and the product version from
			// EnvironmentEx.
			string masterPageTeplate = TemplateHelper.LoadTemplate("masterpage").
			                           Replace("{TITLE}", WhitelabelConfiguration.ProductName).
			                           Replace("{VERSION}", WhitelabelConfiguration.ProductVersionNumber.Replace(".", "")).
			                           Replace("{PRODUCTNAME}", WhitelabelConfiguration.ProductName + " v" + EnvironmentEx.ProductVersion);
			int index = masterPageTeplate.IndexOf(CustomJavaScript, StringComparison.InvariantCulture);
			masterPageCustomJavaScriptPrefix = masterPageTeplate.Substring(0, index);
			// Each search starts after the previous marker, so the fragments never overlap and the
			// markers themselves are dropped.
			index += CustomJavaScript.Length;
			int newIndex = masterPageTeplate.IndexOf(Menu, index, StringComparison.InvariantCulture);
			masterPageCustomJavaScriptPostFix = masterPageTeplate.Substring(index, newIndex - index);
			index = newIndex + Menu.Length;
			newIndex = masterPageTeplate.IndexOf(Content, index, StringComparison.InvariantCulture);
			masterPageMenuPostfix = masterPageTeplate.Substring(index, newIndex - index);
			masterPagePostfix = masterPageTeplate.Substring(newIndex + Content.Length);
		}

		protected abstract EnterpriseLoginPageHandler GetLoginPageHandler();
        
		protected abstract EnterpriseHomePageHandler GetHomePageHandler();

		protected abstract EnterpriseMailboxesPageHandler GetMailboxesPageHandler();

		protected abstract EnterpriseLoggingPageHandler GetLoggingPageHandler();

		protected abstract EnterpriseAdvancedPageHandler GetAdvancedPageHandler();

		protected abstract EnterpriseDiagnosticsPageHandler GetDiagnosticsPageHandler();

		/// <summary>
		/// Each key is the context name that GetPageHandler looks up. Dictionary.Add throws on a
		/// duplicate key, so an override that replaces an entry must assign by index instead of
		/// adding it again.
		/// </summary>
		protected virtual void InitializePageHandlerMap(Dictionary<string, EnterprisePageHandler> pageHandlerMap)
		{
			pageHandlerMap.Add("error", new ErrorPageHandler());
			pageHandlerMap.Add("login", GetLoginPageHandler());
			pageHandlerMap.Add("home", GetHomePageHandler());
			pageHandlerMap.Add("mailboxes", GetMailboxesPageHandler());
			pageHandlerMap.Add("policies", new EnterprisePoliciesPageHandler());
			pageHandlerMap.Add("statistics", new EnterpriseStatisticsPageHandler());
			pageHandlerMap.Add("notifications", new EnterpriseNotificationsPageHandler());
			pageHandlerMap.Add("logging", GetLoggingPageHandler());
			pageHandlerMap.Add("about", new EnterpriseAboutPageHandler());
			pageHandlerMap.Add("contact", new EnterpriseContactPageHandler());
			pageHandlerMap.Add("productkeys", new EnterpriseProductKeysPageHandler());
			pageHandlerMap.Add("plugins", new EnterprisePluginsPageHandler());
			pageHandlerMap.Add("latestnews", new EnterpriseLatestNewsPageHandler());
			pageHandlerMap.Add("quarantine", new EnterpriseQuarantinePageHandler());
			pageHandlerMap.Add("quarantineunlock", new EnterpriseQuarantineUnlockPageHandler());
			pageHandlerMap.Add("update", new EnterpriseUpdatePageHandler());
			pageHandlerMap.Add("advanced", GetAdvancedPageHandler());
			pageHandlerMap.Add("usergroups", new EnterpriseUsergroupsPageHandler());
			pageHandlerMap.Add("diagnostics", GetDiagnosticsPageHandler());
		}
        
		/// <summary>
		/// Returns false for a non-GET request or an empty or unknown context name, leaving the
		/// request to the caller. Returns true once a handler is found, whatever status results.
		/// </summary>
		public bool ProcessRequest(HttpContext context)
		{
			if(context.Request.HttpMethod == "GET")
			{
				EnterprisePageHandlerContext pageContext = new EnterprisePageHandlerContext(context);

				if (string.IsNullOrEmpty(pageContext.ContextName))
					return false;

				EnterprisePageHandler pageHandler = GetPageHandler(pageContext);

				if(pageHandler != null)
				{
					HttpErrorCodeEnum httpErrorCode = HttpErrorCodeEnum.OK;

					if(pageHandler.RequiresAuthentication)
					{
						if (pageContext.IsAuthenticated == false)
						{
							// Stores the requested URL under LoginRedirectUrl in the client cookie
							// data, then redirects to /login with status Found.
							pageContext.ClientCookieData.WriteString("LoginRedirectUrl", context.Request.RawUrl, false);
							pageContext.PerformRedirect("/login");
							httpErrorCode = HttpErrorCodeEnum.Found;
						}
						else if(pageHandler.RequiredSecurityType > pageContext.UserSecurityType)
						{
							// The user is signed in but has a lower security type than the handler
							// needs, compared by enum order. Nothing is rendered and Unauthorized
							// is returned.
							httpErrorCode = HttpErrorCodeEnum.Unauthorized;
						}
					}

					if(httpErrorCode == HttpErrorCodeEnum.OK)
					{
						// With buffering on, the handler's output is held back, so the status code
						// applied afterwards can still be sent.
						context.Response.Buffer = true;
						httpErrorCode = pageHandler.ProcessRequest(pageContext);
					}

					// Applied in every case, so redirect and Unauthorized statuses reach the
					// response too.
					httpErrorCode.Assign(pageContext.Context);

					// Only successful pages are wrapped in the master page. The news ticker script
					// is appended before WriteContent assembles the page.
					if (httpErrorCode == HttpErrorCodeEnum.OK)
					{
						EnterpriseLatestNewsPageHandler.AppendNewsTickerJSCheckScript(pageContext);
						pageContext.WriteContent(_masterPageCustomJavaScriptPrefix, _masterPageCustomJavaScriptPostFix, _masterPageMenuPostfix, _masterPagePostfix);
					}

					// Runs for any handled request from a signed-in user, including Unauthorized
					// results, so each page view extends the session.
					if (pageContext.IsAuthenticated)
					{
						EnterpriseSessionManagement.RenewSessionTimeout(context);
					}
                    
					return true;
				}
			}

			return false;
		}

		private EnterprisePageHandler GetPageHandler(EnterprisePageHandlerContext pageContext)
		{
			EnterprisePageHandler pageHandler;

			// An unknown name yields null. Keys compare with the dictionary's default
			// case-sensitive ordinal rules, so "Home" does not match "home".
			return _pageHandlerMap.TryGetValue(pageContext.ContextName, out pageHandler) ? pageHandler : null;
		}
	}
}
