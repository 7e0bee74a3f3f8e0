/*
 * Base for a queue that worker threads drain, handing each item to the derived type's
 * ProcessQueueObject. Enqueue adds an item under SyncObject and pulses one waiting worker.
 * StopQueue sets the stop flag, wakes every waiter, then joins the threads in _wrkThread and
 * aborts any that are still running. The derived type creates _enqueued and the threads; Enqueue
 * throws while _enqueued is null.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Datatypes
{
	/// <summary>
	/// Defines the functionality of the QueueProcessor class
	/// </summary>
	abstract public class QueueProcessor<T> : IDisposable where T : class
	{
		#region Members
		protected Thread[] _wrkThread;
		private bool _disposed;
		private bool _isStopped = false;
		private Int32 _enqueuedCount = 0;
		#endregion

		#region Protected fields
		protected readonly object SyncObject = new Object();
		protected Queue<T> _enqueued = null;
		#endregion

		#region Abstract methods
		protected abstract void ProcessQueueObject(ref T item);
		#endregion

		#region Construction
		~QueueProcessor()
		{
			Dispose(false);
		}
		#endregion

		#region Public Properties
		public Int32 Count
		{
			get { return _enqueuedCount; }
		}
		#endregion

		#region IQueueProcessor Members
		virtual public void StopQueue()
		{
			try
			{
				_isStopped = true;
				if (_wrkThread != null)
				{
					lock (SyncObject)
				{
						Monitor.PulseAll(SyncObject);
					}
					// Give it CpuCount-1 milliseconds to be stopped nicely
					Thread.Sleep(EnvironmentEx.ProcessorCount - 1);
					foreach (var thread in _wrkThread) // wait for the thread join
					{
						if (thread != null)
						{
							// Each thread gets up to five seconds; any thread still alive after
							// all the joins is aborted.
							thread.Join(new TimeSpan(0, 0, 5));
						}
					}
					foreach (var thread in _wrkThread) // abort threads that are still alive
					{
						if (thread != null && thread.IsAlive)
						{
							ThreadHelper.AbortThread(thread);
						}
					}
					// Nulling the array makes a later StopQueue skip the shutdown.
					_wrkThread = null;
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
		/// <summary>
		/// Enqueues the item.
		/// </summary>
		/// <param name="item">The item.</param>
		private void Enqueue(T item, Boolean pulse)
		{
			lock (SyncObject)
			{
				_enqueued.Enqueue(item);
				_enqueuedCount++;
				if (pulse)
				{
					Monitor.Pulse(SyncObject);
				}
			}
		}
		virtual public void Enqueue(T item)
		{
			Enqueue(item, true);
		}
		#endregion
		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		virtual protected void Dispose(bool disposing)
		{
			if (_disposed == false)
			{
				// The flag is set before StopQueue, so Dispose and the finalizer stop the queue
				// only once between them.
				_disposed = true;
				StopQueue();
			}
		}
		#endregion
	}
}
