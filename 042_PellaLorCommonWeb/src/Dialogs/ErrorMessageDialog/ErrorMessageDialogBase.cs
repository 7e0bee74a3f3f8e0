/*
 * Supplies the error message dialog, whose name and template are both "errormessage". It has a
 * fixed title, a single dismiss button and two localized strings, and needs only read security
 * with no authentication.
 */
using System.Collections.Specialized;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Dialogs.ErrorMessageDialog
{
    public abstract class ErrorMessageDialogBase<TREQUESTCONTEXT> : BaseDialog<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors

        protected ErrorMessageDialogBase() : base("errormessage")
        {
        }

        #endregion

        #region Overridden members

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Phrase 213 fills {0} of the body and is also sent as i18 "details", so the body and
            // the client strings carry the same text.
            return string.Format(dialogTemplate, CommonPhrases.GetText(languageID, 213));
        }

        protected override string InitializeFooterTemplate(int languageID)
        {
            // The single button dismisses the modal and is labelled with the common OK phrase.
            return "<div class='modal-footer'><button type='button' class='btn btn-default site-btn-cancel' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.OK) + "</button></div>";
        }

        protected override NameValueCollection InitializeI18(int languageID)
        {
            var i18 = new NameValueCollection();
            i18["details"] = CommonPhrases.GetText(languageID, 213);
            // Phrase 457 is both this "title" entry and the title template below.
            i18["title"] = CommonPhrases.GetText(languageID, 457);
            return i18;
        }

        protected override string InitializeTitleTemplate(int languageID)
        {
            return CommonPhrases.GetText(languageID, 457);
        }

        #endregion

        #region Overridden properties

        public override SecurityTypeEnum RequiredSecurityType
        {
            get
            {
                return SecurityTypeEnum.Read;
            }
        }

        public override bool RequiresAuthentication
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
