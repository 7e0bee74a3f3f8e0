/*
 * Holds a single EventPool instance for the process, made by the static field initializer and
 * reached through Current. The private constructor registers it with SingletonDisposer, and
 * disposing clears the static reference before the base disposes the lock.
 */
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Solution wide singleton event pool
    /// </summary>
    public sealed class SolutionEventPool : EventPool, ISingleton
    {
        #region Constructors / Destructors
        private SolutionEventPool()
        {
            SingletonDisposer.Current.Register(this, true);
        }

        ~SolutionEventPool()
        {
            Dispose(false);
        }
        protected override void Dispose(bool disposing)
        {
            // Cleared first, so Current returns null rather than an instance whose lock is being
            // disposed.
            _instance = null;
            base.Dispose(disposing);
        }
        #endregion		

        #region Current
        /// <summary>
        /// Current intance
        /// </summary>
        public static SolutionEventPool Current
        {
            get { return _instance; }
        }
        #endregion

        #region Singleton Members
        /// <summary>
        /// Built once; the shown code never recreates it after Dispose.
        /// </summary>
        static private SolutionEventPool _instance = new SolutionEventPool();

        /// <summary>
        /// The strategy used when disposing the singleton
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.DisposeAsLast; }
        }
        #endregion
    }

} // namespace PellaLor.Common.Threading
