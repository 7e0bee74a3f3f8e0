/*
 * Event arguments and handler delegate that carry a modal dialog's result string through the
 * StringEventArgs base.
 */
namespace PellaLor.Common.Web.Controls
{
    public class ModalDialogResultEventArgs : StringEventArgs 
    {
        public ModalDialogResultEventArgs(string result)
            : base(result)
        {
        }
    }
    public delegate void ModalDialogResultEventHandler(object sender, ModalDialogResultEventArgs e);
}
