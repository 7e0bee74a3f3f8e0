/*
 * Adds two SMTP queue-size counters, one for the inbound mail queue and one for the outbound mail
 * queue, on top of the counters the base container manages. IntegrateCountersCallback adds their
 * creation data to the collection the base fills, and IntegrateCounters opens instances for them
 * after the base has set up its own. The increment, decrement and value methods check the counter
 * type first. The two queue types are served by the local counters, and every other type goes to
 * the base. The three-argument increment and decrement methods and GetValue do nothing while the
 * inherited _enabled flag is false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.SMTP.Resources;

namespace PellaLor.SMTP.Diagnostics
{
    /// <summary>
    /// The SMTPPerformanceCounterContainer class
    /// </summary>
    internal sealed class SMTPPerformanceCounterContainer : PerformanceCounterContainer
    {
        /// <summary>
        /// Performance counter׳s name which counts the number of email messages stored in the inbound queue.
        /// </summary>
        private const string INBOUND_QUEUE_PERFORMANCE_COUNTER = "# mails in inbound queue";

        /// <summary>
        /// Performance counter׳s name which counts the number of email messages stored in the outbound queue.
        /// </summary>
        private const string OUTBOUND_QUEUE_PERFORMANCE_COUNTER = "# mails in outbound queue";

        /// <summary>
        /// Opened in IntegrateCounters and released in RemoveCounters; it stays null until
        /// IntegrateCounters has run.
        /// </summary>
        private PerformanceCounter _inboundQueueCounter;

        private PerformanceCounter _outboundQueueCounter;

        #region Constructor and Destructor

        /// <summary>
        /// Initializes a new instance of the SMTPPerformanceCounterContainer class
        /// </summary>
        internal SMTPPerformanceCounterContainer(List<IPair<Guid, string>> filterInfo) : base(filterInfo)
        {
        }

        /// <summary>
        /// Finalizes an instance of the SMTPPerformanceCounterContainer class
        /// </summary>
        ~SMTPPerformanceCounterContainer()
        {
            Dispose();
        }

        #endregion Constructor and Destructor

        #region Methods

        /// <summary>
        /// Calls the base first so its counters exist before the queue counters are opened.
        /// </summary>
        protected override void IntegrateCounters()
        {
            base.IntegrateCounters();
            _inboundQueueCounter = new PerformanceCounter(INBOUND_QUEUE_PERFORMANCE_COUNTER);
            _outboundQueueCounter = new PerformanceCounter(OUTBOUND_QUEUE_PERFORMANCE_COUNTER);
        }

        /// <summary>
        /// The counters collection is passed by reference and filled in place, with the base
        /// entries first and then the two queue entries.
        /// </summary>
        protected override void IntegrateCountersCallback(ref CounterCreationDataCollection counters)
        {
            base.IntegrateCountersCallback(ref counters);

            var counterCreationData = new CounterCreationData();
            counterCreationData.CounterName = INBOUND_QUEUE_PERFORMANCE_COUNTER;
            counterCreationData.CounterHelp = "Number of emails in inbound queue";
            // NumberOfItems64 holds a plain running count, so each Increment or Decrement shifts
            // the queue size by one; for example, three enqueues and one dequeue leave 2.
            counterCreationData.CounterType = PerformanceCounterType.NumberOfItems64;
            counters.Add(counterCreationData);
            counterCreationData = new CounterCreationData();
            counterCreationData.CounterName = OUTBOUND_QUEUE_PERFORMANCE_COUNTER;
            counterCreationData.CounterHelp = "Number of emails in outbound queue";
            counterCreationData.CounterType = PerformanceCounterType.NumberOfItems64;
            counters.Add(counterCreationData);
        }

        /// <summary>
        /// Removes the counters.
        /// </summary>
        private void RemoveCounters()
        {
            base.RemoveCounters();

            try
            {
                // Disposal runs only when the category named here exists; otherwise both fields
                // keep their instances.
                if (PerformanceCounterCategory.Exists("PellaLor Mail Gateway Performance Counter category"))
                {
                    if (_inboundQueueCounter != null)
                    {
                        _inboundQueueCounter.Dispose();
                        // Setting the field to null after disposing lets a repeated call skip this
                        // counter.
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
                // Failures are published only when the exception log is enabled; otherwise they
                // are dropped, so this method does not pass them on.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
        }

        /// <summary>
        /// Queue types have no per-key data, so they are forwarded with Guid.Empty as the key;
        /// other types keep the base behaviour.
        /// </summary>
        public override void IncrementPerformanceCounter(PerformanceCounterTypeEnum type)
        {
            if (type == SMTPPerformanceCounterTypeEnum.InboundQueue
                || type == SMTPPerformanceCounterTypeEnum.OutboundQueue)
            {
                IncrementPerformanceCounter(type, Guid.Empty);
            }
            else
            {
                base.IncrementPerformanceCounter(type);
            }
        }

        /// <summary>
        /// The key and startTick are used only when the call falls through to the base.
        /// </summary>
        public override void IncrementPerformanceCounter(PerformanceCounterTypeEnum type, Guid key, long startTick)
        {
            // While the container is disabled, no counter changes, including the base ones reached
            // through the else branch.
            if (_enabled)
            {
                if (type == SMTPPerformanceCounterTypeEnum.InboundQueue)
                {
                    _inboundQueueCounter.Increment();
                }
                else
                    if (type == SMTPPerformanceCounterTypeEnum.OutboundQueue)
                    {
                        _outboundQueueCounter.Increment();
                    }
                    else
                    {
                        base.IncrementPerformanceCounter(type, key, startTick);
                    }
            }
        }

        /// <summary>
        /// Mirrors the single-argument increment: queue types go to the keyed overload with
        /// Guid.Empty, and all others go to the base.
        /// </summary>
        public override void DecrementPerformanceCounter(PerformanceCounterTypeEnum type)
        {
            if (type == SMTPPerformanceCounterTypeEnum.InboundQueue
                || type == SMTPPerformanceCounterTypeEnum.OutboundQueue)
            {
                DecrementPerformanceCounter(type, Guid.Empty);
            }
            else
            {
                base.DecrementPerformanceCounter(type);
            }
        }

        /// <summary>
        /// Uses the same dispatch as the three-argument increment, but lowers the count instead of
        /// raising it.
        /// </summary>
        public override void DecrementPerformanceCounter(PerformanceCounterTypeEnum type, Guid key, long startTick)
        {
            if (_enabled)
            {
                if (type == SMTPPerformanceCounterTypeEnum.InboundQueue)
                {
                    _inboundQueueCounter.Decrement();
                }
                else
                    if (type == SMTPPerformanceCounterTypeEnum.OutboundQueue)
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
            // Int64.MinValue is what the caller gets while the container is disabled, which marks
            // that no reading was taken.
            long output = Int64.MinValue;

            if (_enabled)
            {
                if (type == SMTPPerformanceCounterTypeEnum.InboundQueue)
                {
                    // RawValue returns the current count without any sampling calculation.
                    output = _inboundQueueCounter.RawValue;
                }
                else
                    if (type == SMTPPerformanceCounterTypeEnum.OutboundQueue)
                    {
                        output = _outboundQueueCounter.RawValue;
                    }
                    else
                    {
                        // Any type other than the two queues is resolved by the base using the
                        // given key.
                        output = base.GetValue(type, key);
                    }
            }

            return output;

        }
        #endregion Methods
    }
}
