/*
 * Keeps ProcessingTransaction objects in a TimeoutDictionaryCache keyed by a uint ID, created with
 * a 120-second timeout. AddTransaction increments a shared counter and stores the transaction
 * under the new value, taking the cache's writer lock. GetTransaction takes a reader lock, or a
 * writer lock when it removes, and either removes the entry or calls Revive on it. Disposal
 * releases the cache.
 */
namespace PellaLor.Exchange.Processing
{
	using System;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Datatypes.Collections;
	using PellaLor.Common.Threading;

	//
	// SafeGuard Extension
	//
	internal sealed class ProcessingTransactionManager: IDisposable
	{
		#region "Constants"

		private const int DEFAULT_CACHETIMEOUT_SECONDS = 120;

		#endregion // Constants


		#region "Members"

		/// <summary>
		/// The counter is incremented before each use, so the first ID issued is 1.
		/// </summary>
		private uint _nextTransactionID = uint.MinValue;

		private TimeoutDictionaryCache<uint, ProcessingTransaction> _transactionCache = null;

		#endregion // Members


		#region "Constructor/Destructor"

		internal ProcessingTransactionManager()
		{
			this._transactionCache = new TimeoutDictionaryCache<uint, ProcessingTransaction>( DEFAULT_CACHETIMEOUT_SECONDS );
		} // ProcessingTransactionManager


		~ProcessingTransactionManager()
		{
			this.Dispose( false );
		} // ~ProcessingTransactionManager

		#endregion // Constructor/Destructor


		#region "Methods"

		/// <summary>
		/// This shares the counter with AddTransaction, so an ID handed out here is never used as a
		/// cache key there.
		/// </summary>
		internal uint GetTransactionID()
		{
			this._nextTransactionID++;

			return this._nextTransactionID;
		} // GetTransactionID


		internal uint AddTransaction( ProcessingTransaction transaction )
		{
			using ( ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager( this._transactionCache.SyncObject, ReaderWriterLockTypeEnum.Writer ) )
			{
				this._nextTransactionID++;

				this._transactionCache.Add( this._nextTransactionID, transaction );

				return this._nextTransactionID;
			}
		} // AddTransaction


		/// <summary>
		/// Returns null when the ID is not in the cache.
		/// </summary>
		internal ProcessingTransaction GetTransaction( uint transactionID, bool remove )
		{
			using ( ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager( this._transactionCache.SyncObject, ( remove ) ? ReaderWriterLockTypeEnum.Writer : ReaderWriterLockTypeEnum.Reader ) )
			{
				// Check if we have a transaction with this transactionID.
				if( this._transactionCache.ContainsKey( transactionID ) )
				{
					ProcessingTransaction transaction = this._transactionCache[ transactionID ];

					// Check if we are removing or updating.
					if( remove )
					{
						this._transactionCache.Remove( transactionID );
					}
					else
					{
						this._transactionCache.Revive( transactionID );
					}

					// Return the transaction found.

					return transaction;
				}
			}

			// No such transaction could be found.
			return null;
		} // GetTransaction


		internal void RemoveTransaction( uint transactionID )
		{
			this._transactionCache.Remove( transactionID );
		} // RemoveTransaction

	#region "Dispose"
		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		} // Dispose

		
		/// <summary>
		/// The null check makes repeated Dispose calls do nothing. The disposing flag is not read,
		/// so the finalizer path does the same work.
		/// </summary>
		private void Dispose( bool disposing )
		{
			if( null != this._transactionCache )
			{
				this._transactionCache.Dispose();
				this._transactionCache = null;
			}
		} // Dispose
	#endregion //Dispose

		#endregion // Methods
	} // ProcessingTransactionManager
} // namespace PellaLor.Exchange
