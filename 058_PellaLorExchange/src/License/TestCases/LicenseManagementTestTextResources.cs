/*
 * Holds the built-in text table and the ID constants for the license management test and its
 * repair descriptions, and looks up each text by language. GetText asks the shared text resource
 * for an entry of the "ExchangeLicenseManagementTest" section and passes the built-in entry with
 * the same index along. Two texts are then run through string.Format with extra values before
 * being returned.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.License.TestCases
{
    /// <summary>
    /// Resource class.
    /// </summary>
    internal sealed class LicenseManagementTestTextResources : IExchangeTextSection
    {
        #region Resource table

        /// <summary>
        /// Section name under which these texts are looked up in the shared text resource.
        /// </summary>
        private const string TEXT_SECTION = "ExchangeLicenseManagementTest";

        /// <summary>
        /// Position in this array is the text ID: each TextID constant below must equal the index
        /// of its entry, so new entries go at the end with a matching constant.
        /// </summary>
        private static readonly string[] TEXT = new string[] {
            /* 0 */   "License Management Test",
            /* 1 */   "Logged login system error count: |COUNT|",
            /* 2 */   "Logged login system success count: |COUNT|",
            /* 3 */   "License Management Test failed",
            /* 4 */   "License Management Test warning",
            /* 5 */   "All License Management tests finished successfully",
            /* 6 */   "Testing license retrieval",
            /* 7 */   "Failed to retrieve licenses",
            /* 8 */   "License retrieval successfull",
            /* 9 */   "License count: |COUNT|",
            /* 10 */  "Has valid |PRODUCTNAME| license: mailbox count: |COUNT|",
            /* 11 */  "Invalid |PRODUCTNAME| license: mailbox count: |COUNT|",
            /* 12 */  "Allowed filter enabled mailbox count exceeded",
            /* 13 */  "You have more mailboxes enabled than valid licenses allows.|BR|Please contact |PARTNERNAME| in order to buy additional liceses.",
            /* 14 */  "Failed to retrieve license data",
            /* 15 */  "The system was unable to retrieve license data.|BR|Make sure that no firewall / proxyserver is blocking network access to |LICENSESYSTEMURL|",
            /* 16 */  "Buy licenses",
            /* 17 */  "Open browser to check access"
        };

        /// <summary>
        /// IDs index TEXT directly, so an ID outside 0x00–0x11 makes TEXT[textId] throw
        /// IndexOutOfRangeException before the lookup is made.
        /// </summary>
        internal const int TextIDLicenseManagementTest = 0x00;
        internal const int TextIDLoggedLoginSystemErrorCount = 0x01;
        internal const int TextIDLoggedLoginSystemSuccessCount = 0x02;
        internal const int TextIDTestFailed = 0x03;
        internal const int TextIDTestWarning = 0x04;
        internal const int TextIDTestFinishedSuccessfully = 0x05;
        internal const int TextIDTestingLicenseRetrieval = 0x06;
        internal const int TextIDFailedToRetrieveLicenses = 0x07;
        internal const int TextIDLicenseRetrievalSuccessfull = 0x08;
        internal const int TextIDLicenseCount = 0x09;
        internal const int TextIDHasValidProductNameLicense = 0x0A;
        internal const int TextIDInvalidProductNameLicense = 0x0B;
        internal const int TextIDAllowedFilterEnabledMailboxCountExceeded = 0x0C;
        internal const int TextIDLicenseErrorRepairDescription = 0x0D;
        internal const int TextIDFailedToRetrieveLicenseData = 0x0E;
        internal const int TextIDFailedToRetrieveLicenseDataDescription = 0x0F;
        internal const int TextIDBuyLicenses = 0x10;
        internal const int TextIDOpenBrowserToCheckAccess = 0x11;

        #endregion Resource table

        public static string GetText(int languageId, int textId)
        {
            // The built-in entry with the same index is passed along with the section and ID.
            string text =
                TextResource.GetText(languageId, TEXT_SECTION, textId, TEXT[textId]);
            switch (textId)
            {
                // Placeholder 0 gets a pipe and placeholder 1 the partner phrase;
                // WarningMissingLicenses.Lines later splits on that pipe. A looked-up text with
                // stray braces would make string.Format throw FormatException.
                case TextIDLicenseErrorRepairDescription:
                    {
                        text = string.Format(text, "|", CommonPartnerPhrases.GetText(Common.Configuration.PartnerID, languageId, 0));
                    }
                    break;
                // Same pattern as above: placeholder 0 gets a pipe and placeholder 1 a fixed
                // address string.
                case TextIDFailedToRetrieveLicenseDataDescription:
                    {
                        text = string.Format(text, "|", "http://login.licensing.example/loginsystem/TestAccess/");
                    }
                    break;
            }
            return text;
        }
    }
}
