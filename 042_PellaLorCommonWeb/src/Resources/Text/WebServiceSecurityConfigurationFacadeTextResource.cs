/*
 * Supplies the localizable error texts used by the web service security configuration checks, all
 * under one text section. GetText hands TextResource the section, the ID and the English string
 * found at that index of TEXT. Each ID constant must therefore equal its string's position in the
 * array.
 */
using System;

using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Resources.Text
{
	internal static class WebServiceSecurityConfigurationFacadeTextResource
	{
		internal const string TEXT_SECTION = "CommonWebServiceSecurityConfigurationFacade";

		internal const int TextIDNoSecuredAccessTypeSpecified = 0;
		internal const int TextIDNoSecuredAccessTypeFound = 1;
		internal const int TextIDInvalidIPAddress = 2;
		internal const int TextIDWebServiceSettingsInconsistence = 3;
		internal const int TextIDSecureAccessTypeNone = 4;
		internal const int TextIDIPAddressNone = 5;
		internal const int TextIDConfigSectionNotFound = 6;

		/// <summary>
		/// The position comments match the constants from 0 to 6; a new text has to be appended at
		/// the index of its new constant.
		/// </summary>
		internal static readonly string[] TEXT =
		{
			/* 0 */"No Secured Access Type specified",
			/* 1 */"No Secured Access Type found",
			/* 2 */"Invalid IP address",
			/* 3 */"Web service settings inconsistence",
			/* 4 */"Secure Access Type can not be None when Secure Access is enabled",
			/* 5 */"IP addresses have to be specified when IP Access restriction is enabled",
			/* 6 */"Web service security configuration section not found in the configuration file",
		};

		internal static string GetText(int languageID, int textID)
		{
			// An ID outside 0 to 6 throws IndexOutOfRangeException at the TEXT lookup before
			// TextResource is called.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
	}
}
