using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Threading;

namespace PellaLor.Exchange.Processing.Transaction
{
	/// <summary>
	/// Provide management of transaction.
	/// It is used for management of cache of active transaction.
	/// </summary>
	/// <remarks>
	///	Thread Safety: THIS CLASS IS NOT THREAD SAFE.<br/>
	///	Class is thread safe when used under the synchronization lock of <see cref="Processing.Batch"/> whose
	///	transaction are managed by this instace.<br/>
	/// </remarks>
	internal sealed class ProcessingTransactionManager : IDisposable
	{
		#region Constants
		/// <summary>
		/// A transaction that is not looked up for 120 seconds (two minutes) drops out of the
		/// cache.
		/// </summary>
		private const int DEFAULT_CACHETIMEOUT_SECONDS = 120;
		#endregion

		#region Variables
		private TimeoutDictionaryCache<UInt32, IProcessingTransaction> _transactionCache =
			new TimeoutDictionaryCache<UInt32, IProcessingTransaction>(DEFAULT_CACHETIMEOUT_SECONDS);
		private UInt32 _nextTransactionID;

		private readonly HybridTypeObjectPool _transactionObjectPool;
		#endregion

		#region Construction
		private ProcessingTransactionManager()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		internal ProcessingTransactionManager( HybridTypeObjectPool transactionObjectPool )
		{
			_transactionObjectPool = transactionObjectPool;
		}

		/// <summary>
		/// Standard destructor provided for correct disposal - destructor is called by
		/// garbage collector on all unreachable objects.
		/// </summary>
		~ProcessingTransactionManager()
		{
			// This object will be cleaned up by the Dispose method.
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			this.Dispose( false );
		}
		#endregion

		#region Methods
		/// <summary>
		/// Return unique transaction ID.
		/// </summary>
		/// <returns>
		/// Unique transaction ID
		/// </returns>
		internal uint GetTransactionID()
		{
			// Shares the counter with AddTransaction, so both draw from one increasing sequence.
			// Pre-increment makes the first ID 1. In the default unchecked context it wraps to 0
			// after UInt32.MaxValue.
			return ++_nextTransactionID;
		}

		/// <summary>
		/// Add transaction to cache.
		/// </summary>
		/// <param name="transaction">Transaction to add.</param>
		/// <returns> Transaction ID - Returned ID should be used for future manipulating with current transaction. </returns>
		internal uint AddTransaction( IProcessingTransaction transaction )
		{
			using ( ReaderWriterLockManager syncLock = new ReaderWriterLockManager( _transactionCache.SyncObject, ReaderWriterLockTypeEnum.Writer ) )
			{
				// The ID is drawn inside the writer lock, so taking the number and adding the
				// entry happen as one step under the cache lock.
				uint transactionID = ++_nextTransactionID;
				_transactionCache.Add( transactionID, transaction );
				return transactionID;
			}
		}

		/// <summary>
		/// Get transaction from cache.
		/// </summary>
		/// <param name="transactionID">
		/// Unique transaction ID, returned by method <see cref="AddTransaction(IProcessingTransaction)" />.
		/// </param>
		/// <param name="remove">
		/// When <b>true</b> is transaction object removed from the cache.
		/// </param>
		/// <returns>
		/// Required transaction on success.<br/>
		/// <b>null</b> value when transaction does not exist in cache.
		/// </returns>		
		internal IProcessingTransaction GetTransaction( uint transactionID, bool remove )
		{
			// Removal changes the cache, so it needs the writer lock. A plain lookup takes the
			// reader lock.
			using ( ReaderWriterLockManager syncLock = new ReaderWriterLockManager( _transactionCache.SyncObject, remove ? ReaderWriterLockTypeEnum.Writer : ReaderWriterLockTypeEnum.Reader ) )
			{
				IProcessingTransaction o;
				if ( _transactionCache.TryGetValue( transactionID, out o ) )
				{
					// With remove set, the caller takes the transaction out of the cache.
					// Otherwise Revive restarts its expiry, so a transaction that keeps being
					// looked up stays cached.
					if ( remove )
						_transactionCache.Remove( transactionID );
					else
						_transactionCache.Revive( transactionID );
					return o;
				}
				// An unknown ID and an expired one look the same to the caller.
				return null;
			}
		}

		/// <summary>
		/// Release object.
		/// </summary>
		/// <param name="transaction">Released transaction.</param>
		/// <param name="transactionID">Transaction ID.</param>
		internal void RemoveTransaction( IProcessingTransaction transaction, uint transactionID )
		{
			// The entry leaves the cache before the object returns to the pool, which may hand it
			// out again.
			_transactionCache.Remove( transactionID );
			_transactionObjectPool.ReleaseObject( transaction );
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// The dispose method that implements IDisposable.
		/// </summary>
		public void Dispose()
		{
			// Call the following method.
			Dispose( true );

			// Because we're cleaning up the object in the Dispose() method, we don't want 
			// the garbage collector to do it again.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Disposes of this object's resources.
		/// </summary>
		/// <param name="disposing">
		///    <para>False if called from the destructor.</para>
		///    <para>True if called from the Dispose method.</para>
		/// </param>
		private void Dispose( bool disposing )
		{
			// The finalizer path leaves the cache alone. Setting it to null makes a second Dispose
			// do nothing.
			if ( disposing && _transactionCache != null )
			{
				_transactionCache.Dispose();
				_transactionCache = null;
			}
		}
		#endregion
	}
}
