/*
 * Hands out ADODB Record, Recordset, Connection and Stream COM objects and frees them with
 * Marshal.ReleaseComObject, through one process-wide instance reached by Current. Each object kind
 * has its own lock, picked by indexing _locks with the ObjectTypes value, so work on one kind
 * never waits on another. The Get methods create a fresh COM object on every call, and the Release
 * methods free the object passed in. Dispose empties the per-kind stacks under the same locks and
 * clears the shared instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using ADODB;

namespace PellaLor.Enterprise.Tools.COM.ADO
{
    public class ADOObjectPool : IDisposable
    {
        /// <summary>
        /// These values double as indexes into _locks, so they must stay 0 to 3 in step with that
        /// array's four entries.
        /// </summary>
        private enum ObjectTypes
        {
            Record = 0,
            RecordSet = 1,
            Connection = 2,
            Stream = 3
        }

        private const bool USEPOOL = false;

        private static ADOObjectPool _instance;

        /// <summary>
        /// This flag is set at the start of Dispose, so a second call, whether explicit or from the
        /// finalizer, does nothing.
        /// </summary>
        private bool _disposed;
        private object[] _locks = new object[] { new object(), new object(), new object(), new object() };

        private ADOObjectPool()
        {
        }

        /// <summary>
        /// Runs Dispose when the instance is collected, so COM references still on the stacks get
        /// released even if Dispose was never called.
        /// </summary>
        ~ADOObjectPool()
        {
            Dispose();
        }

        public static ADOObjectPool Current
        {
            get
            {
                if (_instance == null)
                    _instance = new ADOObjectPool();

                return _instance;
            }
        }

        #region Stacks - COM ADO

        private Stack<Record> _recordObjectPool = new Stack<Record>();
        private Stack<Recordset> _recordSetObjectPool = new Stack<Recordset>();
        private Stack<Connection> _connectionObjectPool = new Stack<Connection>();
        private Stack<Stream> _streamObjectPool = new Stack<Stream>();

        #endregion

        #region Read/Update/Append ADO Record Object

        /// <summary>
        /// Takes the Record lock for the allocation and returns a new RecordClass on each call. The
        /// caller owns the object until it passes it to ReleaseRecordObject.
        /// </summary>
        public Record GetRecordObject()
        {
            Monitor.Enter(_locks[(int)ObjectTypes.Record]);
            try
            {
                    return new RecordClass();
            }
            finally
            {
                Monitor.Exit(_locks[(int)ObjectTypes.Record]);
            }
        }

        /// <summary>
        /// A null argument is ignored. The COM object is released at once, but only this method's
        /// copy of the reference is cleared, so the caller must not use the object afterwards.
        /// </summary>
        public void ReleaseRecordObject(Record record)
        {
            if (record != null)
            {
                Monitor.Enter(_locks[(int)ObjectTypes.Record]);
                try
                {
                        FinalizeRecord(ref record);
                }
                finally
                {
                    Monitor.Exit(_locks[(int)ObjectTypes.Record]);
                }
            }
        }

        #endregion

        #region Read/Update/Append ADO RecordSet Object

        /// <summary>
        /// Follows the same pattern as the Record methods, under the RecordSet lock.
        /// </summary>
        public Recordset GetRecordSetObject()
        {
            Monitor.Enter(_locks[(int)ObjectTypes.RecordSet]);
            try
            {
                    return new RecordsetClass();
            }
            finally
            {
                Monitor.Exit(_locks[(int)ObjectTypes.RecordSet]);
            }
        }

        public void ReleaseRecordSetObject(Recordset recordSet)
        {
            if (recordSet != null)
            {
                Monitor.Enter(_locks[(int)ObjectTypes.RecordSet]);
                try
                {
                        FinalizeRecordSet(ref recordSet);
                }
                finally
                {
                    Monitor.Exit(_locks[(int)ObjectTypes.RecordSet]);
                }
            }
        }

        #endregion

        #region Read/Update/Append ADO Connection Object

        public Connection GetConnectionObject()
        {
            Monitor.Enter(_locks[(int)ObjectTypes.Connection]);
            try
            {
                    return new ConnectionClass();
            }
            finally
            {
                Monitor.Exit(_locks[(int)ObjectTypes.Connection]);
            }
        }

        public void ReleaseConnectionObject(Connection connection)
        {
            if (connection != null)
            {
                Monitor.Enter(_locks[(int)ObjectTypes.Connection]);
                try
                {
                        FinalizeConnection(ref connection);
                }
                finally
                {
                    Monitor.Exit(_locks[(int)ObjectTypes.Connection]);
                }
            }
        }

        #endregion

        #region Read/Update/Append ADO Stream Object

        public Stream GetStreamObject()
        {
            Monitor.Enter(_locks[(int)ObjectTypes.Stream]);
            try
            {
                    return new StreamClass();
            }
            finally
            {
                Monitor.Exit(_locks[(int)ObjectTypes.Stream]);
            }
        }

        public void ReleaseStreamObject(Stream stream)
        {
            if (stream != null)
            {
                Monitor.Enter(_locks[(int)ObjectTypes.Stream]);
                try
                {
                        FinalizeStream(ref stream);
                }
                finally
                {
                    Monitor.Exit(_locks[(int)ObjectTypes.Stream]);
                }
            }
        }

        #endregion

        /// <summary>
        /// Each kind is drained under its own lock, one kind after another, so a concurrent Get or
        /// Release of that kind waits until its drain finishes.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                Monitor.Enter(_locks[(int)ObjectTypes.Record]);
                try
                {
                    Record current = null;
                    // The count is read once before popping, so the loop runs exactly as many
                    // times as there were items when it started.
                    for (int i = 0, count = _recordObjectPool.Count; i != count; i++)
                    {
                        current = _recordObjectPool.Pop();
                        FinalizeRecord(ref current);
                    }
                    _recordObjectPool = null;
                }
                finally
                {
                    Monitor.Exit(_locks[(int)ObjectTypes.Record]);
                }

                Monitor.Enter(_locks[(int)ObjectTypes.RecordSet]);
                try
                {
                    Recordset current = null;
                    for (int i = 0, count = _recordSetObjectPool.Count; i != count; i++)
                    {
                        current = _recordSetObjectPool.Pop();
                        FinalizeRecordSet(ref current);
                    }
                }
                finally
                {
                    Monitor.Exit(_locks[(int)ObjectTypes.RecordSet]);
                }

                Monitor.Enter(_locks[(int)ObjectTypes.Connection]);
                try
                {
                    Connection current = null;
                    for (int i = 0, count = _connectionObjectPool.Count; i != count; i++)
                    {
                        current = _connectionObjectPool.Pop();
                        FinalizeConnection(ref current);
                    }
                }
                finally
                {
                    Monitor.Exit(_locks[(int)ObjectTypes.Connection]);
                }

                Monitor.Enter(_locks[(int)ObjectTypes.Stream]);
                try
                {
                    Stream current = null;
                    for (int i = 0, count = _streamObjectPool.Count; i != count; i++)
                    {
                        current = _streamObjectPool.Pop();
                        FinalizeStream(ref current);
                    }
                }
                finally
                {
                    Monitor.Exit(_locks[(int)ObjectTypes.Stream]);
                }

                // Clearing the static reference lets the next Current call build a fresh pool.
                _instance = null;
            }
        }

        /// <summary>
        /// Each Finalize helper releases the runtime callable wrapper and nulls the variable passed
        /// by ref. A null input is skipped, so calling a helper twice on the same variable is
        /// harmless.
        /// </summary>
        private void FinalizeRecord(ref Record current)
        {
            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                current = null;
            }
        }

        private void FinalizeRecordSet(ref Recordset current)
        {
            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                current = null;
            }
        }

        private void FinalizeConnection(ref Connection current)
        {
            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                current = null;
            }
        }

        private void FinalizeStream(ref Stream current)
        {
            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                current = null;
            }
        }
    }
}
