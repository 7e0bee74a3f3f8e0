/*
 * Records exceptions and messages in an error log. The static Publish overloads go through the
 * most recently constructed instance, PublishInternal filters by flags and level and queues an
 * item, and ProcessQueueObject later formats each item as text and writes it to a file and/or the
 * Windows event log. The flags in _logTypes and the level in _logLevel are the state that both
 * ends share, and SetSettings rewrites them. Until an instance exists, every Publish call throws
 * through Instance.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Reflection;

using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO;

namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// Central log for error and debug outputs
	/// </summary>
	[ComVisible(false)]
	public abstract class ExceptionLog : DiagnosticLog<ExceptionLog.ExceptionLogItem>
	{
		protected DiagnosticsLogTypeEnum _logTypes;
		protected ExceptionLevelEnum _logLevel;
		protected bool _loggingEnabled;

		/// <summary>
		/// Set by each constructor, so the most recently constructed log receives all static
		/// publishes.
		/// </summary>
		protected static ExceptionLog _instance;
	

		/// <summary>
		/// Create a Singleton and force it to be run in an own thread for minimum delay
		/// </summary>
		protected ExceptionLog() : base("ExceptionLog")
		{
			_instance = this;
			InitializeDefaultSettings();
		}

		/// <summary>
		/// Called from the base constructor before this class's constructor body runs, so it must
		/// not rely on instance fields; it reads only Configuration.LogPath.
		/// </summary>
		protected override ILogger InitializeDataLogger()
		{			
			return new FileLogger(System.IO.Path.Combine(Configuration.LogPath, "ErrorLogs")) { FilePrefix = "Error_" };			
		}

		
		[ComVisible(false)]
		public sealed class ExceptionLogItem : DiagnosticsLogItem
		{
			internal readonly Exception pException;
			internal readonly ExceptionLevelEnum LogLevel;
			internal readonly NameValueCollection AdditionalInfo;
			internal readonly string CallingAssembly;
			internal readonly StackTrace CallStack;

			public ExceptionLogItem(Exception exception, ExceptionLevelEnum logLevel, NameValueCollection additionalInfo, string callingAssembly, StackTrace callstack)
			{
				this.pException = exception;
				this.LogLevel = logLevel;
				this.AdditionalInfo = additionalInfo;
				this.CallingAssembly = callingAssembly;
				this.CallStack = callstack;
			}
		}


		/// <summary>
		/// Defaults include adDisabled, so Publish drops every item but a Fatal one until SetSettings
		/// is called with Enabled set.
		/// </summary>
		protected virtual void InitializeDefaultSettings()
		{
			// Load defaults
			_logTypes = DiagnosticsLogTypeEnum.adDisabled | DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile;			
			_logLevel = ExceptionLevelEnum.Important;
			_loggingEnabled = false;
		}

		
		/// <summary>
		/// Runs the current state through GetSettings and SetSettings, which recomputes
		/// _loggingEnabled and the file retention. From the defaults, _logTypes 0x2A (disabled,
		/// file, auto-delete) comes back unchanged, the retention becomes 10 days, and
		/// _loggingEnabled turns true because the file flag is set.
		/// </summary>
		protected void LoadSettings()
		{
			SetSettings(GetSettings());
		}

		
		/// <summary>
		/// Throws InvalidOperationException when no log has been constructed, so every Publish
		/// overload fails the same way before start-up.
		/// </summary>
		protected static ExceptionLog Instance
		{
			get
			{
				if (_instance == null)
					throw new InvalidOperationException("ExceptionLog has not been created.");

				return _instance;
			}
		}

		/// <summary>
		/// Unlike Instance, this never throws and returns false when there is no instance;
		/// _loggingEnabled follows the file and event-log flags alone, not adDisabled.
		/// </summary>
		public static bool Enabled
		{
			get
			{
				return (_instance != null && _instance._loggingEnabled);
			}
		}
	


		/// <summary>
		/// Publishes a message at the level an exception is published at by default.
		/// </summary>
		public static void Publish(string message)
		{
			// A message is wrapped in an Exception that was never thrown, so it has no stack trace
			// of its own; the captured call stack is then the only location that is logged.
			Instance.PublishInternal(new Exception(message), ExceptionLevelEnum.Any, null, Assembly.GetCallingAssembly().GetName().Name, true);
		}

		public static void Publish(string message, ExceptionLevelEnum logLevel)
		{
			// Each overload calls GetCallingAssembly itself, so the name is that of the assembly
			// calling Publish rather than this one.
			Instance.PublishInternal(new Exception(message), logLevel, null, Assembly.GetCallingAssembly().GetName().Name, true);
		}

		public static void Publish(string message, ExceptionLevelEnum logLevel, bool includeExtendedCallstack)
		{
			Instance.PublishInternal(new Exception(message), logLevel, null, Assembly.GetCallingAssembly().GetName().Name, includeExtendedCallstack);
		}

		public static void Publish(Exception pException)
		{
			Instance.PublishInternal(pException, ExceptionLevelEnum.Any, null, Assembly.GetCallingAssembly().GetName().Name, true);
		}

		public static void Publish(Exception pException, bool includeExtededCallstack)
		{
			Instance.PublishInternal(pException, ExceptionLevelEnum.Any, null, Assembly.GetCallingAssembly().GetName().Name, includeExtededCallstack);
		}

		public static void Publish(Exception pException, ExceptionLevelEnum logLevel)
		{
			Instance.PublishInternal(pException, logLevel, null, Assembly.GetCallingAssembly().GetName().Name, true);
		}

		public static void Publish(Exception pException, ExceptionLevelEnum logLevel, bool includeExtededCallstack)
		{
			Instance.PublishInternal(pException, logLevel, null, Assembly.GetCallingAssembly().GetName().Name, includeExtededCallstack);
		}

		/// <summary>
		/// The additional information of a publish from names and values of the same positions (a name without a value
		/// gets an empty one).
		/// </summary>
		public static NameValueCollection GenerateCollection(string[] names, string[] values)
		{
			NameValueCollection collection = new NameValueCollection(names.Length);
			for (int i = 0; i != names.Length; i++)
			{
				// For example, names {a, b} with values {1} give a=1 and an empty b; values beyond
				// names.Length are dropped, and a repeated name keeps both values under one key.
				collection.Add(names[i], values != null && i < values.Length ? values[i] : string.Empty);
			}
			return collection;
		}

		/// <summary>
		/// The additional values are written below the exception, one key=value line each.
		/// </summary>
		public static void Publish(Exception pException, ExceptionLevelEnum logLevel, NameValueCollection additionalInfo)
		{
			Instance.PublishInternal(pException, logLevel, additionalInfo, Assembly.GetCallingAssembly().GetName().Name, true);
		}

		/// <summary>
		/// Publishes the exception at any level with the additional information (the SQL a data provider ran …).
		/// </summary>
		public static void Publish(Exception pException, NameValueCollection additionalInfo)
		{
			Instance.PublishInternal(pException, ExceptionLevelEnum.Any, additionalInfo, Assembly.GetCallingAssembly().GetName().Name, true);
		}

		private void PublishInternal(Exception pException, ExceptionLevelEnum logLevel, NameValueCollection additionalInfo, string callingAssembly, bool includeExtendedCallstack)
		{
			// A Fatal item skips this filter entirely. Otherwise items are dropped when adDisabled
			// is set, or when below the configured level.
			if ( logLevel != ExceptionLevelEnum.Fatal )
				if ( ( _logTypes & DiagnosticsLogTypeEnum.adDisabled ) == DiagnosticsLogTypeEnum.adDisabled || ( logLevel < _logLevel && logLevel != ExceptionLevelEnum.Fatal ) )
					return;

			try
			{
                // StackTrace(2, true) skips this method and the public overload, so the trace
                // starts at the caller of Publish. The item is only queued here; formatting and
                // writing happen later in ProcessQueueObject.
                base.Enqueue(new ExceptionLogItem(pException, logLevel, additionalInfo, callingAssembly, ((includeExtendedCallstack) ? (new StackTrace(2, true)) : null)));
			}
			catch (Exception eInternal)
			{
				// If capturing the stack fails, the item is queued without it, followed by an item
				// for the capture failure, so neither is lost.
				base.Enqueue(new ExceptionLogItem(pException, logLevel, additionalInfo, callingAssembly, null));
				base.Enqueue(new ExceptionLogItem(eInternal, logLevel, additionalInfo, callingAssembly, null));
			}			
		}

		private static string ConvertExceptionInfoToString(Exception e, NameValueCollection additionalInfo, string callingAssembly, StackTrace callstack)
		{
			StringBuilder bld = new StringBuilder(512);
			try
			{
				// The header reads like "<time>: IOException in MyApp." followed by a new line
				// holding a tab and the message.
				bld.AppendFormat("{0}: {4} in {1}.{3}\t{2}{3}", Conversion.ToStringWithMilliseconds(DateTime.Now), callingAssembly, e.Message, Environment.NewLine, e.GetType().Name);

				if ( additionalInfo != null && additionalInfo.Count > 0)
				{
					bld.Append("\tAdditional data:" + Environment.NewLine);
					foreach ( string key in additionalInfo.AllKeys )
					{
						try
						{
							bld.AppendFormat("\t\t{0}={1}{2}", key, additionalInfo[key], Environment.NewLine);						
						}
						catch 
						{
							bld.Append("Failed to add additional keydata");
						}
					}
				}

				// Inner exceptions follow at an indent of two tabs, and each nested one goes a tab
				// deeper.
				bld.Append(ConvertChildExceptions(e.InnerException, 2));
				
				if ( !String.IsNullOrEmpty(e.StackTrace) )
				{
					bld.Append(Environment.NewLine);
					bld.Append(e.StackTrace);
				}

				bld.Append(Environment.NewLine);
				if (callstack != null)
				{
					bld.Append("\tCallStack:").Append(Environment.NewLine).Append(callstack.ToString()).Append(Environment.NewLine);
				}
			}
			catch (Exception eInternal)
			{
				// Any failure during formatting appends the error and returns the text built so
				// far, so a broken item still produces an entry.
				bld.Append("Internal Errror :" + eInternal.ToString());
			}

			return bld.ToString();
		}

		private static string ConvertChildExceptions(Exception e, int level)
		{
			if (e != null)
			{
				string pref = new String('\t', level);
				// The three-space indent of each stack-trace line is swapped for the level's tabs;
				// at level 2, for example, "   at X" becomes two tabs followed by "at X".
				return pref + e.Message + Environment.NewLine +
					((e.StackTrace != null) ? e.StackTrace.Replace("   ", pref):String.Empty) + Environment.NewLine +
					((e.InnerException != null) ? ConvertChildExceptions(e.InnerException, level + 1) : string.Empty);
			}

			return String.Empty;
		}

		protected override void ProcessQueueObject(ref ExceptionLogItem logItem)
		{
			string separatorString = ConvertExceptionInfoToString(logItem.pException, logItem.AdditionalInfo, logItem.CallingAssembly, logItem.CallStack);

			// A Fatal item is written to both the file and the event log whatever the flags say;
			// any other item needs the flag for each target.
			if (logItem.LogLevel == ExceptionLevelEnum.Fatal || (_logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
				base.PublishToFile(separatorString);

			if (logItem.LogLevel == ExceptionLevelEnum.Fatal || (_logTypes & DiagnosticsLogTypeEnum.adEventLog) == DiagnosticsLogTypeEnum.adEventLog)
				base.PublishToEventLog(separatorString, DiagnosticsLogEventSource.EventSource, EventLogEntryType.Error, 0, 0);

			// Clears the caller's reference through ref, as in the drain loop of Dispose.
			logItem = null;
		}

		#region IPluginConfigurable Members

		/// <summary>
		/// Enabled is the absence of adDisabled, and LogType carries every flag, including the
		/// disabled and auto-delete bits. RetentionDays is not read back from the logger, so it
		/// keeps the settings' default of 10.
		/// </summary>
		public override ISettings GetSettings()
		{
			return new ExceptionLogSettings()
			{
				Enabled = ((_logTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled),
				LogType = _logTypes,
				LogLevel = this._logLevel,
				AutoDelete = ((_logTypes & DiagnosticsLogTypeEnum.adAutoDelete) == DiagnosticsLogTypeEnum.adAutoDelete)
			};
		}

		public override void SetSettings(ISettings settings)
		{
			ExceptionLogSettings s = settings as ExceptionLogSettings;
			// The settings must be an ExceptionLogSettings, because any other type leaves s null
			// and the first member access throws. The flags are rebuilt from zero.
			_logTypes = DiagnosticsLogTypeEnum.adUnspecified;

			if (!s.Enabled)
				_logTypes |= DiagnosticsLogTypeEnum.adDisabled;

			if (s.AutoDelete)
				_logTypes |= DiagnosticsLogTypeEnum.adAutoDelete;

			// LogType is OR'ed in last, so its own flags stay on top of those from Enabled and
			// AutoDelete; Enabled being true does not clear an adDisabled already in LogType.
			_logTypes |= s.LogType;

			_logLevel = s.LogLevel;

			// Only a FileLogger takes a retention; with AutoDelete off it gets Int32.MinValue
			// instead of RetentionDays.
			if (DataLogger is FileLogger)
				(DataLogger as FileLogger).RetentionDays = (s.AutoDelete) ? s.RetentionDays : Int32.MinValue;

			_loggingEnabled = (_logTypes & DiagnosticsLogTypeEnum.adEventLog) == DiagnosticsLogTypeEnum.adEventLog ||
				(_logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile;
		}
		#endregion
	}
}
