/*
 * Fills the home page template with the panel name, registration labels and description lines
 * after the base handler has processed it, leaving three placeholders in the result.
 */
using System;
using PellaLor.Enterprise.Administration.Pages.Overview.Home;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Administration.Pages.Overview.Home
{
    internal sealed class ExchangeHomePageHandler : EnterpriseHomePageHandler
    {
        internal ExchangeHomePageHandler()
        { 
        }

        protected override String PostProcessContentTemplate(String dialogTemplate, Int32 languageID)
        {
            dialogTemplate = base.PostProcessContentTemplate(dialogTemplate, languageID);

            String[] LicenseInfo = FormatDescription(languageID, ExchangeFrontPageTextResources.GetText(languageID, ExchangeFrontPageTextResources.TextIDSolutionDescription));
            String[] registeredInfo = FormatRegisteredInfo(languageID, ExchangeFrontPageTextResources.GetText(languageID, ExchangeFrontPageTextResources.TextIDRegisteredTo));

            // The template must accept placeholders {0} to {12}. The literal "{0}", "{1}" and
            // "{2}" arguments turn the template's {3}, {5} and {7} into {0}, {1} and {2}, so the
            // returned string keeps placeholders where license type, days left and messages left
            // belong. Both arrays need at least four entries.
            return String.Format(dialogTemplate,
                ExchangeMenuDefinitionTextResources.GetTextStatic(languageID, ExchangeMenuDefinitionTextResources.TextIDFrontPage), // panel name
                registeredInfo[0], //labelForRegistered
                registeredInfo[1], //labelTypeOfLicense
                "{0}", // license type
                registeredInfo[2], //daysLeftOfLicence
                "{1}", // days left of license
                registeredInfo[3], //messageNumberOfLicence
                "{2}", // messages left of license
                LicenseInfo[0],
                LicenseInfo[1],
                LicenseInfo[2],
                LicenseInfo[3]);
        }
    }
}
