using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// Holds the Windows performance counters of a product's engine: for every filter (keyed by its
	/// module GUID, named by the filter information given at construction) and for all mail
	/// together (keyed by <see cref="TOTAL_PERFORMANCE_COUNTER"/>) the mails processed with their
	/// average processing time, the mails being processed, and the mails blocked and ignored.
	/// </summary>
	/// <remarks>
	/// The container starts disabled; while disabled every call does nothing. Enabling it creates
	/// the counter category (with the counters that <see cref="IntegrateCountersCallback"/> lists)
	/// and opens the counters; if the platform refuses, the error is logged and the container stays
	/// disabled.
	/// </remarks>
	[ComVisible(false)]
	public class PerformanceCounterContainer : ExDisposable
	{
		#region Nested types

		/// <summary>
		/// The counters of one key (one filter, or the total).
		/// </summary>
		private sealed class CounterSet
		{
			internal PerformanceCounter Processed;
			internal PerformanceCounter CurrentlyProcessing;
			internal PerformanceCounter Blocked;
			internal PerformanceCounter Ignored;
			internal PerformanceCounter AverageProcessingTime;
			internal PerformanceCounter AverageProcessingTimeBase;

			internal IEnumerable<PerformanceCounter> All
			{
				get { return new PerformanceCounter[] { Processed, CurrentlyProcessing, Blocked, Ignored, AverageProcessingTime, AverageProcessingTimeBase }; }
			}
		}

		#endregion

		#region Constants

		/// <summary>
		/// The key of the counters that count all mail rather than one filter's.
		/// </summary>
		public static readonly Guid TOTAL_PERFORMANCE_COUNTER = Guid.Empty;

		private const string TOTAL_INSTANCE_NAME = "_Total";
		private const string PROCESSED_COUNTER = "# mails processed";
		private const string CURRENTLY_PROCESSING_COUNTER = "# mails currently processing";
		private const string BLOCKED_COUNTER = "# mails blocked";
		private const string IGNORED_COUNTER = "# mails ignored";
		private const string AVERAGE_PROCESSING_TIME_COUNTER = "Average processing time";
		private const string AVERAGE_PROCESSING_TIME_BASE_COUNTER = "Average processing time base";

		#endregion

		#region Fields

		/// <summary>
		/// Whether the counters are open and counting.
		/// </summary>
		protected bool _enabled;

		private readonly List<IPair<Guid, string>> _filterInfo;
		private readonly Dictionary<Guid, CounterSet> _counters = new Dictionary<Guid, CounterSet>();
		private readonly object _syncRoot = new object();

		#endregion

		#region Constructors

		/// <summary>
		/// Creates the container for the filters given as pairs of module GUID and counter instance name.
		/// </summary>
		public PerformanceCounterContainer(List<IPair<Guid, string>> filterInfo)
		{
			_filterInfo = filterInfo ?? new List<IPair<Guid, string>>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// The name of the counter category: the product's name followed by "Performance Counter category".
		/// </summary>
		protected virtual string CategoryName
		{
			get { return WhitelabelConfiguration.ProductName + " Performance Counter category"; }
		}

		/// <summary>
		/// Gets or sets whether the counters count. Enabling opens the counters (creating the
		/// category the first time); disabling closes them.
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				lock (_syncRoot)
				{
					if (value && !_enabled)
					{
						try
						{
							IntegrateCounters();
							_enabled = true;
						}
						catch (Exception ex)
						{
							if (ExceptionLog.Enabled)
								ExceptionLog.Publish(ex);

							RemoveCounters();
						}
					}
					else if (!value && _enabled)
					{
						_enabled = false;
						RemoveCounters();
					}
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the current tick count of the high-resolution timer, the start value that the
		/// processed counters take to measure the processing time.
		/// </summary>
		public static long GetTickTime()
		{
			return Stopwatch.GetTimestamp();
		}

		/// <summary>
		/// Creates the category when it is missing and opens the counters of every filter and of the total.
		/// </summary>
		protected virtual void IntegrateCounters()
		{
			if (!PerformanceCounterCategory.Exists(CategoryName))
			{
				CounterCreationDataCollection counters = new CounterCreationDataCollection();
				IntegrateCountersCallback(ref counters);
				PerformanceCounterCategory.Create(CategoryName, WhitelabelConfiguration.ProductName, PerformanceCounterCategoryType.MultiInstance, counters);
			}

			_counters[TOTAL_PERFORMANCE_COUNTER] = OpenCounterSet(TOTAL_INSTANCE_NAME);
			foreach (IPair<Guid, string> filter in _filterInfo)
			{
				_counters[filter.First] = OpenCounterSet(filter.Second);
			}
		}

		private CounterSet OpenCounterSet(string instanceName)
		{
			CounterSet set = new CounterSet();
			set.Processed = new PerformanceCounter(CategoryName, PROCESSED_COUNTER, instanceName, false);
			set.CurrentlyProcessing = new PerformanceCounter(CategoryName, CURRENTLY_PROCESSING_COUNTER, instanceName, false);
			set.Blocked = new PerformanceCounter(CategoryName, BLOCKED_COUNTER, instanceName, false);
			set.Ignored = new PerformanceCounter(CategoryName, IGNORED_COUNTER, instanceName, false);
			set.AverageProcessingTime = new PerformanceCounter(CategoryName, AVERAGE_PROCESSING_TIME_COUNTER, instanceName, false);
			set.AverageProcessingTimeBase = new PerformanceCounter(CategoryName, AVERAGE_PROCESSING_TIME_BASE_COUNTER, instanceName, false);
			set.CurrentlyProcessing.RawValue = 0;
			return set;
		}

		/// <summary>
		/// Lists the counters of the category; products add their own after calling the base.
		/// </summary>
		protected virtual void IntegrateCountersCallback(ref CounterCreationDataCollection counters)
		{
			counters.Add(new CounterCreationData(PROCESSED_COUNTER, "Number of emails processed", PerformanceCounterType.NumberOfItems64));
			counters.Add(new CounterCreationData(CURRENTLY_PROCESSING_COUNTER, "Number of emails currently processing", PerformanceCounterType.NumberOfItems64));
			counters.Add(new CounterCreationData(BLOCKED_COUNTER, "Number of emails blocked", PerformanceCounterType.NumberOfItems64));
			counters.Add(new CounterCreationData(IGNORED_COUNTER, "Number of emails ignored", PerformanceCounterType.NumberOfItems64));
			// An average timer must be directly followed by its base counter.
			counters.Add(new CounterCreationData(AVERAGE_PROCESSING_TIME_COUNTER, "Average time to process an email", PerformanceCounterType.AverageTimer32));
			counters.Add(new CounterCreationData(AVERAGE_PROCESSING_TIME_BASE_COUNTER, "Base of the average processing time", PerformanceCounterType.AverageBase));
		}

		/// <summary>
		/// Closes the counters.
		/// </summary>
		protected virtual void RemoveCounters()
		{
			foreach (CounterSet set in _counters.Values)
			{
				foreach (PerformanceCounter counter in set.All)
				{
					if (counter != null)
						counter.Dispose();
				}
			}

			_counters.Clear();
		}

		private PerformanceCounter GetCounter(PerformanceCounterTypeEnum type, Guid key)
		{
			CounterSet set;
			if (!_counters.TryGetValue(key, out set))
				return null;

			if (type == PerformanceCounterTypeEnum.TotalProcessed || type == PerformanceCounterTypeEnum.FilterProcessed)
				return set.Processed;
			if (type == PerformanceCounterTypeEnum.TotalCurrentlyProcessing || type == PerformanceCounterTypeEnum.FilterCurrentlyProcessing)
				return set.CurrentlyProcessing;
			if (type == PerformanceCounterTypeEnum.FilterBlocked)
				return set.Blocked;
			if (type == PerformanceCounterTypeEnum.FilterIgnored)
				return set.Ignored;

			return null;
		}

		/// <summary>
		/// Increments a counter of the total.
		/// </summary>
		public virtual void IncrementPerformanceCounter(PerformanceCounterTypeEnum type)
		{
			IncrementPerformanceCounter(type, TOTAL_PERFORMANCE_COUNTER);
		}

		/// <summary>
		/// Increments a counter of the given key.
		/// </summary>
		public virtual void IncrementPerformanceCounter(PerformanceCounterTypeEnum type, Guid key)
		{
			IncrementPerformanceCounter(type, key, 0);
		}

		/// <summary>
		/// Increments a counter of the given key; a processed counter with a start tick other than
		/// 0 also adds the time from the start tick to now to the average processing time.
		/// </summary>
		public virtual void IncrementPerformanceCounter(PerformanceCounterTypeEnum type, Guid key, long startTick)
		{
			if (_enabled)
			{
				lock (_syncRoot)
				{
					PerformanceCounter counter = GetCounter(type, key);
					if (counter != null)
					{
						counter.Increment();

						CounterSet set = _counters[key];
						if (startTick != 0 && counter == set.Processed)
						{
							set.AverageProcessingTime.IncrementBy(GetTickTime() - startTick);
							set.AverageProcessingTimeBase.Increment();
						}
					}
				}
			}
		}

		/// <summary>
		/// Decrements a counter of the total.
		/// </summary>
		public virtual void DecrementPerformanceCounter(PerformanceCounterTypeEnum type)
		{
			DecrementPerformanceCounter(type, TOTAL_PERFORMANCE_COUNTER);
		}

		/// <summary>
		/// Decrements a counter of the given key.
		/// </summary>
		public virtual void DecrementPerformanceCounter(PerformanceCounterTypeEnum type, Guid key)
		{
			DecrementPerformanceCounter(type, key, 0);
		}

		/// <summary>
		/// Decrements a counter of the given key; the start tick is not used by the base counters.
		/// </summary>
		public virtual void DecrementPerformanceCounter(PerformanceCounterTypeEnum type, Guid key, long startTick)
		{
			if (_enabled)
			{
				lock (_syncRoot)
				{
					PerformanceCounter counter = GetCounter(type, key);
					if (counter != null)
						counter.Decrement();
				}
			}
		}

		/// <summary>
		/// Gets the value of a counter of the total.
		/// </summary>
		public virtual long GetValue(PerformanceCounterTypeEnum type)
		{
			return GetValue(type, TOTAL_PERFORMANCE_COUNTER);
		}

		/// <summary>
		/// Gets the value of a counter of the given key, or long.MinValue when the container is
		/// disabled or has no such counter.
		/// </summary>
		public virtual long GetValue(PerformanceCounterTypeEnum type, Guid key)
		{
			if (_enabled)
			{
				lock (_syncRoot)
				{
					PerformanceCounter counter = GetCounter(type, key);
					if (counter != null)
						return counter.RawValue;
				}
			}

			return long.MinValue;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (_syncRoot)
				{
					_enabled = false;
					RemoveCounters();
				}
			}
		}

		#endregion
	}
}
