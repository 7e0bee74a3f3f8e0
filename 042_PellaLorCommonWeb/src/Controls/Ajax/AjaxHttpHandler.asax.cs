/*
 * Answers small AJAX calls selected by the "func" query value. ProcessRequest turns caching off,
 * lowercases the name and lets ProcessFunction run the matching helper; a non-null string result
 * becomes the whole response body. The update, performance and availability helpers call the
 * administration client from IPCClientInteractionFactory and turn any exception into "0", so the
 * browser cannot tell a failure from a negative answer. The public-key and secure-textbox calls
 * use EncryptionProvider.Current: one hands out the two public-key parts, the other decrypts
 * values sent under that key and re-encrypts them with MARC4.
 */
using System;
using System.Web;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Security;
using PellaLor.Common.Security;
using System.Text;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;

namespace PellaLor.Common.Web.Controls.Ajax
{
	public class AjaxHttpHandler : IHttpHandler
	{
		public const string HANDLER_NAME = "Ajax";
		public const string COMMAND_PERFORMANCE = "performance";
		public const string COMMAND_CHECK_FOR_UPDATE = "checkforupdate";
		public const string COMMAND_INSTALL_UPDATE = "installupdate";
		public const string COMMAND_WEBSITE_AVAILABILITY_TEST = "webavailabletest";
		public const string COMMAND_PUBLIC_KEY = "publickey";
		public const string COMMAND_GET_SECURETEXTBOX_VALUE = "getsectxtval";

		/// <summary>
		/// For example, BuildHandlerUrl("publickey") gives
		/// "PellaLor.axd?sfh=Ajax&amp;func=publickey". The function name is appended without URL
		/// encoding.
		/// </summary>
		public static string BuildHandlerUrl(string function)
		{
			return "PellaLor.axd?sfh=" + HANDLER_NAME + "&func=" + function;
		}
		/// <summary>
		/// The handler keeps no per-request fields, so one instance can serve every request.
		/// </summary>
		public bool IsReusable { get { return true; } }
		public virtual void ProcessRequest(HttpContext context)
		{
			// Polled answers such as performance readings must never come from a cache.
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			string functionRequest = context.Request.QueryString["func"];
			if (!string.IsNullOrEmpty(functionRequest))
			{
				// Lowercasing lets "PublicKey" match the lowercase constants.
				string functionResult = ProcessFunction(functionRequest.ToLowerInvariant(), context);
				// An unmatched function name leaves the result null, so the response body stays
				// empty.
				if (functionResult != null)
					context.Response.Write(functionResult);
			}
		}

		protected virtual string ProcessFunction(string function, HttpContext context)
		{
			string result = null;
			switch (function)
			{
				case COMMAND_PERFORMANCE:
					// A missing "type" becomes 0 through Convert.ToByte. Non-numeric text throws
					// here, outside the helper's catch.
					result = GetPerformanceMonitoReading(Convert.ToByte(context.Request.QueryString["type"]));
					break;
				case COMMAND_CHECK_FOR_UPDATE:
					// A missing "pug" throws, because new Guid rejects null. A missing "langID"
					// becomes 0.
					result = CheckForUpdate(new Guid(context.Request.QueryString["pug"]), Convert.ToInt32(context.Request.QueryString["langID"]));
					break;
				case COMMAND_WEBSITE_AVAILABILITY_TEST:
					result = WebsiteAvailabilityTest();
					break;
				case COMMAND_PUBLIC_KEY:
					result = GetPublicKey();
					break;
				case COMMAND_GET_SECURETEXTBOX_VALUE:
					result = GetSecureTextBoxValue(context.Request.QueryString["data"], context.Request.QueryString["enc"], context);
					break;
			}
			return result;
		}

		/// <summary>
		/// The decrypted encryptedPwd is Base64 text of the MARC4 key bytes. data holds
		/// '_'-separated values, each asymmetrically encrypted. Each value is decrypted, UTF-8
		/// encoded, MARC4-encrypted and Base64 encoded, then followed by '_'. For example, "A_B"
		/// gives "x_y_", with a trailing separator, and "A__B" still yields two values. Empty data
		/// yields "".
		/// </summary>
		public string GetSecureTextBoxValue(string data, string encryptedPwd, HttpContext context)
		{
			byte[] pwd = Convert.FromBase64String(EncryptionProvider.Current.AsymmetricDecryptString(encryptedPwd));

			StringBuilder builder = new StringBuilder(data.Length);
			foreach (string encryptValue in data.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string decryptedValue = EncryptionProvider.Current.AsymmetricDecryptString(encryptValue);
				builder.Append(Convert.ToBase64String(MARC4.Encrypt(Encoding.UTF8.GetBytes(decryptedValue), pwd)));
				builder.Append('_');
			}
			return builder.ToString();
		}

		private static string GetPublicKey()
		{
			string[] publicKey = EncryptionProvider.Current.GetPublicKey();
			// Adding the char '&' to a string concatenates, giving "part0&part1".
			return publicKey[0] + '&' + publicKey[1];
		}

		private static string GetPerformanceMonitoReading(byte type)
		{
			string returnValue = "0";
			try
			{
				// Any failure of the client call, including creating it, answers "0".
				returnValue = Convert.ToString(IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.Current.GetPerformanceValue(type));
			}
			catch
			{
				returnValue = "0";
			}
			return returnValue;
		}

		private static string CheckForUpdate(Guid productUpdateGUID, int languageID)
		{
			string returnValue = "0";
			try
			{
				bool updateAvailable;
				string updateMessage;
				IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.Current.CheckForUpdate(productUpdateGUID, languageID, out updateAvailable, out updateMessage);
				if (updateAvailable)
				{
					// An available update answers "1:" followed by the message. "No update" and
					// failure both answer "0".
					returnValue = "1" + ":" + updateMessage;
				}
			}
			catch
			{
				returnValue = "0";
			}
			return returnValue;
		}

		private static string WebsiteAvailabilityTest()
		{
			try
			{
				// Returns "1" or "0", with "0" also on any exception.
				return IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.Current.AvailabilityTest() ? "1" : "0";
			}
			catch
			{
				return "0";
			}
		}

	}
}
