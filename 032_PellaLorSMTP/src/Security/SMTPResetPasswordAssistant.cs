/*
 * Builds and parses the "c" query value of a password-reset link, and manages a cookie that marks
 * a rewritten reset request. GetResetPasswordUrl writes a version, the language ID and ciphertext
 * that holds the user ID plus a checksum of user name and password, followed by the hex-encoded
 * salt. SplitCheckString reads that layout back from the current request. The nested rewrite
 * config sets the cookie and redirects valid links to SecureLogin.aspx, and RewriteUrlCookieSet
 * later expires the cookie.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Net.Mail;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Security
{
	public static class SMTPResetPasswordAssistant
	{
		private const string COOKIE_NAME = "SMGResetPwd";
		private const int VERSION = 1;

		public static string GetResetPasswordUrl(IDatabaseDirectoryUser user)
		{
			IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(user.UsergroupID);
			string salt = Cryptography.GenerateSalt(8);
			// The version takes two hex digits and the language four, so 255 becomes "00FF";
			// SplitCheckString expects the ciphertext to be exactly the 160 characters that
			// follow.
			string extraParams = string.Format("{0:X2}{1:X4}{2}", VERSION, user.LanguageID,
					Cryptography.SymmetricEncryptStringSF(Conversion.ConvertToHexString(user.UniqueID.ToByteArray()) +
					Checksum.GenerateChecksum(user.Username + user.Password), salt) + Conversion.ConvertStringToHexString(salt)
				);

			return usergroup.AdministrationModuleAddress + ":" + usergroup.AdministrationModulePort + "/ResetPassword.aspx?c=" + extraParams;
		}

		public static bool SplitCheckString(out int languageID, out Guid uniqueUserID, out string compareStr)
		{
			bool res = false;
			// On failure the outputs keep these defaults and the method returns false.
			languageID = 2057;
			uniqueUserID = Guid.Empty;
			compareStr = string.Empty;

			string checkString = HttpContext.Current.Request.QueryString["c"];
			// 166 is the 6 header characters plus the 160 ciphertext characters; everything after
			// them is the salt.
			if (!string.IsNullOrEmpty(checkString) && checkString.Length >= 166)
			{
				int version = Conversion.ConvertHexToInt32(checkString.Substring(0, 2));
				if (version == 1)
				{
					languageID = Conversion.ConvertHexToInt32(checkString.Substring(2, 4));
					string salt = Conversion.ConvertHexToString(checkString.Substring(166));
					string encryptedString = Cryptography.SymmetricDecryptStringSF(checkString.Substring(6, 160), salt);
					// The plaintext starts with 32 hex characters for the 16-byte GUID, and the
					// next 32 are returned for comparison with the checksum.
					if (encryptedString != null && encryptedString.Length >= 64)
					{
						uniqueUserID = new Guid(Conversion.ConvertHexToBytes(encryptedString.Substring(0, 32)));
						compareStr = encryptedString.Substring(32, 32);
						res = true;
					}
				}
			}
			return res;
		}

		public static bool RewriteUrlCookieSet()
		{
			HttpCookie cookie = HttpContext.Current.Request.Cookies[COOKIE_NAME];
			if (cookie != null)
			{
				// the cookie exists therefore we can expire it
				cookie.Expires = DateTime.Now.AddMonths(-1);
				// Sending the cookie back with a past expiry makes the browser drop it.
				HttpContext.Current.Response.Cookies.Add(cookie);
				return true;
			}
			return false;
		}

		#region SMTPResetPasswordUrlRewrite

		public sealed class SMTPResetPasswordUrlRewrite : IUrlRewriteConfig
		{
			private static readonly string[] URL_REWRITE_LIST = new string[] {@"ResetPassword.aspx\?c=(.*)"};

			public string[] UrlRewriteList
			{
				get { return URL_REWRITE_LIST; }
			}

			public string RewriteUrl(int rewriteIndex, params string[] parameters)
			{
				if (rewriteIndex == 0 && parameters.Length == 1)
				{
					// The cookie is set before the link is validated, so invalid links set it too;
					// they get an empty string back.
					HttpCookie cookie = new HttpCookie(COOKIE_NAME);
					cookie.Values["s"] = "1";
					HttpContext.Current.Response.Cookies.Add(cookie);

					int languageID;
					Guid uniqueUserID;
					string compareStr;
					if (SplitCheckString(out languageID, out uniqueUserID, out compareStr))
					{
						return "SecureLogin.aspx?type=2" +
							"&langID=" + languageID + "&c=" + parameters[0];
					}
				}
				return string.Empty;
			}
		}

		#endregion
	}
}
