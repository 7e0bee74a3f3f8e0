/*
 * Supplies the localized texts for the rescan configuration dialog: the title, a set of named
 * client strings, and the values placed into the numbered placeholders of the dialog template. The
 * dialog binds to a single module through the GUID it returns, which is the same literal that the
 * rescan web method handler passes to its base.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.TimeSelection;
using PellaLor.Common.Web.Plugins.PluginServices;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Exchange.Plugin.v1.Client.Service.RescanService;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.Rescan.Web
{
    /// <summary>
    /// Registered under the name "rescan" through the base constructor, and each override below
    /// takes only a language ID, so its output varies only by language.
    /// </summary>
    public sealed class RescanPluginServiceDialog<TREQUESTCONTEXT> : PluginServiceConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : EnterpriseDialogContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RescanPluginServiceDialog{TREQUESTCONTEXT}"/> class.
        /// </summary>
        public RescanPluginServiceDialog()
            : base("rescan")
        {
        }

        /// <summary>
        /// Gets the module guids.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            // A new one-element array is built on each read, so a caller that writes into the
            // returned array cannot change what later reads return.
            get { return new[] { new Guid("{56D41F92-AAB7-490f-A8FE-FDE567827039}") }; }
        }

        /// <summary>
        /// Initializes the language specific content of the dialog.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection arr = new NameValueCollection();
            // The time selection texts go in first, and NameValueCollection.Add appends instead of
            // replacing, so a key below that matches one added here would hold both values joined
            // by a comma.
            TimeSelectionTextManager.AddCustomI18(arr, languageID);

            arr.Add("StartRescanMessage", CommonPhrases.GetText(languageID, 466));

            arr.Add("choosemailbox", MailboxSearchControlTextResource.GetText(languageID, 0));

            return arr;
        }

        /// <summary>
        /// Initializes the title template of the configurational dialog.
        /// </summary>
        protected override string InitializeTitleTemplate(int languageID)
        {
            // The same module full name text also fills placeholder {2} of the content template
            // below.
            return RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Post-processes the plugin specific portion of the configuration dialog content.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // The eleven arguments fill placeholders {0} to {10} in order, so inserting or
            // removing one shifts every later index. An index above 10 in the template makes
            // string.Format throw FormatException, and literal braces in the template must be
            // doubled.
            return string.Format(
                dialogTemplate,
                CommonPhrases.GetText(languageID, 37),
                CommonPhrases.GetText(languageID, 31),
                RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDModuleFullName),
                RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDConfigurationDescription),
                CommonPhrases.GetText(languageID, 25),
                RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDOnlyRescanUnreadEmails),
                RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDRescanSchedule),
                RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDStartRescanProcess),
                RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDRescanSelectiveUsers),
                RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDHelpDescription),
                CommonPhrases.GetText(languageID, 173));
        }
    }
}
