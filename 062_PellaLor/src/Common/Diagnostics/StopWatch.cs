using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// Measures the time between Start and Stop (or now, while running) with the system's
    /// high-resolution timer.
    /// </summary>
    [ComVisible(false)]
    public sealed class StopWatch
    {
        /// <summary>
        /// The unit Duration gives its result in.
        /// </summary>
        public enum DurationTypeEnum
        {
            Nanoseconds
        }

        private readonly System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

        public void Start()
        {
            _stopwatch.Start();
        }

        public void Stop()
        {
            _stopwatch.Stop();
        }

        /// <summary>
        /// The measured time in nanoseconds.
        /// </summary>
        public long Duration()
        {
            return Duration(DurationTypeEnum.Nanoseconds);
        }

        public long Duration(DurationTypeEnum durationType)
        {
            return (long)(_stopwatch.ElapsedTicks * (1000000000.0 / System.Diagnostics.Stopwatch.Frequency));
        }

        public long ElapsedMilliseconds
        {
            get { return _stopwatch.ElapsedMilliseconds; }
        }
    }
}
