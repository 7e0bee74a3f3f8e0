using System;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls
{
	/// <summary>
	/// The sign-in of the site's users, as the installation names its login type (InstallationDetails' LoginType).
	/// </summary>
	public static class AuthenticationHandler
	{
		/// <summary>
		/// The login types of an installation (the service's SMTPLoginTypeEnum).
		/// </summary>
		public enum AuthenticationTypeEnum : byte
		{
			/// <summary>
			/// A user of the hand-kept directory signs in with the name of their user group and their user name: the login
			/// page asks the user group where there is more than one.
			/// </summary>
			GlobalUser = SMTPLoginTypeEnum.UsergroupAndUsername
		}
	}
}
