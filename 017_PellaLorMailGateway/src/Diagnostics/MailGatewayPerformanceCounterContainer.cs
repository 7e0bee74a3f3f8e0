/*
 * Extends the shared performance counter container with two gateway counters that track how many
 * mails sit in the inbound and outbound queues. IntegrateCountersCallback adds their creation
 * data, IntegrateCounters then opens them by the same names, and RemoveCounters disposes them. The
 * increment, decrement and value overrides catch the two queue types defined by
 * MailGatewayPerformanceCounterTypeEnum and serve them from these counters. Every other type is
 * passed to the base container.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewayPerformanceCounterContainer

	public sealed class MailGatewayPerformanceCounterContainer : PerformanceCounterContainer
	{
		#region Constants

		/// <summary>
		/// These names are used both when registering the counters and when opening them, so each
		/// name is written in one place.
		/// </summary>
		private const string INBOUND_QUEUE_PERFORMANCE_COUNTER = "# mails in inbound queue";
		private const string OUTBOUND_QUEUE_PERFORMANCE_COUNTER = "# mails in outbound queue";
		#endregion


		#region Fields

		/// <summary>
		/// Both hold null until IntegrateCounters runs, and again after RemoveCounters disposes
		/// them.
		/// </summary>
		private PerformanceCounter _inboundQueueCounter = null;
		private PerformanceCounter _outboundQueueCounter = null;

		#endregion


		#region Constructors

		internal MailGatewayPerformanceCounterContainer(List<IPair<Guid, string>> filterInfo)
			: base(filterInfo)
		{
		}

		~MailGatewayPerformanceCounterContainer()
		{
			Dispose();
		}

		#endregion
		#region PerformanceCounterContainer overrides

		/// <summary>
		/// Runs the base integration first, then opens the two queue counters by name.
		/// </summary>
		protected override void IntegrateCounters()
		{
			base.IntegrateCounters();
			_inboundQueueCounter = new PerformanceCounter(INBOUND_QUEUE_PERFORMANCE_COUNTER);
			_outboundQueueCounter = new PerformanceCounter(OUTBOUND_QUEUE_PERFORMANCE_COUNTER);
		}
		
		/// <summary>
		/// NumberOfItems32 is an instantaneous 32-bit count, which suits a queue length that rises
		/// and falls.
		/// </summary>
		protected override void IntegrateCountersCallback(ref CounterCreationDataCollection counters)
		{
			base.IntegrateCountersCallback(ref counters);
			CounterCreationData counter = new CounterCreationData();
			counter.CounterName = INBOUND_QUEUE_PERFORMANCE_COUNTER;
			counter.CounterHelp = "Number of emails in inbound queue";
			counter.CounterType = PerformanceCounterType.NumberOfItems32;
			counters.Add(counter);

			counter = new CounterCreationData();
			counter.CounterName = OUTBOUND_QUEUE_PERFORMANCE_COUNTER;
			counter.CounterHelp = "Number of emails in outbound queue";
			counter.CounterType = PerformanceCounterType.NumberOfItems32;
			counters.Add(counter);
		}

		protected override void RemoveCounters()
		{
			base.RemoveCounters();
			try
			{
				// The counters are disposed only while the category still exists. Any exception is
				// published when the exception log is enabled and otherwise dropped.
				if (PerformanceCounterCategory.Exists(CategoryName))
				{
					if (_inboundQueueCounter != null)
					{
						_inboundQueueCounter.Dispose();
						_inboundQueueCounter = null;
					}

					if (_outboundQueueCounter != null)
					{
						_outboundQueueCounter.Dispose();
						_outboundQueueCounter = null;
					}
				}
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex);
				}
			}
		}

		public override void IncrementPerformanceCounter(PerformanceCounterTypeEnum type)
		{
			// Queue types go through the keyed overload with Guid.Empty, because the overrides
			// below do not use the key for these types.
			if (type == MailGatewayPerformanceCounterTypeEnum.InboundQueue || type == MailGatewayPerformanceCounterTypeEnum.OutboundQueue)
			{
				base.IncrementPerformanceCounter(type, Guid.Empty);

				return;
			}

			base.IncrementPerformanceCounter(type);
		}
		
		public override void IncrementPerformanceCounter(PerformanceCounterTypeEnum type, Guid key, long startTick)
		{
			// Does nothing while the container is disabled. Queue types change the gateway
			// counters directly, and all other types go to the base.
			if (_enabled)
			{
				if (type == MailGatewayPerformanceCounterTypeEnum.InboundQueue)
				{
					_inboundQueueCounter.Increment();
				}
				else if (type == MailGatewayPerformanceCounterTypeEnum.OutboundQueue)
				{
					_outboundQueueCounter.Increment();
				}
				else
				{
					base.IncrementPerformanceCounter(type, key, startTick);
				}
			}
		}

		public override void DecrementPerformanceCounter(PerformanceCounterTypeEnum type)
		{
			if (type == MailGatewayPerformanceCounterTypeEnum.InboundQueue || type == MailGatewayPerformanceCounterTypeEnum.OutboundQueue)
			{
				base.DecrementPerformanceCounter(type, Guid.Empty);

				return;
			}
			
			base.DecrementPerformanceCounter(type);
		}

		public override void DecrementPerformanceCounter(PerformanceCounterTypeEnum type, Guid key, long startTick)
		{
			if (_enabled)
			{
				if (type == MailGatewayPerformanceCounterTypeEnum.InboundQueue)
				{
					_inboundQueueCounter.Decrement();
				}
				else if (type == MailGatewayPerformanceCounterTypeEnum.OutboundQueue)
				{
					_outboundQueueCounter.Decrement();
				}
				else
				{
					base.DecrementPerformanceCounter(type, key, startTick);
				}
			}
		}

		public override long GetValue(PerformanceCounterTypeEnum type, Guid key)
		{
			// long.MinValue is returned when the container is disabled, which keeps that case
			// apart from a real count of zero.
			long val = long.MinValue;
			if (_enabled)
			{
				if (type == MailGatewayPerformanceCounterTypeEnum.InboundQueue)
				{
					val = _inboundQueueCounter.Value;
				}
				else if (type == MailGatewayPerformanceCounterTypeEnum.OutboundQueue)
				{
					val = _outboundQueueCounter.Value;
				}
				else
				{
					val = base.GetValue(type, key);
				}
			}

			return val;
		}
		
		#endregion
	}
	
	#endregion


	#region MailGatewayPerformanceCounterTypeEnum

	public sealed class MailGatewayPerformanceCounterTypeEnum : PerformanceCounterTypeEnum
	{
		#region Constants

		/// <summary>
		/// Values 9 and 10 identify the queue types, and ResolveType maps the same numbers back.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum InboundQueue = new MailGatewayPerformanceCounterTypeEnum(9, "InboundQueue");
		public static readonly PerformanceCounterTypeEnum OutboundQueue = new MailGatewayPerformanceCounterTypeEnum(10, "OutboundQueue");
		#endregion	


		#region Constructors

		private MailGatewayPerformanceCounterTypeEnum(byte value, string description) : base(value, description)
		{
		}

		#endregion


		#region Internal static members

		private static PerformanceCounterTypeEnum ResolveType(byte value)
		{
			switch (value)
			{
				case 9: return InboundQueue;
				case 10: return OutboundQueue;

				// Any other value is resolved by the base enum.
				default: return PerformanceCounterTypeEnum.ResolveType(value);
			}
		}

		#endregion
	}
	
	#endregion
}
