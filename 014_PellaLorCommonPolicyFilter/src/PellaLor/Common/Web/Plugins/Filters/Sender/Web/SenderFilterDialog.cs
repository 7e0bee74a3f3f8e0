using System;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Web.Plugins.Filters.Sender.Web
{
    /// <summary>
    /// Outbound mail filter dialog engine, page generator.
    /// </summary>
    public sealed class SenderFilterDialog<TREQUESTCONTEXT> :
        SenderFilterDialogBase<TREQUESTCONTEXT>, IUserMailFilterDialog
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        /// <summary>
        /// Deviating.
        /// </summary>
        public SenderFilterDialog()
        {
        }

        /// <summary>
        /// Deviating.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            get
            {
                // One dialog serves both the inbound and the internal sender filter, because both
                // use the same settings layout.
                return new Guid[] {
                    PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter.MODULE_GUID,
                    PellaLor.Common.Policy.Filter.Sender.Internal.SenderFilter.MODULE_GUID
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
            return SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Gets the filter specific IDs of HTML tag controls.
        /// </summary>
        /// <param name="tabIDs">Tab GUIDs.</param>
        /// <param name="panelIDs">Panel GUIDs.</param>
        protected override void GetFilterSpecificIDs(out string[] tabIDs, out string[] panelIDs)
        {
            // Element IDs
            tabIDs = new string[] {
                "tabSenderWhitelist",
                "tabSenderBlacklist",
                "tabSenderHelp"
            };
            // Paired by position with tabIDs, so both arrays must keep the same order and length.
            panelIDs = new string[] {
                "sender_whitelist",
                "sender_blacklist",
                "sender_help"
            };
        }
    }
}
