namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The partner texts (CommonPartnerPhrases) under the names the SMTP site's add-product-key dialog gives its two
    /// products: the gateway's spam filter and its antivirus.
    /// </summary>
    public static class CommonPartnerPhraseId
    {
        public const int ProductName1 = CommonPartnerPhrases.TextIDSpamProductName;
        public const int ProductName2 = CommonPartnerPhrases.TextIDVirusProductName;
    }
}
