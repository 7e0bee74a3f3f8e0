/*
 * Hands out ADODB Record, Recordset, Connection and Stream COM objects through one shared
 * instance, and releases them through Marshal.ReleaseComObject. Each kind has its own stack and
 * its own lock, so getting or releasing one kind never waits on another kind. Because USEPOOL is
 * false, every Get call builds a new object, and each Release call frees the COM wrapper instead
 * of pushing it back onto a stack. Dispose drains any stacked objects and clears the shared
 * instance, so the next read of Current builds a fresh pool.
 */
using System;
using System.Collections.Generic;

namespace PellaLor.Enterprise.Tools.COM.ADO
{
	public class ADOObjectPool:IDisposable
	{
	  /// <summary>
	  /// While this is false, the Pop branches in the Get methods never run.
	  /// </summary>
	  private const bool USEPOOL = false;
	  private static ADOObjectPool _instance;
	  private bool _disposed;
      /// <summary>
      /// Indexed by casting ObjectTypes, so Record uses slot 0 and Stream uses slot 3; the four
      /// entries must stay in step with the four enum members, or a new member would index past the
      /// array.
      /// </summary>
      private Object[] _locks = new Object[] {new object(), new object(), new object(), new object()};
      private enum ObjectTypes{Record, RecordSet, Connection, Stream}
	  private Stack<ADODB.Record> _recordObjectPool = new Stack<ADODB.Record>();
	  private Stack<ADODB.Recordset> _recordSetObjectPool = new Stack<ADODB.Recordset>();
	  private Stack<ADODB.Connection> _connectionObjectPool = new Stack<ADODB.Connection>();
	  private Stack<ADODB.Stream> _streamObjectPool = new Stack<ADODB.Stream>();
      
	  private ADOObjectPool()
	  {	  
	  }
	  
	  /// <summary>
	  /// Runs Dispose when the object is collected; the _disposed flag stops a second run from
	  /// draining the stacks again.
	  /// </summary>
	  ~ADOObjectPool()
	  {
	      Dispose();
	  }
	  
	  /// <summary>
	  /// Created lazily on first read, and again after Dispose sets _instance to null.
	  /// </summary>
	  public static ADOObjectPool Current
	  {
        get { if (_instance == null)
                  _instance = new ADOObjectPool();
              return _instance; }
	  }
	  
	  public ADODB.Record GetRecordObject()
	  {
           lock (_locks[(int)ObjectTypes.Record])
           {
               // Read under the lock, so the count and any Pop see the same stack state.
               int i = _recordObjectPool.Count;
               if (USEPOOL)
               {
               	   if (i>0)
               	   {
                       return _recordObjectPool.Pop();
               	   }
               }
               return new ADODB.Record();
           }
	  }
	  
	  public void ReleaseRecordObject(ADODB.Record record)
	  {
           // Null input does nothing and takes no lock.
           if (record != null)
           {
           	lock (_locks[(int)ObjectTypes.Record])
           	{
               	// The ref argument is this method's own parameter, so only that parameter is set
               	// to null; the caller's variable still points at the released wrapper and should
               	// not be used again.
               	FinalizeRecord(ref record);
           	}
           }
	  }
	  
	  public ADODB.Recordset GetRecordSetObject()
	  {
          lock (_locks[(int)ObjectTypes.RecordSet])
          {
              int i = _recordSetObjectPool.Count;
              if (USEPOOL)
              {
              	   if (i>0)
              	   {
                       return _recordSetObjectPool.Pop();
              	   }
              }
              return new ADODB.Recordset();
          }
	  }
	  
	  public void ReleaseRecordSetObject(ADODB.Recordset recordSet)
	  {
          if (recordSet != null)
            lock (_locks[(int)ObjectTypes.RecordSet])
            {
              	FinalizeRecordSet(ref recordSet);
            }
	  }
	  
	  public ADODB.Connection GetConnectionObject()
	  {
           lock (_locks[(int)ObjectTypes.Connection])
           {
               int i = _connectionObjectPool.Count;
               if (USEPOOL)
               {
               	   if (i>0)
               	   {
                       return _connectionObjectPool.Pop();
               	   }
               }
               return new ADODB.Connection();
           }
	  }

	  public void ReleaseConnectionObject(ADODB.Connection connection)
	  {
          if (connection != null)
            lock (_locks[(int)ObjectTypes.Connection])
            {
              	FinalizeConnection(ref connection);
            }
	  }
	  
	  public ADODB.Stream GetStreamObject()
	  {
           lock (_locks[(int)ObjectTypes.Stream])
           {
               int i = _streamObjectPool.Count;
               if (USEPOOL)
               {
               	   if (i>0)
               	   {
                       return _streamObjectPool.Pop();
               	   }
               }
               return new ADODB.Stream();
           }
	  }
	  
	  public void ReleaseStreamObject(ADODB.Stream stream)
	  {
          if (stream != null)
            lock (_locks[(int)ObjectTypes.Stream])
            {
              	FinalizeStream(ref stream);
            }
	  }

	  public void Dispose()
	  {
	      if (_disposed) 
	          return;
	      // Set before draining, so a finalizer run after an explicit Dispose returns at once.
	      _disposed = true;
	      lock (_locks[(int)ObjectTypes.Record])
	      {
		  	ADODB.Record record = null;
            // j holds the starting count, so exactly that many Pops happen; with 3 stacked
            // records, i runs 0, 1, 2.
            for (int i=0, j=_recordObjectPool.Count; i!=j; i++)
            {
          	    record = _recordObjectPool.Pop();
	            FinalizeRecord(ref record);
            }
          	// Only the record stack is set to null here; the other three stacks stay allocated but
          	// empty.
          	_recordObjectPool = null;
          }
          lock (_locks[(int)ObjectTypes.RecordSet])
          {
          	ADODB.Recordset recordSet = null;
            for (int i=0, j=_recordSetObjectPool.Count; i!=j; i++)
            {
          	    recordSet = _recordSetObjectPool.Pop();
	            FinalizeRecordSet(ref recordSet);
            } 
          }
          lock (_locks[(int)ObjectTypes.Connection])
          {
          	ADODB.Connection connection = null;
            for (int i=0, j=_connectionObjectPool.Count; i!=j; i++)
            {
          	    connection = _connectionObjectPool.Pop();
	            FinalizeConnection(ref connection);
            } 
          }
          lock (_locks[(int)ObjectTypes.Stream])
          {
          	ADODB.Stream stream = null;
            for (int i=0, j=_streamObjectPool.Count; i!=j; i++)
            {
          	    stream = _streamObjectPool.Pop();
	            FinalizeStream(ref stream);
            } 
          }
  	      // Later reads of Current then build a new pool instead of returning this disposed one.
  	      _instance = null;
	  }

      private void FinalizeRecord(ref ADODB.Record current)
      {
	    if (current != null)
	    {
		  // Decrements the runtime wrapper's reference count on the COM object; nulling current
		  // afterwards keeps this ref variable from reaching the released wrapper.
		  System.Runtime.InteropServices.Marshal.ReleaseComObject(current);
		  current = null;
	    }
      }
      
      private void FinalizeRecordSet(ref ADODB.Recordset current)
      {
	    if (current != null)
	    {
		  System.Runtime.InteropServices.Marshal.ReleaseComObject(current);
		  current = null;
	    }  	  
      }
      
      private void FinalizeConnection(ref ADODB.Connection current)
      {
	    if (current != null)
	    {
		  System.Runtime.InteropServices.Marshal.ReleaseComObject(current);
		  current = null;
	    }  	  
      }
      
      private void FinalizeStream(ref ADODB.Stream current)
      {
	    if (current != null)
	    {
		  System.Runtime.InteropServices.Marshal.ReleaseComObject(current);
		  current = null;
	    }  	  
      }
	}
}
