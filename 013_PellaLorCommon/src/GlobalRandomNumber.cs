/*
 * Hands out random integers from one Random per thread. Each per-thread Random is seeded from a
 * shared Random that is locked while it is read, so threads get different seeds and later calls on
 * a thread take no lock.
 */
using System;

namespace PellaLor.Common
{
    public static class GlobalRandomNumber
    {
        #region Public Methods

        #region Next

        public static int Next(int minValue, int maxValue)
        {
            EnsureLocalRandomGeneratorPerThread();
            // minValue is included and maxValue excluded, so Next(1, 7) yields 1 to 6.
            return _local.Next(minValue, maxValue);
        }
        #endregion

        #endregion

        #region Protected Methods

        #region EnsureLocalRandomGeneratorPerThread

        private static void EnsureLocalRandomGeneratorPerThread()
        {
            if (_local == null)
            {
                int value;
                lock (_global)
                    value = _global.Next();
                
                _local = new Random(value);
            }
        }
        #endregion

        #endregion

        #region Member Declaration

        /// <summary>
        /// ThreadStatic fields start null on every thread, which is why the generator is created
        /// lazily instead of with an initializer.
        /// </summary>
        [ThreadStatic] 
        private static Random _local;

        private static readonly Random _global = new Random();

        #endregion
    }
}
