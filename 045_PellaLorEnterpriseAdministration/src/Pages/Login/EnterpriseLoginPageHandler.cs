/*
 * Serves the anonymous login page. Visitors who are already authenticated are redirected to /home
 * with a Found status, and everyone else gets the default template. InitializeI18 adds only the
 * messages for required-field validation. PostProcessContentTemplate fills twelve positional
 * placeholders from resource phrases, the product name, the two phrases from GetLoginPhrases, a
 * fixed literal and the forgot-password markup, then passes the result to the base implementation.
 */
using System.Collections.Specialized;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Login
{
    public abstract class EnterpriseLoginPageHandler : EnterprisePageHandler
    {
        protected EnterpriseLoginPageHandler() : base("login")
        {
        }

        /// <summary>
        /// Anonymous access is required because this page is where authentication starts.
        /// </summary>
        public override SecurityTypeEnum RequiredSecurityType => SecurityTypeEnum.Anonymous;

        protected override NameValueCollection InitializeI18(int languageID)
        {
            var i18 = new NameValueCollection();
            FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.Required);

            return i18;
        }

        protected abstract string GetForgotPasswordDiv(int languageID);

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            GetLoginPhrases(languageID, out var easyToUse, out var poweredBy);

			// Arguments map in order to {0} through {11}. Inserting one shifts every later
			// placeholder, so the template and this list must change together.
			dialogTemplate = string.Format(dialogTemplate,
                EnterpriseSecureLoginTextResources.GetText(languageID, 6),
                EnterpriseSecureLoginTextResources.GetText(languageID, 7),
                CommonPhrases.GetText(languageID, 170),
                EnterpriseSecureLoginTextResources.GetText(languageID, 8),
                CommonPhrases.GetText(languageID, 62),
                CommonPhrases.GetText(languageID, 457),
                EnterpriseSecureLoginTextResources.GetText(languageID, 10),
                WhitelabelConfiguration.ProductName,
                easyToUse,
                poweredBy,
                "5.0.7.6",
                GetForgotPasswordDiv(languageID));
            // Formatting happens first, so the base processing receives the already-substituted
            // text.
            return base.PostProcessContentTemplate(dialogTemplate, languageID);
        }

        /// <summary>
        /// Both phrases come from one call through out parameters, and they land in placeholders
        /// {8} and {9}.
        /// </summary>
        protected abstract void GetLoginPhrases(int languageID, out string easyToUse, out string poweredBy);

        public override bool RequiresAuthentication => false;

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
            // This check comes before the template is emitted, so a signed-in user never sees the
            // form again and is sent straight to the home page.
            if (handlerContext.IsAuthenticated)
            {
                handlerContext.PerformRedirect("/home");
                return HttpErrorCodeEnum.Found;
            }

            EmitDefaultTemplate(handlerContext);
            return HttpErrorCodeEnum.OK;
        }
    }
}
