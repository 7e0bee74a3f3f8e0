using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Threading
{
	/// <summary>
	/// The wrapper interface for System.Threading.ReaderWriterLock
	/// </summary>
	[ComVisible(false)]
	public interface IReaderWriterLock : IDisposable
	{
		/// <summary>
		/// <see cref="System.Threading.ReaderWriterLock.TryAcquireReaderLock"/>
		/// </summary>
		bool TryAcquireReaderLock(int millisecondsTimeout);
		
		/// <summary>
		/// <see cref="System.Threading.ReaderWriterLock.TryAcquireWriterLock"/>
		/// </summary>
		bool TryAcquireWriterLock(int millisecondsTimeout);
		
		/// <summary>
		/// <see cref="System.Threading.ReaderWriterLock.AcquireReaderLock"/>
		/// </summary>
		void AcquireReaderLock();
		
		/// <summary>
		/// <see cref="System.Threading.ReaderWriterLock.AcquireWriterLock"/>
		/// </summary>
		void AcquireWriterLock();
		
		/// <summary>
		/// <see cref="System.Threading.ReaderWriterLock.ReleaseReaderLock"/>
		/// </summary>
		void ReleaseReaderLock();

		/// <summary>
		/// <see cref="System.Threading.ReaderWriterLock.ReleaseWriterLock"/>
		/// </summary>
		void ReleaseWriterLock();

		/// <summary>
		/// Status boolean indicating if the wrapper has been disposed
		/// </summary>
		bool IsDisposed{get;}
	}
}
