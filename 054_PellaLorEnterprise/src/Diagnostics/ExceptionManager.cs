using System;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Reflection;

namespace PellaLor.Enterprise.Diagnostics
{
	#region ExceptionManager
	/// <summary>
	/// The ExceptionManager class is a static used in many places in the PellaLor
	/// Enterprise product line to log exceptions. This enhanced
	/// exception system also appends additional user-specified information to the standard
	/// exception.
	/// </summary>
	/// <remarks>
	/// All publish methods are static and can be called from anywhere.
	/// </remarks>
	/// <example>
	/// <code>
	/// ExceptionManager.Publish(
	///		e,													// the exception being handled
	///		ExceptionManager.GenerateCollection( new string[] {
	///			command.CommandText,							// Adding extra data: SQL statement being executed
	///			command.CommandTimeout.ToString(),				// Adding extra data: command timeout of the SQL execution
	///			txtBoxMySearchCriteria.Text } )					// Adding extra data: user input in a text box
	///		);
	/// </code>
	/// </example>
	public class ExceptionManager : IDisposable
	{
		public void Dispose()
		{
		}

		#region Generate key values pairs used for extended information
		/// <summary>
		/// Creates a NameValueCollection from a set of values and keys and returns it
		/// </summary>
		/// <param name="pKeys">A string matrix containing the keys</param>
		/// <param name="pValues">A string matrix containing the values</param>
		/// <returns>Returns a NameValueCollection with all provied keys containing the values</returns>
		/// <remarks>If there are more keys than values the remaining keys will have empty data fields attached</remarks>
		public static NameValueCollection GenerateCollection( string[] pKeys, string[] pValues )
		{
			// The initial capacity is only a size hint. A null key or value array throws before
			// anything is added. Values beyond the number of keys are dropped. For example, keys
			// {a,b,c} with values {1} gives a=1, b="", c="".
			NameValueCollection returnValues = new NameValueCollection( pKeys.Length );
			for( int i = 0; i < pKeys.Length; i++ )
			{
				// Check to avoid indexoutofbounrd exception if there are more keys than values
				if ( i > pValues.Length - 1 )
				{
					// The key is still recorded, with an empty value, so every key shows up in the
					// log even without data.
					returnValues.Add( pKeys[ i ], string.Empty );
				}
				else
				{
					// NameValueCollection.Add does not replace an existing key. A repeated key
					// keeps one entry, and its values are joined with commas.
					returnValues.Add( pKeys[ i ], pValues[ i ] );
				}
			}
			return returnValues;
		}
		/// <summary>
		/// Returns a Name-value collection with the values passed, keys are auto-assigned
		/// </summary>
		/// <param name="pValues">A string matrix containing the values</param>
		/// <returns>Returns a NameValueCollection containing the additional info</returns>
		public static NameValueCollection GenerateCollection( string[] pValues )
		{
			NameValueCollection returnValues = new NameValueCollection( pValues.Length );
			for( int i = 0; i < pValues.Length; i++ )
			{
				// Keys follow the array position: KEY0, KEY1, KEY2 and so on. This keeps them
				// unique, so no value is merged with another.
				returnValues.Add( @"KEY" + i.ToString(), pValues[ i ] );
			}
			return returnValues;
		}
		#endregion

		#region Publish exceptions to the log
		/// <summary>
		/// Publishes a message
		/// </summary>
		/// <param name="pMessage">The message to be published</param>
		public static void PublishMessage( string pMessage )
		{
			PublishMessage( pMessage, EventLogEntryType.Information, Assembly.GetCallingAssembly() );
		}
		/// <summary>
		/// Publishes a message
		/// </summary>
		/// <param name="pMessage">The message to be published</param>
		/// <param name="pEntryType">The type of the event log entry</param>
		public static void PublishMessage( string pMessage, EventLogEntryType pEntryType )
		{
			// The message is wrapped in an exception that was never thrown, so it has no stack
			// trace and only its header line is logged.
			Publish( new Exception( pMessage ), EXCEPTION_LOG_LEVEL.Any, Assembly.GetCallingAssembly() );
		}
		/// <summary>
		/// Publishes a message
		/// </summary>
		/// <param name="pMessage">The message to be published</param>
		/// <param name="pEntryType">The type of the event log entry</param>
		/// <param name="callingAssembly">The assembly where the error occured. Used as the source in the log</param>
		public static void PublishMessage( string pMessage, EventLogEntryType pEntryType, Assembly callingAssembly )
		{
			Publish( new Exception( pMessage ), EXCEPTION_LOG_LEVEL.Any, callingAssembly );
		}

		/// <summary>
		/// Publishes an exception, the assembly from where the callee is called is used as source
		/// </summary>
		/// <param name="pException">Exception that was thrown</param>
		public static void Publish( Exception pException )
		{
			Publish( pException, EXCEPTION_LOG_LEVEL.Any, null, Assembly.GetCallingAssembly() );
		}
		/// <summary>
		/// Publishes an exception, the assembly from where the callee is called is used as source
		/// </summary>
		/// <param name="pException">Exception that was thrown</param>
		/// <param name="level">Log level required to log the event</param>
		public static void Publish( Exception pException, EXCEPTION_LOG_LEVEL level )
		{
			Publish( pException, level, null, Assembly.GetCallingAssembly() );
		}
		/// <summary>
		/// Publishes an exception, the assembly from where the callee is called is used as source
		/// </summary>
		/// <param name="pException">Exception that was thrown</param>
		/// <param name="pAdditionalInfo">Additional info to append on the error message</param>
		public static void Publish( Exception pException, NameValueCollection pAdditionalInfo )
		{
			Publish( pException, EXCEPTION_LOG_LEVEL.Any, pAdditionalInfo, Assembly.GetCallingAssembly() );
		}
		/// <summary>
		/// Publishes an exception, the assembly from where the callee is called is used as source
		/// </summary>
		/// <param name="pException">Exception that was thrown</param>
		/// <param name="pLogLevel">Log level required to log the event</param>
		/// <param name="PAdditionalInfo">Additional info to append on the error message</param>
		public static void Publish( Exception pException, EXCEPTION_LOG_LEVEL pLogLevel, NameValueCollection PAdditionalInfo )
		{			
			Publish( pException, pLogLevel, PAdditionalInfo, Assembly.GetCallingAssembly() );
		}
		/// <summary>
		/// Publishes an exception, the assembly from where the callee is called is used as source
		/// </summary>
		/// <param name="pException">Exception that was thrown</param>
		/// <param name="pLogLevel">Log level required to log the event</param>
		/// <param name="callingAssembly">The assembly where the error occured. Used as the source in the log</param>
		public static void Publish( Exception pException, EXCEPTION_LOG_LEVEL pLogLevel, Assembly callingAssembly )
		{
			Publish( pException, pLogLevel, null, callingAssembly );
		}
		/// <summary>
		/// Publishes an exception
		/// </summary>
		/// <param name="pException">Exception that was thrown</param>
		/// <param name="pLogLevel">Log level required to log the event</param>
		/// <param name="callingAssembly">The assembly where the error occured. Used as the source in the log</param>
		/// <param name="additionalInfo">Additional info to be added to the logged text</param>
		public static void Publish( Exception pException, EXCEPTION_LOG_LEVEL pLogLevel, NameValueCollection additionalInfo, Assembly callingAssembly )
		{
			// callingAssembly must not be null. Its short name, without version or culture, is
			// written as the source of the log row.
			WriteExceptionLog(pLogLevel, ConvertExceptionInfoToString(pException, additionalInfo, 
				callingAssembly.GetName().Name));
		}

		private static readonly object _exceptionLogLock = new object();

		/// <summary>
		/// Appends the text to the day's file of the exception log (Logs/ExceptionLogs beside the installation's bin
		/// folder, or the LogfilePath of the ExceptionLog settings) when the settings' LogType has adFile (the default)
		/// and the level reaches their LogLevel.
		/// </summary>
		private static void WriteExceptionLog(EXCEPTION_LOG_LEVEL pLogLevel, string text)
		{
			try
			{
				using (Configuration.ConfigurationSection section = Configuration.GetSection(@"SOFTWARE\PellaLor\Enterprise\Settings\ExceptionLog", true, false))
				{
					EXCEPTION_LOG_TYPE logType = (EXCEPTION_LOG_TYPE)section.GetInt32("LogType", (int)EXCEPTION_LOG_TYPE.adFile);
					if ((logType & EXCEPTION_LOG_TYPE.adFile) == 0 || pLogLevel < (EXCEPTION_LOG_LEVEL)section.GetInt32("LogLevel", (int)EXCEPTION_LOG_LEVEL.Any))
					{
						return;
					}
					string path = section.GetString("LogfilePath", "").Trim();
					if (path == "")
					{
						path = System.IO.Path.Combine(new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName, System.IO.Path.Combine("Logs", "ExceptionLogs"));
					}
					lock (_exceptionLogLock)
					{
						System.IO.Directory.CreateDirectory(path);
						System.IO.File.AppendAllText(System.IO.Path.Combine(path, DateTime.Today.ToString("yyyyMMdd") + ".log"), DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + "\t" + pLogLevel + "\t" + text + System.Environment.NewLine);
					}
				}
			}
			catch
			{
				// An exception log that cannot be written loses the entry; the caller goes on.
			}
		}

		/// <summary>
		/// Converts exception data to a readable string, along with additional info
		/// </summary>
		/// <param name="e">Exception object to be converted</param>
		/// <param name="additionalInfo">Additional key/value pairs to be added</param>
		/// <param name="callingAssemblyName">Name of the assembly where the exception occured</param>
		/// <returns>A readable string representation of the exception</returns>
		private static string ConvertExceptionInfoToString(Exception e, NameValueCollection additionalInfo, string callingAssemblyName)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			try
			{
				// building start "log row"
				builder.AppendFormat("{0}: {4} in {1}.{3}\t{2}{3}",
					System.DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss"), callingAssemblyName, e.Message,
					System.Environment.NewLine, e.GetType().Name);

				// Add all additional keys
				if (additionalInfo != null && additionalInfo.Count > 0)
				{
					builder.Append("\tAdditional data:" + System.Environment.NewLine);
					foreach (string key in additionalInfo.AllKeys)
					{
						try
						{
							// Reading by key returns all values of a duplicated key as one
							// comma-joined string.
							builder.AppendFormat("\t\t{0}={1}{2}",
								key.ToString(), additionalInfo[key], System.Environment.NewLine);
						}
						catch
						{
							// This text has no trailing newline, so the next key's line runs on
							// after it.
							builder.Append("Failed to add additional keydata");
						}
					}
				}

				// Append inner exceptions
				builder.Append(ConvertChildExceptions(e.InnerException, 2));

				// Add the stack trace
				if (e.StackTrace != "")
				{
					builder.AppendFormat(System.Environment.NewLine);
					builder.Append(e.StackTrace);
				}

				builder.Append(System.Environment.NewLine);
			}
			catch (Exception ex)
			{
				// Whatever was built before the failure is kept, and the error text is appended
				// after it, so the caller always gets a string.
				builder.Append("Internal Errror :" + ex.ToString());
			}
			return builder.ToString();
		}

		/// <summary>
		/// Recursive method for converting all inner exceptions to a string
		/// </summary>
		/// <remarks>
		/// Tabs are added on child exceptions for viewing purposes
		/// </remarks>
		/// <param name="e">Child exception object</param>
		/// <param name="level">Number of tabs to indent with</param>
		private static string ConvertChildExceptions(Exception e, int level)
		{
			if (e != null)
			{
				// Each nested level adds one tab. A null TargetSite, which happens when the
				// exception was never thrown, prints as empty text before " from ".
				return string.Concat(new string('\t', level), e.TargetSite, " from "
							, e.Message, System.Environment.NewLine
							, e.InnerException != null ? ConvertChildExceptions(e.InnerException, level + 1) : string.Empty);
			}
			return string.Empty;
		}
		#endregion
	}
	#endregion
}
