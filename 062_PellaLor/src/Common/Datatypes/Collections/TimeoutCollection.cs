/*
 * Base for collections that expire entries on a timer. Start registers one TaskItem with
 * TaskTimer.Current that fires CheckCacheTimeout after timeoutSeconds. CheckCacheTimeout removes
 * the item, runs the subclass's CheckCacheTimeoutCallback, and registers a fresh item only if
 * ShouldRestart is true. All three hold the writer lock exposed as SyncObject. Nothing is
 * scheduled once Configuration.ShutdownFlag is set or when no TaskTimer exists.
 */
using System;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes.Collections
{
	[ComVisible(false)]
	public abstract class TimeoutCollection : IDisposable
	{
		readonly int _timeoutSeconds;
		IReaderWriterLock _syncObject = new SpinReaderWriterLock();
		
		TaskItem _taskItem;

		protected TimeoutCollection(int timeoutSeconds)
		{
			_timeoutSeconds = timeoutSeconds;
		}
		
		~TimeoutCollection()
		{
			Dispose(false);
		}

		public IReaderWriterLock SyncObject
		{
			get
			{
				return _syncObject;
			}
		}

		/// <summary>
		/// Subclasses stamp entries with this value; with 60 seconds, an entry added now expires
		/// one minute after the current UTC time.
		/// </summary>
		protected DateTime NewTimeout
		{
			get
			{
				return DateTime.UtcNow.AddSeconds(_timeoutSeconds);
			}
		}

		protected void Start()
		{
			using (ReaderWriterLockManager lockObj = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				// A non-null _taskItem means a check is already pending, so repeated Start calls
				// schedule only one.
				if (_taskItem == null && !Configuration.ShutdownFlag && TaskTimer.Current != null)
				{
					_taskItem = new TaskItem(DateTime.UtcNow.AddSeconds(_timeoutSeconds), CheckCacheTimeout);
					TaskTimer.Current.AddTaskItem(_taskItem);
				}
			}
		}

		protected void Stop()
		{
			using (ReaderWriterLockManager lockObj = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				if (_taskItem != null && !Configuration.ShutdownFlag && TaskTimer.Current != null)
				{
					TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
				}
			}
		}

		protected void CheckCacheTimeout()
		{
			using (ReaderWriterLockManager lockObj = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				Stop();

				// Exceptions from the subclass are swallowed so that ShouldRestart is still
				// consulted and the timer can continue.
				try
				{
					CheckCacheTimeoutCallback();
				}
				catch (Exception)
				{ }

				if (ShouldRestart)
				{
					Start();
				}
			}
		}

		protected abstract void CheckCacheTimeoutCallback();
		protected abstract bool ShouldRestart
		{
			get;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_syncObject != null)
				{
					_syncObject.Dispose();
					_syncObject = null;
				}

				if (_taskItem != null && !Configuration.ShutdownFlag && TaskTimer.Current != null)
				{
					TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
				}
			}
		}
	}
}
