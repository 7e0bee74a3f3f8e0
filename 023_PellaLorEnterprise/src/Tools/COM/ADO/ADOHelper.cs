/*
 * Manages the lifetime of ADODB COM objects: Stream, Record, Recordset and Connection. The
 * ADOHelper Close methods take the caller's variable by ref and close the object if it is still
 * open, ignoring errors. They then pass it either to the ADOObjectPool singleton or straight to
 * Marshal.ReleaseComObject, and set the caller's variable to null. In ADOObjectPool, each Get
 * method constructs a new COM object and each Release method releases the wrapper at once, so with
 * either releaseToPool setting the wrapper is released by the time a Close method returns. Each
 * object type has its own lock, indexed by the ObjectTypes enum.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.Tools.COM.ADO
{
    /// <summary>
    /// Closes adodb COM objects and releases them either to the pool or to COM.
    /// </summary>
    public class ADOHelper
    {
        private ADOHelper()
        {
        }

        //do not test
        public static void CloseStream(ref ADODB.Stream stream, bool releaseToPool = true)
        {
            // A null stream is ignored.
            if (stream != null)
            {
                // Errors from Close are ignored so that the release below still runs; the object
                // must not be used afterwards because the caller's reference is set to null.
                if (stream.State != ADODB.ObjectStateEnum.adStateClosed)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch
                    {
                    }
                }

                if (releaseToPool == true)
                {
                    ADOObjectPool.Current.ReleaseStreamObject(stream);
                }
                else
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(stream);
                }

                stream = null;
            }
        }

		//do not test
		public static void CloseRecord(ref ADODB.Record record, bool releaseToPool = true)
		{
			if (record != null)
			{
				if (record.State != ADODB.ObjectStateEnum.adStateClosed)
				{
					try
					{
						record.Close();
					}
					catch
					{
					}
				}

				if (releaseToPool == true)
				{
					ADOObjectPool.Current.ReleaseRecordObject(record);
				}
				else
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(record);
				}

				record = null;
			}
		}

		public static void CloseRecordSet(ref ADODB.Recordset recordSet, bool releaseToPool = true)
        {
            if (recordSet != null)
            {
                // Recordset.State is typed as int, hence the cast; CloseConnection does the same
                // for Connection.State.
                if (recordSet.State != (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    try
                    {
                        recordSet.Close();
                    }
                    catch
                    {
                    }
                }

                if (releaseToPool == true)
                {
                    ADOObjectPool.Current.ReleaseRecordSetObject(recordSet);
                }
                else
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(recordSet);
                }

                recordSet = null;

            }
        }

        //do not test
        public static void CloseConnection(ref ADODB.Connection connect, bool releaseToPool = true)
        {
            // Unlike the other Close methods, the whole body sits inside one try. If Cancel or
            // Close throws, the release and the nulling are skipped, and the caller's variable
            // still holds the object.
            try
            {
                if (connect == null)
                {
                    return;
                }

                // A connection that is still connecting or executing is cancelled before Close. A
                // connection in any other state that is not closed goes straight to release
                // without Close.
                if (connect.State != (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    if (connect.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    {
                        connect.Close();
                    }
                    else if (connect.State == (int)ADODB.ObjectStateEnum.adStateConnecting)
                    {
                        // try to force close connection

                        connect.Cancel();
                        connect.Close();
                    }
                    else if (connect.State == (int)ADODB.ObjectStateEnum.adStateExecuting)
                    {
                        // try to force close connection

                        connect.Cancel();
                        connect.Close();
                    }
                }

                if (releaseToPool == true)
                {
                    ADOObjectPool.Current.ReleaseConnectionObject(connect);
                }
                else
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(connect);
                }

                connect = null;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Implements a pool of ADODB.Connection and ADODB.Recordset objects.
    /// </summary>
    public class ADOObjectPool : IDisposable
    {
        private const bool USEPOOL = false;

        /// <summary>
        /// The values double as indexes into _locks, so the enum and the array must keep the same
        /// length and order.
        /// </summary>
        private enum ObjectTypes { Record = 0, RecordSet = 1, Connection = 2, Stream = 3 };

        private static ADOObjectPool _instance = null;

        private bool _disposed = false;
        private object[] _locks = { new object(), new object(), new object(), new object() };

        private System.Collections.Stack _recordSetObjectPool = new System.Collections.Stack();
        private System.Collections.Stack _recordObjectPool = new System.Collections.Stack();
        private System.Collections.Stack _connectionObjectPool = new System.Collections.Stack();
        private System.Collections.Stack _streamObjectPool = new System.Collections.Stack();

        /// <summary>
        /// Constructs a new ADOBObjectPool.
        ///
        /// Constructor is private : it is a singleton.
        /// </summary>
        private ADOObjectPool()
        {
        }

        /// <summary>
        /// The finalizer runs Dispose, which releases any pooled wrappers and clears the singleton.
        /// </summary>
        ~ADOObjectPool()
        {
            Dispose();
        }

        /// <summary>
        /// The instance is created lazily on first access. Dispose sets it back to null, so the
        /// next access builds a new pool.
        /// </summary>
        public static ADOObjectPool Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ADOObjectPool();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns a new ADODB.Record object.
        /// </summary>
        /// <returns></returns>
        public ADODB.Record GetRecordObject()
        {
            ADODB.Record result;

            // Under the per-type lock, each call returns a new RecordClass instance; the other Get
            // methods work the same way.
            lock (_locks[(int)ObjectTypes.Record])
            {
                int count = _recordObjectPool.Count;
                result = new ADODB.RecordClass();
            }

            return result;
        }

        public void ReleaseRecordObject(ADODB.Record record)
        {
            if (record != null)
            {
                lock (_locks[(int)ObjectTypes.Record])
                {
                    // FinalizeRecord nulls only this method's parameter. The caller's variable is
                    // cleared by ADOHelper.CloseRecord, not here.
                    FinalizeRecord(ref record);
                }
            }
        }

        public ADODB.Recordset GetRecordSetObject()
        {
            ADODB.Recordset result;

            lock (_locks[(int)ObjectTypes.RecordSet])
            {
                int count = _recordSetObjectPool.Count;
                result = new ADODB.RecordsetClass();
            }

            return result;
        }

        public void ReleaseRecordSetObject(ADODB.Recordset recordSet)
        {
            if (recordSet != null)
            {
                lock (_locks[(int)ObjectTypes.RecordSet])
                {
                    FinalizeRecordSet(ref recordSet);
                }
            }
        }

        public ADODB.Connection GetConnectionObject()
        {
            ADODB.Connection result;

            lock (_locks[(int)ObjectTypes.Connection])
            {
                int count = _connectionObjectPool.Count;

                result = new ADODB.ConnectionClass();
            }

            return result;
        }

        public void ReleaseConnectionObject(ADODB.Connection connection)
        {
            if (connection != null)
            {
                lock (_locks[(int)ObjectTypes.Connection])
                {
                    FinalizeConnection(ref connection);
                }
            }
        }

        public ADODB.Stream GetStreamObject()
        {
            ADODB.Stream result;

            lock (_locks[(int)ObjectTypes.Stream])
            {
                int count = _streamObjectPool.Count;

                result = new ADODB.StreamClass();
            }

            return result;
        }

        public void ReleaseStreamObject(ADODB.Stream stream)
        {
            if (stream != null)
            {
                lock (_locks[(int)ObjectTypes.Stream])
                {
                    FinalizeStream(ref stream);
                }
            }
        }

        /// <summary>
        /// Clears the pool - releases every pooled COM object and resets the singleton.
        /// </summary>
        public void Dispose()
        {
            // The _disposed flag makes a second call do nothing, including the finalizer's call
            // after an explicit Dispose. Each stack is drained under its own lock, and the loop
            // bound is read from Count before popping, so exactly that many items are released.
            if (_disposed == false)
            {
                _disposed = true;

                lock (_locks[(int)ObjectTypes.Record])
                {
                    ADODB.Record current = null;
                    for (int index = 0, total = _recordObjectPool.Count; index != total; ++index)
                    {
                        current = _recordObjectPool.Pop() as ADODB.Record;
                        FinalizeRecord(ref current);
                    }

                    // After Dispose this instance must not be reused: the record stack is now
                    // null, and GetRecordObject reads its Count.
                    _recordObjectPool = null;
                }

                lock (_locks[(int)ObjectTypes.RecordSet])
                {
                    ADODB.Recordset recordCurrent = null;
                    for (int index = 0, total = _recordSetObjectPool.Count; index != total; ++index)
                    {
                        recordCurrent = _recordSetObjectPool.Pop() as ADODB.Recordset;
                        FinalizeRecordSet(ref recordCurrent);
                    }
                }

                lock (_locks[(int)ObjectTypes.Connection])
                {
                    ADODB.Connection current = null;
                    for (int index = 0, total = _connectionObjectPool.Count; index != total; ++index)
                    {
                        current = _connectionObjectPool.Pop() as ADODB.Connection;
                        FinalizeConnection(ref current);
                    }
                }

                lock (_locks[(int)ObjectTypes.Stream])
                {
                    ADODB.Stream current = null;
                    for (int index = 0, total = _streamObjectPool.Count; index != total; ++index)
                    {
                        current = _streamObjectPool.Pop() as ADODB.Stream;
                        FinalizeStream(ref current);
                    }
                }

                // Clearing _instance makes Current build a fresh pool next time. Code still
                // holding the old reference keeps the disposed instance.
                _instance = null;
            }
        }

        /// <summary>
        /// ReleaseComObject decrements the runtime callable wrapper's reference count. Setting
        /// current to null affects only the variable passed by ref. The three Finalize methods
        /// below do the same for their types.
        /// </summary>
        private void FinalizeRecord(ref ADODB.Record current)
        {
            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                current = null;
            }
        }

        private void FinalizeRecordSet(ref ADODB.Recordset current)
        {
            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                current = null;
            }
        }

        private void FinalizeConnection(ref ADODB.Connection current)
        {
            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                current = null;
            }
        }

        private void FinalizeStream(ref ADODB.Stream current)
        {
            if (current != null)
            {
                Marshal.ReleaseComObject(current);
                current = null;
            }
        }
    }
}
