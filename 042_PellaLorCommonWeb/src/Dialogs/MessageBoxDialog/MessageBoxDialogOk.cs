/*
 * A message box whose only button, classed site-btn-ok and labelled with the common OK phrase,
 * dismisses the modal. Its dialog name is "messageboxok".
 */
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Dialogs.MessageBoxDialog
{
    public abstract class MessageBoxDialogOk<TREQUESTCONTEXT> : MessageBoxDialogBase<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors

        protected MessageBoxDialogOk()
            : base(MessageBoxDialogBase<TREQUESTCONTEXT>.MessageBoxTypeEnum.Ok)
        {
        }

        #endregion

        #region Overridden members

        protected override string InitializeFooterTemplate(int languageID)
        {
            // Built once per language by BaseDialog's constructor, so the label is fixed for the
            // instance's lifetime.
            return "<div class='modal-footer'><button type='button' class='btn btn-default site-btn-ok' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.OK) + "</button></div>";
        }

        #endregion
    }
}
