/*
 * Writes tab-separated activity entries to dated log files on a background thread, and reads them
 * back as DataSets. Static entry points forward to one lazily created instance. LogEvent records
 * each entry in RuntimeLog, filters it by the configured activity mask, formats it and queues it
 * under SyncObject, then wakes the writer when it may be waiting. The writer thread started by
 * Restart takes messages in GetNextMessage and appends each one to the file named by
 * GetLogFilename, and at most once a day it may delete old .log files. Readers take the same locks
 * and either parse one file back with a regex or list the .log files in the log directory.
 */
using System;
using System.IO;
using System.Data;
using System.Web;
using System.Threading;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Text.RegularExpressions;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.Diagnostics{
	#region Enum Declarations

	/// <summary>
	/// Only adEveryHour and adEveryMonth are tested in this file, and hourly naming wins if both
	/// bits are set; any other value, including adOnce and the default adOnStartUp, gives one file
	/// per day.
	/// </summary>
	[FlagsAttribute]
	public enum FILE_CREATE : ushort
	{
		adOnce				= 0,
		adEveryHour			= 2,
		adEveryDay			= 4, 
		adEveryWeek			= 8, 
		adEveryMonth		= 16, 
		adWhenFull			= 32, 
		adOnStartUp			= 64,
	}

	[FlagsAttribute]
	public enum DBLOG_TYPE : uint
	{
		adNotification		=0
	}
	#endregion

	public class ActivityLog:IDisposable
	{

		#region Private Static Members
		/// <summary>
		/// Created only by LogActivityEvent, so GetLogSettings, SetLogSettings, GetActivityLog and
		/// GetActivityLogFileList need at least one LogActivityEvent call before them.
		/// </summary>
		private static ActivityLog LogInstance;
		#endregion

		#region Public Static Members

		public static ACTIVITY_TYPE GetLogSettings(){ return LogInstance.logActivityTypes;}
		/// <summary>
		/// The mask is saved to LogActivity before Restart because Restart reads LogActivity back
		/// from configuration; Restart also starts a fresh writer thread.
		/// </summary>
		public static void SetLogSettings( ACTIVITY_TYPE newValue)
		{
			using(Configuration.ConfigurationSection section = Configuration.GetSection( "SOFTWARE\\PellaLor\\Enterprise\\Settings\\ActivityLog", false, false))
			{
				section.SetInt32( "LogActivity", (int)newValue);
				section.AcceptChanges();	
			}

			LogInstance.logActivityTypes = newValue;
			LogInstance.Restart();
		}

		public static void LogActivityEvent(ACTIVITY_TYPE activity, STATUS_TYPE status)
		{
			LogActivityEvent(activity, status, "Actitvity Information");
		}

		public static void LogActivityEvent(ACTIVITY_TYPE activity, STATUS_TYPE status, string message)
		{
			// Double-checked creation under a lock on the type, so concurrent first callers build
			// only one instance; the constructor runs Restart, which reads settings and starts the
			// writer.
			if(LogInstance == null){lock(typeof(ActivityLog)){if(LogInstance == null){LogInstance = new ActivityLog();}}}

			try
			{
				// Failures while logging are published, not thrown, so a logging error never
				// reaches the caller.
				LogInstance.LogEvent(activity, status, message);
			}
			catch (Exception exception)
			{
				ExceptionManager.Publish(exception);
			}
			
		}

		public static DataSet GetActivityLog(DateTime date)
		{
			return LogInstance.GetActivityLogInternal(date);
		}

		public static DataSet GetActivityLogFileList()
		{
			return LogInstance.GetActivityLogFileListInternal();
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Shared by the callers of LogEvent and the writer thread; it is also locked through
		/// SyncRoot, always after SyncObject, to keep one lock order everywhere.
		/// </summary>
		private Queue messageQueue = Queue.Synchronized ( new Queue());
		/// <summary>
		/// Monitor for the writer's Wait/PulseAll; it also keeps file writes apart from
		/// GetActivityLogInternal's reads.
		/// </summary>
		private readonly object SyncObject = new object();
		
		private STATUS_TYPE logStatusTypes = STATUS_TYPE.adStatusAll;

		private ACTIVITY_TYPE logActivityTypes;

		private FILE_CREATE newLogFile = FILE_CREATE.adOnStartUp;

		private string logfilePath = "";

		private int maxLogFileSize = -1;

		private Thread logWriter;

		// Log archive date
		private DateTime mLastAutoDelete = (DateTime.Today.AddDays(-1));

		// Log filename date
		private DateTime mLogDate = DateTime.Today;
		#endregion

		#region Internal Members

		internal ActivityLog(){Restart();}

		/// <summary>
		/// If the adLogProducts bit is set, Restart returns before reading the file settings or
		/// starting a writer, and LogEvent then only feeds RuntimeLog.
		/// </summary>
		internal void Restart()
		{
			using(Configuration.ConfigurationSection section = Configuration.GetSection( "SOFTWARE\\PellaLor\\Enterprise\\Settings\\ActivityLog", true, false))
			{
				logActivityTypes = (ACTIVITY_TYPE)section.GetInt32( "LogActivity", (int)logActivityTypes);
				

				if((logActivityTypes & ACTIVITY_TYPE.adLogProducts) == ACTIVITY_TYPE.adLogProducts) return;


				try
				{
					// If this read throws, newLogFile keeps its current value.
					newLogFile = (FILE_CREATE)(ushort)section.GetInt32("CreateLogFile");
				}
				catch
				{}

				logfilePath = section.GetString("LogfilePath","").Trim();

				// With the assembly in C:\App\bin, the default path is C:\App\Logs\ActivityLogs.
				if(logfilePath == ""){logfilePath = Path.Combine(new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName,@"Logs\ActivityLogs");}
				// A failure here is ignored; GetLogFilename tries again to create the directory
				// whenever it builds a new name.
				if(!Directory.Exists(logfilePath)){try{Directory.CreateDirectory(logfilePath);}catch{}}

				maxLogFileSize = section.GetInt32("MaxLogFileSize",-1);
				logStatusTypes = (STATUS_TYPE)section.GetInt32("LogStatus", (int)logStatusTypes);
				// Waits at most one second for a previous writer before starting another one.
				if(logWriter != null){ logWriter.Join(new TimeSpan(0,0,1));}
				logWriter = new Thread(new ThreadStart(WriteMessagesToLog));
				logWriter.Name = "ActivityLogWriter";
				logWriter.IsBackground = true;
				logWriter.Priority = ThreadPriority.BelowNormal;
				logWriter.Start();
				// Goes through the same mask filter, so it is written only if the mask includes
				// adLogStartup.
				LogEvent(ACTIVITY_TYPE.adLogStartup, STATUS_TYPE.adStatusAll, "");
			}
		}
		
		/// <summary>
		/// For adLogStartup and adStatusAll the result is the timestamp, a tab, "Startup", a tab,
		/// "StatusAll", a tab and the message; GetActivityLogInternal's regex expects this layout.
		/// </summary>
		internal string FormatMessage(ACTIVITY_TYPE activity, STATUS_TYPE status, string message)
		{
			return DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + "\t"+
					Enum.GetName(typeof(ACTIVITY_TYPE), activity).Replace("adLog","")+
					"\t"+Enum.GetName(typeof(STATUS_TYPE), status).Remove(0,2) + "\t"+ message;
		}

		/// <summary>
		/// The entry always reaches RuntimeLog; it is queued for the file only if every bit of the
		/// activity is in the mask.
		/// </summary>
		internal void LogEvent(ACTIVITY_TYPE activity, STATUS_TYPE status, string message)
		{
			//First add a the log-entry to the runtimelog
			RuntimeLog.Current.AddLogEntry(activity, status, message);

			//Then if Activity logging is disabled, return.
			if((logActivityTypes & ACTIVITY_TYPE.adLogProducts) == ACTIVITY_TYPE.adLogProducts) return;

			//If no ActivityLog settings, then don't log
			if(logActivityTypes == ACTIVITY_TYPE.adLogNone || (logActivityTypes & activity) != activity){return;}


			lock(SyncObject)
			{
				lock(messageQueue.SyncRoot)
				{
					messageQueue.Enqueue(FormatMessage(activity,status, message));
				}

				//The log thread is waiting. Notify it that there is some work to do.
				if(messageQueue.Count == 1 || (logWriter != null && (logWriter.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin))
				{
					// PulseAll while holding SyncObject; the writer resumes from Wait once this
					// lock is released.
					System.Threading.Monitor.PulseAll(SyncObject);
				}
			}
		}

		/// <summary>
		/// Monitor.Wait releases SyncObject while blocked, and the loop re-checks Count after each
		/// wake. A failed Dequeue yields "", which the writer skips.
		/// </summary>
		internal string GetNextMessage()
		{
			lock(SyncObject)
			{
				// While queue is empty, wait for the next PulseAll()
				while(messageQueue.Count == 0)
				{
					System.Threading.Monitor.Wait(SyncObject);
				}
				lock(messageQueue.SyncRoot)
				{
					try{return messageQueue.Dequeue().ToString();}
					catch{return "";}
				}
			}
		}



		/// <summary>
		/// Cache shared by both GetLogFilename overloads; a path is rebuilt only when the date
		/// string changes.
		/// </summary>
		string _lastLogFileDateString;

		string _logFileName;

		/// <summary>
		/// At 14:05 with hourly files, the name is that day's yyyyMMdd followed by 14 and then
		/// .log; monthly gives yyyyMM.log, and otherwise yyyyMMdd.log.
		/// </summary>
		string GetLogFilename()
		{
			string dateString;

			if(((ushort)newLogFile & (ushort)FILE_CREATE.adEveryHour) == (ushort)FILE_CREATE.adEveryHour)
			{
				DateTime _now = DateTime.Now;
				dateString = _now.ToString("yyyyMMddHH");

			}
			else if(((ushort)newLogFile & (ushort)FILE_CREATE.adEveryMonth) == (ushort)FILE_CREATE.adEveryMonth)
			{
				DateTime _today = DateTime.Today;
				dateString = _today.ToString("yyyyMM");
			}
			else
			{
				dateString = DateTime.Today.ToString("yyyyMMdd");
			}

			if(_lastLogFileDateString == null || (dateString.CompareTo(_lastLogFileDateString) != 0) || _logFileName == null)
			{
				_lastLogFileDateString = dateString;

				if(!Directory.Exists(logfilePath))
				{
					Directory.CreateDirectory(logfilePath);
				}
				_logFileName = Path.Combine(logfilePath,dateString + ".log");
			}
			return _logFileName;
		}

		/// <summary>
		/// Same naming, but for a given date; it overwrites the shared cache, so the next
		/// parameterless call sees a different string and rebuilds the current path.
		/// </summary>
		string GetLogFilename(DateTime date)
		{
			string dateString;

			if(((ushort)newLogFile & (ushort)FILE_CREATE.adEveryHour) == (ushort)FILE_CREATE.adEveryHour)
			{
				dateString = date.ToString("yyyyMMddHH");

			}
			else if(((ushort)newLogFile & (ushort)FILE_CREATE.adEveryMonth) == (ushort)FILE_CREATE.adEveryMonth)
			{
				dateString = date.ToString("yyyyMM");
			}
			else
			{
				dateString = date.ToString("yyyyMMdd");
			}

			if(_lastLogFileDateString == null || (dateString.CompareTo(_lastLogFileDateString) != 0) || _logFileName == null)
			{
				_lastLogFileDateString = dateString;

				if(!Directory.Exists(logfilePath))
				{
					Directory.CreateDirectory(logfilePath);
				}
				_logFileName = Path.Combine(logfilePath,dateString + ".log");
			}
			return _logFileName;
		}

		/// <summary>
		/// Runs only on the writer thread and loops for as long as that thread lives.
		/// </summary>
		internal void WriteMessagesToLog()
		{
			try
			{
				// Every queued message, including the entry queued by Restart's startup
				// LogEvent, is taken in the loop below and written to the file.
				string message;
				while(true)
				{
					// Get next message
					message = GetNextMessage();

					// Write non-empty messages to the file
					if(message != "")
					{
						// LogEvent callers and readers wait while a write holds SyncObject.
						lock(SyncObject)
						{
							// Up to three attempts: each failure counts down 3→2→1→0, then the
							// message is dropped. An IOException waits 500 ms before the next try,
							// and other exceptions are published.
							int	maxRetries = 3;
							while(true)
							{
								try
								{
									//Try to write the message to the file. When it fails, retry after a defined interval, a limited number of times
									using(StreamWriter writer = new StreamWriter(GetLogFilename(), true, Encoding.Default))
									{
										// Appends using Encoding.Default, the same encoding
										// GetActivityLogInternal reads with.
										writer.WriteLine(message); writer.Flush(); writer.Close();
									}
									message = null;
									break;
								}
								catch(IOException)
								{
									Thread.Sleep(500);
								}
								catch(ThreadAbortException)
								{
									// These thread exceptions end the writer; nothing more is
									// written until Restart starts another one.
									return;
								}
								catch(ThreadInterruptedException)
								{										
									return;
								} 
								catch(ThreadStateException)
								{
									return;
								}
								catch (Exception e)
								{
									ExceptionManager.Publish(e);
								}
								// (after the attempt, not in a finally clause, which no break may leave)
								{
									//If we have reached max failed writing retries, break -> forget the message
									if(--maxRetries==0)
									{
										break;
									}
								}
							}
						}

						//Once per day, auto-delete log files older than five days
						if(mLastAutoDelete != DateTime.Today)
						{
							// The date is set before deleting, so a failing delete is not retried
							// until the next day; starting the field at yesterday makes the first
							// written message trigger a check.
							mLastAutoDelete = DateTime.Today;

							// The daily check is used up even when the adLogAutoDelete bit is off.
							if((logActivityTypes & ACTIVITY_TYPE.adLogAutoDelete) == ACTIVITY_TYPE.adLogAutoDelete)
								{
								try
								{
									string path = GetLogFilename();
									FileInfo[] files = new FileInfo(path).Directory.GetFiles("*.log");
									foreach(FileInfo file in files)
									{
										// With today 10 Jan, any .log file in the log directory last
										// written before 5 Jan 00:00 is deleted.
										if(file.LastWriteTime < DateTime.Today.AddDays(-5))
										{
											file.Delete();
										}
									}
							
								}
								catch(Exception e )
								{
									ExceptionManager.Publish( e);
								}
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				// Catches what escapes the loop, for example from GetNextMessage; the writer
				// thread then ends.
				ExceptionManager.PublishMessage("Failed to start activity log: " + e.Message);
				ExceptionManager.Publish(e);
			}
		}
		
		/// <summary>
		/// A missing or unreadable file is published and an empty Log table is returned.
		/// </summary>
		internal DataSet GetActivityLogInternal(DateTime date)
		{
			DataSet logDataSet = new DataSet();

			DataTable log = logDataSet.Tables.Add("Log");
			log.BeginInit();
			log.Columns.Add("DateTime",Type.GetType("System.DateTime"));
			log.Columns.Add("Type",Type.GetType("System.String"));
			log.Columns.Add("Status", Type.GetType("System.String"));
			log.Columns.Add("Message",Type.GetType("System.String"));
			log.EndInit();
			log.BeginLoadData();

			lock(SyncObject)
			{
				lock (messageQueue.SyncRoot)
				{
					try
					{
						string file = "";
						using (StreamReader reader = new StreamReader(GetLogFilename(date), Encoding.Default))
						{
							file = reader.ReadToEnd();
							reader.Close();
						}
						// Groups 1–6 hold the timestamp digits, 7 the type, 8 the status and 9 the
						// message; each match must end in Environment.NewLine, as WriteLine writes
						// it. Lines that do not fit are skipped.
						Regex RX = new Regex(@"([0-9]{4})([0-9]{2})([0-9]{2})\ ([0-9]{2}):([0-9]{2}):([0-9]{2})\t([a-zA-Z]+)\t([a-zA-Z]+)\t(.*)"+System.Environment.NewLine, RegexOptions.Compiled);
						MatchCollection matches = RX.Matches(file);
						foreach(Match match in matches)
						{	
							GroupCollection groups = match.Groups;
							DataRow row = log.NewRow();

							// An impossible value such as month 13 throws; the catch below keeps
							// the rows already added.
							row[0] = new DateTime(Convert.ToInt32(groups[1].Value),Convert.ToInt32(groups[2].Value),Convert.ToInt32(groups[3].Value),Convert.ToInt32(groups[4].Value),Convert.ToInt32(groups[5].Value),Convert.ToInt32(groups[6].Value));
							row[1] = groups[7].Value;
							row[2] = groups[8].Value;
							row[3] = groups[9].Value;
							log.Rows.Add(row);
						}
						
					}
					catch (Exception exc)
					{
						ExceptionManager.PublishMessage("Failed to read activity log: " + exc.Message);
						ExceptionManager.Publish(exc);
					}

				}
			}

			log.EndLoadData();
			log.AcceptChanges();
			return logDataSet;
		}

		/// <summary>
		/// Lists the directory of the current log file; the names drop their extension, so daily
		/// files show as yyyyMMdd.
		/// </summary>
		internal DataSet GetActivityLogFileListInternal()
		{
			DataSet logDataSet = new DataSet();

			DataTable list = logDataSet.Tables.Add("FileList");
			list.BeginInit();
			list.Columns.Add("FileName",Type.GetType("System.String"));
			list.Columns.Add("Extension",Type.GetType("System.String"));
			list.EndInit();
			list.BeginLoadData();

			try
			{
				string path = GetLogFilename();
			
				FileInfo[] files = new FileInfo(path).Directory.GetFiles("*.log");
				foreach(FileInfo file in files)
				{
					DataRow row = list.NewRow();
					string name = file.Name;
					int pos = name.LastIndexOf(".");
					if(pos != (-1))
					{
						name = name.Substring(0, pos);
					}

					row[0] = name;
					row[1] = file.Exists;
					list.Rows.Add(row);

				}
				
						
			}
			catch (Exception exc)
			{
				ExceptionManager.PublishMessage("Failed to retrive activity log files: " + exc.Message);
				ExceptionManager.Publish(exc);
			}

			list.EndLoadData();
			list.AcceptChanges();
			return logDataSet;
		}
		#endregion

		#region IDisposable impl.

		/// <summary>
		/// Waits at most 10 ms and does not stop the writer; since it is a background thread, it
		/// does not keep the process alive.
		/// </summary>
		public void Dispose()
		{
			if(logWriter != null)
			{
				try
				{
					logWriter.Join(10);
				}
				catch{}
			}
		}
		#endregion
	}
}
