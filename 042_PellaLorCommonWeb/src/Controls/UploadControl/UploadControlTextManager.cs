/*
 * Serves the HTML content registered under the name "uploadcontrol", putting one localized phrase
 * into its template.
 */
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Controls.UploadControl
{
    public sealed class UploadControlTextManager<TREQUESTCONTEXT> : BaseHtmlControl<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors and Destructors

        public UploadControlTextManager() : base("uploadcontrol")
        {
        }

        #endregion Constructors and Destructors

        #region Methods

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Phrase 205 replaces {0}; UploadResourceDialogBase stores the same phrase under
            // "browse". A single brace in the template that is not doubled makes string.Format
            // throw.
            return string.Format(dialogTemplate, global::PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, 205));
        }

        #endregion Methods
    }
}
