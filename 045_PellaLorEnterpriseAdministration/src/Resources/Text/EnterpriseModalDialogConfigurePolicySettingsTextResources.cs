using System;

using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Administration.Resources.Text
{
    /// <summary>
    /// Texts of the advanced policy configuration dialog: the section of the older configure-policy-settings dialog,
    /// whose own copy stays with that dialog.
    /// </summary>
    internal sealed class EnterpriseModalDialogConfigurePolicySettingsTextResources : PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection
    {
        private const String TEXT_SECTION = "EnterpriseModalDialogConfigurePolicySettings";

        /// <summary>
        /// The fallback texts, by text ID.
        /// </summary>
        private static readonly String[] TEXT =
        {
            "Advanced policy configuration",
            "Filter order",
            "Move filter down",
            "Move filter up",
            "Selected item is already at the bottom",
            "Selected item is already at the top",
            "Accept actions order",
            "Block actions order",
            "On this dialog you can specify the order of e-mail filters, in which you want them to be applied on icoming e-mails.",
            "Revert to default order"
        };

        private EnterpriseModalDialogConfigurePolicySettingsTextResources()
        {
        }

        /// <summary>
        /// textID must be 0 to 9.
        /// </summary>
        internal static String GetText(Int32 languageID, Int32 textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
