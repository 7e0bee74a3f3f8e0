using System;
using System.Text.RegularExpressions;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls.ClientCookieData;

namespace PellaLor.Common.Web.Plugins.UrlRewrite
{
	/// <summary>
	/// Rewrites the login assistant's address (<see cref="LoginAssistant.AssistLoginOfUser(Guid)"/>,
	/// "LoginAssistant.aspx?u=&lt;unique user ID&gt;"), which the links of the notification mails carry:
	/// the administration remembers the user for the login and sends the browser to the login page.
	/// </summary>
	/// <typeparam name="TCLIENTDATAMANAGER">The client cookie data manager the administration hands in.</typeparam>
	public abstract class LoginAssistantUrlRewrite<TCLIENTDATAMANAGER>
	{
		/// <summary>
		/// The page the browser is sent to once the user is remembered.
		/// </summary>
		private const string LOGIN_PAGE = "login";

		private static readonly string[] URL_REWRITE_LIST = new string[]
		{
			Regex.Escape(LoginAssistant.LOGIN_ASSISTANT_PAGE + "?" + LoginAssistant.UNIQUE_USER_ID_PARAMETER + "=") + "(.*)"
		};

		protected LoginAssistantUrlRewrite()
		{ }

		public string[] UrlRewriteList
		{
			get { return URL_REWRITE_LIST; }
		}

		/// <summary>
		/// Index 0 with the unique user ID as its one parameter: a value that is no GUID leads to the
		/// login page without remembering anyone. Any other index gives an empty string.
		/// </summary>
		public string RewriteUrl(ClientCookieDataManager clientDataManager, int rewriteIndex, params string[] parameters)
		{
			if ((rewriteIndex != 0) || (parameters.Length != 1))
				return string.Empty;

			Guid uniqueUserID;
			if (!Guid.TryParse(parameters[0], out uniqueUserID))
				return LOGIN_PAGE;

			return AssistLoginOfUser((TCLIENTDATAMANAGER)(object)clientDataManager, uniqueUserID, LOGIN_PAGE);
		}

		/// <summary>
		/// Remembers the user of the given unique ID for the login and returns the address to go on to.
		/// </summary>
		protected abstract string AssistLoginOfUser(TCLIENTDATAMANAGER clientDataManager, Guid uniqueUserID, string redirectUrl);
	}
}
