/*
 * Provides the shared base for the mail-server event sinks. The constructor loads settings from
 * the local machine registry, and later calls cache directories and the remoting address.
 * CallAndWait runs remote calls on a worker thread with a timeout and counts consecutive failures;
 * at the tenth it calls RestartService, which extracts embedded restart files into the TEMP folder
 * and launches them. While _isRestartingService is set, further calls return null. WriteHeaders
 * advances a shared _callCount, and the setting getters use it to re-read the registry now and
 * then. Messages are saved or copied through ADO streams, and log lines go to a daily file
 * serialized by _writeLock or to the application event log.
 */
using System;
using System.IO;
using ADODB;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Tools.COM.ADO;
using CDO;
using System.Reflection;
using Microsoft.Win32;
using System.Threading;
using System.ServiceProcess;
using System.Diagnostics;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools;
namespace PellaLor.Enterprise.MailServer
{
	class BaseEventHandler
	{
		#region misc

		// sleep time for CallAndWait
		protected const int DEFAULT_CALLANDWAITSLEEPTIME =60000;

		// registry locations
		protected const string SW_REGISTRY_SETTINGS_ROOT = @"Software\PellaLor\Enterprise\Settings\";
		protected const string SW_REGISTRY_INSTALLATION_ROOT = @"Software\PellaLor\Installation\";
		/// <summary>
		/// Module key that holds most of the handler values read in the constructor. The settings
		/// root with the SinkLog subkey holds the logging switches, and the installation root holds
		/// the Directory value.
		/// </summary>
		protected const string SW_REGISTRY_ROOT = @"Software\PellaLor\Enterprise\Modules\E000835D-EEFB-41e2-AFEA-D77C7795C78D";

		// default values
		protected const bool DEFAULT_WRITEHEADERS = true;
		protected const bool DEFAULT_WRITEMAILFORMEDMESSAGES = false;
		/// <summary>
		/// True makes a missing SinkInterfaceVersion count as 2, which selects the binary stream
		/// type in SaveMessage.
		/// </summary>
		protected const bool DEFAULT_USENEWSAVETOFILEINTERFACE = true;
		protected const bool DEFAULT_DOSERVICEMONITORING = true;
		protected const bool DEFAULT_SMTPFILTERINGENABLED = true;
		protected const bool DEFAULT_CONTENTTYPEFILTERING = true;
		protected const bool DEFAULT_DOSINKLOGGING = false;
		protected const bool DEFAULT_DOVSNETDEBUG = false;
		protected const bool DEFAULT_FORCESINKPROCESSING = true;


		/// <summary>
		/// Writer lock taken by both restart methods, so only one restart body runs at a time on
		/// this handler instance.
		/// </summary>
		protected readonly PellaLor.Enterprise.Tools.ReaderWriterLock SyncObject = new PellaLor.Enterprise.Tools.ReaderWriterLock();

		// what the connector's SMTP check answers (IExchangeServer.DoSMTPCheck): a mail to local users, whose content the
		// verdict may replace, and a local user's mail out
		internal const int BLOCK = (int)SMTPCheckResult.Local;
		internal const int FLAGGED = (int)SMTPCheckResult.LocalFiltered;

		/// <summary>
		/// The sinks' debug entries: lines of the Exchange log folder's daily file while sink logging is on.
		/// </summary>
		internal sealed class DebugLog
		{
			/// <summary>
			/// Kept so each entry reads the handler's current logging flag and writes through its
			/// LogToDirectory.
			/// </summary>
			private readonly BaseEventHandler _handler;

			internal DebugLog(BaseEventHandler handler)
			{
				_handler = handler;
			}

			public void DebugEntry(string source, string message)
			{
				// Reads the cached field rather than the DoSinkLogging property, so no registry
				// read happens per entry. The field changes when that getter refreshes it or when
				// GetExchangeLogDirectory fails to create the folder.
				if (_handler._doSinkLogging)
				{
					// Produces a line such as "14:03:27 Source: message" in that day's file.
					_handler.LogToDirectory(DateTime.Now.ToString("HH:mm:ss") + " " + source + ": " + message);
				}
			}

			public void DebugEntry(string source, Exception exception)
			{
				DebugEntry(source, exception.ToString());
			}

			/// <summary>A failure the sinks did not expect: into the application event log, whatever the logging.</summary>
			public void WriteEntry(string source, Exception exception, EventLogEntryType type)
			{
				try
				{
					EventLog.WriteEntry("PellaLor", source + ": " + exception, type);
				}
				catch (Exception)
				{
					// If writing to the event log throws, the text goes to the daily file instead.
					// LogToDirectory does not check _doSinkLogging, so this happens even with sink
					// logging off.
					_handler.LogToDirectory(source + ": " + exception);
				}
			}
		}

		/// <summary>
		/// Built first in the constructor, so it is usable before any setting has been loaded.
		/// </summary>
		public readonly DebugLog EventLogEntry;

		// objSync
		public object _writeLock=new Object();

		// shared handler-private members
		public string _exchangeServerPort="";
		public string _exchangeServerMachineName="";
		public string _exchangeServerAddress="";
		public string _exchangeTempDirectory="";
		public string _exchangeLogDirectory="";
		public bool _contentTypeFiltering=true;
		public bool _smtpFilteringEnabled=true;
		public bool _initialized=false;
		public int _smtpExtractErrorCount=0;
		public int _failureCount=0;
		public int _callCount=0;
		/// <summary>
		/// Consecutive failed service calls counted by CallAndWait. It is reset by a successful
		/// call and at the end of RestartService, and IsEnabled compares it with 10.
		/// </summary>
		public int _serviceCallFailures=0;
		public bool _writeHeaders=DEFAULT_WRITEHEADERS;
		public bool _writeMalformedMessages=DEFAULT_WRITEMAILFORMEDMESSAGES;
		public bool _useNewSaveToFileInterface=DEFAULT_USENEWSAVETOFILEINTERFACE;
		public bool _doSinkLogging=DEFAULT_DOSINKLOGGING;
		public int _callAndWaitSleepTime=DEFAULT_CALLANDWAITSLEEPTIME;
		public bool _doServiceMonitoring=DEFAULT_DOSERVICEMONITORING;
		public bool _doVSNetDebug=DEFAULT_DOVSNETDEBUG;
		/// <summary>
		/// -1 means not loaded yet; the ExchangeVersion getter fills it on first use.
		/// </summary>
		public int _exchangeVersion=-1;
		public bool _forceSinkProcessing=DEFAULT_FORCESINKPROCESSING;


		/// <summary>
		/// Without the module key, the declared defaults stay in place and the port and address
		/// stay empty. GetExchangeServerPort and GetExchangeServerAddress then fill them on demand.
		/// </summary>
		public BaseEventHandler()
		{
			EventLogEntry = new DebugLog(this);
			if (!_initialized)
			{
				// handler-specific initialization

				// retrieve registry settings(default values are set to the variables by the declaration. These will be overriden with registry values.)
				RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
				if (key!=null)
				{
					_writeHeaders=Convert.ToBoolean(key.GetValue("WriteHeaders",DEFAULT_WRITEHEADERS));
					_contentTypeFiltering=Convert.ToBoolean(key.GetValue("ContentFiltering",DEFAULT_CONTENTTYPEFILTERING));
					_exchangeServerPort=key.GetValue("Remoting","2410").ToString();
					_exchangeServerMachineName=key.GetValue("RemotingMachineName","127.0.0.1").ToString();
					// The registry stores the inverse switch. With SMTPDisabled absent, the
					// default !true is false, so filtering ends up enabled.
					_smtpFilteringEnabled=!Convert.ToBoolean(key.GetValue("SMTPDisabled",!DEFAULT_SMTPFILTERINGENABLED));
					// Only the value 2 selects the new interface: absent gives 2 and true, while 1
					// or any other number gives false.
					_useNewSaveToFileInterface=Convert.ToInt32(key.GetValue("SinkInterfaceVersion",DEFAULT_USENEWSAVETOFILEINTERFACE?2:1))==2;
					_callAndWaitSleepTime=Convert.ToInt32(key.GetValue("CallAndWaitSleepTime",DEFAULT_CALLANDWAITSLEEPTIME));
					_doServiceMonitoring=Convert.ToBoolean(key.GetValue("ServiceMonitoring",DEFAULT_DOSERVICEMONITORING));
					_doVSNetDebug=Convert.ToBoolean(key.GetValue("VSNetSinkDebug", DEFAULT_DOVSNETDEBUG));
					_exchangeServerAddress=string.Format(@"tcp://{0}:{1}/PellaLorExServer",_exchangeServerMachineName,_exchangeServerPort);
					_forceSinkProcessing=Convert.ToBoolean(key.GetValue("ForceSinkProcessing", DEFAULT_FORCESINKPROCESSING));

					key.Close();
					key=null;
				}

				// Must run before GetExchangeLogDirectory, which creates the log folder only when
				// _doSinkLogging is already true. _callCount is still 0 here, so both getters read
				// the registry.
				_doSinkLogging=DoSinkLogging; // this will load the registry setting before it's needed for real
				_writeMalformedMessages=WriteMailformedMessages; // this will load the registry setting before it's needed for real
				GetExchangeLogDirectory();
				_exchangeVersion=ExchangeVersion;

				_initialized=true;
			}
		}

		/// <summary>
		/// Read from the registry on every access with no caching. A missing key or value gives
		/// false, which makes the restart methods pick the x86 resources.
		/// </summary>
		public static bool Is64Bit
		{
			get
			{
				bool result = false;
				RegistryKey key = Registry.LocalMachine.OpenSubKey(SW_REGISTRY_SETTINGS_ROOT);
				if (key!=null)
				{
					result = Convert.ToBoolean(key.GetValue("Is64Bit",false));
					key.Close();
					key=null;
				}
				return result;
			}
		}

		public int ExchangeVersion
		{
			get
			{
				if (_exchangeVersion==-1)
				{
					_exchangeVersion=PellaLor.Enterprise.Environment.ExchangeVersionNumber;
				}
				return _exchangeVersion;
			}
		}

		/// <summary>
		/// Cached once built. If the installation key is missing, the field stays empty and each
		/// call retries, so LogToDirectory ends up with a bare day-named file relative to the
		/// current directory.
		/// </summary>
		public string GetExchangeLogDirectory()
		{
			if (_exchangeLogDirectory.Length==0)
			{
				RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_INSTALLATION_ROOT);
				if (key!=null)
				{
					// Uses the Directory value, or else the parent of the assembly's folder; for
					// example C:\App\Bin\x.dll gives C:\App\Logs\SinkLog\. The trailing backslash
					// is needed because LogToDirectory appends the file name directly.
					_exchangeLogDirectory=string.Format(@"{0}\Logs\SinkLog\",key.GetValue("Directory",new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName));
					key.Close();
					key=null;

					try
					{
						if (_doSinkLogging && !Directory.Exists(_exchangeLogDirectory))
						{
							Directory.CreateDirectory(_exchangeLogDirectory);
						}
					}
					catch (Exception)
					{
						// A folder that cannot be created turns sink logging off until the
						// DoSinkLogging getter next reloads the registry value.
						_doSinkLogging=false;
					}
				}
			}

			return _exchangeLogDirectory;
		}

		/// <summary>
		/// Built like the log directory but with no trailing backslash, which GenerateFilename
		/// adds. Without the installation key it falls back to a fixed folder under the system temp
		/// path.
		/// </summary>
		public string GetExchangeTemporaryDirectory()
		{
			if (_exchangeTempDirectory.Length==0)
			{
				RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_INSTALLATION_ROOT);
				if (key!=null)
				{
					_exchangeTempDirectory=string.Format(@"{0}\Work",key.GetValue("Directory",new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName));
					key.Close();
					key=null;
				}
				else
				{
					_exchangeTempDirectory=string.Format(@"{0}\{{EA305136-BA20-487e-A4D8-59611269E000}}",Path.GetTempPath());
				}

				// Creation errors are ignored, so the returned path may not exist and later writes
				// there fail in the callers.
				try
				{
					if (!Directory.Exists(_exchangeTempDirectory))
					{
						Directory.CreateDirectory(_exchangeTempDirectory);
					}
				}
				catch (Exception)
				{
				}
			}

			return _exchangeTempDirectory;
		}

		/// <summary>
		/// Defaults to "2410" when the module key is missing; the constructor normally fills this
		/// value already.
		/// </summary>
		public string GetExchangeServerPort()
		{
			if (_exchangeServerPort.Length==0)
			{
				RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
				if (key!=null)
				{
					_exchangeServerPort=key.GetValue("Remoting","2410").ToString();
					key.Close();
					key=null;
				}
				else
				{
					_exchangeServerPort="2410";
				}
			}

			return _exchangeServerPort;
		}

		/// <summary>
		/// Rebuilds the address from the machine name and GetExchangeServerPort only when the
		/// constructor left it empty.
		/// </summary>
		public string GetExchangeServerAddress()
		{
			if (_exchangeServerAddress.Length==0)
			{
				RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
				if (key!=null)
				{
					_exchangeServerMachineName=key.GetValue("RemotingMachineName","127.0.0.1").ToString();
					key.Close();
				}
				else
				{
					_exchangeServerMachineName="127.0.0.1";
				}
				_exchangeServerAddress=string.Format(@"tcp://{0}:{1}/PellaLorExServer",_exchangeServerMachineName,GetExchangeServerPort());
			}
			return _exchangeServerAddress;
		}

		public string CreateMessageID()
		{
			// Angle brackets and the @ part follow the usual Message-ID form, and the GUID makes
			// each ID unique.
			return "<SEM-" + Guid.NewGuid().ToString("D") + "@PELLALOR.COM>";
		}

		/// <summary>
		/// Unknown until the first read. If the key is missing it stays Unknown, so every get reads
		/// the registry again and returns false.
		/// </summary>
		private TriState _comCredentialsChanged=TriState.Unknown;
		public bool ComCredentialsChanged
		{
			get
			{
				if (_comCredentialsChanged==TriState.Unknown)
				{
					RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
					if (key!=null)
					{
						_comCredentialsChanged= Convert.ToBoolean(key.GetValue("COMCredentialsChanged",false))?TriState.True:TriState.False;
						key.Close();
						key=null;
					}
				}
				return _comCredentialsChanged==TriState.True;
			}
			set
			{
				// try first to set the registry value
				try
				{
					// Writing needs a writable open of the machine key. Any failure, such as
					// missing rights, is swallowed and only the cached value changes.
					RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT,/*writable*/true);
					if (key!=null)
					{
						key.SetValue("COMCredentialsChanged",value);
						key.Close();
						key=null;
					}
				}
				catch{}
				// set the local variable to value, no matter what happened with the regs
				_comCredentialsChanged=value?TriState.True:TriState.False;
			}
		}

		/// <summary>
		/// Refreshes once every 100 calls. Starting at 0 it reads the registry, resets to 0 and
		/// increments to 1; calls 1 to 99 only increment, and at 100 the cycle repeats.
		/// </summary>
		public bool WriteHeaders
		{
			get
			{
				if ((_callCount%100)==0 ||
					_callCount==0)
				{
					RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
					if (key!=null)
					{
						_writeHeaders=Convert.ToBoolean(key.GetValue("WriteHeaders",DEFAULT_WRITEHEADERS));
						key.Close();
						key=null;
					}
					_callCount=0;
				}
				_callCount++;
				return _writeHeaders;
			}
		}

		/// <summary>
		/// Does not advance _callCount, so it reloads only while WriteHeaders has left the count at
		/// 0 or 100. A missing SinkLog key forces logging off.
		/// </summary>
		public bool DoSinkLogging
		{
			get
			{
				if ((_callCount%100)==0 ||
					_callCount==0)
				{
					RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_SETTINGS_ROOT+"SinkLog");
					if (key!=null)
					{
						_doSinkLogging=Convert.ToBoolean(key.GetValue("DoSinkLogging",DEFAULT_DOSINKLOGGING));
						key.Close();
						key=null;
					}
					else
					{
						_doSinkLogging=false;
					}
				}
				return _doSinkLogging;
			}
		}

		/// <summary>
		/// Same refresh rule as DoSinkLogging, reading the LogMailformedMessages value from the
		/// SinkLog key.
		/// </summary>
		public bool WriteMailformedMessages
		{
			get
			{
				if ((_callCount%100)==0 ||
					_callCount==0)
				{
					RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_SETTINGS_ROOT+"SinkLog");
					if (key!=null)
					{
						_writeMalformedMessages=Convert.ToBoolean(key.GetValue("LogMailformedMessages",DEFAULT_DOSINKLOGGING));
						key.Close();
						key=null;
					}
					else
					{
						_writeMalformedMessages=false;
					}
				}
				return _writeMalformedMessages;
			}
		}

		public bool IsEnabled
		{
			get
			{
				// With monitoring off no failures are counted and the handler stays enabled;
				// with it on, fewer than 10 consecutive failures must be recorded.
				return !_doServiceMonitoring || (_serviceCallFailures<10);
			}
		}
 
		/// <summary>
		/// Thrown by CallAndWait when the worker thread does not finish within
		/// _callAndWaitSleepTime.
		/// </summary>
		public class PellaLorUnresponsiveException : ApplicationException
		{

			public PellaLorUnresponsiveException() : this("Service did not respond in a timely fashion")
			{
			}


			public PellaLorUnresponsiveException(string message) : base(message)
			{
			}


			public PellaLorUnresponsiveException(string message, Exception cause) : base(message, cause)
			{
			}
		}

		/// <summary>
		/// Carries the delegate, its arguments, the return value and any captured exception between
		/// CallAndWait and its worker thread.
		/// </summary>
		public class TargetInfo 
		{
			public readonly Delegate Target;
			public readonly object[] Args;
			public readonly bool IsVoid;

			public object Retval;
			public Exception Ex;


			public TargetInfo(bool isVoid, Delegate d, object[] args) 
			{
				Target=d;
				Args=args;
				IsVoid=isVoid;
				Retval=null;
				Ex=null;
			}


			public void CallService() 
			{
				try 
				{
					if (IsVoid)
					{
						// DynamicInvoke wraps an exception thrown by the target in
						// TargetInvocationException, and that is the type CallAndWait counts.
						Target.DynamicInvoke(Args);
					}
					else
					{
						Retval=Target.DynamicInvoke(Args);
					}
				}
					// reflection related exceptions
				catch (Exception ex) 
				{
					// Caught on the worker so the thread ends normally. The exception is handed
					// back through Ex and rethrown by the waiting caller.
					Ex=ex;
				}
			}

		}


		/// <summary>
		/// With async true, it starts the worker and returns null at once, with no waiting and no
		/// failure counting. Otherwise it waits up to _callAndWaitSleepTime milliseconds (60000 by
		/// default), rethrows any captured error, and resets the failure count on success.
		/// </summary>
		public object CallAndWait(bool async,bool isVoid,Delegate d,params object[] args)
		{

			try
			{
				//1:PELLALOR IS NOT RESTARTED NOW
				//2:IF SERVICECALLFAILURES=10, THEN RESTART THE SERVICE
				if (_isRestartingService)
				{
					// While a restart is flagged, the target is not called at all. Callers
					// therefore get null even for methods that return a value.
					return null;
				}
				TargetInfo ti = new TargetInfo(isVoid,d,args);
				
				Thread myThread = new Thread(new ThreadStart(ti.CallService));
				myThread.Start();

				// Yields the rest of the time slice so the new worker can begin running.
				Thread.Sleep(0);

				if (!async) 
				{
					if (!myThread.Join(_callAndWaitSleepTime)) 
					{
						// On timeout, Abort raises ThreadAbortException in the worker, and the
						// caller receives PellaLorUnresponsiveException.
						myThread.Abort();
						throw new PellaLorUnresponsiveException();
					}
					// service error
					if (ti.Ex!=null) 
					{
						// Rethrown here so the typed catches below count it, usually as the
						// TargetInvocationException produced by DynamicInvoke.
						throw ti.Ex;
					}
					// success
					_serviceCallFailures=0;
					return ti.Retval;
				}
			}
			catch (System.Reflection.TargetInvocationException ex) 
			{
				// Interlocked.Increment returns the new count, so only the call that reaches
				// exactly 10 restarts. A count going from 9 to 10 restarts, while a later 11 does
				// not.
				if (_doServiceMonitoring && !_isRestartingService && (Interlocked.Increment(ref _serviceCallFailures)==10))
				{
					RestartService();
				}
				throw ex;
			}
			catch (System.Net.Sockets.SocketException ex) 
			{
				// thrown when trying to call a remote object and the remote object has just restarted.
				// just handle it as any other exception...
				//		1) its possible that several of the incoming connections will get this exception
				//		2) Exchange can handle a consecutive call having the exception. this is kinda weird, but ok. Consecutive calls 
				//			will be made when calling several of the remote services. It's of course also possible
				//			that Exchange processes the request asynchronously.
				//		3) if this happens, it might be good to consider increasing the number of consecutive failures (10 by default) than cause
				//			a restart of PellaLor & Exchange Writer's service...
				if (_doServiceMonitoring && !_isRestartingService && (Interlocked.Increment(ref _serviceCallFailures)==10))
				{
					RestartService();
				}
				throw ex;
			}
			catch (PellaLorUnresponsiveException ex)
			{
				if (_doServiceMonitoring && !_isRestartingService && (Interlocked.Increment(ref _serviceCallFailures)==10))
				{
					RestartService();
				}
				throw ex;
			}
			catch (Exception ex) 
			{
				// Any other exception type is rethrown without counting toward a restart.
				throw ex;
			}
			
			// Reached only on the async path.
			return null;
		}

		/// <summary>
		/// Static, so all handler instances in the process share it, while each instance keeps its
		/// own failure count.
		/// </summary>
		public static bool _isRestartingService=false;

		/// <summary>
		/// Works like RestartService but passes "/r /exchange", also honours the AutoRecovery
		/// value, and does not reset _serviceCallFailures.
		/// </summary>
		public void RestartExchangeInformationStore()
		{
			#region sinkprosess restart IS
			try
			{
				SyncObject.AcquireWriterLock();
				bool COMDisabled = false;
				bool autoRecovery = false;
				RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
				if (key!=null)
				{
					COMDisabled = Convert.ToBoolean(key.GetValue("COMDisabled",false));
					// This local is true when AutoRecovery is false, so the restart is skipped
					// when COMDisabled is set or AutoRecovery is off.
					autoRecovery = !Convert.ToBoolean(key.GetValue("AutoRecovery",true));
					key.Close();
					key=null;
				}
				if (!(COMDisabled || autoRecovery))
				{
					bool _running=true;
					try
					{
						using (ServiceController hcService = new ServiceController("PellaLor"))
						{
							// True only for Stopped or Running, so a pending state skips the
							// restart. If the controller throws, for example because the service
							// is missing, the value stays true.
							_running= (hcService!=null) && 
								((hcService.Status==ServiceControllerStatus.Stopped) || (hcService.Status==ServiceControllerStatus.Running));
						}
					}
					catch(Exception)
					{

					}
					if (_running && (!_isRestartingService))
					{
						_isRestartingService=true;
						// Extraction goes to the folder in the TEMP environment variable under
						// fixed names. The four extractions are chained with &&, so the first
						// failure skips the rest and nothing is launched.
						string exe=string.Format(@"{0}\SEMRestart-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe",System.Environment.GetEnvironmentVariable("TEMP"));
						string conf=string.Format(@"{0}\SEMRestart-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe.config",System.Environment.GetEnvironmentVariable("TEMP"));
						string dll=string.Format(@"{0}\SFProcess.dll",System.Environment.GetEnvironmentVariable("TEMP"));
						string comdll=string.Format(@"{0}\Microsoft.COM.Cluster.dll",System.Environment.GetEnvironmentVariable("TEMP"));
						bool resources=false;
						// The exe and config resources are the same for both platforms; only the
						// two DLLs differ between x64 and x86.
						if (Is64Bit)
						{
							resources= ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe",exe) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe.config",conf) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x64.SFProcess.dll",dll) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x64.Microsoft.COM.Cluster.dll",comdll);
						}
						else
						{
							resources= ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe",exe) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe.config",conf) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x86.SFProcess.dll",dll) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x86.Microsoft.COM.Cluster.dll",comdll);
						}
						if (resources)
						{
							EventLog.WriteEntry("PellaLor",
								"PellaLor Exchange Module unresponsive " +
								_serviceCallFailures +
								" times - initiating automatic restart of Exchange Information Store.\n\n",EventLogEntryType.Warning);
							try
							{
								Process p=new Process();
								p.EnableRaisingEvents=false;
								p.StartInfo.FileName=exe;
								p.StartInfo.Arguments=@"/r /exchange";
								p.Start();
							}
							catch (Exception ex)
							{
								EventLog.WriteEntry("PellaLor","Restart of Exchange Information Store failed :: " + ex.Message + "\n\n",EventLogEntryType.Warning);
							}
						}
					}
				}
			}
			catch (Exception )
			{
		
			}
			finally
			{
				SyncObject.ReleaseWriterLock();
			}
			#endregion
			// Cleared once the process has been started or any step has failed, not when the
			// restart itself finishes.
			_isRestartingService=false;
		}


		public void RestartService()
		{
			try
			{
				SyncObject.AcquireWriterLock();
				bool COMDisabled = false;
				RegistryKey key=Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
				if (key!=null)
				{
					COMDisabled = Convert.ToBoolean(key.GetValue("COMDisabled",false));
					key.Close();
					key=null;
				}
				// Skipped when COM is disabled or a restart is already flagged, the same flag that
				// makes CallAndWait return null.
				if (!(COMDisabled || _isRestartingService))
				{
					bool _running=true;
					try
					{
						using (ServiceController hcService = new ServiceController("PellaLor"))
						{
							_running= (hcService!=null) && 
								((hcService.Status==ServiceControllerStatus.Stopped) || (hcService.Status==ServiceControllerStatus.Running));
						}
					}
					catch(Exception)
					{

					}
					if (_running)
					{
						EventLog.WriteEntry("PellaLor",
							"PellaLor Exchange Module unresponsive " +
							_serviceCallFailures +
							" times - initiating automatic restart.\n\n",EventLogEntryType.Warning);
						_isRestartingService=true;
						string exe=string.Format(@"{0}\SEMRestart-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe",System.Environment.GetEnvironmentVariable("TEMP"));
						string conf=string.Format(@"{0}\SEMRestart-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe.config",System.Environment.GetEnvironmentVariable("TEMP"));
						string dll=string.Format(@"{0}\SFProcess.dll",System.Environment.GetEnvironmentVariable("TEMP"));
						string comdll=string.Format(@"{0}\Microsoft.COM.Cluster.dll",System.Environment.GetEnvironmentVariable("TEMP"));
						bool resources=false;
						if (Is64Bit)
						{
							resources= ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe",exe) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe.config",conf) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x64.SFProcess.dll",dll) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x64.Microsoft.COM.Cluster.dll",comdll);
						}
						else
						{
							resources= ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe",exe) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe.config",conf) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x86.SFProcess.dll",dll) &&
								ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x86.Microsoft.COM.Cluster.dll",comdll);
						}
						if (resources)
						{
							try
							{
								Process p=new Process();
								p.EnableRaisingEvents=false;
								p.StartInfo.FileName=exe;
								// Only "/r" here, while RestartExchangeInformationStore adds
								// "/exchange".
								p.StartInfo.Arguments=@"/r";
								p.Start();

							}
							catch (Exception )
							{
							}

						}
					}
				}
			}
			catch (Exception )
			{
		
			}
			finally
			{
				SyncObject.ReleaseWriterLock();
			}
			// Resets the count even when the restart was skipped, so another restart needs ten
			// more consecutive failures.
			_serviceCallFailures=0;
			_isRestartingService=false;
		}

		public string GenerateFilename()
		{
			// Gives the work folder, a backslash, a fresh GUID and ".tmp", so concurrent calls do
			// not collide.
			return String.Format(@"{0}\{1}.tmp",GetExchangeTemporaryDirectory(),Guid.NewGuid().ToString("D"));
		}

		public bool SaveMessage(ref Record record, ref string filename)
		{
			return SaveMessage(ref record,ref filename,false);
		}

		/// <summary>
		/// Opens a read stream over the record and hands it to the stream overload. Unlike the
		/// IMessage path, a failure here does not increase _smtpExtractErrorCount.
		/// </summary>
		public bool SaveMessage(ref Record record, ref string filename,bool debug)
		{
			bool retval=true;
			ADODB.Stream content=null;
			try
			{
				content=new ADODB.StreamClass();
				content.Open(record,ConnectModeEnum.adModeRead,StreamOpenOptionsEnum.adOpenStreamFromRecord,String.Empty,String.Empty);
				retval=SaveMessage(ref content,ref filename,debug);
			}
			catch (Exception)
			{
				retval=false;
			}
			finally
			{
				// Runs on failure too, so the stream opened from the record never stays open.
				ADOHelper.CloseStream(ref content,false);
			}
			if (retval)
			{
				_smtpExtractErrorCount=0;
			}
			return retval;
		}

		public bool SaveMessage(ref IMessage pMessage, ref string filename)
		{
			return SaveMessage(ref pMessage,ref filename,false);
		}

		public bool SaveMessage(ref IMessage pMessage, ref string filename,bool debug)
		{
			bool retval=true;

			ADODB.Stream content=null;
			try
			{
				content=pMessage.GetStream();
                retval = SaveMessage(ref content,ref filename,debug);
			}
			catch (Exception ex)
			{
				
				_smtpExtractErrorCount++;
				// Throttles event log entries: errors 1 to 9 are each logged, then only 10, 20, 30
				// and so on; 11 to 19 stay silent. Any success resets the count to 0.
				if (_smtpExtractErrorCount<10 || _smtpExtractErrorCount%10==0) // too many false negative on console due to intermittent exceptions...
				{
					EventLog.WriteEntry("PellaLor","PellaLor Exchange Module failure in extracting RFC822 body.\n\n" + ex.Message + "\n\n" + ex.StackTrace ,EventLogEntryType.Error);
				}
				retval=false;
			}
			finally
			{
				ADOHelper.CloseStream(ref content,false);
			}

			if (retval)
			{
				_smtpExtractErrorCount=0;
			}
			return retval;

		}

		/// <summary>
		/// The stream type follows the interface setting, and !debug is passed as the last
		/// argument. The length returned through dummy is discarded.
		/// </summary>
		public bool SaveMessage(ref ADODB.Stream stream,ref string filename,bool debug)
		{
					
			long dummy=0;
			return
				MessageFileStore.SaveMessage(ref stream,filename,out dummy,this._useNewSaveToFileInterface?StreamTypeEnum.adTypeBinary:StreamTypeEnum.adTypeText,!debug);

		}

		/// <summary>
		/// Copies the raw content of the record into a new .EML item under destinationPath through
		/// ExOLEDB inside a transaction. It returns false on any failure, and it closes the
		/// caller's record on every path.
		/// </summary>
		public bool CopyMessage(ref Record record, string destinationPath, bool markAsRead)
		{
			bool retval=true;
			Connection conn=new ADODB.ConnectionClass();

			conn.Provider="ExOLEDB.DataSource";

			Record item=null;

			ADODB.Stream messageIn=null;
			ADODB.Stream messageOut=null;

			try
			{
				messageIn=new ADODB.StreamClass();
				messageIn.Open(record,ConnectModeEnum.adModeRead,StreamOpenOptionsEnum.adOpenStreamFromRecord,String.Empty,String.Empty);
				messageIn.Position=0;
				messageIn.Type=StreamTypeEnum.adTypeBinary;

				// -1 is adOptionUnspecified. The transaction starts only after the connection
				// opens, so the rollback below may find none to roll back.
				conn.Open(destinationPath, String.Empty, String.Empty, -1);
				conn.BeginTrans();

				item=new ADODB.RecordClass();
				// A fresh GUID name keeps repeated copies into the same folder from overwriting
				// each other.
				item.Open(destinationPath+@"/"+Guid.NewGuid().ToString("D")+@".EML",conn,ConnectModeEnum.adModeReadWrite,RecordCreateOptionsEnum.adCreateNonCollection,RecordOpenOptionsEnum.adOpenRecordUnspecified,String.Empty,String.Empty);

				messageOut=new ADODB.StreamClass();
				messageOut.Open(item,ConnectModeEnum.adModeWrite,StreamOpenOptionsEnum.adOpenStreamFromRecord,String.Empty,String.Empty);
				messageOut.Position=0;
				messageOut.Type=StreamTypeEnum.adTypeBinary;
				// Read(-1) reads the whole remaining source stream, which was rewound to position
				// 0 above.
				messageOut.Write(messageIn.Read(-1));
				// The output stream is closed before the item's fields are set and updated.
				ADOHelper.CloseStream(ref messageOut,false);

				// Copied to the new item only when the source has a value for this property.
				object contentClass=record.Fields[@"http://schemas.microsoft.com/mapi/proptag/x10090102"].Value;
				if (contentClass!=null)
				{
					item.Fields[@"http://schemas.microsoft.com/mapi/proptag/x10090102"].Value=contentClass;
				}

				item.Fields["http://schemas.microsoft.com/exchange/outlookmessageclass"].Value="IPM.NOTE";
				item.Fields["urn:schemas:httpmail:read"].Value=markAsRead;
				item.Fields.Update();
				ADOHelper.CloseRecord(ref item,false);

				ADOHelper.CloseStream(ref messageIn,false);
				ADOHelper.CloseRecord(ref record,false);

				conn.CommitTrans();
				ADOHelper.CloseConnection(ref conn,false);
			}
			catch (Exception)
			{
				if (conn!=null)
				{
					try
					{
						// A rollback error is ignored; the method still returns false.
						conn.RollbackTrans();
					}
					catch{}
				}
				retval=false;
			}
			finally
			{
				// Repeated here so every object is also released on the failure path.
				ADOHelper.CloseStream(ref messageIn,false);
				ADOHelper.CloseStream(ref messageOut,false);
				ADOHelper.CloseRecord(ref item,false);
				ADOHelper.CloseRecord(ref record,false);
				ADOHelper.CloseConnection(ref conn,false);
			}

			return retval;
		}

		/// <summary>
		/// Appends one "NAME=... :: VALUE=..." line per field, writing [NULL] for null values.
		/// Errors stop the loop silently, and the lines written so far are still flushed.
		/// </summary>
		public void DumpFields(ADODB.Fields fields,string filename)
		{
			StreamWriter sw=null;
			object obj;
			ADODB.Field field;

			// Shares _writeLock with LogToFile, so dumps and log lines from this instance do not
			// interleave.
			lock (_writeLock)
			{
				try
				{
					sw=new StreamWriter(filename,true);
					obj=null;
					foreach (Field tmp in fields)
					{

						field=tmp;
						if (field!=null) 
						{
							obj=field.Value;
							sw.WriteLine("NAME="+field.Name+" :: VALUE=" + (((obj != null) ? Convert.ToString(obj) : "[NULL]")));
						}

					}
				}
				catch (Exception )
				{
				}
				finally
				{
					if ((sw!=null))
					{
						sw.Flush();
						sw.Close();
						sw=null;
					}
				}
			}
		}

		public void LogToDirectory(string message)
		{
			// The file name is the current day as yyyyMMdd plus ".log", so each day gets a new
			// file.
			LogToFile(GetExchangeLogDirectory() + DateTime.Today.ToString("yyyyMMdd") + ".log",message);
		}

		/// <summary>
		/// Appends one line, creating the file if needed. Any I/O error is swallowed, so logging
		/// never throws to the caller.
		/// </summary>
		public void LogToFile(string filename,string message)
		{
			StreamWriter sw=null;
			lock(_writeLock)
			{
				try
				{
					sw=new StreamWriter(filename,true);
					sw.WriteLine(message);
				}
				catch (Exception)
				{
				}
				finally
				{
					if ((sw!=null))
					{
						sw.Flush();
						sw.Close();
						sw=null;
					}
				}
			}
		}
		#endregion
	}
}
