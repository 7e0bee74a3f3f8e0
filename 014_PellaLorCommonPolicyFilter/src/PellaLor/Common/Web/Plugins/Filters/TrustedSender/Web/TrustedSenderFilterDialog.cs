/*
 * Renders the trusted-sender filter's configuration dialog, with both base-constructor names set
 * to "trustedsenderfilter". The dialog title is the module's localized full name, and the content
 * template is filled with localized button, tooltip and explanation texts for the given language
 * ID. ModuleGuids ties the dialog to the outbound trusted-sender filter only.
 */
using System;
using PellaLor.Common.Platform;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.Filter.TrustedSender.Outbound;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Dialogs;

namespace PellaLor.Common.Web.Plugins.Filters.TrustedSender.Web
{
    /// <summary>
    /// A web dialog to handle rendering of the SenderFilterConfigurationDialog page for the trustedsender filter plugin.
    /// </summary>
    public sealed class TrustedSenderFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT>
      where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors

        /// <summary>
        /// Base constructor which places the JS custom action files in the correct lookup directory
        /// </summary>
        public TrustedSenderFilterDialog() : base("trustedsenderfilter", "trustedsenderfilter") { }

        #endregion

        #region Methods

        /// <summary>
        /// The same title text is also passed into the content template as placeholder {7} by
        /// PostProcessContentTemplate.
        /// </summary>
        protected override string InitializeTitleTemplate(Int32 languageID)
        {
            return SenderFilterTextResource.GetText(languageID,SenderFilterTextResourceItems.MODULE_FULLNAME);
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, Int32 languageID)
        {
            // The arguments fill placeholders {0} to {8} by position, so reordering them changes
            // the page text. Any literal braces in the template must be doubled, and an index
            // above {8} makes string.Format throw a FormatException.
            return string.Format(dialogTemplate,
                CommonPhrases.GetText(languageID, CommonPhrasesItems.REMOVE_TOOLTIP),
                CommonPhrases.GetText(languageID, CommonPhrasesItems.REMOVE),
                SenderFilterTextResource.GetText(languageID, SenderFilterTextResourceItems.EXPLANATION),
                SenderFilterTextResource.GetText(languageID, SenderFilterTextResourceItems.ADD_NEW_ENTRY),
                SenderFilterTextResource.GetText(languageID, SenderFilterTextResourceItems.ADD_NEW_ENTRY_TOOLTIP),
                SenderFilterTextResource.GetText(languageID, SenderFilterTextResourceItems.ADD_NEW_ENTRY_INFORMATION),
                SenderFilterTextResource.GetText(languageID, SenderFilterTextResourceItems.ADD),
                InitializeTitleTemplate(languageID),
                SenderFilterTextResource.GetText(languageID, SenderFilterTextResourceItems.CLEAR_TRUSTLIST)
                );
        }

        public override Guid[] ModuleGuids
        {
            get
            {
                // A new one-element array is built on every read, so callers can't alter a shared
                // instance.
                return new Guid[] {  Common.Policy.Filter.TrustedSender.Outbound.TrustedSenderFilter.MODULE_GUID };
            }
        }

        #endregion
    }
}
