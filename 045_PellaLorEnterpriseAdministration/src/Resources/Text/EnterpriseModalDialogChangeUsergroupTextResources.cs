namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Default English texts for the change-usergroup dialog; the section and its texts are those
    /// of the ModalDialogChangeUsergroup control, including the description that gets product name
    /// and HTML markup substituted in.
    /// </summary>
    internal sealed class EnterpriseModalDialogChangeUsergroupTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseModalDialogChangeUsergroup";
#endregion TEXT_SECTION

#region TEXT Ids
        private const int TextIDDescription = 2;
#endregion TEXT Ids

        private EnterpriseModalDialogChangeUsergroupTextResources()
        {
        }

        /// <summary>
        /// textID must be a valid index into TEXT, otherwise the array lookup throws.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            if (textID == TextIDDescription)
            {
                // Fourteen arguments in placeholder order: product name, italic pair, break,
                // italic pair, product name, break, product name, two italic pairs, break.
                text = string.Format(text,
                    WhitelabelConfiguration.ProductName,
                    "<i>", "</i>", "<br/><br/>",
                    "<i>", "</i>",
                    WhitelabelConfiguration.ProductName,
                    "<br/><br/>",
                    WhitelabelConfiguration.ProductName,
                    "<i>", "</i>",
                    "<i>", "</i>",
                    "<br/><br/>");
            }

            return text;
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* 0 - dialog title */
		"Change usergroup",

	/* 1 - new usergroup label */
		"New usergroup",

	/* 2 - TextIDDescription */
		"|SOLUTION NAME| uses a concept named |ITALIC|Usergroups|/ITALIC| to separate different groups of users from each other.|BR|A |ITALIC|Usergroup|/ITALIC| is a individual collection of users, policies, statistics and other types of settings - and can be used to split |SOLUTION NAME| up into separate sub-solutions totally separate from each other.|BR||SOLUTION NAME| handles all the security automatically, thus a member of one |ITALIC|Usergroup|/ITALIC| will be unable to access data from another |ITALIC|Usergroup|/ITALIC|.|BR|This concept can for example be used by organisations to separate different organisational units or by Internet Service Providers (ISP) in a hosted environment."
        };
    }
}
