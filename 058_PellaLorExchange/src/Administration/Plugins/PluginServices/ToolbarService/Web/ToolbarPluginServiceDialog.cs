/*
 * Supplies the localized texts for the toolbar configuration dialog under the module GUID that the
 * toolbar web method handler and the Outlook toolbar HTTP handler also use. Three keyed strings
 * serve the logo upload, and the title is the module full name. The content template receives
 * thirty positional values, among them two runs of integers, each integer followed by a label.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Plugins.PluginServices;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ToolbarService.Web
{
    /// <summary>
    /// Registered under the name "toolbar" through the base constructor, and each override takes
    /// only a language ID, so the produced text depends on nothing but the language.
    /// </summary>
    public sealed class ToolbarPluginServiceDialog<TREQUESTCONTEXT> : PluginServiceConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : EnterpriseDialogContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarPluginServiceDialog{TREQUESTCONTEXT}"/> class.
        /// </summary>
        public ToolbarPluginServiceDialog()
            : base("toolbar")
        {
        }

        /// <summary>
        /// Gets the module guids.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            // A fresh array is built on each read, as in the rescan dialog, so the shared constant
            // cannot be altered through the returned array.
            get { return new[] { ToolbarServiceConstants.MODULE_GUID }; }
        }

        /// <summary>
        /// Initializes the language specific content of the dialog.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            // The collection initializer calls Add once per pair, so a repeated key would have its
            // values merged instead of being rejected.
            return new NameValueCollection 
            {            
                { "Logo", ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDLogo) },
                { "UploadLogoDescription", ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDUploadDescription) },
                { "UploadErrorMessage", ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDFailedToUploadFile) }                
            }; 
        }

        /// <summary>
        /// Initializes the title template of the configurational dialog.
        /// </summary>
        protected override string InitializeTitleTemplate(int languageID)
        {
            // The title and placeholder {2} of the content template share this module full name
            // text.
            return ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Post-processes the plugin specific portion of the configuration dialog content.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Arguments map to placeholders {0} to {29}. {9} is a label, and {10} to {15}
            // alternate the integers 1, 2, 3 with the label that follows each. {16} is another
            // label, {17} to {28} alternate the integers 1 to 6 with their labels, and {29} is the
            // help text. Because each integer sits directly before its label, adding or removing
            // one argument shifts every later index, so the template must change with this list. A
            // template index above 29 makes string.Format throw FormatException.
            return string.Format(
                dialogTemplate,
                CommonPhrases.GetText(languageID, 37),
                CommonPhrases.GetText(languageID, 31),
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDModuleFullName),
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDConfigurationDescription),
                CommonPhrases.GetText(languageID, 173),
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDLogo),
                CommonPhrases.GetText(languageID, 190),
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDLogoUrl),
                CommonPhrases.GetText(languageID, 194),


                // Button color.
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDUsersCanUpdateToolbarThemselves),
                1,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDAskUserFirst),
                2,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDUpdateAutomatically),
                3,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDNeverUpdate),

                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDUsersCanSynchronizeToolbarThemselves),

                // Enabled buttons.
                1,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDNeverSynchronize),
                2,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDEvery10Minutes),
                3,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDEvery20Minutes),
                4,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDEvery30Minutes),
                5,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDEveryHour),
                6,
                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDEvery2Hours),

                ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDHelpDescription)
                );
        }
    }
}
