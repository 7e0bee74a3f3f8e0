using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO;
using PellaLor.Common.Datatypes;
namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// Central log for error and debug outputs
	/// </summary>
	[ComVisible(false)]
    public abstract class DiagnosticLog<TLOGITEM> : QueueProcessor<TLOGITEM>, IPluginConfigurable<ISettings>, ISingleton, IDiagnosticLog
		where TLOGITEM : DiagnosticsLogItem
	{
		private ILogger _dataLogger;

		protected abstract ILogger InitializeDataLogger();
		/// <summary>
		/// Create a Singleton and force it to be run in an own thread for minimum delay
		/// </summary>
        protected DiagnosticLog(string queueName)
            : base(queueName, true, ThreadPriority.BelowNormal)
		{
            if (WhitelabelConfiguration.EventSource == null)
                throw new Exception("EventSource not set - creation of Log-object failed. Please set the EventSource before instantiation.");
            
			// InitializeDataLogger is called from this constructor, before any derived constructor
			// body runs, so overrides must not depend on derived instance fields.
			_dataLogger = InitializeDataLogger();
			
			InitializeQueue();
		}

		~DiagnosticLog()
		{
			Dispose(false);
		}


		/// <summary>
		/// the data area
		/// </summary>
		protected ILogger DataLogger
		{
			get
			{
				return _dataLogger;
			}
		}
        
        public virtual SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.DisposeAsLast;
            }
        }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			
			// Finish the queue
			try
			{
				// Items still queued are written synchronously here; the first failure ends the
				// drain silently and the remaining items are dropped.
				while( Count != 0 )
				{
					TLOGITEM item = _enqueued.Dequeue();
					if (item != default(TLOGITEM))
						ProcessQueueObject(ref item);
				}
			}
			catch (Exception){}
			
			// Dispose the resources
			if (disposing && _dataLogger != null)
			{
				// Disposed only after the drain, because processing an item writes through this
				// logger. Not from the finalizer: the logger's file may be finalized already.
				_dataLogger.Dispose();
				_dataLogger = null;
			}
		}

		protected virtual void PublishToFile(string message)
		{
			this._dataLogger.LogData(message);
		}

		

		protected static void EnsureEventLogSource(string eventSource)
		{
			try
			{
				// Failures here, such as lacking rights to create the source, are ignored; the
				// write below then fails silently as well.
				if (!EventLog.SourceExists(eventSource))
				{
					EventLog.CreateEventSource(eventSource, "Application");
				}
			}
			catch {}
		}
	
		protected virtual void PublishToEventLog(string message, string eventSource, EventLogEntryType entryType, short eventId, short category)
		{
			EnsureEventLogSource(eventSource);
			
			try
			{
				EventLog.WriteEntry(eventSource, message, entryType, eventId, category);
			}
			catch {}
		}

		protected void PublishToEventLog(string message, string eventSource, EventLogEntryType entryType)
		{
			PublishToEventLog(message, eventSource, entryType, 0, 0);
		}

		#region IPluginConfigurable Members

		public abstract ISettings GetSettings();

		public abstract void SetSettings(ISettings settings);		
		#endregion
	}
}
