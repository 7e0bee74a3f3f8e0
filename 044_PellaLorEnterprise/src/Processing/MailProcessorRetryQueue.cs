/*
 * Holds mail items that are to be retried later and keeps each one in its own file so they can be
 * read back after a restart. Enqueue writes the item to a new .wrk file under RetryQueuePath, adds
 * it to _retryList and rebuilds the single timer entry for the earliest RetryTime. When that entry
 * fires, OnRetryFired moves every item whose time has passed into the base QueueProcessor queue
 * and schedules the next one. InitializeQueue reads every stored .wrk file back into the list
 * without writing it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Threading;

namespace PellaLor.Enterprise.Processing
{
  /// <summary>
  /// Subclasses supply only RetryQueuePath; the base is built with the queue name, five foreground
  /// worker threads and normal priority.
  /// </summary>
  public abstract class MailProcessorRetryQueue : QueueProcessor<MailProcessorRetryQueue.RetryQueueItem>
  {
    #region Constants

    private const string QUEUE_NAME = "MailProcessorRetryQueue";

    private const ThreadPriority DEFAULT_THREAD_PRIORITY = ThreadPriority.Normal;
    /// <summary>
    /// Passed to the base constructor as the number of worker threads.
    /// </summary>
    private const byte DEFAULT_THREAD_COUNT = 5;
    private const bool DEFAULT_IS_BACKGROUND_THREAD = false;

    #endregion

    /// <summary>
    /// Buffer size in bytes for both the FileStream that writes a .wrk file and the one that reads
    /// it back.
    /// </summary>
    private const int IO_BUFFERSIZE = 65536;

    #region Nested type: RetryQueueItem

    /// <summary>
    /// One pending mail with its sender, recipient list and the time from which it may be retried;
    /// it orders by RetryTime, so a sorted list starts with the earliest item.
    /// </summary>
    [Serializable]
    public sealed class RetryQueueItem : FastSerializableObject, IDisposable, IComparer<RetryQueueItem>,
                                         IComparable<RetryQueueItem>
    {
      #region Fields

      private List<string> _recipients;
      private IMail _mail;
      private string _sender;
      /// <summary>
      /// Stays at DateTime.MinValue until the full constructor or DeserializeObjectData sets it.
      /// </summary>
      private DateTime _retryTime = DateTime.MinValue;

      #endregion

      #region Initialization

      /// <summary>
      /// Leaves every field at its default; DeserializeObjectData is what fills them when an item
      /// is read back.
      /// </summary>
      public RetryQueueItem()
      {
      }

      public RetryQueueItem(DateTime retryTime, string sender, IMail mail) 
      {
        _retryTime = retryTime;
        _mail = mail;
        // Starts empty; Recipients returns this same list, so adding to it changes the item.
        _recipients = new List<string>();
        _sender = sender;
      }

      /// <summary> The special constructor is used to deserialize
      /// values.
      /// </summary>
      /// <param name="info">The serialization information
      /// </param>
      /// <param name="context">The streaming context
      /// </param>
      private RetryQueueItem(System.Runtime.Serialization.SerializationInfo info,
                             System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }

      /// <summary>
      /// Deconstructor and cleanup
      /// </summary>
      ~RetryQueueItem()
      {
        Dispose(false);
      }

      #endregion

      #region Properties

      public DateTime RetryTime
      {
        get { return _retryTime; }
      }

      public List<string> Recipients
      {
        get { return _recipients; }
      }

      public string Sender
      {
        get { return _sender; }
      }

      public IMail Mail
      {
        get { return _mail; }
      }

      #endregion

      #region IComparer<RetryQueueItem> Members

      /// <summary>
      /// Delegates to x.CompareTo, so x must not be null.
      /// </summary>
      public int Compare(RetryQueueItem x, RetryQueueItem y)
      {
        return x.CompareTo(y);
      }

      #endregion

      #region IComparable<RetryQueueItem> Members

      /// <summary>
      /// An earlier RetryTime sorts first; equal times compare as 0 and keep no defined order after
      /// List.Sort.
      /// </summary>
      public int CompareTo(RetryQueueItem other)
      {
        return RetryTime.CompareTo(other.RetryTime);
      }

      #endregion

      #region IDisposable Members

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Dispose this object and release all resources
      /// </summary>
      private void Dispose(bool disposing)
      {
        if (_recipients != null)
        {
          _recipients = null;
        }
        // The mail is disposed and then nulled, so a second Dispose finds both fields null and
        // does nothing.
        if (_mail != null)
        {
          _mail.Dispose();
          _mail = null;
        }
      }

      #endregion

      #region IFastSerializable Members

      /// <summary>
      /// Writes retry time, sender, recipient count, each recipient and then the mail, so two
      /// recipients give time, sender, 2, r0, r1, mail; DeserializeObjectData reads in exactly this
      /// order, and a change to one needs the same change in the other.
      /// </summary>
      public override void SerializeObjectData(SerializationWriter writer)
      {
        writer.Write(_retryTime);
        writer.Write(_sender);
        // Serialize recipients
        int recipientCount = _recipients.Count;
        writer.Write(recipientCount);
        for (int i = 0; i != recipientCount; ++i)
        {
          writer.Write(_recipients[i]);
        }
        writer.WriteObject(_mail);
      }

      public override void DeserializeObjectData(SerializationReader reader)
      {
        _retryTime = reader.ReadDateTime();
        _sender = reader.ReadString();
        int recipientCount = reader.ReadInt32();
        // Capacity comes from the stored count; a count of 0 gives an empty list, not null.
        _recipients = new List<string>(recipientCount);
        for (int i = 0; i != recipientCount; ++i)
        {
          _recipients.Add(reader.ReadString());
        }
        // The as cast leaves _mail null when the stored object is not an IMail.
        _mail = reader.ReadObject() as IMail;
      }

      #endregion
    }

    #endregion

    #region Fields

    /// <summary>
    /// The one timer entry that calls OnRetryFired for the earliest item; CalculateRetryTime
    /// removes the old entry before adding a new one.
    /// </summary>
    private TaskItem _pulseTaskItem;
    /// <summary>
    /// Items not yet due; CalculateRetryTime sorts it, and items leave it only in OnRetryFired or
    /// Dispose.
    /// </summary>
    private List<RetryQueueItem> _retryList = new List<RetryQueueItem>();

    #endregion

    #region Initialization

    /// <summary>
    /// Initializes a new instance of the class <see cref="MailProcessorRetryQueue"/>
    /// </summary>
    protected MailProcessorRetryQueue()
      : base(QUEUE_NAME, DEFAULT_IS_BACKGROUND_THREAD, DEFAULT_THREAD_PRIORITY, DEFAULT_THREAD_COUNT)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Directory with one .wrk file per stored item; InitializeQueue creates it if it is missing.
    /// </summary>
    protected abstract string RetryQueuePath { get; }

    #endregion

    #region Methods

    #region Overrides of QueueProcessor

    /// <summary>
    /// The timer entry is removed and the list cleared before the files are read, so a repeated
    /// call keeps no old items or old entry; CalculateRetryTime runs last, once every loaded item
    /// is in the list.
    /// </summary>
    public override void InitializeQueue()
    {
      DirectoryHelper.DirectoryEnsureExists(RetryQueuePath);
      if (ActivityLog.Enabled)
        ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information,
                                     "Initializing Retry Queue :: " + ThreadCount + " threads running");
      // Enqueue what we can
      _enqueued.Clear();

      // if shutdown is in progress this is pointless ( though not dangerous
      // since thread timer has had entries removed anyway )
      if (Configuration.ShutdownFlag == false && _pulseTaskItem != null)
      {
        TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
      }
      _retryList.Clear();

      foreach (FileInfo fileInfo in new DirectoryInfo(RetryQueuePath).GetFiles("*.wrk"))
      {
        FileStream fileStream = null;
        ObfuscatorStream obfuscatorStream = null;
        try
        {
          fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read,
                                      IO_BUFFERSIZE);
          obfuscatorStream = new ObfuscatorStream(fileStream, false, true);
          RetryQueueItem item =
            ObjectDeserializer.DeserializeObject(new SerializationReader(obfuscatorStream)) as RetryQueueItem;
          // With storeItem false the item is not written again, so its existing file is not
          // duplicated under a new name.
          EnqueueWithoutPulse(item, false);
        }
        catch (Exception ex)
        {
          // An unreadable file is skipped, so the remaining files are still loaded.
          if (ActivityLog.Enabled)
            ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information,
                                         "Retry Queue :: could not load " + fileInfo.Name + " :: " + ex.Message);
        }
        finally
        {
          if (obfuscatorStream != null)
          {
            obfuscatorStream.Dispose();
            obfuscatorStream = null;
          }
          if (fileStream != null)
          {
            fileStream.Dispose();
            fileStream = null;
          }
        }
      }
      base.InitializeQueue();
      CalculateRetryTime();
    }

    /// <summary>
    /// Only the base queue and the timer entry are cleared; items in _retryList stay there and get
    /// a new timer entry on the next Enqueue or InitializeQueue.
    /// </summary>
    public override void ClearQueue()
    {
      lock (SyncObject)
      {
        base.ClearQueue();
        if (Configuration.ShutdownFlag == false && _pulseTaskItem != null)
        {
          TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
        }
      }
    }

    public override void StopQueue()
    {
      lock (SyncObject)
      {
        if (Configuration.ShutdownFlag == false && _pulseTaskItem != null)
        {
          TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
        }
      }
      // The worker threads leave only after they take SyncObject again, so the base waits for
      // them outside the lock.
      base.StopQueue();
    }

    /// <summary>
    /// Stores and lists the item but leaves the timer entry alone, so an item due before the
    /// scheduled one waits until the next reschedule.
    /// </summary>
    public override void EnqueueWithoutPulse(RetryQueueItem item)
    {
      lock (SyncObject)
      {
        EnqueueWithoutPulse(item, true);
      }
    }

    public override void Enqueue(RetryQueueItem item)
    {
      lock (SyncObject)
      {
        EnqueueWithoutPulse(item, true);
        // Rescheduling after the add lets a new item with an earlier RetryTime move the timer
        // entry forward.
        CalculateRetryTime();
      }
    }

    #endregion

    #region Queue Helpers

    private void EnqueueWithoutPulse(RetryQueueItem item, bool storeItem)
    {
      // False only for items read from disk in InitializeQueue.
      if (storeItem)
      {
        FileStream fileStream = null;
        ObfuscatorStream obfuscatorStream = null;
        try
        {
          // Each item gets a fresh GUID file name, and CreateNew throws rather than overwrite an
          // existing file.
          fileStream = new FileStream(Path.Combine(RetryQueuePath, Guid.NewGuid() + ".wrk"), FileMode.CreateNew,
                                      FileAccess.Write, FileShare.None, IO_BUFFERSIZE);
          obfuscatorStream = new ObfuscatorStream(fileStream, false, true);
          SerializationWriter serializationWriter = new SerializationWriter(obfuscatorStream);
          ObjectSerializer.SerializeObject(item, serializationWriter);
          // If writing throws, the exception leaves before _retryList.Add is reached, so the item
          // is not queued in memory either.
          serializationWriter.EndSerialization();
        }
        finally
        {
          if (obfuscatorStream != null)
          {
            obfuscatorStream.Dispose();
            obfuscatorStream = null;
          }
          if (fileStream != null)
          {
            fileStream.Dispose();
            fileStream = null;
          }
        }
      }
      _retryList.Add(item);
    }

    #endregion

    #region Management

    private void OnRetryFired()
    {
      // Read once, so every item in this pass is compared with the same moment.
      DateTime now = DateTime.Now;

      lock (SyncObject)
      {
        // Enqueue all elements that are due
        int i = _retryList.Count;
        // Walks from the end so that RemoveAt(i) only shifts entries already visited; with sorted
        // times t1, t2, t3 and now between t2 and t3, t3 is kept, t2 and t1 are moved, and [t3]
        // remains.
        while (i != 0)
        {
          --i;
          RetryQueueItem item = _retryList[i];
          // Strictly earlier, so an item whose RetryTime equals now waits for the next pulse.
          if (item.RetryTime < now)
          {
            base.Enqueue(item);
            _retryList.RemoveAt(i);
          }
        }
        // Schedules the next pulse for what remains, or none when the list is now empty.
        CalculateRetryTime();
      }
    }

    private void CalculateRetryTime()
    {
      if (_pulseTaskItem != null)
      {
        TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
      }
      // After sorting, index 0 holds the earliest RetryTime, which becomes the time of the new
      // entry.
      _retryList.Sort();
      // An empty list leaves no timer entry at all.
      if (_retryList.Count != 0)
      {
        _pulseTaskItem = new TaskItem(_retryList[0].RetryTime, OnRetryFired);
        TaskTimer.Current.AddTaskItem(_pulseTaskItem);
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// dispose this instance
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Every waiting item is disposed, and with it its mail; the .wrk files are not touched here.
      if (_retryList != null)
      {
        foreach (RetryQueueItem queueItem in _retryList)
        {
          queueItem.Dispose();
        }
        _retryList = null;
      }
      // if shutdown is in progress this is pointless ( though not dangerous
      // since thread timer has had entries removed anyway )
      if (Configuration.ShutdownFlag == false && _pulseTaskItem != null)
      {
        TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
      }
      base.Dispose(disposing);
    }

    #endregion
    #endregion
  }
}
