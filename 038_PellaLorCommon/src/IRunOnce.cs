using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    /// The one-time update steps of a product, run once at the start of its engine.
    /// </summary>
    [ComVisible(false)]
    public interface IRunOnce
    {
        /// <summary>
        /// Runs every step that has not yet run on this installation, in order.
        /// </summary>
        void Execute();
    }
}
