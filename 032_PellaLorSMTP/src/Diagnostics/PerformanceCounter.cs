using System;
using System.Threading;

namespace PellaLor.SMTP.Diagnostics
{
	/// <summary>
	/// A count of the gateway's own (the mails in its inbound and outbound queues) that its performance counter
	/// container keeps by name beside the category's counters, and that the administration reads while the service runs.
	/// </summary>
	public sealed class PerformanceCounter : IDisposable
	{
		private readonly string _counterName;
		private long _value;

		public PerformanceCounter(string counterName)
		{
			_counterName = counterName;
		}

		public string CounterName
		{
			get { return _counterName; }
		}

		public long RawValue
		{
			get { return Interlocked.Read(ref _value); }
		}

		public long Increment()
		{
			return Interlocked.Increment(ref _value);
		}

		public long Decrement()
		{
			return Interlocked.Decrement(ref _value);
		}

		public void Dispose()
		{
		}
	}
}
