/*
 * Default English messages for web service security configuration errors. Each message is looked
 * up by language through TextResource under one section name.
 */
#region Using directives

using PellaLor.Common.Resources.Text;

#endregion

namespace PellaLor.Common.Web.Controls.Resources.Text
{
	internal static class WebServiceSecurityConfigurationFacadeTextResource
	{
		#region Constants and Readonly fields

		internal const string TEXT_SECTION = "CommonWebServiceSecurityConfigurationFacade";

		/// <summary>
		/// Each TextID constant is the index of its default text in TEXT, so the two must stay
		/// aligned.
		/// </summary>
		internal const int TextIDNoSecuredAccessTypeSpecified = 0;
		internal const int TextIDNoSecuredAccessTypeFound = 1;
		internal const int TextIDInvalidIPAddress = 2;
		internal const int TextIDWebServiceSettingsInconsistence = 3;
		internal const int TextIDSecureAccessTypeNone = 4;
		internal const int TextIDIPAddressNone = 5;
		internal const int TextIDConfigSectionNotFound = 6;

		internal static readonly string[] TEXT = 
		{
			"No Secured Access Type specified",
			"No Secured Access Type found",
			"Invalid IP address",
			"Web service settings inconsistence",
			"Secure Access Type can not be None when Secure Access is enabled",
			"IP addresses have to be specified when IP Access restriction is enabled",
			"Web service security configuration section not found in the configuration file"
		};

		#endregion

		#region Methods (Functions)

		internal static string GetText(int languageID, int textID)
		{
			// TEXT[textID] is evaluated first as the fallback, so an id outside 0 to 6 throws
			// IndexOutOfRangeException before any lookup.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		#endregion
	}
}
