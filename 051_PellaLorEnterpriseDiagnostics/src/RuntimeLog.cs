namespace PellaLor.Enterprise.Diagnostics
{
  using System;
  using System.Collections;
  using System.Diagnostics;
  using System.Data;

  /// <summary>
  /// Provides accessibility to the runtime log data to be presented to the user.
  /// </summary>
  public class RuntimeLog
  {
    #region Private Constants
    
    private const int MAX_AGE_SECONDS = 60;
    private const int MAX_LOG_SIZE = 20;
    #endregion
    #region Private Constructors

    private static RuntimeLog _instance = new RuntimeLog();
    private RuntimeLog()
    { }

    #endregion

    #region Public Properties
    
    /// <summary>
    /// Gets a reference to the current <see cref="RuntimeLog"/> instance.
    /// </summary>
    static public RuntimeLog Current
    {
      get { return _instance; }
    }

    #endregion

    #region Private Members

    /// <summary>
    /// The capacity of 25 is above the largest count AddLogEntry ever leaves (19), so this queue
    /// never has to grow. All access goes through the synchronized wrapper, which locks on the
    /// inner queue's SyncRoot.
    /// </summary>
    private LogEntryQueue _logEntryQueue = LogEntryQueue.Synchronized(new LogEntryQueue(MAX_LOG_SIZE + 5));

    #endregion

    #region Public Methods

    /// <summary>
    /// Adds a new entry to the log.
    /// </summary>
    /// <param name="activityType">The <see cref="ACTIVITY_TYPE"/> of the activity the entry relates to.</param>
    /// <param name="statusType">The <see cref="STATUS_TYPE"/> of the activity the entry relates to.</param>
    /// <param name="message">Message describing the event.</param>
    public void AddLogEntry(ACTIVITY_TYPE activityType, STATUS_TYPE statusType, string message)
    {
      // Only the four activity types listed here are logged. Any other value is dropped silently,
      // with no exception.
      bool okActivityType = false;
      switch (activityType)
      {
        case ACTIVITY_TYPE.AT_WEBSERVICE_CLIENT:
          okActivityType = true;
          break;
        case ACTIVITY_TYPE.AT_OUTSIDE_WEBSERVICE_CLIENTPROXY:
          okActivityType = true;
          break;
        case ACTIVITY_TYPE.AT_WEBSERVICE_SERVER:
          okActivityType = true;
          break;
        case ACTIVITY_TYPE.AT_BACKUPSERVER:
          okActivityType = true;
          break;
        default:
          okActivityType = false;
          break;
      }
      if( okActivityType == true)
      {
        // The Enqueue and the check-then-Dequeue run under one lock. Without it, two concurrent
        // adds could both see the count pass 20 and neither would trim.
        lock( _logEntryQueue.SyncRoot )
        {
          _logEntryQueue.Enqueue( new LogEntry(DateTime.Now, activityType, statusType, message) );
          // The count is checked right after each add. When it reaches MAX_LOG_SIZE, the oldest
          // entry is dropped, so at most MAX_LOG_SIZE - 1 (19) entries stay between calls.
          if (_logEntryQueue.Count == MAX_LOG_SIZE)
          {
            _logEntryQueue.Dequeue();
          }
        }
      }
    }
    
    /// <summary>
    /// Returns all non-obsolete log entries.
    /// </summary>
    /// <returns>A newly allocated <see cref="DataSet" /> with all the log entries.</returns>
    public DataSet GetLogEntries()
    {
      
      // A new DataSet is built on each call. Callers can change or keep it without touching the
      // log.
      DataSet resultData = new DataSet("RuntimeLog");
      DataTable logEntryTable = resultData.Tables.Add("LogEntries");
      logEntryTable.BeginInit();
      // The column order here must match the indexes FillDataRow writes to (0 timestamp, 1
      // activity, 2 status, 3 message).
      logEntryTable.Columns.Add("timestamp", Type.GetType("System.DateTime"));
      logEntryTable.Columns.Add("activityType", Type.GetType("System.Int32"));
      logEntryTable.Columns.Add("statusType", Type.GetType("System.Int32"));
      logEntryTable.Columns.Add("message", Type.GetType("System.String"));
      logEntryTable.EndInit();
      logEntryTable.AcceptChanges();

      // The wrapper's GetEnumerator only locks while it creates the enumerator. This outer lock
      // keeps writers out for the whole walk. An Enqueue during the loop would change the version,
      // and the next MoveNext or Current would throw.
      lock( _logEntryQueue.SyncRoot )
      {
        LogEntry current;
        ILogEntryEnumerator logEntryEnumerator = _logEntryQueue.GetEnumerator();
        while ( logEntryEnumerator.MoveNext() )
        {
          current = logEntryEnumerator.Current;
          // Expired entries are skipped here, not removed. They leave the queue only when later
          // adds push them out.
          if( !current.IsObsolete() )
          {
          DataRow logEntryRow = logEntryTable.NewRow();
          current.FillDataRow(ref logEntryRow);
          // Disable notification events while loading data
          logEntryTable.BeginLoadData();
          logEntryTable.Rows.Add(logEntryRow);
          logEntryTable.EndLoadData();
        }
        }
        // Marks every row as Unchanged, so the caller gets a table with no pending changes.
        logEntryTable.AcceptChanges();
        return resultData;
      }
    }

    #endregion

    #region LogEntry class
    
    /// <summary>
    /// Class for holding a log entry.
    /// </summary>
    public class LogEntry
    {
      #region Private Members

      private DateTime      _obsoleteTimestamp;
      private DateTime      _timestamp;
      private ACTIVITY_TYPE _activityType;
      private STATUS_TYPE   _statusType;
      private string   _message;

      #endregion

      #region Constructor

      /// <summary>
      /// Initializes a new instance of the <see cref="LogEntry" /> class.
      /// </summary>
      /// <param name="timestamp">Event occured timestamp.</param>
      /// <param name="activityType">Activity type the event relates to.</param>
      /// <param name="status">Status type the event relates to.</param>
      /// <param name="message">Event occured message.</param>
      public LogEntry(DateTime timestamp, ACTIVITY_TYPE activityType, STATUS_TYPE status, string message)
      {
        // The expiry time is computed once, at creation. An entry stamped 12:00:00 stays visible
        // until DateTime.Now passes 12:01:00.
        _obsoleteTimestamp = timestamp.AddSeconds(MAX_AGE_SECONDS);
        _timestamp   = timestamp;
        _activityType = activityType;
        _statusType  = status;
        _message    = message;
      }

      #endregion
      
      /// <summary>
      /// Return true if the log entry regards to be obselete/old and no longer displayable.
      /// </summary>
      /// <returns></returns>
      public bool IsObsolete()
      {
        // Compares local DateTime.Now values, the same clock AddLogEntry uses for the timestamp.
        return _obsoleteTimestamp < DateTime.Now;
      }

      /// <summary>
      /// Fills the corresponding <see cref="DataRow" /> with its inherited values.
      /// </summary>
      /// <param name="dr">Log entry data row.</param>
      public void FillDataRow(ref DataRow dr)
      {
        dr[0] = _timestamp;
        dr[1] = _activityType;
        dr[2] = _statusType;
        dr[3] = _message;
      }
    }
    
    #endregion
    #region LogEntryCollection interfaces
    /// <summary>
    /// Collection of LogEntry objects.
    /// </summary>
    public interface ILogEntryCollection
    {
      /// <summary>
      /// Returns the count of elements in the collection.
      /// </summary>
      int Count {get;}
      /// <summary>
      /// Returns true when the collection is synced to enable locking.	
      /// </summary>
      bool IsSynchronized {get;}
      /// <summary>
      /// Returns the object to to be locked for synchronized access.
      /// </summary>
      object SyncRoot {get;}
      /// <summary>
      /// Copies the elements of a collection to an array starting at a particular array index.
      /// </summary>
      /// <param name="array"></param>
      /// <param name="arrayIndex"></param>
      void CopyTo(LogEntry[] array, int arrayIndex);
      /// <summary>
      /// Gets an object for enumerating the collection.
      /// </summary>
      /// <returns></returns>
      ILogEntryEnumerator GetEnumerator();
    }
    /// <summary>
    /// List of ordered LogEntry objects.
    /// </summary>
    public interface ILogEntryList : ILogEntryCollection
    {
      /// <summary>
      /// Returns true when the collection is fixed size.
      /// </summary>
      bool IsFixedSize {get;}
      /// <summary>
      /// Returns true when the collection is read only.
      /// </summary>
      bool IsReadOnly {get;}
      /// <summary>
      /// Returns the LogEntry object a certain position.
      /// </summary>
      LogEntry this[int index] {get; set;}
      /// <summary>
      /// Adds an LogEntry to the end of a sequence.
      /// </summary>
      /// <param name="value"></param>
      /// <returns></returns>
      int Add(LogEntry value);
      /// <summary>
      /// Removes all items from the collection.
      /// </summary>
      void Clear();
      /// <summary>
      /// Checks if a LogEntry object is in the collection.
      /// </summary>
      /// <param name="value"></param>
      /// <returns></returns>
      bool Contains(LogEntry value);
      /// <summary>
      /// Returns the index of the given LogEntry object.
      /// </summary>
      /// <param name="value"></param>
      /// <returns></returns>
      int IndexOf(LogEntry value);
      /// <summary>
      /// Inserts an LogEntry object at a certain position.
      /// </summary>
      /// <param name="index"></param>
      /// <param name="value"></param>
      void Insert(int index, LogEntry value);
      /// <summary>
      /// Removes an LogEntry object from the collection.
      /// </summary>
      /// <param name="value"></param>
      void Remove(LogEntry value);
      /// <summary>
      /// Removes an LogEntry object at a certain position.
      /// </summary>
      /// <param name="index"></param>
      void RemoveAt(int index);
    }
    /// <summary>
    /// Enumerator for a collection of LogEntry objects.
    /// </summary>
    public interface ILogEntryEnumerator
    {
      /// <summary>
      /// Returns the current LogEntry object.
      /// </summary>
      LogEntry Current {get;}
      /// <summary>
      /// Moves to the next LogEntry object in the collection.
      /// </summary>
      /// <returns></returns>
      bool MoveNext();
      /// <summary>
      /// Restarts the enumeration from the beginning.
      /// </summary>
      void Reset();
    }
    #endregion
    #region LogEntryCollection classes
    /// <summary>
    /// First In First Out collection of LogEntry objects.
    /// </summary>
    [Serializable()]
    public class LogEntryQueue : ILogEntryCollection, ICollection, IEnumerable, ICloneable
    {
      #region Constructors

      /// <summary>
      /// Lets SyncQueue build its base part without allocating an array. All the wrapper's state
      /// and work is delegated to the wrapped queue.
      /// </summary>
      private LogEntryQueue(Tag tag) 
      {
      }

      /// <summary>
      /// Initilizes a new empty instance.
      /// </summary>
      public LogEntryQueue()
      {
        _array       = new LogEntry[_defaultCapacity];
        // The grow factor is kept as an integer percentage, e.g. 2.0 becomes 200, so resizing can
        // use integer arithmetic.
        _growFactor  = (int)(_defaultGrowFactor * 100);
      }

      /// <summary>
      /// Initializes a new empty instance of the LogEntryQueue class that has the specified initial capacity.
      /// </summary>
      /// <param name="capacity">The initial number of elements that the LogEntryQueue can contain.</param>
      public LogEntryQueue(int capacity) : this(capacity, _defaultGrowFactor)
      {
      }

      /// <summary>
      /// Initializes a new empty instance of the LogEntryQueue class that has the specified initial capacity and grow factor.
      /// </summary>
      /// <param name="capacity">The initial number of elements that the LogEntryQueue can contain.</param>
      /// <param name="growFactor">The factor by which the capacity of the LogEntryQueue is expanded.</param>
      public LogEntryQueue(int capacity, float growFactor)
      {
        if (capacity < 0)
        {
          throw new ArgumentOutOfRangeException("capacity", capacity, "Argument cannot be negative.");
        }
        // The grow factor must lie in the range 1.0 to 10.0. A capacity of 0 is allowed; the first
        // Enqueue then grows it by _minimumGrow.
        if (growFactor < 1.0 || growFactor > 10.0)
        {
          throw new ArgumentOutOfRangeException("growFactor", growFactor, "Argument cannot be less than 1.0 or greater than 10.0.");
        }
        _array = new LogEntry[capacity];
        _growFactor = (int)(growFactor * 100);
      }

      /// <summary>
      /// Initializes a new instance of the LogEntryQueue class that contains elements copied from the specified LogEntryCollection.
      /// </summary>
      /// <param name="collection">The LogEntryCollection whose elements are copied to the new LogEntryQueue.</param>
      public LogEntryQueue(ILogEntryCollection collection)
      {
        if (collection == null)
        {
          throw new ArgumentNullException("collection");
        }
        _array = new LogEntry[collection.Count];
        // The copy constructors use a fixed factor of 200 (double) instead of a parameter.
        _growFactor = 200;

        foreach(LogEntry entry in collection)
        {
          Enqueue(entry);
        }
      }

      /// <summary>
      /// Initializes a new instance of the LogEntryQueue class that contains elements copied from the specified array.
      /// </summary>
      /// <param name="array">The array whose elements are copied to the new LogEntryQueue.</param>
      public LogEntryQueue(LogEntry[] array)
      {
        if (array == null)
        {
          throw new ArgumentNullException("array");
        }
        _array = new LogEntry[array.Length];
        _growFactor = 200;

        foreach(LogEntry entry in array)
        {
          Enqueue(entry);
        }
      }

      #endregion

      #region Public Virtual Properties

      /// <summary>
      /// Gets the number of elements actually contained in the LogEntryQueue.
      /// </summary>
      public virtual int Count
      {
        get 
        {
          return _count;
        }
      }
      /// <summary>
      /// Gets a value indicating whether access to the LogEntryQueue is synchronized (thread safe).
      /// </summary>
      public virtual bool IsSynchronized
      {
        get 
        {
          return false;
        }
      }
      
      /// <summary>
      /// Gets an object that can be used to synchronize access to the LogEntryQueue.
      /// </summary>
      public virtual object SyncRoot
      {
        get 
        {
          return this;
        }
      }

      #endregion
      #region Intenal Virtual Properties
      
      /// <summary>
      /// Gets the index of the first element in _array.
      /// </summary>
      protected virtual int Head 
      {
        get 
        {
          return _head;
        }
      }
      
      /// <summary>
      /// Gets the internal array for the LogEntryQueue class.
      /// </summary>
      protected virtual LogEntry[] InnerArray
      {
        get 
        {
          return _array;
        }
      }
      #endregion
      #region Public Methods

      /// <summary>
      /// Removes all elements from the LogEntryQueue.
      /// </summary>
      public virtual void Clear()
      {
        if (_count == 0)
        {
          return;
        }
        // Any change bumps the version, which makes open enumerators throw.
        _version++;
        // When the entries are stored in one run, a single clear is enough. Otherwise they wrap
        // past the end of the array: clear from head to the end, then from 0 to tail. A full queue
        // has head == tail and takes this second path.
        if (_head < _tail)
        {
          // Old references are nulled so cleared entries can be garbage collected.
          Array.Clear(_array, _head, _count);
        }
        else
        {
          Array.Clear(_array, _head, _array.Length - _head);
          Array.Clear(_array, 0, _tail);
        }
        _head = _tail = _count = 0;
      }
      
      /// <summary>
      /// Creates a shallow copy of the LogEntryQueue.
      /// </summary>
      /// <returns>A shallow copy of the LogEntryQueue.</returns>
      public virtual object Clone()
      {
        // The clone's array is exactly _count long and its items start at index 0. The clone is
        // therefore full, so tail wraps to 0, the same slot as head.
        LogEntryQueue queue = new LogEntryQueue(_count);

        for (int i = 0; i < _count; i++)
        {
          queue._array[i] = GetByIndex(i);
        }

        queue._tail = 0;
        queue._count = _count;
        // The version is copied, but enumerators stay tied to the queue they were created from.
        queue._version = _version;
        return queue;
      }

      /// <summary>
      /// Determines whether the LogEntryQueue contains a specific value.
      /// </summary>
      /// <param name="value">The <see cref="LogEntry"/> to locate in the LogEntryQueue.</param>
      /// <returns><c>true</c> if the LogEntryQueue contains the specified value; otherwise, <c>false</c>.</returns>
      public virtual bool Contains(LogEntry value)
      {
        // A null value is searched by reference, because calling Equals on null would throw.
        if (value == null)
        {
          for (int i = 0; i < _count; i++)
          {
            if (GetByIndex(i) == null)
            {
              return true;
            }
          }
          return false;
        }
        
        for (int i = 0; i < _count; i++)
        {
          if (value.Equals(GetByIndex(i)))
          {
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// Copies the <see cref="LogEntryQueue" /> elements to a one-dimensional Array instance at the
      /// beginning of the array.
      /// </summary>
      /// <param name="array">The one-dimensional Array that is the destination of the elements copied
      ///	from the LogEntryQueue. The Array must have zero-based indexing.</param>
      public void CopyTo(LogEntry[] array)
      {
        ((ICollection)this).CopyTo(array, 0);
      }
		
      /// <summary>
      /// Copies the LogEntryQueue elements to a one-dimensional Array instance at the specified index.
      /// </summary>
      /// <param name="array">The one-dimensional Array that is the destination of the elements copied from
      /// the LogEntryQueue. The Array must have zero-based indexing.</param>				
      /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>				
      public void CopyTo(LogEntry[] array, int arrayIndex)
      {
        ((ICollection)this).CopyTo(array, arrayIndex);
      }

      void ICollection.CopyTo(Array array, int arrayIndex)
      {
        // A plain queue copies without a lock. The synchronized wrapper copies while holding its
        // root.
        if (IsSynchronized)
        {
          lock (SyncRoot)
          {
            PerformCopyTo(array, arrayIndex);
          }
        }
        else
        {
          PerformCopyTo(array, arrayIndex);
        }
      }

      /// <summary>
      /// Removes and returns the object at the beginning of the LogEntryQueue.
      /// </summary>
      /// <returns>The object that is removed from the beginning of the LogEntryQueue.</returns>
      public virtual LogEntry Dequeue()
      {
        if (_count == 0)
        {
          throw new InvalidOperationException("Collection is empty.");
        }

        _version++;
        LogEntry value = _array[_head];
        // The slot is cleared so the queue does not keep the removed entry alive.
        _array[_head] = null;
        // Head wraps modulo the array length, e.g. length 25 and head 24 gives 0.
        _head = (_head + 1) % _array.Length;
        _count--;
        return value;
      }

      /// <summary>
      /// Adds an object to the end of the LogEntryQueue.
      /// </summary>
      /// <param name="value">The object to add to the LogEntryQueue.</param>
      public virtual void Enqueue(LogEntry value)
      {
        if (_count == _array.Length)
        {
          // The long cast keeps length * percent from overflowing int. Example: length 25 at 200%
          // gives 50.
          int newCapacity = (int)(_array.Length * (long)_growFactor / 100);
          // This guarantees growth even when the product does not increase. Length 0 gives 0, so
          // it becomes 4; length 1 at 100% gives 1, so it becomes 5.
          if (newCapacity < (_array.Length + _minimumGrow))
          {
            newCapacity = _array.Length + _minimumGrow;
          }
          SetCapacity(newCapacity);
        }

        _version++;
        _array[_tail] = value;
        // Tail is the next free slot and wraps like head. It equals head both when the queue is
        // empty and when it is full; _count tells these apart.
        _tail = (_tail + 1) % _array.Length;
        _count++;
      }

      /// <summary>
      /// Returns an enumerator for the LogEntryQueue.
      /// </summary>
      /// <returns>An enumerator for the LogEntryQueue.</returns>
      public virtual ILogEntryEnumerator GetEnumerator()
      {
        return new Enumerator(this);
      }
		 	
      IEnumerator IEnumerable.GetEnumerator()
      {
        // The cast relies on the Enumerator class implementing both the custom and the standard
        // enumerator interfaces.
        return (IEnumerator)GetEnumerator();
      }

      /// <summary>
      /// Returns the object at the beginning of the LogEntryQueue without removing it.
      /// </summary>
      /// <returns>The object at the beginning of the LogEntryQueue.</returns>
      public virtual LogEntry Peek()
      {
        if (_count == 0)
        {
          throw new InvalidOperationException("Collection is empty.");
        }
        return _array[_head];
      }
      /// <summary>
      /// Returns a synchronized Queue.
      /// </summary>
      /// <param name="collection">The Queue object to synchronize.</param>
      /// <returns>A synchronized Queue object.</returns>
      public static LogEntryQueue Synchronized(LogEntryQueue collection)
      {
        if (collection == null)
        {
          throw new ArgumentNullException("collection");
        }
        return new SyncQueue(collection);
      }

      /// <summary>
      /// Copies the LogEntryQueue elements to a new LogEntry array.
      /// </summary>
      /// <returns>A LogEntry array containing copies of the elements of the LogEntryQueue.</returns>
      public virtual LogEntry[] ToArray()
      {
        LogEntry[] array = new LogEntry[_count];
        for (int i = 0; i < _count; i++)
        {
          array[i] = GetByIndex(i);
        }
        return array;
      }

      /// <summary>
      /// Sets the capacity to the actual number of elements in the LogEntryQueue.
      /// </summary>
      public virtual void TrimToSize()
      {
        // With a count of 0 this allocates an empty array. The next Enqueue then grows it by
        // _minimumGrow.
        SetCapacity(_count);
      }
      #endregion
      #region Private Methods

      /// <summary>
      /// Checks if the current enumerated index is valid for the collection and version.
      /// </summary>
      /// <param name="index">The current zero-based enumerator index.</param>
      private void CheckEnumIndex(int index)
      {
        // The index is -1 before the first MoveNext and equals Count after the last one. Both make
        // Current throw.
        if (index < 0 || index >= _count)
        {
          throw new InvalidOperationException("Enumerator is not on a collection element.");
        }
      }

      /// <summary>
      /// Checks if the given enumerator version is valid for the collection.
      /// </summary>
      /// <param name="version">The enumerator colection version.</param>
      private void CheckEnumVersion(int version)
      {
        if (version != _version)
        {
          throw new InvalidOperationException("Enumerator invalidated by modification to collection.");
        }
      }

      /// <summary>
      /// Checks if the given array is valid for the collection with respect to copy operation.
      /// </summary>
      /// <param name="array">Destination array.</param>
      /// <param name="arrayIndex">Destination array index.</param>
      private void CheckTargetArray(Array array, int arrayIndex)
      {
        if (array == null)
        {
          throw new ArgumentNullException("array");
        }
        if (array.Rank > 1)
        {
          throw new ArgumentException("Argument cannot be multidimensional.", "array");
        }
        // An empty queue copied at index 0 is accepted even into a zero-length array, which the
        // length check below would reject.
        if (arrayIndex == 0 && Count == 0)
        {
          return;
        }
        if (arrayIndex < 0)
        {
          throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Argument cannot be negative.");
        }
        if (arrayIndex >= array.Length)
        {
          throw new ArgumentException("Argument must be less than array length.", "arrayIndex");
        }
        // The target must have room for every element from arrayIndex on. For example, 5 entries
        // at index 3 need a length of at least 8.
        if (Count > (array.Length - arrayIndex))
        {
          throw new ArgumentException("Argument section must be large enough for collection.", "array");
        }
      }

      /// <summary>
      /// Internal method for getting the element by index.
      /// </summary>
      /// <param name="index">Queue array index.</param>
      /// <returns></returns>
      private LogEntry GetByIndex(int index)
      {
        // Logical position i maps onto the ring. For example, head 23, length 25 and i 4 gives
        // slot 2.
        return _array[(_head + index) % _array.Length];
      }

      /// <summary>
      /// Private method performing the actual copy operation independent of synchronization.
      /// </summary>
      /// <param name="array">Destination array.</param>
      /// <param name="arrayIndex">Destination array index.</param>
      private void PerformCopyTo(Array array, int arrayIndex)
      {
        CheckTargetArray(array, arrayIndex);
        // These values are read through virtual members so that a SyncQueue copies its wrapped
        // queue's storage, not its own unused base fields.
        LogEntry[] innerArray = InnerArray;
        int innerCapacity = innerArray.Length;
        int innerCount    = Count;
        int innerHead     = Head;

        for (int i = 0; i < innerCount; i++)
        {
          array.SetValue(innerArray[(innerHead + i) % innerCapacity], (arrayIndex + i));
        }
      }
      /// <summary>
      /// Internal method for setting the queue capacity.
      /// </summary>
      /// <param name="capacity">New queue array capacity.</param>
      private void SetCapacity(int capacity)
      {
        LogEntry[] destinationArray = new LogEntry[capacity];
        // The entries are unwrapped into order from index 0, so after resizing head is 0 and tail
        // is _count. The capacity must be at least _count.
        for (int i = 0; i < _count; i++)
        {
          destinationArray[i] = GetByIndex(i);
        }
        // Resizing also changes the version, so enumerators created before the growth become
        // invalid.
        _version++;
        _array = destinationArray;
        _head = 0;
        _tail = _count;
      }
      #endregion
      #region Private Nested Classes

      /// <summary>
      /// Enumerator object for the LogEntryQueue class.
      /// </summary>
      [Serializable()]
        private sealed class Enumerator : ILogEntryEnumerator, IEnumerator
      {
        #region Private Members
        private readonly LogEntryQueue _collection;
        private readonly int _version;
        private int  _index;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructs a LogEntryQueue enumerator object.
        /// </summary>
        /// <param name="collection">Enumerator collection.</param>
        internal Enumerator(LogEntryQueue collection)
        {
          _collection = collection;
          // The enumerator takes a snapshot of the version. Any later Enqueue, Dequeue, Clear or
          // resize makes it throw on its next use.
          _version = collection._version;
          _index   = -1;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Gets the current LogEntry object in the collection.
        /// </summary>
        public LogEntry Current
        {
          get
          {
            _collection.CheckEnumIndex(_index);
            _collection.CheckEnumVersion(_version);
            return _collection.GetByIndex(_index);
          }
        }

        object IEnumerator.Current
        {
          get
          {
            return this.Current;
          }
        }
        /// <summary>
        /// Moves to the next LogEntry object in the collection.
        /// </summary>
        /// <returns>True as long as the collection has more elements</returns>
        public bool MoveNext()
        {
          // The version is checked before moving, so a change is reported even when the move would
          // end the walk.
          _collection.CheckEnumVersion(_version);
          return ++_index < _collection.Count;
        }
        /// <summary>
        /// Restarts the iteration from the collection start position.
        /// </summary>
        public void Reset()
        {
          _collection.CheckEnumVersion(_version);
          _index = -1;
        }
        #endregion
      }
      #endregion
      #region Nested SyncQueue class

      /// <summary>
      /// Thread safe datastructure for LogEntry objects.
      /// </summary>
      [Serializable()]
        private sealed class SyncQueue : LogEntryQueue
      {
        private LogEntryQueue _collection;
        private object _root;

        internal SyncQueue(LogEntryQueue collection) : base(Tag.Default)
        {
          // The wrapper shares the inner queue's SyncRoot. Callers that lock SyncRoot and the
          // wrapper's own methods therefore use the same lock.
          _root = collection.SyncRoot;
          _collection = collection;
        }

        /// <summary>
        /// Returns the number of elements in the collection.
        /// </summary>
        public override int Count
        {
          get 
          {
            lock (_root)
            {
              return _collection.Count;
            }
          }
        }

        /// <summary>
        /// Returns true if the collection is synced.
        /// </summary>
        public override bool IsSynchronized
        {
          get 
          {
            return true;
          }
        }

        /// <summary>
        /// Returns an object that can be used to syncronize the collection.
        /// </summary>
        public override object SyncRoot
        {
          get 
          {
            return _root;
          }
        }

        /// <summary>
        /// Returns the head of the queue.
        /// </summary>
        protected override int Head
        {
          get 
          {
            return _collection.Head;
          }
        }

        /// <summary>
        /// Returns the array of elements in the queue.
        /// </summary>
        protected override LogEntry[] InnerArray
        {
          get 
          {
            return _collection.InnerArray;
          }
        }

        /// <summary>
        /// Removes all elements from the LogEntryQueue.
        /// </summary>
        public override void Clear()
        {
          lock (_root)
          {
            _collection.Clear();
          }
        }

        /// <summary>
        /// Creates a shallow copy of the LogEntryQueue.
        /// </summary>
        /// <returns>A shallow copy of the LogEntryQueue.</returns>
        public override object Clone()
        {
          lock (_root)
          {
            // The clone gets a new inner queue with its own lock root, not shared with this one.
            return new SyncQueue((LogEntryQueue)_collection.Clone());
          }
        }

        /// <summary>
        /// Determines whether the LogEntryQueue contains a specific value.
        /// </summary>
        /// <param name="value">The <see cref="LogEntry"/> to locate in the LogEntryQueue.</param>
        /// <returns><c>true</c> if the LogEntryQueue contains the specified value; otherwise, <c>false</c>.</returns>
        public override bool Contains(LogEntry value)
        {
          lock (_root)
          {
            return _collection.Contains(value);
          }
        }

        /// <summary>
        /// Removes and returns the object at the beginning of the LogEntryQueue.
        /// </summary>
        /// <returns>The object that is removed from the beginning of the LogEntryQueue.</returns>
        public override LogEntry Dequeue()
        {
          lock (_root)
          {
            return _collection.Dequeue();
          }
        }

        /// <summary>
        /// Adds an object to the end of the LogEntryQueue.
        /// </summary>
        /// <param name="value">The object to add to the LogEntryQueue.</param>
        public override void Enqueue(LogEntry value)
        {
          lock (_root)
          {
            _collection.Enqueue(value);
          }
        }

        /// <summary>
        /// Returns the enumerator object for the LogEntryQueue.
        /// </summary>
        /// <returns>An LogEntryQueue enumerator object.</returns>
        public override ILogEntryEnumerator GetEnumerator()
        {
          // The lock only covers creating the enumerator. Callers must hold SyncRoot while they
          // iterate.
          lock (_root)
          {
            return _collection.GetEnumerator();
          }
        }

        /// <summary>
        /// Returns the object at the beginning of the LogEntryQueue without removing it.
        /// </summary>
        /// <returns>The object at the beginning of the LogEntryQueue.</returns>
        public override LogEntry Peek()
        {
          lock (_root)
          {
            return _collection.Peek();
          }
        }

        /// <summary>
        /// Copies the LogEntryQueue elements to a new LogEntry array.
        /// </summary>
        /// <returns>A LogEntry array containing copies of the elements of the LogEntryQueue.</returns>
        public override LogEntry[] ToArray()
        {
          lock (_root)
          {
            return _collection.ToArray();
          }
        }

        /// <summary>
        /// Sets the capacity to the actual number of elements in the LogEntryQueue.
        /// </summary>
        public override void TrimToSize()
        {
          lock (_root)
          {
            _collection.TrimToSize();
          }
        }
      }
      #endregion
      #region Private Fields

      [Serializable()]
      private enum Tag
      {
        Default
      }

      private const int _defaultCapacity = 32;
      private const float _defaultGrowFactor = 2.0f;
      private const int _minimumGrow = 4;

      LogEntry[] _array;
      int _growFactor;
      int _head;
      int _tail;
      int _count;
      /// <summary>
      /// The version is not serialized, so a deserialized queue starts again at 0.
      /// </summary>
      [NonSerialized()]
      int _version;
      #endregion
    }
    #endregion
  }
}
