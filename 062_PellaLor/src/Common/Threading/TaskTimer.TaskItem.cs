using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Threading
{
  public sealed partial class TaskTimer
  {
    /// <summary>
    /// The task item of the older callers (the SMTP edition): a callback of any delegate type, called with the
    /// state given when the item is made, or with no argument when none is given.
    /// </summary>
    [ComVisible(false)]
    public sealed class TaskItem : TaskItemBase
    {
      private Delegate _callback;
      private readonly object[] _arguments;

      /// <summary>Constructor of a callback without arguments</summary>
      public TaskItem(DateTime executeTime, Delegate callback)
        : base(executeTime)
      {
        _callback = callback;
        _arguments = new object[0];
      }

      /// <summary>Constructor of a callback that takes the given state</summary>
      public TaskItem(DateTime executeTime, object state, Delegate callback)
        : base(executeTime)
      {
        _callback = callback;
        _arguments = new object[] { state };
      }

      internal override void InvokeCallback()
      {
        Delegate callback = _callback;
        if (callback != null)
        {
          AsynchroniousInvoke.FireAndForget(delegate { callback.DynamicInvoke(_arguments); });
        }
      }

      protected override void Dispose(bool disposing)
      {
        _callback = null;
      }
    }

    /// <summary>
    /// Remove a TaskItem-instance of the older callers from the TaskTimer-Singleton
    /// </summary>
    /// <param name="task">Referenced value set to null when it is disposed</param>
    /// <param name="disposeTask">Should the TaskItem-instance be disposed if removed</param>
    public void RemoveTaskItem(ref TaskItem task, bool disposeTask)
    {
      RemoveTaskItem(task);
      if (disposeTask)
      {
        task.Dispose();
        task = null;
      }
    }
  }
}
