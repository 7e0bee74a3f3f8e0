/*
 * Serves the quarantine unlock page, which needs no signed-in session but reports
 * SecurityTypeEnum.User as its required security type. Each request emits the default template
 * with OK. Client strings come only from the quarantine unlock text manager, and the template's
 * {0} receives the localized mailbox word.
 */
namespace PellaLor.Enterprise.Administration.Pages.Overview.QuarantineUnlock {
    using System;
    using System.Collections.Specialized;
    using E=PellaLor.Enterprise.Administration.Resources.Text.EnterpriseMailboxesTextResources;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Web.Plugins.PageControl.QuarantineUnlock;

    internal sealed class EnterpriseQuarantineUnlockPageHandler : EnterprisePageHandler {

        internal EnterpriseQuarantineUnlockPageHandler()
            : base("quarantineunlock") {
        }

        public override Boolean RequiresAuthentication {
            get {
                return false;
            }
        }

        public override SecurityTypeEnum RequiredSecurityType {
            get {
                return SecurityTypeEnum.User;
            }
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext) {
            this.EmitDefaultTemplate(handlerContext);
            return HttpErrorCodeEnum.OK;
        }

        protected override NameValueCollection InitializeI18(Int32 languageID) {
            NameValueCollection result = new NameValueCollection();
            QuarantineUnlockPageControlTextManager.AddCustomI18(result, languageID);
            return result;
        }

        protected override String PostProcessContentTemplate(String dialogTemplate, Int32 languageID) {
            // String.Format throws a FormatException if the template holds a placeholder above {0}
            // or a single unescaped brace, so literal braces in the template must be doubled.
            return String.Format(dialogTemplate,
                                E.GetText(languageID, E.TextIDMailboxes));
        }
    }
}
