/*
 * Collects exceptions into a queue through the static Publish calls, then formats each one and
 * writes it to a file or the event log. Publish goes through Instance, so an instance must already
 * be stored in _instance or the call throws. PublishInternal filters by the disabled flag and the
 * configured level, then wraps the exception and its context in an ExceptionLogItem and enqueues
 * it. ProcessQueueObject handles each queued item: it builds the text with
 * ConvertExceptionInfoToString and routes it by _logTypes.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Diagnostics;
using System.Reflection;

namespace PellaLor.Common.Diagnostics
{
	public abstract class ExceptionLog : DiagnosticLog<ExceptionLog.ExceptionLogItem>
	{
		protected DiagnosticsLogTypeEnum _logTypes;
		protected ExceptionLevelEnum _logLevel;
		protected bool _loggingEnabled;
        
		protected static ExceptionLog _instance;
		static ExceptionLog()
		{
		}

		protected static ExceptionLog Instance
		{
			get
			{
				// Publish calls fail with NotImplementedException until _instance is set, while
				// Enabled checks for null so callers can test it without throwing.
				if (_instance == null)
					throw new NotImplementedException();
				return _instance;
			}
		}
		public static bool Enabled { get { return _instance != null && _instance._loggingEnabled; } }


		public static void Publish(Exception pException)
		{
            // GetCallingAssembly returns the assembly of the code that called Publish, and that
            // name is recorded as the source of the entry.
            Instance.PublishInternal(pException, ExceptionLevelEnum.Any, null, Assembly.GetCallingAssembly().GetName().Name, true);
		}
        public static void Publish(Exception pException, bool includeExtededCallstack)
        {
            Instance.PublishInternal(pException, ExceptionLevelEnum.Any, null, Assembly.GetCallingAssembly().GetName().Name, includeExtededCallstack);
        }

		public static void Publish(Exception pException, ExceptionLevelEnum logLevel, bool includeExtededCallstack)
		{
			Instance.PublishInternal(pException, logLevel, null, Assembly.GetCallingAssembly().GetName().Name, includeExtededCallstack);
		}

		private void PublishInternal(Exception pException, ExceptionLevelEnum logLevel, NameValueCollection additionalInfo, string callingAssembly, bool includeExtendedCallstack)
		{
            // A Fatal item bypasses both the disabled flag and the level filter;
            // level 0 is never filtered out.
            if (logLevel != ExceptionLevelEnum.Fatal)
            {
                if ((_logTypes & DiagnosticsLogTypeEnum.adDisabled) == DiagnosticsLogTypeEnum.adDisabled ||
                    (ulong)logLevel < (ulong)_logLevel && (ulong)logLevel != 0)
                {
                    return;
                }
            }
			try
			{
                // Skipping two frames drops PublishInternal and the Publish overload, so the
                // captured trace starts at the caller of Publish, with file and line data where
                // available.
                Enqueue(new ExceptionLogItem(pException, logLevel, additionalInfo, callingAssembly, (includeExtendedCallstack? new StackTrace(2, true):null)));
			}
            catch (Exception e)
            {
                // If building the item fails, the original exception is still queued without a
                // call stack, followed by the exception raised while building it.
                Enqueue(new ExceptionLogItem(pException, logLevel, additionalInfo, callingAssembly, null));
                Enqueue(new ExceptionLogItem(e, logLevel, additionalInfo, callingAssembly, null));
            }
		}
		
		private static string ConvertExceptionInfoToString(Exception e, NameValueCollection additionalInfo, string callingAssembly, StackTrace callstack)
		{
			StringBuilder s = new StringBuilder(512);
			try
			{
				// Produces "time: TypeName in Assembly." and then a new line, a tab and the
				// message. The time is taken when the queued item is processed, not when Publish
				// was called.
				s.AppendFormat("{0}: {4} in {1}.{3}\t{2}{3}", Conversion.ToStringWithMilliseconds(DateTime.Now), callingAssembly, e.Message, Environment.NewLine, e.GetType().Name);
				
				if (additionalInfo != null && additionalInfo.Count > 0)
				{
					s.Append("\tAdditional data:" + Environment.NewLine);
					foreach(string key in additionalInfo.AllKeys)
					{
						// Each key is formatted in its own try, so one failing entry does not drop
						// the rest.
						try
						{
							s.AppendFormat("\t\t{0}={1}{2}", key, additionalInfo[key], Environment.NewLine);
						}
						catch
						{
							s.Append("Failed to add additional keydata");
						}
					}
				}
				// Inner exceptions start two tabs deep so they sit under the tabbed message.
				s.Append(ConvertChildExceptions(e.InnerException, 2));

				if (!String.IsNullOrEmpty(e.StackTrace)) { s.Append(Environment.NewLine); s.Append(e.StackTrace); }

                //-----Add extra information from the stacktrace------
                s.Append(Environment.NewLine);
                if (callstack != null)
                {
                    s.Append("\tCallStack:").Append(Environment.NewLine).Append(callstack.ToString()).Append(Environment.NewLine);
                }
			}		
			catch(Exception ex)
			{
				s.Append("Internal Errror :"+ex.ToString());
			}
			return s.ToString();
		}
		/// <summary>
		/// Walks down the InnerException chain one tab deeper per level and replaces the
		/// three-space indentation of each stack trace with that many tabs. A null exception ends
		/// the chain with an empty string.
		/// </summary>
		private static string ConvertChildExceptions(Exception e, int level)
		{
			if (e != null)
				return new string('\t', level) + e.Message + Environment.NewLine + 
					(e.StackTrace != null ? e.StackTrace.Replace("   ", new String('\t', level)) : String.Empty) + Environment.NewLine +
					(e.InnerException != null ? ConvertChildExceptions(e.InnerException, level + 1) : String.Empty);
			else
				return String.Empty;
		}
		#region Implementations

		protected override void ProcessQueueObject(ref ExceptionLogItem logItem)
        {
			string localLogString = ConvertExceptionInfoToString(logItem.pException, logItem.AdditionalInfo, logItem.CallingAssembly, logItem.CallStack);

			// Fatal items go to both the file and the event log whatever _logTypes holds, while
			// other items go only to the targets whose flags are set.
			if(logItem.LogLevel == ExceptionLevelEnum.Fatal ||
				(_logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
				PublishToFile(localLogString);
			
			if(logItem.LogLevel == ExceptionLevelEnum.Fatal ||
				(_logTypes & DiagnosticsLogTypeEnum.adEventLog) == DiagnosticsLogTypeEnum.adEventLog)
				PublishToEventLog(localLogString, DiagnosticsLogEventSource.EventSource, EventLogEntryType.Error, 0, 0);

            // Clears the caller's reference through ref once the item has been written.
            logItem = null;
        }
		#endregion

        public sealed class ExceptionLogItem : DiagnosticsLogItem
        {
            internal readonly Exception pException;
            internal readonly ExceptionLevelEnum LogLevel;
            internal readonly NameValueCollection AdditionalInfo;
            internal readonly string CallingAssembly;
            internal readonly StackTrace CallStack;
            public ExceptionLogItem(Exception exception, ExceptionLevelEnum logLevel, NameValueCollection additionalInfo,
                string callingAssembly, StackTrace callstack)
            {
                pException = exception;
                LogLevel = logLevel;
                AdditionalInfo = additionalInfo;
                CallingAssembly = callingAssembly;
                CallStack = callstack;
            }
        }
	}
}
