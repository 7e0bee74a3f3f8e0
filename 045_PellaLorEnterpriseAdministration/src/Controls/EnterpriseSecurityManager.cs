using System;
using System.Web;
using System.Web.Security;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Controls.ClientCookieData;
using PellaLor.Enterprise.Administration.HttpModules;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// The logged-in user of the administration console: the authentication ticket that the login
	/// writes into the client cookie data ("a", <see cref="EnterpriseAuthenticationTicket"/>), and the
	/// login assistant cookies that remember a user name and usergroup for the login page.
	/// </summary>
	public static class EnterpriseSecurityManager
	{
		/// <summary>
		/// The unique ID the "Solution Administrator" logs in with (he is no user of the user directory).
		/// </summary>
		public static readonly Guid SOLUTION_ADMINISTRATOR_GUID = new Guid("{0E468678-992F-4383-A276-1B2D1AFEA55E}");

		/// <summary>
		/// The request's client cookie data manager is kept in the request's items: it reads the cookies
		/// once, and all writes of one request have to go through the same manager.
		/// </summary>
		private const string CONTEXT_ITEM_CLIENT_DATA_MANAGER = "EnterpriseSecurityManager.ClientCookieDataManager";

		/// <summary>
		/// The login assistant cookie that the login page reads when no name is given: the temporary one
		/// that the login assistant's URL rewrite sets.
		/// </summary>
		private static string DefaultLoginAssistantCookieName
		{
			get { return EnterpriseLoginAssistantUrlRewrite.TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME; }
		}

		public static ClientCookieDataManager GetClientDataManager(HttpContext context)
		{
			ClientCookieDataManager dataManager = context.Items[CONTEXT_ITEM_CLIENT_DATA_MANAGER] as ClientCookieDataManager;
			if (dataManager == null)
			{
				dataManager = new ClientCookieDataManager(context);
				context.Items[CONTEXT_ITEM_CLIENT_DATA_MANAGER] = dataManager;
			}
			return dataManager;
		}

		/// <returns>The ticket of the logged-in user, or null when there is none or it cannot be read.</returns>
		public static EnterpriseAuthenticationTicket GetAuthenticationTicket(HttpContext context)
		{
			return GetClientDataManager(context).GetSerializableData<EnterpriseAuthenticationTicket>();
		}

		public static void DeleteAuthenticationTicket(HttpContext context)
		{
			EnterpriseAuthenticationTicket.Delete(GetClientDataManager(context));
		}

		public static FormsAuthenticationTicket CreateAuthenticationTicket(Guid uniqueID, SecurityTypeEnum userSecurityType, Guid usergroupID, int languageID, string username)
		{
			return EnterpriseAuthenticationTicket.CreateAuthenticationTicket(uniqueID, userSecurityType, usergroupID, languageID, username);
		}

		/// <summary>
		/// Logs the current request's user out: the identity values, the ticket and the session.
		/// </summary>
		public static void Logout()
		{
			HttpContext context = HttpContext.Current;
			ClientCookieDataManager dataManager = GetClientDataManager(context);

			dataManager.RemoveValue("uniqueID", false);
			dataManager.RemoveValue("securityType", false);

			EnterpriseSessionManagement.RemoveSession(context);
			DeleteAuthenticationTicket(context);
		}

		private static EnterpriseAuthenticationTicket GetCurrentAuthenticationTicket()
		{
			HttpContext context = HttpContext.Current;
			return (context != null) ? GetAuthenticationTicket(context) : null;
		}

		/// <returns>The security type of the logged-in user; <see cref="SecurityTypeEnum.Unknown"/> without one.</returns>
		public static SecurityTypeEnum GetUserSecurityType()
		{
			EnterpriseAuthenticationTicket ticket = GetCurrentAuthenticationTicket();
			return (ticket != null) ? ticket.SecurityType : SecurityTypeEnum.Unknown;
		}

		/// <returns>The usergroup of the logged-in user; the global usergroup without one.</returns>
		public static Guid GetUserGroupID()
		{
			EnterpriseAuthenticationTicket ticket = GetCurrentAuthenticationTicket();
			return (ticket != null) ? ticket.UsergroupID : PluginUsergroupConstants.GLOBAL_USERGROUPID;
		}

		/// <returns>The unique ID of the logged-in user; Guid.Empty without one.</returns>
		public static Guid GetUserUniqueID()
		{
			EnterpriseAuthenticationTicket ticket = GetCurrentAuthenticationTicket();
			return (ticket != null) ? ticket.UniqueID : Guid.Empty;
		}

		/// <returns>The time zone of the logged-in user's usergroup.</returns>
		public static TimeZoneEx GetUserTimeZone()
		{
			return TimeZoneEx.GetTimeZoneEx(EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(GetUserGroupID()).TimeZoneType);
		}

		public static bool IsSolutionAdministrator
		{
			get { return GetUserSecurityType() == SecurityTypeEnum.SolutionAdministration; }
		}

		public static bool IsAdministrationAllowed
		{
			get
			{
				SecurityTypeEnum securityType = GetUserSecurityType();
				return (securityType == SecurityTypeEnum.UsergroupAdministrator) || (securityType == SecurityTypeEnum.SolutionAdministration);
			}
		}

		/// <summary>
		/// Reads the temporary login assistant cookie that the login assistant's URL rewrite set.
		/// </summary>
		public static bool GetLoginAssistantCookie(HttpContext context, out string username, out Guid usergroupID)
		{
			return GetLoginAssistantCookie(context, out username, out usergroupID, DefaultLoginAssistantCookieName);
		}

		/// <returns>true if the cookie is there and could be read.</returns>
		public static bool GetLoginAssistantCookie(HttpContext context, out string username, out Guid usergroupID, string cookieName)
		{
			username = string.Empty;
			usergroupID = Guid.Empty;

			HttpCookie loginAssistantCookie = context.Request.Cookies[cookieName];
			if (loginAssistantCookie != null)
			{
				string privateKey = loginAssistantCookie.Values["s"];
				if (!string.IsNullOrEmpty(privateKey))
				{
					try
					{
						privateKey = Conversion.ConvertHexToString(privateKey);
						username = Cryptography.SymmetricDecryptStringSF(loginAssistantCookie.Values["l"], privateKey);
						usergroupID = new Guid(Cryptography.SymmetricDecryptStringSF(loginAssistantCookie.Values["u"], privateKey));
						return true;
					}
					catch (Exception)
					{
						username = string.Empty;
						usergroupID = Guid.Empty;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Remembers the user name and usergroup in a cookie of their own, encrypted with a key of its
		/// own, until the given time (DateTime.MinValue: the browser session).
		/// </summary>
		public static void SetLoginAssistantCookie(HttpContext context, string username, Guid usergroupID, DateTime expiration, string cookieName)
		{
			HttpCookie loginAssistantCookie = new HttpCookie(cookieName);
			string privateKey = Cryptography.GenerateSalt(16);
			loginAssistantCookie.Values["s"] = Conversion.ConvertStringToHexString(privateKey);
			loginAssistantCookie.Values["l"] = Cryptography.SymmetricEncryptStringSF(username, privateKey);
			loginAssistantCookie.Values["u"] = Cryptography.SymmetricEncryptStringSF(usergroupID.ToString(), privateKey);
			if (expiration != DateTime.MinValue)
				loginAssistantCookie.Expires = expiration;
			context.Response.Cookies.Add(loginAssistantCookie);
		}

		/// <summary>
		/// Reads a login assistant cookie of the current request (the Exchange edition's older login page, SecureLogin).
		/// </summary>
		public static bool GetLoginAssistantCookie(out string username, out Guid usergroupID, string cookieName)
		{
			return GetLoginAssistantCookie(HttpContext.Current, out username, out usergroupID, cookieName);
		}

		/// <summary>
		/// Sets a login assistant cookie on the current response (the Exchange edition's older login page, SecureLogin).
		/// </summary>
		public static void SetLoginAssistantCookie(string username, Guid usergroupID, string cookieName, DateTime expiration)
		{
			SetLoginAssistantCookie(HttpContext.Current, username, usergroupID, expiration, cookieName);
		}

		/// <summary>
		/// Signs the user in on the current request, as the login web method does (the Exchange edition's older login page, SecureLogin).
		/// </summary>
		public static void WriteAuthenticationTicketCookie(Guid uniqueID, SecurityTypeEnum securityType, Guid usergroupID, int languageID, string username)
		{
			PellaLor.Enterprise.Administration.Pages.Login.EnterpriseLoginWebMethodHandler.PerformLogin(GetClientDataManager(HttpContext.Current), uniqueID, securityType, usergroupID, languageID, username);
		}

		/// <summary>
		/// Clears the product's own login assistant cookie (the remembered login of the product's pages).
		/// </summary>
		public static void ClearLoginAssistantCookie()
		{
			ClearLoginAssistantCookie(WhitelabelConfiguration.ProductShortName);
		}

		public static void ClearLoginAssistantCookie(string cookieName)
		{
			HttpContext context = HttpContext.Current;
			if (context.Request.Cookies[cookieName] != null)
			{
				HttpCookie expiredCookie = new HttpCookie(cookieName);
				expiredCookie.Expires = DateTime.Now.AddMonths(-1);
				context.Response.Cookies.Add(expiredCookie);
			}
		}

		/// <summary>
		/// Whether the console serves a hosted solution, whose mailboxes count only in a usergroup (the enterprise administration's mailbox
		/// grids read it): the current engine has no hosted mode, so never, as the SMTP edition's site answers.
		/// </summary>
		public static bool IsHostedSolution { get { return false; } }

		/// <summary>
		/// The key of the logged-in user's session under which the Exchange edition's WebForms mailboxes page caches its search: the
		/// user's unique ID, a new one (found by no later request) without a login, as the SMTP edition's site does.
		/// </summary>
		public static Guid GetAuthenticationSessionID()
		{
			Guid sessionID = GetUserUniqueID();
			return (sessionID != Guid.Empty) ? sessionID : Guid.NewGuid();
		}
	}
}
