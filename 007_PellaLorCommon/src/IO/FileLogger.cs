/*
 * Writes UTF-8 text lines to one log file per day, named directory + prefix + yyyyMMdd + postfix.
 * LogData encodes each line and hands it to LogDataInternal. LogDataInternal holds the writer lock
 * while it reopens the file when the day changes, appends the line and, once a day, deletes old
 * matching files. The stream, current file date and last cleanup date are shared between calls and
 * stay valid only under that lock.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using PellaLor.Common.Threading;

namespace PellaLor.Common.IO
{
	public sealed class FileLogger : ILogger, IDisposable
	{
		/// <summary>
		/// The two-argument form uses a "log" suffix and Int32.MinValue retention, which turns off
		/// deletion of old files.
		/// </summary>
		public FileLogger( string logPath, string filePrefix )
			: this( logPath, filePrefix, "log", Int32.MinValue )
		{
		}

		public FileLogger( string logPath, string filePrefix, string filePostfix, Int32 retentionDays )
		{
			_logPath = logPath;
			// Trailing backslashes are stripped and exactly one is appended, so "C:\logs\\" and
			// "C:\logs" both become "C:\logs\".
			while( _logPath.EndsWith( @"\", StringComparison.Ordinal ) )
			{
				_logPath = _logPath.Remove( _logPath.Length - 1 );
			}
			_logPath += @"\";

			RetentionDays = retentionDays;
			// _logPath must be set before this, because the prefix setter combines it into
			// _preparedLogPath.
			FilePrefix = filePrefix;
			FilePostfix = filePostfix;

			_lastAutodelete = DateTime.MinValue;

			DirectoryHelper.DirectoryEnsureExists( _logPath );
		}

		~FileLogger()
		{
			Dispose( false );
		}

		public String FilePrefix
		{
			set
			{
				_filePrefix = value;
				_preparedLogPath = _logPath + _filePrefix;
			}
		}

		public String FilePostfix
		{
			set
			{
				_filePostfix = value;
				// The value must be non-empty, since its first character is read; "log" becomes
				// ".log" and ".txt" stays as is.
				if( '.' != _filePostfix[0] )
				{
					_filePostfix = "." + _filePostfix;
				}
			}
		}

		public Int32 RetentionDays
		{
			set
			{
				_retentionDays = value;
			}
		}

		private void LogDataInternal( byte[] data, int offset, int length )
		{
			if( ( null != data ) && ( 0 != length ) )
			{
				try
				{
					SyncObject.AcquireWriterLock();
					DateTime dtToday = DateTime.Today;
					// _currentFileDate is set only after a successful open, so a new day or an
					// earlier failed open makes the next call try to reopen.
					if( _currentFileDate != dtToday )
					{
						String fileName = GetLogFilename();
						if( null != _fileStream )
						{
							_fileStream.Flush();
							_fileStream.Close();
							_fileStream.Dispose();
							_fileStream = null;
						}
						// The do/while with pre-decrement gives three open attempts (i = 3, 2, 1).
						// An IOException waits 500–999 ms before the next attempt, while other
						// exceptions retry at once. Thread-state exceptions return early, and the
						// finally block still releases the lock.
						int i = 3;
						do
						{
							try
							{
								_fileStream = new FileStream( fileName, FileMode.Append, FileAccess.Write, FileShare.Read, 1024 );
								break;
							}
							catch( IOException )
							{
								Random rnd = new Random( Environment.TickCount );
								Thread.Sleep( rnd.Next( 500, 1000 ) );
							}
							catch( ThreadAbortException )
							{
								return;
							}
							catch( ThreadInterruptedException )
							{
								return;
							}
							catch( ThreadStateException )
							{
								return;
							}
							catch( Exception )
							{
							}
						}
						while( 0 != --i );
						if( null != _fileStream )
						{
							_currentFileDate = dtToday;
						}
					}

					// If every open failed, the old stream is already closed, so this line is
					// dropped.
					if( null != _fileStream )
					{
						try
						{
							_fileStream.Write( data, offset, length );
							_fileStream.WriteByte( (byte) '\r' );
							_fileStream.WriteByte( (byte) '\n' );
							_fileStream.Flush();
						}
						catch( IOException )
						{
							Random rnd = new Random( Environment.TickCount );
							Thread.Sleep( rnd.Next( 500, 1000 ) );
						}
						catch( ThreadAbortException )
						{
							return;
						}
						catch( ThreadInterruptedException )
						{
							return;
						}
						catch( ThreadStateException )
						{
							return;
						}
						catch( Exception )
						{
						}
					}

					// Cleanup runs at most once per day. _lastAutodelete is set before trying, so
					// a failed cleanup waits for the next day. With 7 retention days, matching
					// files last written before midnight seven days ago are deleted.
					if( ( Int32.MinValue != _retentionDays ) && ( _lastAutodelete != dtToday ) )
					{
						_lastAutodelete = dtToday;
						try
						{
							if( !String.IsNullOrEmpty( _logPath ) && DirectoryHelper.DirectoryExists( _logPath ) )
							{
								DateTime dtDelete = dtToday.AddDays( _retentionDays * -1 );
								DirectoryInfo di = new DirectoryInfo( _logPath );
								FileInfo[] files = di.GetFiles( _filePrefix + "*" + _filePostfix, SearchOption.TopDirectoryOnly );
								foreach( FileInfo fi in files )
								{
									if( fi.LastWriteTime < dtDelete )
									{
										fi.Delete();
									}
								}
							}
						}
						catch( Exception )
						{
						}
					}
				}
				finally
				{
					SyncObject.ReleaseWriterLock();
				}
			}
		}

		public void LogData( String line )
		{
			// Null or empty lines write nothing.
			if( !String.IsNullOrEmpty( line ) )
			{
				byte[] data = Encoding.UTF8.GetBytes( line );
				LogDataInternal( data, 0, data.Length );
			}
		}

		private String GetLogFilename()
		{
			return _preparedLogPath
				   + DateTime.Today.ToString( "yyyyMMdd" )
				   + _filePostfix;
		}

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		/// <summary>
		/// The finalizer path leaves the stream alone and only disposes the lock object.
		/// </summary>
		private void Dispose( Boolean disposing )
		{
			if( disposing && null != _fileStream )
			{
				_fileStream.Flush();
				_fileStream.Close();
				_fileStream.Dispose();
				_fileStream = null;
				_currentFileDate = DateTime.MinValue;
			}
			if( null != SyncObject )
			{
				SyncObject.Dispose();
				SyncObject = null;
			}
		}

		#endregion

		#region Private members

		private readonly String _logPath;
		private IReaderWriterLock SyncObject = new MonitorReaderWriterLock();
		private String _filePrefix = String.Empty;
		private String _filePostfix = "log";
		/// <summary>
		/// MinValue never equals today, which forces the first write to open a file.
		/// </summary>
		private DateTime _currentFileDate = DateTime.MinValue;
		private Int32 _retentionDays;

		private DateTime _lastAutodelete;
		private FileStream _fileStream;
		private String _preparedLogPath;

		#endregion
	}
}
