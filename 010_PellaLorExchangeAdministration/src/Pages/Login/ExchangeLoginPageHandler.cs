/*
 * Fills the login page's two descriptive phrases from one localized resource and leaves out the
 * forgot-password section.
 */
using System;
using PellaLor.Exchange.Administration.Resources.Text;

namespace PellaLor.Exchange.Administration.Pages.Login
{
    internal sealed class ExchangeLoginPageHandler : PellaLor.Enterprise.Administration.Pages.Login.EnterpriseLoginPageHandler
    {
        protected override void GetLoginPhrases(Int32 languageID, out String easyToUse, out String poweredBy)
        {
            // Example: "A<br/><br/>B" splits to ["A","B"]; the text needs at least two non-empty
            // parts or indexing throws, and parts past the second are dropped.
            String[] delimiters = ExchangeSecureLoginTextResources.GetText(languageID, ExchangeSecureLoginTextResources.TextIDSolutionDescription).Split(new String[] { "<br/><br/>" }, StringSplitOptions.RemoveEmptyEntries);

            easyToUse = delimiters[0];
            poweredBy = delimiters[1];
        }

        protected override String GetForgotPasswordDiv(Int32 languageID)
        {
            return String.Empty;
        }
    }
}
