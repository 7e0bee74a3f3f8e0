using System;
using System.Threading;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.IO
{
	/// <summary>
	/// A file log written by a background thread: the lines that are enqueued go, in their order, to a
	/// <see cref="FileLogger"/> of the log path (one file a day, named by the prefix), so that the caller never waits
	/// for the disk.
	/// </summary>
	public sealed class FileLoggerQueue : QueueProcessor<string>
	{
		private readonly FileLogger _fileLogger;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileLoggerQueue"/> class.
		/// </summary>
		/// <param name="logPath">Log path.</param>
		public FileLoggerQueue(string logPath) : base("FileLoggerQueue", true, ThreadPriority.BelowNormal)
		{
			_fileLogger = new FileLogger(logPath);
		}

		/// <summary>
		/// Sets the file prefix that is inserted between the log path and the date (yyyymmdd).
		/// </summary>
		public string FilePrefix
		{
			set { _fileLogger.FilePrefix = value; }
		}

		protected override void ProcessQueueObject(ref string item)
		{
			_fileLogger.LogData(item);
		}
	}
}
