using System;
using System.IO;
using System.Text;
using System.Threading;
using PellaLor.Common.Threading;

namespace PellaLor.Common.IO
{
	/// <summary>
	/// FileLogger
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class FileLogger : ILogger, IDisposable
	{
		/// <summary>
		/// All writes run under this lock. Dispose disposes it and sets it to null.
		/// </summary>
		private IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

		private readonly string _logPath;
		private string _filePrefix = string.Empty;
		private string _filePostfix = "log";
		private int _retentionDays;

		/// <summary>
		/// MinValue never equals DateTime.Today, so the first write always opens a file.
		/// </summary>
		private DateTime _currentFileDate = DateTime.MinValue;
		private DateTime _lastAutodelete;

		private FileStream _fileStream;
		private String _preparedLogPath;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileLogger"/> class.
		/// </summary>
		/// <param name="logPath">Log path.</param>
		public FileLogger(string logPath) : this(logPath, String.Empty, "log", int.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileLogger"/> class.
		/// </summary>
		/// <param name="logPath">Log path.</param>
		/// <param name="filePrefix">File prefix that will be inserted between the log path and the datetime (yyyymmdd).</param>
		public FileLogger(string logPath, string filePrefix) : this(logPath, filePrefix, "log", int.MinValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileLogger"/> class.
		/// </summary>
		/// <param name="logPath">Log path.</param>
		/// <param name="filePrefix">File prefix that will be inserted between the log path and the datetime (yyyymmdd).</param>
		/// <param name="filePostfix">File postfix that will be appended after the datetime (yyyymmdd).</param>
		/// <param name="retentionDays">Retention days to keep files.</param>
		public FileLogger(string logPath, string filePrefix, string filePostfix, int retentionDays)
		{
			_logPath = logPath;
			// Trailing backslashes are trimmed and exactly one is added back, so "C:\logs\\" and
			// "C:\logs" both become "C:\logs\".
			while (_logPath.EndsWith("\\", StringComparison.Ordinal))
			{
				_logPath = _logPath.Remove(_logPath.Length - 1);
			}
			_logPath += "\\";

			// The FilePrefix setter caches _logPath plus the prefix, so it must run after _logPath
			// is final.
			RetentionDays = retentionDays;
			FilePrefix = filePrefix;
			FilePostfix = filePostfix;

			_lastAutodelete = DateTime.MinValue;

			DirectoryHelper.DirectoryEnsureExists(_logPath);
		}

		/// <summary>
		/// Finalizer
		/// </summary>
		~FileLogger()
		{
			Dispose(false);
		}

		/// <summary>
		/// Set the file prefix of the log files.
		/// </summary>
		public string FilePrefix
		{
			set
			{
				_filePrefix = value;
				_preparedLogPath = _logPath + _filePrefix;
			}
		}

		/// <summary>
		/// Set the file postfix of the log files.
		/// </summary>
		public string FilePostfix
		{
			set
			{
				_filePostfix = value;
				// The value must be non-empty and non-null, or indexing throws. "log" becomes
				// ".log", while ".log" is kept as is.
				if (_filePostfix[0] != '.')
				{
					_filePostfix = "." + _filePostfix;
				}
			}
		}

		/// <summary>
		/// Set the retention days for the log files.
		/// </summary>
		public int RetentionDays
		{
			set
			{
				_retentionDays = value;
			}
		}

		private void LogDataInternal(byte[] data, int offset, int length)
		{
			if ((data != null) && (length != 0))
			{
				try
				{
					SyncObject.AcquireWriterLock();

					DateTime currentDate = DateTime.Today;

					// One file per calendar day, named from the date at open time. With prefix
					// "spam" and postfix ".log", the name is "spam", then the eight-digit yyyyMMdd
					// date, then ".log".
					if (_currentFileDate != currentDate)
					{
						string logFilename = GetLogFilename();

						if (_fileStream != null)
						{
							_fileStream.Flush();
							_fileStream.Close();
							_fileStream.Dispose();
							_fileStream = null;
						}

						// Up to three open attempts. After an IOException the thread sleeps 500 to
						// 999 ms; other general exceptions retry at once. Thread abort, interrupt
						// or state errors return without writing, and the finally block still
						// releases the lock.
						for (byte tries = 3; tries > 0; tries--)
						{
							try
							{
								_fileStream = new FileStream(logFilename, FileMode.Append, FileAccess.Write, FileShare.Read, 1024);
								break;
							}
							catch (IOException)
							{
								Thread.Sleep(new Random(Environment.TickCount).Next(500, 1000));
							}
							catch (ThreadAbortException)
							{
								return;
							}
							catch (ThreadInterruptedException)
							{
								return;
							}
							catch (ThreadStateException)
							{
								return;
							}
							catch (Exception)
							{
								// ignore
							}
						}

						// The date is recorded only when a stream opened, so a failed open is
						// retried on the next call.
						if (_fileStream != null)
						{
							_currentFileDate = currentDate;
						}
					}

					if (_fileStream != null)
					{
						try
						{
							// Each entry ends with CRLF and is flushed at once, so readers sharing
							// the file through FileShare.Read see complete lines.
							_fileStream.Write(data, offset, length);
							_fileStream.WriteByte((byte) '\r');
							_fileStream.WriteByte((byte) '\n');
							_fileStream.Flush();
						}
						catch (IOException)
						{
							Thread.Sleep(new Random(Environment.TickCount).Next(500, 1000));
						}
						catch (ThreadAbortException)
						{
							return;
						}
						catch (ThreadInterruptedException)
						{
							return;
						}
						catch (ThreadStateException)
						{
							return;
						}
						catch (Exception)
						{
							// ignore
						}
					}

					// int.MinValue disables cleanup. Otherwise cleanup runs at most once per day,
					// on the first logged line of that day.
					if ((_retentionDays != int.MinValue) && (_lastAutodelete != currentDate))
					{
						_lastAutodelete = currentDate;

						try
						{
							if (!string.IsNullOrEmpty(_logPath) && DirectoryHelper.DirectoryExists(_logPath))
							{
								// Files whose last write is before midnight today minus the
								// retention days are deleted. For example, a retention of 7 keeps
								// files written since midnight seven days ago. Only top-level
								// files matching prefix*postfix are considered.
								DateTime encounter = currentDate.AddDays(_retentionDays*-1);

								foreach (FileInfo fileInfo in new DirectoryInfo(_logPath).GetFiles(_filePrefix + "*" + _filePostfix, SearchOption.TopDirectoryOnly))
								{
									if (fileInfo.LastWriteTime < encounter)
									{
										fileInfo.Delete();
									}
								}
							}
						}
						catch (Exception)
						{
							// ignore
						}
					}
				}
				finally
				{
					SyncObject.ReleaseWriterLock();
				}
			}
		}

		/// <summary>
		/// Log the data passed in 'line' string to the current log file. This method
		/// is thread safe.
		/// </summary>
		/// <param name="line">Line data to log.</param>
		public void LogData(string line)
		{
			if (!string.IsNullOrEmpty(line))
			{
				byte[] data = Encoding.UTF8.GetBytes(line);
				LogDataInternal(data, 0, data.Length);			
			}
		}

		private string GetLogFilename()
		{
			return _preparedLogPath + DateTime.Today.ToString("yyyyMMdd") + _filePostfix;
		}

		/// <summary>
		/// IDisposable.Dispose implementation.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Cleans up unmanaged resources.
		/// </summary>
		/// <param name="disposing">True to cleanup managed resources.</param>
		private void Dispose(bool disposing)
		{
			// The stream is closed only on an explicit Dispose and is left alone from the
			// finalizer. Resetting the date makes a later write reopen a file.
			if (disposing && (_fileStream != null))
			{
				_fileStream.Flush();
				_fileStream.Close();
				_fileStream.Dispose();
				_fileStream = null;

				_currentFileDate = DateTime.MinValue;
			}

			if (SyncObject != null)
			{
				SyncObject.Dispose();
				SyncObject = null;
			}
		}
	}
}
