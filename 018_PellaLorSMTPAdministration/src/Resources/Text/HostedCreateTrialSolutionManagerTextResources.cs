/*
 * Supplies localized text for hosted trial solution creation: GetText asks TextResource for a text
 * ID in this section and passes the matching built-in TEXT entry as the default.
 */
using System.Web;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// Resource manager for the hosted trial solution creation
	/// </summary>
	internal sealed class HostedCreateTrialSolutionManagerTextResources : ISMTPTextSection, ITextSection
	{
		private HostedCreateTrialSolutionManagerTextResources()
		{
		}

		#region const
		private const string TEXT_SECTION = "SMTPHostedCreateTrialSolutionManager";
		#endregion

		#region TEXT

		private static readonly string[] TEXT = new string[]
		{
			"Unauthorized access"
		};
		#endregion
      
		#region ITextSectionResource Members

		internal static string GetText(int languageID, int textID)
		{
			// textID must index into TEXT (only 0 here), or the array read throws
			// IndexOutOfRangeException before TextResource is called.
			string result = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			return result;
		}
		#endregion
		/// <summary>
		/// Must equal the position of "Unauthorized access" in TEXT.
		/// </summary>
		internal const int TextIDUnauthorizedAccess = 0;
	}
}
