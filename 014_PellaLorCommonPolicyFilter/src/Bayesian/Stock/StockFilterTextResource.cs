/*
 * Holds fallback English texts for the stock filter's name and description. GetText looks them up
 * by index under the CommonMailFilterStock section through TextResource and returns them
 * unformatted.
 */
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Bayesian.Stock
{
    //=========================================================================
    internal static class StockFilterTextResource
    {
        //-------------------------------------------------------------------------
        internal const string TEXT_SECTION = "CommonMailFilterStock";

        /// <summary>
        /// Entry order must match TextIDModuleFullName (0) and TextIDModuleDescription (1).
        /// </summary>
        internal static readonly string[] TEXT =
            {
                // TextIDModuleFullName
                "PellaLor Stock Filter",

                // TextIDModuleDescription
                "Blocks all spam mail. Scan subject and message body for the typical spam phrases to create a filter."
            };

        //-------------------------------
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;

        //-------------------------------------------------------------------------
        internal static string GetText(int languageID, int textID)
        {
            // TEXT[textID] is evaluated as the fallback, so any ID other than 0 or 1 throws
            // IndexOutOfRangeException.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
