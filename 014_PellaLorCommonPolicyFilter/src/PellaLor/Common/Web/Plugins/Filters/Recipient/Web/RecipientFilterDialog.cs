using System;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.Policy.Filter.Recipient.Outbound;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Plugins.Filters.Sender.Web;

namespace PellaLor.Common.Web.Plugins.Filters.Recipient.Web
{
    /// <summary>
    /// Recipient filter web dialog.
    /// </summary>
    public sealed class RecipientFilterDialog<TREQUESTCONTEXT>
        : SenderFilterDialogBase<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RecipientFilterDialog()
        {
        }

        /// <summary>
        /// Initializes the supported module guids of the dialog.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            get
            {
                // The dialog is offered only where the server reports the recipient filter module.
                return new Guid[] {
                    RecipientFilter.MODULE_GUID };
            }
        }

        /// <summary>
        /// Initializes the title template value.
        /// </summary>
        /// <param name="languageID">The unique identifier of the language.</param>
        /// <returns>Title template value.</returns>
        protected override string InitializeTitleTemplate(int languageID)
        {
            // The base class also inserts this title into the help text.
            return SenderFilterTextResource.GetText(
                    languageID,
                    (int)SenderFilterTextEnum.RecipientFilterTitle);
        }

        /// <summary>
        /// Gets the tab, add and remove button identifiers.
        /// </summary>
        /// <param name="tabIDs">The tab identifiers</param>
        /// <param name="panelIDs">The panel id identfiers.</param>
        protected override void GetFilterSpecificIDs(
            out string[] tabIDs,
            out string[] panelIDs)
        {
            // The order matters: whitelist, blacklist, help. The base class maps index 0–2 to
            // fixed template positions, and the IDs must match the element IDs in the template and
            // script.
            tabIDs = new string[] { 
                "tabRecipientWhitelist", 
                "tabRecipientBlacklist", 
                "tabRecipientHelp" };

            panelIDs = new string[] { 
                "recipient_whitelist", 
                "recipient_blacklist", 
                "recipient_help" };
        }
    }
}
