/*
 * Gives the user-level admin page for the general filter its localized description, full name and
 * no-user-configuration text, reading the shared GeneralFilter TEXT table at indexes 10, 11 and 12
 * in the page's language.
 */
using System.Collections.Specialized;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.Filters
{
	public class GeneralFilterUserAdmin : SPAMfilterUserAdmin
	{
		internal const string TEXT_SECTION = "GeneralFilter";
		internal static readonly string[] TEXT = GeneralFilter.TEXT;

		public GeneralFilterUserAdmin(StringDictionary userSettings) :
			base(userSettings)
		{
		}

		public override string ModuleDescription
		{
			get
			{
				return TextResourceBase.GetText(LanguageID, 
					TEXT_SECTION, 10, TEXT[10]);
			}
		}

		public override string ModuleFullName
		{
			get
			{
				return TextResourceBase.GetText(LanguageID,
					TEXT_SECTION, 11, TEXT[11]);
			}
		}

		protected override string NoUserConfigurationAvailableText
		{
			get
			{
				return TextResourceBase.GetText(LanguageID,
					TEXT_SECTION, 12, TEXT[12]);
			}
		}
	}
}
