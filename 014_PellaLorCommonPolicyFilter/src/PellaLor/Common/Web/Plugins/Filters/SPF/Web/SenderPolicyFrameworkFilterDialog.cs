/*
 * Builds the web configuration dialog for the SPF filter: the module GUID list binds the dialog to
 * that one filter module, the title is the module's full-name text, and the loaded content
 * template gets its placeholders filled with localized text before it is shown.
 */
using System;
using PellaLor.Common.Policy.Filter.SPF.Inbound;
using PellaLor.Common.Policy.Filter.SPF;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Plugins.Filters.SPF.Web
{
    /// <summary>
    /// Outbound mail filter dialog engine, page generator.
    /// </summary>
    public sealed class SenderPolicyFrameworkFilterDialog<TREQUESTCONTEXT> :
        MailFilterConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        /// <summary>
        /// Deviating.
        /// </summary>
        public SenderPolicyFrameworkFilterDialog()
            : base("senderpolicyframeworkfilter",
            "senderpolicyframeworkfilter")
        {
        }

        /// <summary>
        /// Deviating.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            // A new array is built on each access, so a caller that changes it cannot affect later
            // callers.
            get
            {
                return new Guid[] {
                    SenderPolicyFrameworkFilter.MODULE_GUID
                };
            }
        }

        /// <summary>
        /// Deviating.
        /// </summary>
        /// <param name="languageID">Language ID to extract the title as.</param>
        /// <returns>The title string.</returns>
        protected override string InitializeTitleTemplate(int languageID)
        {
            // This is the same text that fills placeholder {1} of the content template.
            return SenderPolicyFrameworkFilterTextResource.GetText(languageID,
                SenderPolicyFrameworkFilterTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Deviating.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // The template may use only {0} to {2}: a higher index makes string.Format throw
            // FormatException, and any literal brace in the template must be doubled.
            return string.Format(dialogTemplate,                                       // Always {0}
                CommonPhrases.GetText(languageID, 31),
                SenderPolicyFrameworkFilterTextResource.GetText(
                    languageID, SenderPolicyFrameworkFilterTextResource.TextIDModuleFullName),
                SenderPolicyFrameworkFilterTextResource.GetText(languageID, 2));
        }
    }
}
