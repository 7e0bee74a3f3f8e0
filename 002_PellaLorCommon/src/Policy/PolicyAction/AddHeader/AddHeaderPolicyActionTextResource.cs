using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.AddHeader
{
	/// <summary>
	/// An options text resource for the policy plugin about.
	/// </summary>
	internal static class AddHeaderPolicyActionTextResource
	{
		/// <summary>
		/// A string specifying the static text sections name.
		/// </summary>
		private const string TEXT_SECTION = "CommonPolicyActionAddHeader";

		internal const int TextIDModuleFullName = 0;

		internal const int TextIDModuleDescription = 1;

		internal const int TextIDEnterTheNameOfTheHeaderToBeAdded = 2;

		internal const int TextIDEnterTheValueOfTheHeaderToBeAdded = 3;

		internal const int TextIDAHeaderNameMustBeASingleWordAndMayNotBeginWithANumber = 4;

		internal const int TextIDAdministrationDescription = 5;

		internal const int TextIDHeaderName = 6;

		internal const int TextIDHeaderValue = 7;

		internal const int TextIDApplyHeadersAddedByFilters = 8;

		/// <summary>
		/// A string specifying the 'Add Header Policy' task.
		/// </summary>
		internal const int TextIDAddHeaderPolicy = - int.MaxValue - 1;

		/// <summary>
		/// A string specifying the description of the add header policy.
		/// </summary>
		internal const int TextIDAddHeaderDescription = - int.MaxValue;

		/// <summary>
		/// Returns the text resource.
		/// </summary>
		/// <param name="languageID">An integer used to ensure strings are displayed in the proper language.</param>
		/// <param name="textID">The ID of the text message.</param>
		/// <returns>A string containing the text.</returns>
		internal static string GetText(int languageID, int textID)
		{
			// The switch subtracts TextIDAddHeaderPolicy so both negative IDs map to 0 and 1 as
			// case labels; IDs 0 to 8 are shifted too, and since they do not land on 0 or 1 they
			// fall through to the default branch.
			switch (textID - TextIDAddHeaderPolicy)
			{
				case TextIDAddHeaderPolicy - TextIDAddHeaderPolicy:
					{
						// The administration text is formatted with a pipe as the second argument
						// so the heading and the body can be split at the first pipe; this part
						// returns the text before it.
						string s = string.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]), string.Empty, '|', "<br/><br/>");
						int pos = s.IndexOf('|');
						return s.Substring(0, pos);
					}
				case TextIDAddHeaderDescription - TextIDAddHeaderPolicy:
					{
						string s = string.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]), string.Empty, '|', "<br/><br/>");
						// Everything after the first pipe is the description; if the resource
						// holds no pipe, IndexOf gives -1 and this returns the whole string.
						int pos = s.IndexOf('|') + 1;
						return s.Substring(pos);
					}
				default:
					// Indexes the default text table directly, so any ID outside 0 to 8 throws
					// before the localized lookup can supply a text.
					return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			}
		}

		#region Text variables

		/// <summary>
		/// The default language text strings.
		/// </summary>
		private static readonly string[] TEXT = new string[]
		{
			#region TextIDModuleFullName

			// TextIDModuleFullName
			"PellaLor Add Header Policy Action",
			
			#endregion

			#region TextIDModuleDescription

			// TextIDModuleDescription
			"Adds an e-mail header indicating the processing result",

			#endregion

			#region TextIDEnterTheNameOfTheHeaderToBeAdded

			// TextIDEnterTheNameOfTheHeaderToBeAdded
			"Enter the name of the header to be added",

			#endregion

			#region TextIDEnterTheValueOfTheHeaderToBeAdded

			// TextIDEnterTheValueOfTheHeaderToBeAdded
			"Enter the value of the header to be added",

			#endregion

			#region TextIDAHeaderNameMustBeASingleWordAndMayNotBeginWithANumber

			// TextIDAHeaderNameMustBeASingleWordAndMayNotBeginWithANumber
			"A header name must be a single word and may not begin with a number",

			#endregion

			#region TextIDAdministrationDescription

			// TextIDAdministrationDescription
			"|STRONG|Add Header Policy|/STRONG|When an e-mail has been processed by PellaLor, a header can be added to the e-mail to indicate the result of the processing.|BR|The following variable can be used to retrieve the reason at runtime: %reason%",

			#endregion

			#region TextIDHeaderName

			// TextIDHeaderName
			"Header name",

			#endregion

			#region TextIDHeaderValue

			// TextIDHeaderValue
			"Header value",

			#endregion

			#region TextIDApplyHeadersAddedByFilters

			// TextIDApplyHeadersAddedByFilters
			"Apply headers added by filters",

			#endregion
		};

		#endregion
	}
}
