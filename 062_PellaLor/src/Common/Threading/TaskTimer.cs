using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Threading
{
  /// <summary>
  /// A base-class of higher resolution than any other Timer series within this framework. It is designed to respect the
  /// calendar settings of the Windows system with respect to timers which are to be invoked after the system has been in
  /// suspended/hibernated states for extended periods of time.
  /// In other words: The 'TaskTimer-series' is immune to System-time changes.
  /// This class has quality alike the Original .NETFramework SystemTimer class, but is FASTER, more PRECISE and very LIGHTWEIGHT as well.
  /// </summary>
  [ComVisible(false)]
  public abstract class TaskItemBase : IComparable<TaskItemBase>, IDisposable
  {
    internal readonly DateTime ExecuteTime;
    internal abstract void InvokeCallback();
    protected abstract void Dispose(bool disposing);

    /// <summary>Constructor</summary>
    protected TaskItemBase(DateTime executeTime)
    {
      // Times are stored in UTC so the comparison with DateTime.UtcNow in the worker is not
      // affected by local time-zone or daylight-saving shifts.
      ExecuteTime = executeTime.Kind == DateTimeKind.Utc ? executeTime : executeTime.ToUniversalTime();
    }

    /// <summary>
    /// Implements the Dispose-interface
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Used by generic List.Sort method
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(TaskItemBase other)
    {
      // Sorting puts the earliest ExecuteTime at index 0, and the worker reads only that entry.
      return ExecuteTime.CompareTo(other.ExecuteTime);
    }
  }

  /// <summary>
  /// A class for specifying the TaskItems to be used by the TaskTimer-Singleton.
  /// </summary>
  [ComVisible(false)]
  public sealed class TaskItem : TaskItemBase
  {
    private Action _callback;

    /// <summary>Constructor</summary>
    public TaskItem(DateTime executeTime, Action callback)
      : base(executeTime)
    {
      _callback = callback;
    }

    internal override void InvokeCallback()
    {
      // The callback is started asynchronously, so a slow callback does not hold the worker lock
      // or delay later items.
      AsynchroniousInvoke.FireAndForget(_callback);
    }

    [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "No need for finalization.")]
    protected override void Dispose(bool disposing)
    {
      // Clearing the delegate releases what it references; an item disposed while still queued
      // still runs through InvokeCallback with a null callback.
      _callback = null;
    }
  }

  /// <summary>
  /// A TaskItem whose callback takes one argument, given when the item is made.
  /// </summary>
  [ComVisible(false)]
  public sealed class TaskItem<T1> : TaskItemBase
  {
    private T1 _arg1;
    private Action<T1> _callback;

    /// <summary>Constructor</summary>
    public TaskItem(DateTime executeTime, Action<T1> callback, T1 arg1)
      : base(executeTime)
    {
      _callback = callback;
      _arg1 = arg1;
    }

    internal override void InvokeCallback()
    {
      AsynchroniousInvoke.FireAndForget(_callback, _arg1);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _callback = null;
        _arg1 = default(T1);
      }
    }
  }

  /// <summary>
  /// A TaskItem whose callback takes two arguments, given when the item is made.
  /// </summary>
  [ComVisible(false)]
  public sealed class TaskItem<T1, T2> : TaskItemBase
  {
    private T1 _arg1;
    private T2 _arg2;
    private Action<T1, T2> _callback;

    /// <summary>Constructor</summary>
    public TaskItem(DateTime executeTime, Action<T1, T2> callback, T1 arg1, T2 arg2)
      : base(executeTime)
    {
      _callback = callback;
      _arg1 = arg1;
      _arg2 = arg2;
    }

    internal override void InvokeCallback()
    {
      AsynchroniousInvoke.FireAndForget(_callback, _arg1, _arg2);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _callback = null;
        _arg1 = default(T1);
        _arg2 = default(T2);
      }
    }
  }

  /// <summary>
  /// A base-class of higher resolution than any other Timer series within this framework. It is designed to respect the
  /// calendar settings of the Windows system with respect to timers which are to be invoked after the system has been in
  /// suspended/hibernated states for extended periods of time.
  /// In other words: The 'TaskTimer-series' is immune to System-time changes.
  /// This class has quality alike the Original .NETFramework SystemTimer class, but is FASTER, more PRECISE and very LIGHTWEIGHT as well.
  /// </summary>
  [ComVisible(false)]
  public sealed partial class TaskTimer : ExDisposable, ISingleton
  {
    private readonly object SyncObject;
    private Thread _thrWorker;
    private readonly List<TaskItemBase> _workList = new List<TaskItemBase>();
    private bool _disposed;

    private TaskTimer()
    {
      SyncObject = new object();
      _thrWorker = new Thread(WaitForWork);
      _thrWorker.Name = "TaskTimer";
      _thrWorker.Start();
    }

    /// <summary>
    /// The instance is created in the static initializer, so the worker thread starts when the type
    /// is first used; Dispose sets it back to null.
    /// </summary>
    private static TaskTimer _instance = new TaskTimer();

    /// <summary>The static Singleton reference</summary>
    public static TaskTimer Current
    {
      get
      {
        return _instance;
      }
    }

    /// <summary>DisposeStrategy</summary>
    public SingletonDisposeStrategyEnum DisposeStrategy
    {
      get
      {
        return SingletonDisposeStrategyEnum.SelfMaintained;
      }
    }

    /// <summary>Destructor</summary>
    ~TaskTimer()
    {
      Dispose(false);
    }

    private static void CheckCalendarChange(TimeSpan waited)
    {
    }

    private void WaitForWork()
    {
      object lockObj = null;
      TaskItemBase item = null;
      TimeSpan waitTime = TimeSpan.MinValue;

      // The loop ends when this timer is disposed or when the global shutdown flag is set, and
      // both are checked once per pass.
      while (!_disposed && !Configuration.ShutdownFlag)
      {
        try
        {
          bool lockTaken = false;
          try
          {
            Monitor.Enter(lockObj = SyncObject, ref lockTaken);
            if (_workList.Count == 0)
            {
              // With an empty list the worker waits without a timeout until AddTaskItem or
              // RemoveTaskItem pulses it.
              Monitor.Wait(SyncObject);
            }
            else
            {
              item = _workList[0];
              waitTime = item.ExecuteTime - DateTime.UtcNow;
              if (waitTime.TotalMilliseconds <= 0)
              {
                // The item is removed before it is invoked, so it runs once even if invoking it
                // throws.
                _workList.RemoveAt(0);
                try
                {
                  item.InvokeCallback();
                }
                catch (Exception)
                {
                }
              }
              else
              {
                // Cleared so that a later error log does not name an item that was not run.
                item = null;

                // A wait with a timeout wakes on the due time (or after the longest wait allowed) or
                // on a pulse; after a pulse the loop reads the list head again, because an earlier
                // item may have been added.
                Monitor.Wait(SyncObject, waitTime.TotalMilliseconds > int.MaxValue ? TimeSpan.FromMilliseconds(int.MaxValue) : waitTime);

                CheckCalendarChange(waitTime);
              }
            }
          }
          finally
          {
            if (lockTaken)
              Monitor.Exit(lockObj);
          }
        }
        catch (ThreadAbortException)
        {
          // Dispose aborts this thread; the break stops the loop from running again after the
          // abort.
          break;
        }
        catch (Exception ex)
        {
          // The error is logged and the loop continues, so one bad pass does not stop the timer.
          ExceptionLog.Publish(new Exception("TaskTimer :: " + (item == null ? "null" : item.ToString()) +
            " :: " + waitTime, ex), ExceptionLevelEnum.Important);
        }
      }
    }

    /// <summary>
    /// How often a scheduled task recurs; the task is added again for its next time after each run.
    /// </summary>
    public enum RecurrenceEnum
    {
      Daily,
      Weekly,
      Monthly
    }

    /// <summary>
    /// The next time (local), later than now, at the given hour and minute of a day: today's when
    /// it is still to come, else tomorrow's.
    /// </summary>
    public static DateTime CalculateExecutionTime(RecurrenceEnum recurrence, int hour, int minute)
    {
      DateTime now = DateTime.Now;
      DateTime executionTime = now.Date.AddHours(hour).AddMinutes(minute);
      return executionTime > now ? executionTime : executionTime.AddDays(1);
    }

    /// <summary>
    /// The next time (local), later than now, at the given time of the given day of the month:
    /// this month's when it is still to come, else next month's. A day past the end of a month
    /// falls on its last day.
    /// </summary>
    public static DateTime CalculateExecutionTime(RecurrenceEnum recurrence, int dayOfMonth, int hour, int minute, int second)
    {
      DateTime now = DateTime.Now;
      DateTime month = new DateTime(now.Year, now.Month, 1);
      DateTime executionTime = DayOfMonth(month, dayOfMonth).AddHours(hour).AddMinutes(minute).AddSeconds(second);
      if (executionTime <= now)
      {
        executionTime = DayOfMonth(month.AddMonths(1), dayOfMonth).AddHours(hour).AddMinutes(minute).AddSeconds(second);
      }
      return executionTime;
    }

    /// <summary>
    /// The next time (local), later than now, at the given time of the given day of the week.
    /// </summary>
    public static DateTime CalculateExecutionTime(DayOfWeek dayOfWeek, int hour, int minute, int second, RecurrenceEnum recurrence)
    {
      DateTime now = DateTime.Now;
      DateTime executionTime = now.Date.AddDays(((int)dayOfWeek - (int)now.DayOfWeek + 7) % 7).AddHours(hour).AddMinutes(minute).AddSeconds(second);
      return executionTime > now ? executionTime : executionTime.AddDays(7);
    }

    /// <summary>
    /// The next time after the given now (the SMTP edition's notification manager gives a usergroup's own clock):
    /// daily at the given time, or monthly on the given day at it.
    /// </summary>
    public static DateTime CalculateExecutionTime(RecurrenceEnum recurrence, int dayOfMonth, int hour, int minute, int second, DateTime now)
    {
      if (recurrence == RecurrenceEnum.Daily)
      {
        DateTime dailyTime = now.Date.AddHours(hour).AddMinutes(minute).AddSeconds(second);
        return dailyTime > now ? dailyTime : dailyTime.AddDays(1);
      }
      DateTime month = new DateTime(now.Year, now.Month, 1);
      DateTime executionTime = DayOfMonth(month, dayOfMonth).AddHours(hour).AddMinutes(minute).AddSeconds(second);
      return executionTime > now ? executionTime : DayOfMonth(month.AddMonths(1), dayOfMonth).AddHours(hour).AddMinutes(minute).AddSeconds(second);
    }

    /// <summary>
    /// The next time after the given now at the given time of the given day of the week.
    /// </summary>
    public static DateTime CalculateExecutionTime(DayOfWeek dayOfWeek, int hour, int minute, int second, RecurrenceEnum recurrence, DateTime now)
    {
      DateTime executionTime = now.Date.AddDays(((int)dayOfWeek - (int)now.DayOfWeek + 7) % 7).AddHours(hour).AddMinutes(minute).AddSeconds(second);
      return executionTime > now ? executionTime : executionTime.AddDays(7);
    }

    private static DateTime DayOfMonth(DateTime month, int dayOfMonth)
    {
      return month.AddDays(Math.Min(Math.Max(dayOfMonth, 1), DateTime.DaysInMonth(month.Year, month.Month)) - 1);
    }

    /// <summary>
    /// Add a TaskItemBase-instance to the TaskTimer-Singleton
    /// It is the callers responsibility to dispose the TaskItemBase-instance
    /// </summary>
    /// <param name="task">The TaskItemBase to add</param>
    public void AddTaskItem(TaskItemBase task)
    {
      Monitor.Enter(SyncObject);
      try
      {
        _workList.Add(task);
        // Sort runs on every add so that index 0 is always the next item to run. Items with equal
        // times can come back in any order.
        _workList.Sort();
        // Wakes the worker so it works out its wait again against the new list head.
        Monitor.PulseAll(SyncObject);
      }
      finally
      {
        Monitor.Exit(SyncObject);
      }
    }

    /// <summary>
    /// Add a TaskItem-instance to the TaskTimer-Singleton
    /// Convenience overload 
    /// </summary>
    /// <param name="task">The TaskItem to add</param>
    public void AddTaskItem(Threading.TaskItem task)
    {
      AddTaskItem((TaskItemBase)task);
    }

    /// <summary>
    /// Add a TaskItem-instance with one argument to the TaskTimer-Singleton
    /// Convenience overload
    /// </summary>
    /// <param name="task">The TaskItem to add</param>
    public void AddTaskItem<T1>(TaskItem<T1> task)
    {
      AddTaskItem((TaskItemBase)task);
    }

    /// <summary>
    /// Remove a TaskItemBase-instance from the TaskTimer-Singleton
    /// It is the caller responsibility to dispose the TaskItem-instance afterwards, if needed
    /// </summary>
    /// <param name="task">The TaskItemBase to remove</param>
    public void RemoveTaskItem(TaskItemBase task)
    {
      Monitor.Enter(SyncObject);
      try
      {
        _workList.Remove(task);
        _workList.Sort();
        Monitor.PulseAll(SyncObject);
      }
      finally
      {
        Monitor.Exit(SyncObject);
      }
    }

    /// <summary>
    /// Remove a TaskItem-instance from the TaskTimer-Singleton
    /// </summary>
    /// <param name="task">Referenced value set to null when it is disposed</param>
    /// <param name="disposeTask">Should the TaskItemBase-instance be disposed if removed</param>
    public void RemoveTaskItem(ref Threading.TaskItem task, bool disposeTask)
    {
      RemoveTaskItem(task);
      if (disposeTask)
      {
        // The task is disposed after it has been removed from the list, so the worker cannot pick
        // up a disposed item.
        task.Dispose();
        task = null;
      }
    }

    /// <summary>
    /// Remove a TaskItem-instance with two arguments from the TaskTimer-Singleton
    /// </summary>
    /// <param name="task">Referenced value set to null when it is disposed</param>
    /// <param name="disposeTask">Should the TaskItemBase-instance be disposed if removed</param>
    public void RemoveTaskItem<T1, T2>(ref TaskItem<T1, T2> task, bool disposeTask)
    {
      RemoveTaskItem(task);
      if (disposeTask)
      {
        task.Dispose();
        task = null;
      }
    }

    /// <summary>
    /// The next time (local) that falls on the given day of the week at the given hour and
    /// minute, later than now; a weekly task is added for this time again after each run.
    /// </summary>
    public static DateTime CalculateExecutionTime(DayOfWeek dayOfWeek, int hour, int minute)
    {
      DateTime now = DateTime.Now;
      DateTime executionTime = now.Date.AddDays(((int) dayOfWeek - (int) now.DayOfWeek + 7) % 7).AddHours(hour).AddMinutes(minute);
      if (executionTime <= now)
      {
        executionTime = executionTime.AddDays(7);
      }
      return executionTime;
    }

    [SuppressMessage("Microsoft.Performance", "CA1821:RemoveEmptyFinalizers", Justification = "Need it anyway")]
    [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "No need for calling GC here")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Harmless if exception")]
    protected override void Dispose(bool disposing)
    {
      bool lockTaken = false;
      object lockObj = null;
      try
      {
        Monitor.Enter(lockObj = SyncObject, ref lockTaken);
        // The flag makes a second Dispose call, including one from the finalizer, do nothing.
        if (_disposed == false)
        {
          _disposed = true;

          if (_thrWorker != null)
          {
            // The abort takes effect once the worker leaves its Monitor.Wait; it has to take the
            // lock back first, so that happens after this method releases the lock.
            ThreadHelper.AbortThread(_thrWorker);
            _thrWorker = null;
          }

          _instance = null;
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(lockObj);
      }
    }
  }
}
