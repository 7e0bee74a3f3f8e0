/*
 * Serves the quarantine overview page, which requires a signed-in user; each request emits the
 * default template and returns OK. The page text comes from two hooks. InitializeI18 collects the
 * client-side strings, and PostProcessContentTemplate fills the template's {0} with the localized
 * mailbox word.
 */
namespace PellaLor.Enterprise.Administration.Pages.Overview.Quarantine {
    using System;
    using System.Collections.Specialized;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Web.Plugins.PageControl.Quarantine;
    using E=PellaLor.Enterprise.Administration.Resources.Text.EnterpriseMailboxesTextResources;

    internal sealed class EnterpriseQuarantinePageHandler : EnterprisePageHandler {

        internal EnterpriseQuarantinePageHandler()
            : base("quarantine") {
        }

        public override Boolean RequiresAuthentication {
            get {
                return true;
            }
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(
            EnterprisePageHandlerContext handlerContext) {
            this.EmitDefaultTemplate(handlerContext);
            return HttpErrorCodeEnum.OK;
        }

        protected override NameValueCollection InitializeI18(Int32 languageID) {
            NameValueCollection result = new NameValueCollection();
            QuarantinePageControlTextManager.AddCustomI18(result, languageID);
            // The found-items phrase is formatted with a literal "{0}" as its first argument. The
            // stored text therefore keeps a {0} placeholder for the client to fill with the count,
            // while the next placeholder already holds the lowercased mailbox word. A phrase such
            // as "Found {0} {1}" would become "Found {0} mailboxes".
            result.Add("FoundNumberMailboxes", String.Format(
                CommonPhrases.GetText(languageID, CommonPhrases.TextIDFoundNumberItems),
                "{0}", CommonPhrases.GetText(languageID, CommonPhrases.TextIDMailboxes).ToLowerInvariant()));
            result.Add("DisplayingTheFirstResult", String.Format(
                CommonPhrases.GetText(languageID, CommonPhrases.TextIDDisplayingTheFirstResult), "{0}"));
            return result;
        }

        protected override String PostProcessContentTemplate(String dialogTemplate, Int32 languageID) {
            return String.Format(dialogTemplate, 
                               E.GetText(languageID, E.TextIDMailboxes));
        }
    }
}
