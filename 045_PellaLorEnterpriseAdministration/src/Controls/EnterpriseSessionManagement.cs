using System;
using System.Web;
using System.Web.Caching;
using PellaLor.Common.Web.Controls.ClientCookieData;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// The sessions of the administration console. The login starts one; it stays valid for
	/// <see cref="SESSION_TIMEOUT_MINUTES"/> after it was last renewed (a page, the session keep-alive),
	/// and the logout ends it. The server keeps each session by the ID the browser holds in its
	/// session cookie data ("sid"), so an ended or expired session cannot be taken up again.
	/// </summary>
	public static class EnterpriseSessionManagement
	{
		/// <summary>
		/// The timeout of a session, as the pages tell their scripts (sessionTimeout) and the
		/// authentication ticket is issued for.
		/// </summary>
		public const int SESSION_TIMEOUT_MINUTES = 10;

		private const string CLIENT_DATA_KEY_SESSIONID = "sid";
		private const string CACHE_KEY_PREFIX = "ENTERPRISESESSION$";

		public static bool IsValidSession(HttpContext context)
		{
			Guid sessionID;
			return EnterpriseSecurityManager.GetClientDataManager(context).TryGetGuid(CLIENT_DATA_KEY_SESSIONID, out sessionID) &&
				(context.Cache[CACHE_KEY_PREFIX + sessionID.ToString("N")] != null);
		}

		/// <summary>
		/// Starts a session when the browser holds none, and lets it expire
		/// <see cref="SESSION_TIMEOUT_MINUTES"/> from now.
		/// </summary>
		public static void RenewSessionTimeout(HttpContext context)
		{
			ClientCookieDataManager dataManager = EnterpriseSecurityManager.GetClientDataManager(context);
			Guid sessionID;
			if (!dataManager.TryGetGuid(CLIENT_DATA_KEY_SESSIONID, out sessionID) || (sessionID == Guid.Empty))
			{
				sessionID = Guid.NewGuid();
				dataManager.WriteGuid(CLIENT_DATA_KEY_SESSIONID, sessionID, false);
			}

			context.Cache.Insert(CACHE_KEY_PREFIX + sessionID.ToString("N"), DateTime.UtcNow, null,
				DateTime.UtcNow.AddMinutes(SESSION_TIMEOUT_MINUTES), Cache.NoSlidingExpiration);
		}

		public static void RemoveSession(HttpContext context)
		{
			ClientCookieDataManager dataManager = EnterpriseSecurityManager.GetClientDataManager(context);
			Guid sessionID;
			if (dataManager.TryGetGuid(CLIENT_DATA_KEY_SESSIONID, out sessionID))
			{
				context.Cache.Remove(CACHE_KEY_PREFIX + sessionID.ToString("N"));
				dataManager.RemoveValue(CLIENT_DATA_KEY_SESSIONID);
			}
		}
	}
}
