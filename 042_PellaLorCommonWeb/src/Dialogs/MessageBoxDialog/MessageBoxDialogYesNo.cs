/*
 * A message box with a yes button and a no button, registered as "messageboxyesno".
 */
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Dialogs.MessageBoxDialog
{
    public abstract class MessageBoxDialogYesNo<TREQUESTCONTEXT> : MessageBoxDialogBase<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors

        protected MessageBoxDialogYesNo() : base(MessageBoxDialogBase<TREQUESTCONTEXT>.MessageBoxTypeEnum.YesNo)
        {
        }

        #endregion

        #region Overridden members

        protected override string InitializeFooterTemplate(int languageID)
        {
            // The labels come from common phrases 6 and 7 by raw id, while the other message boxes
            // use named phrase constants. Both buttons dismiss the modal and carry site-btn-yes
            // and site-btn-no, in that order.
            return "<div class='modal-footer'><button type='button' class='btn btn-default site-btn-yes' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 6) + "</button><button type='button' class='btn btn-default site-btn-no site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 7) + "</button></div>";
        }

        #endregion
    }
}
