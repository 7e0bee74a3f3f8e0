namespace PellaLor.Common.Resources.Text
{
    public static class CommonPartnerPhrases
    {
        private const string TEXT_SECTION = "CommonPartnerPhrases";

        public const int TextIDPartnerName = 0;
        public const int TextIDSpamProductName = 1;
        public const int TextIDVirusProductName = 2;
        public const int TextIDSpywareProductName = 3;
        // the names the Exchange edition's licence test gives the products whose licences it checks: the spam
        // filter's (its licence manager type) and the antivirus' (its gateway type)
        public const int TextIDLicenseManagerTypeDisplayName = TextIDSpamProductName;
        public const int TextIDLicenseGatewayTypeDisplayName = TextIDVirusProductName;

        /// <summary>
        /// Defaults are indexed by the TextID constants above, so entry order must match them; a
        /// new ID needs its default appended at the same index.
        /// </summary>
        private static readonly string[] TEXT =
        {
            "PellaLor",
            "PellaLor",
            "VIRUSfighter",
            "SPYWAREfighter"
        };

        public static string GetText(int partnerID, int languageID, int textID)
        {
            // A textID outside 0..3 throws IndexOutOfRangeException here, before any partner
            // lookup runs.
            return TextResource.GetPartnerText(partnerID, languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
