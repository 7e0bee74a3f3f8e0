/*
 * Hands out exOLEDB ADO COM objects (Record, Recordset, Connection, Stream) and releases them
 * again through Marshal.ReleaseComObject. Every Get method builds a new object, and the caller
 * owns it until it passes that object to the matching Release method. A single instance is created
 * when the type is first used and is registered with SingletonDisposer. Disposing it clears the
 * static instance, so later reads of Current return null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
    /// <summary>
    /// Used to create and release exOLEDB ADO objects.
    /// </summary>
    internal sealed class ADOObjectPool : ISingleton, IDisposable
    {
        #region Construction and destruction

        /// <summary>
        /// Built when the type is initialized, so Current always returns this one object until
        /// Dispose runs.
        /// </summary>
        private static ADOObjectPool _instance = new ADOObjectPool();

        /// <summary>
        /// Registering here hands the lifetime of the singleton to SingletonDisposer.
        /// </summary>
        private ADOObjectPool() { SingletonDisposer.Current.Register( this, true ); }

        /// <summary>
        /// Dispose suppresses finalization, so after an explicit Dispose this finalizer does not
        /// run again.
        /// </summary>
        ~ADOObjectPool() { this.Dispose(); }

        /// <summary>
        /// Gets the current singleton instance of this class.
        /// </summary>
        internal static ADOObjectPool Current
        {
            // Returns null once Dispose has run, because nothing creates a replacement instance.
            get { return _instance; }
        }
        #endregion
        #region IDisposable implementation

        /// <summary>
        /// Makes disposal run only once; a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Called when disposing this instance.
        /// </summary>
        public void Dispose()
        {   this.Dispose( true );
            System.GC.SuppressFinalize( this );
        }

        private void Dispose( bool disposing )
        {   if ( !_disposed )
            {   _disposed = true;
                // Clearing the static field detaches the singleton, and Current returns null from
                // then on.
                _instance = null;
            }
        }
        #endregion
        #region FinalizeObject

        /// <summary>
        /// The ref parameter clears only the variable that is passed in. The Release methods pass
        /// their own parameter, so the caller's variable still holds the released wrapper and must
        /// not be used again.
        /// </summary>
        private static void FinalizeRecord( ref ADODB.Record current )
        {   if ( current != null )
            {   Marshal.ReleaseComObject( current );
                current = null;
            }
        }

        private static void FinalizeRecordSet( ref ADODB.Recordset current )
        {   if ( current != null )
            {   Marshal.ReleaseComObject( current );
                current = null;
            }
        }

        private static void FinalizeConnection( ref ADODB.Connection current )
        {   if ( current != null )
            {   Marshal.ReleaseComObject( current );
                current = null;
            }
        }

        private static void FinalizeStream( ref ADODB.Stream current )
        {   if ( current != null )
            {   Marshal.ReleaseComObject( current );
                current = null;
            }
        }
        #endregion
        #region Private members

        private readonly object RecordObjectPoolSyncObject = null;
        private readonly object RecordSetObjectPoolSyncObject = null;
        private readonly object ConnectionObjectPoolSyncObject = null;
        private readonly object StreamObjectPoolSyncObject = null;

        private readonly Stack<ADODB.Record> _recordObjectPool = null;
        private readonly Stack<ADODB.Recordset> _recordSetObjectPool = null;
        private readonly Stack<ADODB.Connection> _connectionObjectPool = null;
        private readonly Stack<ADODB.Stream> _streamObjectPool = null;
        #endregion
        #region Public features

        #region Record object

        /// <summary>
        /// Each call returns a new COM object that the caller must later hand to
        /// ReleaseRecordObject.
        /// </summary>
        internal ADODB.Record GetRecordObject()
        {   return new ADODB.Record();
        }

        /// <summary>
        /// A null record is ignored. Otherwise ReleaseComObject lowers the wrapper's reference
        /// count.
        /// </summary>
        internal void ReleaseRecordObject( ADODB.Record record )
        {   if ( record != null )
            {   FinalizeRecord( ref record );
            }
        }
        #endregion
        #region Recordset object

        internal ADODB.Recordset GetRecordSetObject()
        {   return new ADODB.Recordset();
        }

        internal void ReleaseRecordSetObject( ADODB.Recordset recordSet )
        {   if ( recordSet != null )
            {   FinalizeRecordSet( ref recordSet );
            }
        }
        #endregion
        #region Connection object

        internal ADODB.Connection GetConnectionObject()
        {   return new ADODB.Connection();
        }

        internal void ReleaseConnectionObject( ADODB.Connection connection )
        {   if ( connection != null )
            {   FinalizeConnection( ref connection );
            }
        }
        #endregion
        #region Stream object

        internal ADODB.Stream GetStreamObject()
        {   return new ADODB.Stream();
        }

        internal void ReleaseStreamObject( ADODB.Stream stream )
        {   if ( stream != null )
            {   FinalizeStream( ref stream );
            }
        }
        #endregion
        #endregion
        #region ISingleton implementation

        /// <summary>
        /// Gets the disposing strategy, to which the instance is bound.
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            // Unbound is the disposing strategy this singleton reports to SingletonDisposer.
            get { return SingletonDisposeStrategyEnum.Unbound; }
        }
        #endregion
    }
}
