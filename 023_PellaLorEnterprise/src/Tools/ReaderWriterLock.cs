/*
 * A reentrant reader-writer lock built on Monitor, with all state guarded by SyncRoot. Writers
 * wait on the condition variable wQ while readers wait directly on SyncRoot, so releases wake
 * readers with PulseAll on SyncRoot and writers with a pulse on wQ. Owners are tracked by thread:
 * one writer with a nesting count, and a list holding one entry per reader acquire.
 * CheckThreadState drops entries for threads that have died, so a thread that ends without
 * releasing does not block the others forever.
 */
using System.Collections;

namespace PellaLor.Enterprise.Tools
{
	public sealed class ReaderWriterLock
	{
		/// <summary>
		/// Condition variable tied to the outer monitor _m: Wait releases _m, sleeps on its own
		/// SyncLock, and takes _m back before returning, even if the wait throws.
		/// </summary>
		struct CV 
		{
			readonly object SyncLock;
			readonly object _m;
			
			public CV(object m)
			{
				SyncLock = new object();
				lock (SyncLock) { _m = m; };
			}
			
			public void Wait()
			{ 
				bool taken = false;
                try {
                    lock (SyncLock)
                    {
                        // _m is exited only while SyncLock is held, so a Pulse, which also needs
                        // SyncLock, cannot fall between the release and the Wait.
                        System.Threading.Monitor.Exit(_m);
                        taken = true;
                        System.Threading.Monitor.Wait(SyncLock);
                    }
                }
                finally
                {
                    // _m is re-entered only if it was exited, so the caller holds it again on
                    // every exit path.
                    if (taken)
                        System.Threading.Monitor.Enter(_m);
                }
			}
			
			public void Pulse()
			{
				lock (SyncLock) 
				{ 
					System.Threading.Monitor.Pulse(SyncLock); 
				}
			}
			

			public void PulseAll()
			{ 
				lock (SyncLock) 
				{ 
				    System.Threading.Monitor.PulseAll(SyncLock); 
				}
			}		
		}
		
		readonly object SyncRoot;

		byte _readWaiters;
		byte _writeWaiters;
		CV wQ;

		System.Threading.Thread _writerThread;
		ArrayList _readerThreadList;
		byte _writerThreadWriterCount;
		
		
		/// <summary>
		/// Clears the writer and its count when the writer thread has died, and removes dead reader
		/// threads, walking backwards so RemoveAt does not shift entries not yet visited.
		/// </summary>
		bool CheckThreadState()
		{
			bool isWriteLocked = true;
			if (_writerThread != null && !_writerThread.IsAlive)
			{
				isWriteLocked = false;
				_writerThreadWriterCount = 0;
				_writerThread = null;
			}

			int i = _readerThreadList.Count - 1;
			for (; i != -1; i--)
			{
				if (!(_readerThreadList[i] as System.Threading.Thread).IsAlive)
				{
					_readerThreadList.RemoveAt(i);
				}
			}

			return isWriteLocked;
		}

		public void AcquireWriterLock()
		{
			lock (SyncRoot)
			{
				CheckThreadState();
				try 
				{
					_writeWaiters++;
					// The thread already holding the write lock re-enters without waiting; any
					// other thread waits while a writer count or a reader entry remains.
					while (_writerThread != System.Threading.Thread.CurrentThread && (_writerThreadWriterCount != 0 || _readerThreadList.Count != 0))
					{
						wQ.Wait();
					}
				}
				finally
				{
					_writeWaiters--;
				}

				_writerThread = System.Threading.Thread.CurrentThread;
				_writerThreadWriterCount++;
			}
		}

		public void AcquireReaderLock()
		{
			lock (SyncRoot)
			{
				CheckThreadState();
				if (_writerThread != System.Threading.Thread.CurrentThread)
				{
					try
					{
						_readWaiters++;
						// With writers waiting, a reader wakes one writer and waits for a pulse on
						// SyncRoot, giving writers a turn before it goes on.
						if (_writeWaiters != 0)
						{
							wQ.Pulse();
							System.Threading.Monitor.Wait(SyncRoot);
						}

						while (_writerThreadWriterCount != 0)
						{
							System.Threading.Monitor.Wait(SyncRoot);
						}
					}
					finally
					{
						_readWaiters--;
					}
				}
				// Added once per acquire, also when the caller holds the write lock;
				// ReleaseReaderLock removes one entry per call.
				_readerThreadList.Add(System.Threading.Thread.CurrentThread);
			}
		}

		public void ReleaseWriterLock()
		{
			bool pulse = false;

			lock (SyncRoot)
			{
				if (_writerThread == System.Threading.Thread.CurrentThread)
				{
					if (--_writerThreadWriterCount == 0)
					{
						_writerThread = null;
					}
				}

				CheckThreadState();
				if (_writerThreadWriterCount == 0 || _writerThread != System.Threading.Thread.CurrentThread)
				{
					// Waiting readers are preferred: if any wait they are all woken; otherwise one
					// writer is pulsed after SyncRoot is released.
					if (_readWaiters != 0)
					{
						System.Threading.Monitor.PulseAll(SyncRoot);
					}
					else
					{
						pulse = true;
					}
				}
			}

			// Pulsed outside SyncRoot; CV.Pulse needs only its own SyncLock.
			if (pulse) wQ.Pulse();
		}

		public void ReleaseReaderLock()
		{
			bool pulse = false;

			lock (SyncRoot)
			{
				CheckThreadState();
				if (_writeWaiters != 0)
				{
					pulse = true;
				}

				// Removes the last entry for this thread only, undoing one nested acquire.
				int i = _readerThreadList.Count - 1;
				System.Threading.Thread readerThread = System.Threading.Thread.CurrentThread;
				for (; i != -1; i--)
				{
					if ((_readerThreadList[i] as System.Threading.Thread) == readerThread)
					{
						_readerThreadList.RemoveAt(i);
						break;
					}
				}
			}

			if (pulse) wQ.Pulse();
		}
	}
}
