/*
 * Exposes a SOAP web service whose single web method returns a newly generated authorization pair.
 * GetAuthorizationStrings builds a token from the current time and reads the secure word from the
 * cached web-service security settings. It passes both to TokenGenerator and returns that call's
 * result together with its out value as a two-element array.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using PellaLor.Common;

using PellaLor.Common.Web.Controls.WebServices;

using PellaLor.Common.Web.Controls.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[WebService(Namespace="PellaLor.SMTP.Administration")]
	public sealed class TokenProvider : System.Web.Services.WebService, IWebService
	{
		#region Constants

		/// <summary>
		/// Name of this web service
		/// </summary>
        private const string WEB_SERVICE_NAME = "TokenProvider";

		#endregion Constants

		#region Accessors

		/// <summary>
		/// Fixed name reported through IWebService.
		/// </summary>
		public string Name { get { return WEB_SERVICE_NAME; } }

		public string Description
		{
            get { return WebServiceTextSection.GetText(2057, 6); }
		}

		#endregion Accessors

		#region Web methods

		/// <summary>
		/// Gets the generated authorization string together with the authorization value
		/// produced for a fresh token and the configured secure word.
		/// </summary>
		/// <returns>Array of strings</returns>
		[WebMethod, WebServiceMethodAttribute(5)]
		public string[] GetAuthorizationStrings()
		{
			string[] result = new string[2];
			string authorizationString;
			string token = GetTokenInternal();
			string seedWord = CacheManager.GetWebServiceSecuritySettingsList(true).SecureWord;

			// Element 0 holds the return value of GenerateAuthorizationString and element 1 the
			// string written through its out parameter; callers depend on this order.
			result[0] = TokenGenerator.GenerateAuthorizationString(token, seedWord, out authorizationString);
			result[1] = authorizationString;

			return result;
		}

		/// <summary>
		/// Internal method for generating a token
		/// </summary>
		/// <returns>Token</returns>
		private static string GetTokenInternal()
		{
			// DateTime.Now is the server's local time, so separate calls can yield different
			// tokens.
			return TokenGenerator.GenerateToken(DateTime.Now);
		}

		#endregion Web methods
	}
}
