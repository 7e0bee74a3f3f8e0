using System.Collections.Generic;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.WebServices
{
	/// <summary>
	/// Contains texts for the web service list.
	/// </summary>
	sealed internal class WebServiceListTextResources : ISMTPTextSection
	{
		#region Constants

		/// <summary>
		/// Unique name of the text section.
		/// </summary>
		internal const string TEXT_SECTION = "SMTPWebServiceList";

		/// <summary>
		/// Text ID for page title.
		/// </summary>
		internal const int TextIDPageTitle = 0;

		/// <summary>
		/// Text ID for description.
		/// </summary>
		internal const int TextIDDescription = 1;

		#endregion

		#region Private variables

		/// <summary>
		/// Contains the default texts.
		/// </summary>
		internal static readonly string[] TEXT = 
		{
			"Web service List",
			"List of available web services",
		};

		#endregion

		#region Private constructors

		/// <summary>
		/// A private constructor means this class is never instantiated, so texts are reached only
		/// through the static members.
		/// </summary>
		private WebServiceListTextResources()
		{}

		#endregion

		#region Internal methods

		/// <summary>
		/// Gets the specified text.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <param name="textID">Text ID.</param>
		/// <returns>The requested text.</returns>
		internal static string GetText(int languageID, int textID)
		{
			// The default is read as TEXT[textID] before the lookup runs, so any ID outside 0 to 1
			// throws IndexOutOfRangeException even when a localized text exists.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		#endregion
	}
}
