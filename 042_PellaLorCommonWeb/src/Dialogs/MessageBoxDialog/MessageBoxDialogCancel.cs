/*
 * A message box whose only button dismisses the modal with the common Cancel label. It registers
 * as "messageboxcancel" through the base constructor.
 */
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Dialogs.MessageBoxDialog
{
    public abstract class MessageBoxDialogCancel<TREQUESTCONTEXT> : MessageBoxDialogBase<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors

        protected MessageBoxDialogCancel() : base(MessageBoxDialogBase<TREQUESTCONTEXT>.MessageBoxTypeEnum.Cancel)
        {
        }

        #endregion

        #region Overridden members

        protected override string InitializeFooterTemplate(int languageID)
        {
            // The button carries site-btn-cancel, the same class the other dialogs here use for
            // their cancel buttons.
            return "<div class='modal-footer'><button type='button' class='btn btn-default site-btn-cancel' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button></div>";
        }

        #endregion
    }
}
