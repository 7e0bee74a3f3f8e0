namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Column captions for the usergroup data grid; the section and its texts are those of the
    /// DataGridUsergroups control.
    /// </summary>
    internal sealed class EnterpriseDataGridUsergroupsTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseDataGridUsergroups";
#endregion TEXT_SECTION

        private EnterpriseDataGridUsergroupsTextResources()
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
	/* 0 - name column */
		"Name",

	/* 1 - system mail address column */
		"System mail address",

	/* 2 - company column */
		"Company"
        };
    }
}
