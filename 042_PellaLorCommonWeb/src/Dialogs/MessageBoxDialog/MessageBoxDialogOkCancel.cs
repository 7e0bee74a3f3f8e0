/*
 * A message box with an OK button followed by a Cancel button, registered as "messageboxokcancel".
 */
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Dialogs.MessageBoxDialog
{
    public abstract class MessageBoxDialogOkCancel<TREQUESTCONTEXT> : MessageBoxDialogBase<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors

        protected MessageBoxDialogOkCancel() : base(MessageBoxDialogBase<TREQUESTCONTEXT>.MessageBoxTypeEnum.OkCancel)
        {
        }

        #endregion

        #region Overridden members

        protected override string InitializeFooterTemplate(int languageID)
        {
            // Both buttons dismiss the modal and differ only in label and in their site-btn-ok and
            // site-btn-cancel classes. The second button also carries site-btn-margin-left.
            return "<div class='modal-footer'><button type='button' class='btn btn-default site-btn-ok' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.OK) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button></div>";
        }

        #endregion
    }
}
