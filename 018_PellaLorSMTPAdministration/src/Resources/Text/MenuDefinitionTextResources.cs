using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// Provides access to texts in the menu definition text section.
	/// </summary>
	public sealed class MenuDefinitionTextResources : ISMTPTextSection, 
		IMenuDefinitionTextSection
	{
		#region Internal constants

		/// <summary>
		/// Unique name of the text section.
		/// </summary>
		internal const string TEXT_SECTION = "SMTPAdministrationMenuDefinition";

		#endregion

		#region Private variables

		/// <summary>
		/// Contains the default texts.
		/// </summary>
		internal static readonly string[] TEXT = 
		{
			"General",																	// 0
			"Configuration",
			"Statistics",
			"Administration",
			"Help",
			"Front page",
            "Quarantine",
            "Latest news",                                                              // 7
			"Mailboxes",
			"Domains",
			"Policies",
			"Plugins",
			"Usergroups",
			"Last 24 hours",
			"Last week",
			"Last month",
			"Mailboxes",
			"Statistics e-mail",                                                        // 17
			"Routing",
			"Update",
			"Logging",
			"Advanced",
			"Product keys",
			"Contact PellaLor",
			"About",
            "Usergroup details"
		};

		#endregion

		#region Public properties

		/// <summary>
		/// Gets a unique name of the text section.
		/// </summary>
		public string TextSection
		{
			// This always returns the same constant, so the section name is identical for every
			// instance of the class.
			get
			{
				return TEXT_SECTION;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Gets the specified text.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <param name="textID">Text ID.</param>
		/// <returns>The requested text.</returns>
		public string GetText(int languageID, int textID)
		{
			// Text IDs are positions in TEXT, so entries may only be appended; inserting or
			// reordering shifts every later ID. "Mailboxes" appears at both 8 and 16, and these
			// are separate IDs. An ID outside the array throws IndexOutOfRangeException before any
			// lookup happens.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		#endregion
	}
}
