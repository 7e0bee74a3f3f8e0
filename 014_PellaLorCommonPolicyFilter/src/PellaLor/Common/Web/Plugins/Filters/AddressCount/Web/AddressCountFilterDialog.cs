/*
 * Web configuration dialog shared by the Internal and Outbound address count filters. The base is
 * built with "addresscount" for both constructor arguments. ModuleGuids lists both filters' GUIDs
 * and the title is the module full name. PostProcessContentTemplate fills the dialog template's
 * ten format items with texts from CommonPhrases and AddressCountFilterTextResource. These include
 * the two heading-stripped texts that AddressCountFilterTextResource builds only for this purpose.
 */
using System;
using PellaLor.Common.Policy.Filter.AddressCount;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;

namespace PellaLor.Common.Web.Plugins.Filters.AddressCount.Web
{
    public sealed class AddressCountFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        /// <summary>
        /// Text IDs into CommonPhrases for the first two template arguments.
        /// </summary>
        private const int TextIDHeaderFilterThreshold = 37;
        private const int TextIDAbout = 31;

        //-------------------------------------------------------------------------
        public AddressCountFilterDialog()
            : base("addresscount", "addresscount")
        {
        }

        //-------------------------------------------------------------------------
        public override System.Guid[] ModuleGuids
        {
            // Builds a new two-element array on every read.
            get { return new[] { PellaLor.Common.Policy.Filter.AddressCount.Internal.AddressCountFilter.MODULE_GUID, PellaLor.Common.Policy.Filter.AddressCount.Outbound.AddressCountFilter.MODULE_GUID }; }
        }

        //-------------------------------------------------------------------------
        protected override string InitializeTitleTemplate(int languageID)
        {
            return AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDModuleFullName);
        }

        //-------------------------------------------------------------------------
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Argument order fixes the template's format items {0} through {9}; for example {4}
            // and {5} are the max-count label formatted with TO and CC. The threshold label and
            // module name go in separately as {2} and {8}, beside the heading-stripped description
            // and about texts.
            return string.Format(dialogTemplate,
                CommonPhrases.GetText(languageID, TextIDHeaderFilterThreshold),
                CommonPhrases.GetText(languageID, TextIDAbout),
                AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDFilterThreshold),
                AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDFilterThresholdDescription),
                string.Format(AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDMaxNumberOfAddresses), "TO"),
                string.Format(AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDMaxNumberOfAddresses), "CC"),
                AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDExpandAndIncludeDistributionGroups),
                AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDAboutExpandAndIncludeDistributionGroups),
                AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDModuleFullName),
                AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDAboutDescriptionModern)
                );
        }
    }
}
