namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Default English texts for the delete-usergroup dialog. The section and its first texts are
    /// those of the EnterpriseModalDialogDeleteUsergroup control; the dialog page adds the move
    /// target label and its default choice.
    /// </summary>
    internal sealed class EnterpriseModalDialogDeleteUsergroupTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseModalDialogDeleteUsergroup";
#endregion TEXT_SECTION

#region TEXT Ids
        /// <summary>
        /// Text ids of the dialog page; each is an index into TEXT.
        /// </summary>
        internal static class Resources
        {
            internal const int EMDDUTitle = 0;
            internal const int EMDDUDescription = 1;
            internal const int EMDDUMoveMailboxTo = 4;
            internal const int EMDDUMoveMailboxDefault = 5;
        }
#endregion TEXT Ids

        private EnterpriseModalDialogDeleteUsergroupTextResources()
        {
        }

        /// <summary>
        /// textID must be a valid index into TEXT, otherwise the array lookup throws.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            if (textID == Resources.EMDDUDescription)
            {
                // The usergroup name is chosen in the browser, so its slot is handed on as a
                // literal {0} inside bold italic, followed by two line breaks.
                text = string.Format(text, "<b><i>{0}", "</i></b><br/><br/>");
            }

            return text;
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* 0 - EMDDUTitle */
		"Delete usergroup",

	/* 1 - EMDDUDescription */
		"One or more mailboxes are configured to belong to the usergroup |USERGROUPNAME|.|BR|Please select another usergroup the mailboxes should belong to instead.",

	/* 2 */
		"",

	/* 3 */
		"",

	/* 4 - EMDDUMoveMailboxTo */
		"Move the mailboxes to",

	/* 5 - EMDDUMoveMailboxDefault */
		"Default usergroup"
        };
    }
}
