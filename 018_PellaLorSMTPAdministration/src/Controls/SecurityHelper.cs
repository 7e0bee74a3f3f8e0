using System;

namespace PellaLor.SMTP.Administration.Controls
{
	/// <summary>
	/// The names the site's sign-in gives its cookies.
	/// </summary>
	public static class SecurityHelper
	{
		/// <summary>
		/// What follows the solution's name in the name of the temporary login assistant cookie
		/// (SMTPLoginAssistantUrlRewrite.TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME, "SFSMTPTMP").
		/// </summary>
		public const string TEMP_COOKIE_NAMEPOSTFIX = "TMP";
	}
}
