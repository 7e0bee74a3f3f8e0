/*
 * Administrator-only variant that signs into the solution administrator page through its URL. The
 * e parameter carries the current UTC file time and the application name, encrypted with a fresh
 * salt from GenerateSalt(8). The s parameter carries that salt as hex, optionally followed by p
 * with the hex-encoded arguments.
 */
using System;
using System.Windows.Forms;
using PellaLor.Common;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Security;
using PellaLor.Common.Security.Windows;
using PellaLor.Enterprise.Windows.Applications.OpenAdministrationModule;

namespace PellaLor.Enterprise.Windows.Applications.SolutionAdministratorLogin
{
	public abstract class SolutionAdministratorLoginApplication : OpenAdministrationModuleBaseApplication
	{
		public const string APPLICATION_NAME = "SolutionAdministratorLogin";

		#region ctor
		protected SolutionAdministratorLoginApplication()
		{
		}
		#endregion

		#region Overrides
		protected override string GetAdministrationUrl(string location, int port, string[] args)
		{
			// Generate a salt
			string salt = Cryptography.GenerateSalt(8);

			// Encrypt data with the salt
			string loginData, passData = string.Empty;
			loginData = DateTime.UtcNow.ToFileTimeUtc() + ":" + ApplicationName;
			loginData = Cryptography.SymmetricEncryptStringSF(loginData, salt);

			// OPTIONAL PARAM >>
			// Append additional parameters to the initial call
			foreach (string param in args)
			{
				// Arguments are joined with '&': {"a=1", "b=2"} gives "a=1&b=2", which is then
				// hex-encoded as the p value. With no arguments there is no p at all.
				if (passData.Length != 0)
				{
					passData += "&";
				}
				passData += param;
			}

			if (passData.Length != 0)
				passData = "&p=" + Common.Conversion.ConvertStringToHexString(passData);
			// << OPTIONAL PARAM

			// Make complete url
			return String.Format("http://{0}:{1}/SolutionAdministrator/?e={2}&s={3}", location, port, loginData, Common.Conversion.ConvertStringToHexString(salt) + passData);
		}

		protected override bool CheckUserRights()
		{
			// A refusal shows this message and makes Execute return -1 before anything else runs.
			if (!UserSecurity.IsAdministrator())
			{
				MessageBox.Show(
					"Access denied - must be an administrator to access this function",
					"Access denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}
		#endregion

		#region Set executing application
		public override string ApplicationName
		{
			get { return APPLICATION_NAME; }
		}
		#endregion
	}
}
