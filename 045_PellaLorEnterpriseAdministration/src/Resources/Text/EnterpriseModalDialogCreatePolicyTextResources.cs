namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Default English texts for the create-policy dialog; the section and its texts are those of
    /// the ModalDialogCreatePolicy control.
    /// </summary>
    internal sealed class EnterpriseModalDialogCreatePolicyTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseModalDialogCreatePolicy";
#endregion TEXT_SECTION

        private EnterpriseModalDialogCreatePolicyTextResources()
        {
        }

        /// <summary>
        /// textID must be a valid index into TEXT, otherwise the array lookup throws.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* 0 - dialog title */
		"Create new policy",

	/* 1 - policy name label */
		"Name of new policy",

	/* 2 - policy name prompt */
		"Please enter the name of the new policy",

	/* 3 */
		"Create with default settings",

	/* 4 */
		"Copy settings from existing policy"
        };
    }
}
