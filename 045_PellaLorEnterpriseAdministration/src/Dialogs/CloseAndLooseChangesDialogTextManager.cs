using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Administration.Dialogs
{
    /// <summary>
    /// Adds the texts of the question a dialog asks before it closes with unsaved changes (close it and lose them,
    /// or stay) under "closeandloosechanges_" keys.
    /// </summary>
    public static class CloseAndLooseChangesDialogTextManager
    {
        private const string TEXT_SECTION = "EnterpriseCloseAndLooseChangesDialog";

        private const int TextIDTitle = 0;
        private const int TextIDMessage = 1;

        private static readonly string[] TEXT =
        {
            "Unsaved changes",
            "The changes you have made will be lost. Do you want to close the dialog?"
        };

        /// <summary>
        /// Adds the custom i18.
        /// </summary>
        /// <param name="i18">The i18.</param>
        /// <param name="languageID">The language ID.</param>
        public static void AddCustomI18(NameValueCollection i18, int languageID)
        {
            i18["closeandloosechanges_title"] = TextResource.GetText(languageID, TEXT_SECTION, TextIDTitle, TEXT[TextIDTitle]);
            i18["closeandloosechanges_message"] = TextResource.GetText(languageID, TEXT_SECTION, TextIDMessage, TEXT[TextIDMessage]);
            i18["closeandloosechanges_yes"] = CommonPhrases.GetText(languageID, 6);
            i18["closeandloosechanges_no"] = CommonPhrases.GetText(languageID, 7);
        }
    }
}
