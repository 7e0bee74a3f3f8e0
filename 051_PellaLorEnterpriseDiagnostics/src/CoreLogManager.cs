/*
 * Queues core log text from callers and appends it, on one background writer thread, to a per-day
 * file named yyyyMMdd.log. Callers enqueue under _syncObject and pulse the writer, which waits on
 * the same monitor, writes each entry with a few retries and, once per day, can prune old files.
 * Settings are read from and written to a configuration section through DataSets. Reader methods
 * parse a day's file or list the log folder, and they lock the same object so they do not
 * interleave with a write. The static entry points use _instance, so Current must have been read
 * once before they are called.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Threading;
using PellaLor.Enterprise;
using Configuration = PellaLor.Enterprise.Configuration;

namespace PellaLor.Enterprise.Diagnostics
{
	/// <summary>
	/// Writes core log messages to daily log files.
	/// </summary>
	public class CoreLogManager : IDisposable
	{
      public delegate void UpdateSettingsHandler(object sender, DataSet newSettings);

      /// <summary>
      /// Evaluated during construction and replaced again by the constructor, which fetches the
      /// same section.
      /// </summary>
      private Configuration.ConfigurationSection _configuration = Configuration.GetSection(SW_REGISTRY_ROOT, false, true);

      private static readonly string SW_REGISTRY_ROOT = @"Software\PellaLor\Enterprise\Settings\CoreLog";
      private static CoreLogManager _instance = null;
      
      private Thread _logWriter = null;
      private bool _autodelete = false;

      /// <summary>
      /// Wrapped as synchronized, yet the code still locks SyncRoot around Enqueue and Dequeue. All
      /// waiting and pulsing happens on _syncObject instead.
      /// </summary>
      private Queue _messageQueue = System.Collections.Queue.Synchronized(new Queue());
      private readonly object _syncObject = new object();
      
      private string _lastLogFileDateString = null;
      private string _logFileName = null;
      private string _logfilePath = String.Empty;
      /// <summary>
      /// Starts one day back, so the writer's first pass through its loop runs the auto-delete
      /// check for today.
      /// </summary>
      private DateTime _lastAutoDelete = DateTime.Today.AddDays(-1);
      /// <summary>
      /// Current Day for Logging
      /// </summary>
      private DateTime _logDate = DateTime.Today;

      /// <summary>
      /// Event Rised when Configuration settings changed.
      /// </summary>
      public event UpdateSettingsHandler OnUpdateSettings;

      /// <summary>
      /// Constructor for Log Manager.
      /// </summary>
      private CoreLogManager()
      {
         // Set before LoadSettings runs, so the static entry points can reach this instance while
         // it is still being constructed.
         _instance = this;
         _configuration = Configuration.GetSection(SW_REGISTRY_ROOT, false, true);
         LoadSettings();
		}

      /// <summary>
      /// Prepares the log directory, starts the log writer and reads the settings from registry.
      /// </summary>
      private void LoadSettings()
      {
         // Resolves to the parent of the executing assembly's folder plus Logs\CoreLogs; an
         // assembly in X\bin logs to X\Logs\CoreLogs.
         _logfilePath = Path.Combine(new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName, "Logs\\CoreLogs");

         // Make sure the log file directory exists
         if (!Directory.Exists(_logfilePath))
         {
            // A failure here is ignored. GetLogFilename tries to create the folder again on each
            // new day, and any error there is handled inside the writer's retry loop.
            try
            {
               Directory.CreateDirectory(_logfilePath);
            }
            catch{}
         }

         // Guards against starting a second writer thread if LoadSettings runs again.
         if(_logWriter == null)
         {
            _logWriter = new Thread(new ThreadStart(this.WriteMessagesToLog));
            _logWriter.Name = "CoreLogWriter";
            // As a background thread it does not keep the process alive at exit.
            _logWriter.IsBackground = true;
            _logWriter.Priority = System.Threading.ThreadPriority.BelowNormal;
            _logWriter.Start();
            // Queues an empty entry. The writer takes one entry before entering its loop and never
            // writes it.
            LogEvent("");
         }

         // Read only here. SetSettings writes the configuration but does not change this field.
         _autodelete = _configuration.GetBoolean("autodelete", false);
      }

      /// <summary>
      /// Returns this class Current isntance.
      /// </summary>
      public static CoreLogManager Current
      {
         get
         {
            // The check and creation are not locked, so the first access should happen before
            // other threads use the class.
            if(_instance == null)
            {
               _instance = new CoreLogManager();
            }
            return _instance;
         }
      }

      /// <summary>
      /// returns the configuration settings in a Dataset. 
      /// </summary>
      /// <returns>All settings</returns>
      public DataSet GetSettings()
      {
         DataSet retVal = new DataSet();
         DataTable configuration = new DataTable();
         configuration.BeginInit();
         configuration.Columns.Add(new DataColumn("enablestatus", System.Type.GetType("System.Boolean")));
         configuration.Columns.Add(new DataColumn("autodelete", System.Type.GetType("System.Boolean")));
         configuration.EndInit();

         retVal.Tables.Add(configuration);

         // The row holds one value per column, each defaulting to false when the key is absent.
         // AcceptChanges marks it Unchanged, so callers can detect their own edits.
         DataRow dr = configuration.NewRow();
         dr[0] = _configuration.GetBoolean("enablestatus", false); 
         dr[1] = _configuration.GetBoolean("autodelete", false);

         configuration.BeginLoadData();
         configuration.Rows.Add(dr);
         configuration.EndLoadData();
         configuration.AcceptChanges();

         return retVal;
      }

      /// <summary>
      /// Saves the changed settings
      /// </summary>
      /// <param name="newSettings">New setttings</param>
      public void SetSettings(DataSet newSettings)
      {
         // Returns silently on a null set, a set with no tables, or an empty first table. Only the
         // first row of the first table is used.
         if (newSettings == null || newSettings.Tables.Count == 0 || newSettings.Tables[0].Rows.Count == 0)
            return;

         DataRow newRow = newSettings.Tables[0].Rows[0];

         // Set registry values
         _configuration.SetBoolean("enablestatus", Convert.ToBoolean(newRow["enablestatus"]));
         _configuration.SetBoolean("autodelete", Convert.ToBoolean(newRow["autodelete"]));
         _configuration.AcceptChanges();

         // Hands the caller's own DataSet to subscribers after the values are stored.
         if (OnUpdateSettings != null)
            OnUpdateSettings(this, newSettings);
      }
      
      #region events

      /// <summary>
      /// Log a single event to CoreLog.
      /// </summary>      
      public static void LogMessage(ref System.Text.StringBuilder message)
      {
         try
         {
            // Throws NullReferenceException, which is caught and published, if Current has never
            // been read.
            _instance.LogEvent(message.ToString());
         }
         catch(Exception ex)
         {
            ExceptionManager.Publish(ex);
         }
      }

      #endregion

      #region CoreLog
      /// <summary>
      /// Retrives the coreLog information for given date 
      /// </summary>
      /// <param name="date">Date of the log</param>
      /// <returns>core log</returns>
      public static DataSet GetCoreLog(DateTime date)
      {
         return _instance.GetCoreLogInternal(date);
      }

      /// <summary>
      /// Retrives a list of core log files.
      /// </summary>
      public static DataSet GetCoreLogFileList()
      {
         return _instance.GetCoreLogFileListInternal();
      }
      #endregion

      #region private methods
      /// <summary>
      /// Called by any thread; it never blocks on file I/O except while the writer holds
      /// _syncObject for a write.
      /// </summary>
      private void LogEvent(string message)
      {
         lock (_syncObject)
         {
            lock (_messageQueue.SyncRoot)
            {
               _messageQueue.Enqueue(message);
            }

            // Pulses when the queue has just gone from empty to one entry, or when the writer
            // thread reports WaitSleepJoin. That state also covers its 500 ms retry sleep.
            if (_messageQueue.Count == 1 || (_logWriter != null && ((_logWriter.ThreadState & ThreadState.WaitSleepJoin) == ThreadState.WaitSleepJoin)))
            {
               // PulseAll wakes the writer out of Monitor.Wait in GetNextMessage once this lock is
               // released.
               System.Threading.Monitor.PulseAll(_syncObject);
            }
         }
      }

      private string GetNextMessage()
      {
         string Message;
         lock (_syncObject)
         {
            // A loop rather than a single Wait, so a wake-up with the queue still empty waits
            // again.
            while (_messageQueue.Count == 0)
            {
               System.Threading.Monitor.Wait(_syncObject);
            }
            lock (_messageQueue.SyncRoot)
            {
               try
               {
                  // If Dequeue fails, an empty string is returned, which the writer treats as
                  // nothing to write.
                  Message = _messageQueue.Dequeue().ToString();
               }
               catch
               {
                  Message = "";
               }
            }
         }
         return Message;
      }

      /// <summary>
      /// Caches the path per day. The date string is compared on every call, and the folder check
      /// and path rebuild happen only when the day changes or no name is cached yet.
      /// </summary>
      private string GetLogFilename()
      {
         string dateString = DateTime.Today.ToString("yyyyMMdd");
         if (_lastLogFileDateString == null || dateString.CompareTo(_lastLogFileDateString) != 0 || _logFileName == null)
         {
            _lastLogFileDateString = dateString;
            if (!Directory.Exists(_logfilePath))
            {
               Directory.CreateDirectory(_logfilePath);
            }
            _logFileName = System.IO.Path.Combine(_logfilePath, dateString + ".log");
         }
         return _logFileName;
      }

      /// <summary>
      /// Log messages to file.
      /// </summary>
      internal void WriteMessagesToLog()
      {
         try
         {
            string Message = GetNextMessage();
            while (true)
            {
               Message = GetNextMessage();
               // Holding _syncObject during the write blocks LogEvent and the readers until the
               // file is closed.
               lock (_syncObject)
               {
                  // With N starting at 3 and the loop ending when --N reaches 0, each entry gets
                  // at most three attempts. After three failures it is dropped and the next entry
                  // is taken.
                  int N = 3;
                  do
                  {
                     try
                     {
                        // Opens in append mode with the system default encoding, so each entry is
                        // added to the end of the day's file.
                        using (System.IO.StreamWriter LogFile = new System.IO.StreamWriter(GetLogFilename(), true, System.Text.Encoding.Default))
                        {
                           if (Message != "")
                              LogFile.Write(Message);
                           LogFile.Flush();
                           LogFile.Close();
                        }
                        Message = null;
                        break;
                     }
                     catch (System.IO.IOException)
                     {
                        // An IOException, such as the file being held by another process, waits
                        // 500 ms before the next attempt.
                        System.Threading.Thread.Sleep(500);
                     }
                     catch (ThreadAbortException)
                     {
                        // Abort, interrupt and thread-state errors end the writer entirely rather
                        // than retrying.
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
                     catch (Exception e)
                     {
                        // Any other error is published and still counts as one of the three
                        // attempts.
                        ExceptionManager.Publish(e);
                     }
                  }
                  while (--N != 0);
               }
               // Runs at most once per calendar day, after a write attempt, and outside the lock.
               if (DateTime.Today != _lastAutoDelete)
               {
                  _lastAutoDelete = DateTime.Today;
                  if (_autodelete)
                  {
                     try
                     {
                        string Filename = GetLogFilename();
                        System.IO.FileInfo[] Files = new System.IO.FileInfo(Filename).Directory.GetFiles();
                        foreach (System.IO.FileInfo FileInfo in Files)
                        {
                           // The cutoff is midnight five days before today: a file last written
                           // six days ago is deleted, while one written five days ago is kept.
                           // Every file in the folder is checked, not only .log files.
                           if (FileInfo.LastWriteTime < DateTime.Today.AddDays(-5))
                           {
                              FileInfo.Delete();
                           }
                        }
                     }
                     catch (Exception e)
                     {
                        ExceptionManager.Publish(e);
                     }
                  }
               }
            }
         }
         catch (Exception e)
         {
            // Reached if anything outside the inner handlers throws, after which the writer thread
            // has ended.
            ExceptionManager.PublishMessage("Failed to start core log: " + e.Message);
            ExceptionManager.Publish(e);
         }
      }

      internal DataSet GetCoreLogInternal(DateTime date)
      {
         DataSet retVal = new DataSet();
         DataTable dt = retVal.Tables.Add("Log");
         dt.BeginInit();
         dt.Columns.Add("DateTime", System.Type.GetType("System.DateTime"));
         dt.Columns.Add("Type", System.Type.GetType("System.String"));
         dt.Columns.Add("Handle", System.Type.GetType("System.Int32"));
         dt.Columns.Add("MessageID", System.Type.GetType("System.String"));
         dt.Columns.Add("Message", System.Type.GetType("System.String"));
         dt.EndInit();

         dt.BeginLoadData();

         try
         {
            lock (_syncObject)
            {
               string Filename = "";
               // A nonblank logfile setting is used as the exact file path, and the date argument
               // is then ignored.
               if (_configuration.GetString("logfile", "") != "")
               {
                  Filename = _configuration.GetString("logfile");
               }
               if (Filename.Trim() == "")
               {
                  // The default folder is built from Configuration.AssemblyPath's folder, not from
                  // the path LoadSettings uses.
                  Filename = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(Configuration.AssemblyPath)).FullName;
                  Filename = System.IO.Path.Combine(Filename, "Logs\\CoreLogs");
                  Filename = System.IO.Path.Combine(Filename, date.ToString("yyyyMMdd"));
                  Filename += ".log";
                  // Creates the folder only; a missing file for that day makes the StreamReader
                  // throw, and the catch below returns an empty table.
                  if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(Filename)))
                  {
                     System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Filename));
                  }
               }

               string Data = "";
               using (System.IO.StreamReader HandlerData = new System.IO.StreamReader(Filename, System.Text.Encoding.Default))
               {
                  Data = HandlerData.ReadToEnd();
                  HandlerData.Close();
               }
               // Matches lines of the form yyyyMMdd HH:mm:ss, then tab, letters, tab, digits, tab,
               // <id>, tab, text, ending with NewLine. Text that does not fit this form is skipped
               // without error.
               System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex("([0-9]{4})([0-9]{2})([0-9]{2})\\ ([0-9]{2}):([0-9]{2}):([0-9]{2})\\t([a-zA-Z]+)\\t([0-9]+)\\t<(.+)>\\t(.*)" + System.Environment.NewLine, System.Text.RegularExpressions.RegexOptions.Compiled);
               System.Text.RegularExpressions.MatchCollection Mc = Regex.Matches(Data);
               foreach (System.Text.RegularExpressions.Match M in Mc)
               {
                  System.Text.RegularExpressions.GroupCollection Groups = M.Groups;
                  DataRow dr = dt.NewRow();
                  dr[0] = new DateTime(Convert.ToInt32(Groups[1].Value), Convert.ToInt32(Groups[2].Value), Convert.ToInt32(Groups[3].Value), Convert.ToInt32(Groups[4].Value), Convert.ToInt32(Groups[5].Value), Convert.ToInt32(Groups[6].Value));
                  dr[1] = Groups[7].Value;
                  dr[2] = Convert.ToInt32(Groups[8].Value);
                  // The group excludes the angle brackets, so they are added back. A line with
                  // handle 12 and id <A1> yields Handle 12 and MessageID "<A1>".
                  dr[3] = "<" + Groups[9].Value + ">";
                  dr[4] = Groups[10].Value;
                  dt.Rows.Add(dr);
               }
            }
         }
         catch (Exception e)
         {
            ExceptionManager.PublishMessage("Failed to read core log: " + e.Message);
            ExceptionManager.Publish(e);
         }

         // Also reached after a failure, so the caller always gets the table, either empty or
         // holding the rows parsed so far.
         dt.EndLoadData();
         dt.AcceptChanges();
         return retVal;
      }

      internal DataSet GetCoreLogFileListInternal()
      {
         DataSet retVal = new DataSet();
         DataTable dt = retVal.Tables.Add("FileList");
         dt.BeginInit();
         dt.Columns.Add("FileName", System.Type.GetType("System.String"));
         dt.Columns.Add("Extension", System.Type.GetType("System.String"));
         dt.EndInit();

         dt.BeginLoadData();
         try
         {
            string Filename = "";
            if (_configuration.GetString("logfile", "") != "")
            {
               Filename = _configuration.GetString("logfile");
            }
            if (Filename.Trim() == "")
            {
               Filename = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(Configuration.AssemblyPath)).FullName;
               Filename = System.IO.Path.Combine(Filename, "Logs\\CoreLogs");
               // DateTime.Now only completes a path; only its folder is used below.
               Filename = System.IO.Path.Combine(Filename, System.DateTime.Now.ToString("yyyyMMdd"));
               Filename += ".log";
               if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(Filename)))
               {
                  System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Filename));
               }
            }
            // Lists every *.log file in the folder of the resolved path.
            System.IO.FileInfo[] Files = new System.IO.FileInfo(Filename).Directory.GetFiles("*.log");
            foreach (System.IO.FileInfo FileInfo in Files)
            {
               DataRow dr = dt.NewRow();
               string name = FileInfo.Name;
               int i = name.LastIndexOf(".");
               // Strips the text after the last dot, so yyyyMMdd.log becomes yyyyMMdd, which can
               // be passed back as the day for GetCoreLog.
               if (i != -1)
                  name = name.Substring(0, i);
               dr[0] = name;
               dr[1] = FileInfo.Exists;
               dt.Rows.Add(dr);
            }
         }
         catch (Exception e)
         {
            ExceptionManager.PublishMessage("Failed to retrive core log files: " + e.Message);
            ExceptionManager.Publish(e);
         }

         dt.EndLoadData();
         dt.AcceptChanges();

         return retVal;
      }

      public void Dispose()
      {
         if (_logWriter != null)
         {
            try
            {
               // Waits at most 10 ms for the writer. The thread is not signalled to stop, so it
               // normally keeps running as a background thread.
               _logWriter.Join(10);
            }
            catch
            {
            }
         }
         GC.SuppressFinalize(this);
      }

      #endregion
      
	}
}
