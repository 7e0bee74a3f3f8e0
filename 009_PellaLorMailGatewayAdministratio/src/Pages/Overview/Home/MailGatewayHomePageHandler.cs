/*
 * Fills the mail gateway home page template. The enterprise base handler post-processes the
 * template first, then this override formats the result with a menu title, product description
 * parts and registration details.
 */
namespace PellaLor.MailGateway.Administration.Pages.Overview.Home
{
    /// <summary>
    /// MailGateway specific menu page with welcome- and product info appropriate for an MailGateway administrator.
    /// </summary>
    internal sealed class MailGatewayHomePageHandler : PellaLor.Enterprise.Administration.Pages.Overview.Home.EnterpriseHomePageHandler
    {
        internal MailGatewayHomePageHandler()
            : base()
        {
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // The base result is itself a format string, so the base call has to run before this
            // override formats it.
            dialogTemplate = base.PostProcessContentTemplate(dialogTemplate, languageID);

            string[] description = PellaLor.Enterprise.Administration.Pages.Overview.Home.EnterpriseHomePageHandler.FormatDescription(languageID, PellaLor.MailGateway.Administration.Resources.Text.MailGatewayFrontPageTextResources.GetText(languageID, 0));
            string[] registeredInfo = PellaLor.Enterprise.Administration.Pages.Overview.Home.EnterpriseHomePageHandler.FormatRegisteredInfo(languageID, PellaLor.MailGateway.Administration.Resources.Text.MailGatewayFrontPageTextResources.GetText(languageID, 7));

            // Slots 3, 5 and 7 receive the literals "{0}", "{1}" and "{2}", so the returned text
            // keeps three placeholders for a later string.Format. registeredInfo and description
            // each need at least four entries, or the indexing throws.
            return string.Format(
                dialogTemplate,
                PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMenuDefinitionTextResources.GetTextStatic(languageID, 5), //{0}
                registeredInfo[0], //{1}
                registeredInfo[1], //{2}
                "{0}", //{3}
                registeredInfo[2], //{4}
                "{1}", //{5}
                registeredInfo[3], //{6}
                "{2}", //{7}
                description[0], //{8}
                description[1], //{9}
                description[2], //{10}
                description[3]  //{11}
            );
        }
    }
}
