/*
 * Supplies the "uploadresource" dialog. It has a title and an upload button from the same phrase,
 * a Cancel button, and a "browse" client string. Its body holds a sentence about the maximum
 * attachment size, split around a placeholder. It needs an authenticated user with write security.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Dialogs.UploadResourceDialog
{
    public abstract class UploadResourceDialogBase<TREQUESTCONTEXT> : BaseDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors

        protected UploadResourceDialogBase() : base("uploadresource")
        {
        }

        #endregion

        #region Overriden members

        protected override NameValueCollection InitializeI18(int languageID)
        {
            var i18 = new NameValueCollection();
            i18["browse"] = CommonPhrases.GetText(languageID, 205);
            return i18;
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Formatting with "|" turns a {0} in the text into a pipe, and the text is then cut at
            // its first pipe. For example, "limit is {0} KB" gives "limit is " for {0} of the
            // template and " KB" for {1}.
            var template = string.Format(TextResource.GetText(languageID, "CommonMailFilterContentFilter", 32, "Maximum file size of attachment allowed is |FILESIZE| kilobytes"), "|");
            // A text with no pipe gives -1 here, and Substring(0, -1) throws.
            int pipeIndex = template.IndexOf('|');

            return string.Format(dialogTemplate, template.Substring(0, pipeIndex), template.Substring(pipeIndex + 1));
        }

        protected override string InitializeTitleTemplate(int languageID)
        {
            // Phrase 190 is also the upload button's label.
            return CommonPhrases.GetText(languageID, 190);
        }

        protected override string InitializeFooterTemplate(int languageID)
        {
            return "<div class='modal-footer'><button type='button' class='btn btn-default site-btn-upload' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 190) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button></div>";
        }

        public override SecurityTypeEnum RequiredSecurityType
        {
            get
            {
                return SecurityTypeEnum.Write;
            }
        }

        public override bool RequiresAuthentication
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
