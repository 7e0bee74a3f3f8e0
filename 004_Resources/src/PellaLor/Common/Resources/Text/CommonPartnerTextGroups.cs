namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The partners whose texts (CommonPartnerPhrases) the SMTP site's dialogs show: the add-product-key dialog
    /// shows the product's own names (partner 0).
    /// </summary>
    public static class CommonPartnerTextGroups
    {
        public const int ModalDialogAddProductKeyGroup = 0;
    }
}
