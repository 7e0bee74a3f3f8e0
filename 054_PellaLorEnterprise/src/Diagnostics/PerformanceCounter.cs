using System;
using System.Threading;

namespace PellaLor.Enterprise.Diagnostics
{
	/// <summary>
	/// The engine's counters of mail processing: the messages in work and processed, and the tick time by which a
	/// message's processing is measured.
	/// </summary>
	public static class PerformanceCounter
	{
		private static long _totalCurrentlyProcessing;
		private static long _totalProcessed;
		private static long _totalProcessingTime;

		public static long TotalCurrentlyProcessing
		{
			get { return Interlocked.Read(ref _totalCurrentlyProcessing); }
		}

		public static long TotalProcessed
		{
			get { return Interlocked.Read(ref _totalProcessed); }
		}

		/// <summary>The milliseconds the processed messages took together.</summary>
		public static long TotalProcessingTime
		{
			get { return Interlocked.Read(ref _totalProcessingTime); }
		}

		/// <summary>Milliseconds since the system started.</summary>
		public static long GetTickTime()
		{
			return System.Environment.TickCount & Int32.MaxValue;
		}

		public static void IncrementTotalCurrentlyProcessing()
		{
			Interlocked.Increment(ref _totalCurrentlyProcessing);
		}

		public static void DecrementTotalCurrentlyProcessing()
		{
			Interlocked.Decrement(ref _totalCurrentlyProcessing);
		}

		/// <summary>One more message processed, whose processing began at the tick time given.</summary>
		public static void IncrementTotalProcessed(long tickTotalStart)
		{
			Interlocked.Increment(ref _totalProcessed);
			Interlocked.Add(ref _totalProcessingTime, GetTickTime() - tickTotalStart);
		}
	}
}
