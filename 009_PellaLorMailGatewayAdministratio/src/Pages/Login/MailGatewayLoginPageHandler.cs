/*
 * Supplies mail gateway texts to the enterprise login page. The two login phrases come from one
 * resource text split in two, and the forgot-password link text is wrapped in a fixed HTML div.
 */
namespace PellaLor.MailGateway.Administration.Pages.Login
{
    /// <summary>
    /// Login page handler for the mail gateway administration
    /// </summary>
    internal sealed class MailGatewayLoginPageHandler : PellaLor.Enterprise.Administration.Pages.Login.EnterpriseLoginPageHandler
    {
        protected override void GetLoginPhrases(int languageID, out string easyToUse, out string poweredBy)
        {
            // Text 2 must contain a "<br/><br/>" separator with text on both sides. Otherwise
            // temp[1] throws IndexOutOfRangeException, because empty pieces are dropped.
            string[] temp = PellaLor.MailGateway.Administration.Resources.Text.MailGatewaySecureLoginTextResources.GetText(languageID, 2).Split(new string[] { "<br/><br/>" }, System.StringSplitOptions.RemoveEmptyEntries);
            easyToUse = temp[0];
            poweredBy = temp[1];
        }

        protected override string GetForgotPasswordDiv(int languageID)
        {
            return string.Format("<div class='form-group login-forgotpassword-panel' class='hidden' id='forgotPasswordDiv'><small><a href='#'>[ {0} ]</a></small></div>", PellaLor.MailGateway.Administration.Resources.Text.MailGatewaySecureLoginTextResources.GetText(languageID, 11));
        }
    }
}
