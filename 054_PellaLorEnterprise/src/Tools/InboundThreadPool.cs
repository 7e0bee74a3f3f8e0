using System;
using System.Threading;

namespace PellaLor.Enterprise.Tools
{
	/// <summary>
	/// The pool of threads on which the Exchange connector processes the messages that arrive in the store: work items
	/// run on the process's pool, and an exception that one throws is handed to <see cref="UnhandledException"/>
	/// instead of ending the process.
	/// </summary>
	public static class InboundThreadPool
	{
		public static event UnhandledExceptionEventHandler UnhandledException;

		public static bool QueueUserWorkItem(WaitCallback callBack, object state)
		{
			return ThreadPool.QueueUserWorkItem(delegate(object item)
			{
				try
				{
					callBack(item);
				}
				catch (Exception ex)
				{
					UnhandledExceptionEventHandler handler = UnhandledException;
					if (handler != null)
					{
						handler(callBack.Target, new UnhandledExceptionEventArgs(ex, false));
					}
				}
			}, state);
		}
	}
}
