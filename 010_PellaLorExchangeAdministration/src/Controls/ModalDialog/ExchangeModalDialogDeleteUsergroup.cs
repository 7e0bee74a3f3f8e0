/*
 * Reuses the enterprise delete-usergroup dialog. It reports mailbox deletion as unsupported, and
 * its mailbox-deletion step does nothing.
 */
namespace PellaLor.Exchange.Administration.Controls.ModalDialog
{
    public sealed class ExchangeModalDialogDeleteUsergroup : PellaLor.Enterprise.Administration.Controls.ModalDialog.EnterpriseModalDialogDeleteUsergroup
    {

        public ExchangeModalDialogDeleteUsergroup()
            : base()
        {
        }


        protected override bool SupportDeleteMailboxes
        {
            get { return false; }
        }

     

        protected override void OnDeleteMailboxes()
        {
            //don't support mailbox deleting
        }


     }
}
