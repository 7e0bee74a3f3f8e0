/*
 * Base for logs that queue their items for worker threads and write them to a file logger or to
 * the Windows event log.
 */
using System;
using System.Diagnostics;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// Defines the base for diagnostic system.
	/// </summary>
	abstract public class DiagnosticLog<TLOGITEM> : QueueProcessor<TLOGITEM>, IDiagnosticLog where TLOGITEM : DiagnosticsLogItem
	{
		private ILogger _dataLogger;

		#region Construction
		~DiagnosticLog()
		{
			Dispose(false);
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			try
			{
				// Once the workers are stopped, the items still queued are processed on the
				// disposing thread; any exception ends the drain silently.
				while(this.Count != 0)
				{
					TLOGITEM item = this._enqueued.Dequeue();
					if (item != null)
					{
						this.ProcessQueueObject(ref item);
					}
				}
			}
			catch(Exception)
			{
				//private class, don't worry about it.
			}
			if (_dataLogger != null)
			{
				_dataLogger.Dispose();
				_dataLogger = null;
			}
		}

		protected virtual void PublishToFile(String message)
		{
			_dataLogger.LogData(message);
		}

		protected static void EnsureEventLogSource(String eventSource)
		{
			try
			{
				// Creating a source needs rights the process may not have; that failure is
				// ignored, and a WriteEntry that then fails is ignored as well.
				if (!EventLog.SourceExists(eventSource))
				{
					EventLog.CreateEventSource(eventSource, "Application");
				}
			}
			catch
			{
				//private class, don't worry about it.
			}
		}
		protected virtual void PublishToEventLog(String message, String eventSource, EventLogEntryType entryType, Int16 eventId, Int16 category)
		{
			EnsureEventLogSource(eventSource);
			try
			{
				EventLog.WriteEntry(eventSource, message, entryType, (int) eventId, category);
			}
			catch
			{
				//private class, don't worry about it.
			}
		}
	}
}
