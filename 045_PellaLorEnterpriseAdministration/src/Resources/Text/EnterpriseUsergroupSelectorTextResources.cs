/*
 * Gives the usergroup selector its labels and tooltip. Each id fetches a translation or the TEXT
 * fallback from TextResource, and the tooltip is then formatted with the product name and HTML
 * markup.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    internal sealed class EnterpriseUsergroupSelectorTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseUsergroupSelector";
#endregion TEXT_SECTION

#region TEXT Ids
/* TextIDDefaultUsergroup */
		internal const int TextIDDefaultUsergroup = 0;

/* TextIDAllUsergroups */
		internal const int TextIDAllUsergroups = 1;

/* TextIDSelectUsergroup */
		internal const int TextIDSelectUsergroup = 2;

/* TextIDToolTipDescription */
		internal const int TextIDToolTipDescription = 3;

#endregion TEXT Ids

        internal static string GetText(int languageID, int textID)
        {
            // TEXT is indexed first for the fallback, so only ids 0 to 3 are valid and any other
            // id throws IndexOutOfRangeException.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			
            switch (textID)
            {
				/* TextIDToolTipDescription */
				case TextIDToolTipDescription:
						// The fourteen arguments follow the fallback's token order. {0}, {6} and
						// {8} are the product name; {1}, {4}, {9} and {11} open italics; {2}, {5},
						// {10} and {12} close them; and {3}, {7} and {13} are paragraph breaks. A
						// translation that reorders the tokens must renumber its own placeholders,
						// while these arguments stay as they are.
						text = string.Format(text,
							WhitelabelConfiguration.ProductName,
							"<i>",
							"</i>",
							"<br/><br/>",
							"<i>",
							"</i>",
							WhitelabelConfiguration.ProductName,
							"<br/><br/>",
							WhitelabelConfiguration.ProductName,
							"<i>",
							"</i>",
							"<i>",
							"</i>",
							"<br/><br/>"
							
				);
						break;

            }
            return text;
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* TextIDDefaultUsergroup */
		"Default usergroup",

	/* TextIDAllUsergroups */
		"All usergroups",

	/* TextIDSelectUsergroup */
		"Select usergroup",

	/* TextIDToolTipDescription */
		"|SOLUTION NAME| uses a concept named |ITALIC|Usergroups|/ITALIC| to separate different groups of users from each other.|BR|A |ITALIC|Usergroup|/ITALIC| is a individual collection of users, policies, statistics and other types of settings - and can be used to split |SOLUTION NAME| up into separate sub-solutions totally separate from each other.|BR||SOLUTION NAME| handles all the security automatically, thus a member of one |ITALIC|Usergroup|/ITALIC| will be unable to access data from another |ITALIC|Usergroup|/ITALIC|.|BR|This concept can for example be used by organisations to separate different organisational units or by Internet Service Providers (ISP) in a hosted environment."
        };


    }
}
