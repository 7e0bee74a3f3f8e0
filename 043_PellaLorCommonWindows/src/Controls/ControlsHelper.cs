namespace PellaLor.Common.Windows.Controls
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Runs code on the thread of a control, from any thread: SyncInvoke waits for it, SyncBeginInvoke does not; a
    /// control that is disposed (its window gone) is left alone.
    /// </summary>
    public static class ControlsHelper
    {
        /// <summary>
        /// Runs the method on the control's thread and waits for it.
        /// </summary>
        public static void SyncInvoke(this Control control, MethodInvoker method)
        {
            if (control == null || control.IsDisposed)
            {
                return;
            }
            if (control.InvokeRequired)
            {
                control.Invoke(method);
            }
            else
            {
                method();
            }
        }

        /// <summary>
        /// Queues the method on the control's thread.
        /// </summary>
        public static void SyncBeginInvoke(Control control, MethodInvoker method)
        {
            if (control == null || control.IsDisposed)
            {
                return;
            }
            if (control.IsHandleCreated)
            {
                control.BeginInvoke(method);
            }
            else
            {
                method();
            }
        }

        /// <summary>
        /// Draws the user's attention to the form (Windows flashes its task bar button; here it is activated).
        /// </summary>
        public static void FlashWindowEx(Form form)
        {
            if (form != null && !form.IsDisposed)
            {
                form.Activate();
            }
        }
    }
}
