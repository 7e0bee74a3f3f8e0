using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Text;
using System.Web;
using PellaLor.Enterprise.Core;
using PellaLor.Enterprise.Data.SQLite;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools.IIS;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.Security;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Web.HTTP;
using System.Web.Services.Protocols;
using Microsoft.Win32;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	/// <summary>
	/// Executes UnitTests on the system.
	/// The unittests is generic and applies to all platform that SEM is working for.
	/// The unittests is not platform specific nor master/slave.
	/// </summary>
	public class UnitTest : IDisposable
	{
		#region Delegates
		public delegate void LogProgressHandler(UnitTest_Type testType, LogProgress_Type logType, string text);
		#endregion Delegates

		#region Enums

		#region UnitTest_Type
		/// <summary>
		/// Type of test
		/// </summary>
		public enum UnitTest_Type
		{
			/// <summary>
			/// A test of all countpackages like virus, spam, etc.
			/// </summary>
			CoreEngine = 0,

			/// <summary>
			/// A test of the connection to the backend servers
			/// </summary>
			BackEndTest,

			/// <summary>
			/// A test of license signin, fetching of details and statistics upload
			/// </summary>
			LicenseTest,

			/// <summary>
			/// A test of getting information from AD
			/// </summary>
			ActiveDirectoryTest,

			/// <summary>
			/// A test of the IIS webportal
			/// </summary>
			IISTest,

			/// <summary>
			/// A test of the registration of the Exchange/Communication plugins.
			/// </summary>
			SinkIntegrationTest,

			ServiceTest,

			/// <summary>
			/// A test that confirm the environment where SEM/MEM is running is fit
			/// </summary>
			EnvironmentTest,

			/// <summary>
			/// Reported by Update_TestAll. An available update is treated as a failed test.
			/// </summary>
			UpdateTest,

			/// <summary>
			/// A test that check that OWA plugin is installed correctly.
			/// </summary>
			OWATest
		}
		#endregion UnitTest_Type

		#region UnitTest_ErrorCodes
		/// <summary>
		/// A listt of all errormessages that the unittest can return
		/// </summary>
		public enum UnitTest_ErrorCodes
		{
			Unknown = 0,

			#region CORE_CategoryEngine_ERRORS
			/// <summary>
			/// Could not classify mail
			/// </summary>
			CORE_RULE_StateIncorrect = 1000,

			/// <summary>
			/// Could not classify mail
			/// </summary>
			CORE_RULE_CouldNotClassify = 1001,

			/// <summary>
			/// Could not classify mail due to unknown error
			/// </summary>
			CORE_RULE_UNKNOWN = 1007,
			#endregion CORE_CategoryEngine_ERRORS

			#region CORE_LANGUAGE
			/// <summary>
			/// Could not classify mail
			/// </summary>
			CORE_LANGUAGE_CouldNotGetNextLanguage = 2001,

			/// <summary>
			/// Could not classify mail
			/// </summary>
			CORE_LANGUAGE_CouldNotClassify = 2002,

			/// <summary>
			/// Could not classify mail due to unknown error
			/// </summary>
			CORE_LANGUAGE_UNKNOWN = 2003,
			#endregion CORE_CategoryEngine

			#region CORE_VIRUS
			/// <summary>
			///  Could not classify mail
			/// </summary>
			CORE_VIRUS_CouldNotRetrieveEngineInformation = 3000,

			/// <summary>
			/// Could not initialize the virus engine
			/// </summary>
			CORE_VIRUS_CouldNotInitialize = 3001,

			/// <summary>
			/// Could not retrieve a scan result
			/// </summary>
			CORE_VIRUS_CouldNotGetNextInfected = 3003,

			/// <summary>
			/// Could not classify mail
			/// </summary>
			CORE_VIRUS_CouldNotClassify = 3004,

			/// <summary>
			/// Could not classify mail due to unknown error
			/// </summary>
			CORE_VIRUS_UNKNOWN = 3005,

			#endregion CORE_VIRUS

			#region CORE_MIME
			/// <summary>
			/// Could not parse message using the mime parser, the parser failed unexpected
			/// </summary>
			CORE_MIME_CouldNotParseMessage = 4000,
			#endregion CORE_MIME

			#region CORE_COMMUNITY
			/// <summary>
			/// Could not classify community due to failed classification
			/// </summary>
			CORE_COMMUNITY_CouldNotClassify = 5001,
			/// <summary>
			/// Could not classify community due to unknown error
			/// </summary>
			CORE_COMMUNITY_UNKNOWN = 5002,
			#endregion CORE_COMMUNITY

			#region BACKEND_TCP
			/// <summary>
			/// PellaLor backend not accessible utilizing TCP. Could not connect to licensing service.
			/// </summary>
			BACKEND_TCP_LICENSE_FAILED = 6001,
			/// <summary>
			/// PellaLor backend not accessible utilizing TCP due to unknown error
			/// </summary>
			BACKEND_TCP_UNKNOWN = 6002,

			/// <summary>
			/// PellaLor backend not accessible utilizing TCP. Could not connect to update service.
			/// </summary>
			BACKEND_TCP_UPDATE_FAILED = 6003,
			#endregion BACKEND_TCP

			#region BACKEND_UDP
			/// <summary>
			/// PellaLor backend not accessible utilizing UDP
			/// </summary>
			BACKEND_UDP_FAILED = 6100,
			/// <summary>
			/// PellaLor backend not accessible utilizing UDP due to unknown error
			/// </summary>
			BACKEND_UDP_UNKNOWN = 6102,
			#endregion BACKEND_UDP

			#region LICENSE
			/// <summary>
			/// Could not sign in to PellaLor backend
			/// </summary>
			LICENSE_SignIn_FAILED = 7001,

			/// <summary>
			/// Could not retrieve module updates from PellaLor backend
			/// </summary>
			LICENSE_UpdateModules_FAILED = 7101,

			/// <summary>
			/// Could not send statistics to PellaLor backend
			/// </summary>
			LICENSE_UpdateStatistics_FAILED = 7201,

			/// <summary>
			/// Unknown failure when connecting to license service at PellaLor backend
			/// </summary>
			LICENSE_UNKNOWN = 7300,

			/// <summary>
			/// Installation ID is missing
			/// </summary>
			LICENSE_InstallationID_MISSING = 7400,

			/// <summary>
			/// Installation ID is mailformed
			/// </summary>
			LICENSE_InstallationID_MAILFORMED = 7401,

			#endregion LICENSE

			#region ACTIVEDIRECTORY
			/// <summary>
			/// Could not retrieve Mailboxes from ActiveDirectory
			/// </summary>
			ACTIVEDIRECTORY_UserDirectory_FAILED = 8001,

			/// <summary>
			/// Could not retrieve Groups from ActiveDirectory
			/// </summary>
			ACTIVEDIRECTORY_GroupDirectory_FAILED = 8101,

			/// <summary>
			/// Could not retrieve Domains from ActiveDirectory
			/// </summary>
			ACTIVEDIRECTORY_DomainDirectory_FAILED = 8101,

			/// <summary>
			/// Unknown failure utilizing ActiveDirectory
			/// </summary>
			ACTIVEDIRECTORY_UNKNOWN = 8300,
			#endregion ACTIVEDIRECTORY

			#region IIS
			/// <summary>
			/// IIS server generated error 500 - internal server error
			/// </summary>
			IIS_500 = 9001,

			/// <summary>
			/// IIS server generated error 404 - page not found
			/// </summary>
			IIS_404 = 9002,

			/// <summary>
			/// Unknown error when utilizing IIS
			/// </summary>
			IIS_UNKNOWN = 9003,
			#endregion IIS

			#region SINK
			/// <summary>
			/// Found ghost registrations in Exchange 2003
			/// </summary>
			SINK_GhostCheck_FAILED = 10000,

			/// <summary>
			/// Unknown error when checking for ghost registrations
			/// </summary>
			SINK_GhostCheck_UNKNOWN = 10002,

			/// <summary>
			/// Plugin could not be registered into Exchange
			/// </summary>
			SINK_Registration_FAILED = 10003,

			/// <summary>
			/// Unknown error when trying to register plugin into Exchange
			/// </summary>
			SINK_Registration_UNKNOWN = 10004,
			#endregion SINK

			#region ENVIRONMENT

			#region USERACCOUNT
			/// <summary>
			/// Could not retrieve useraccount
			/// </summary>
			ENVIRONMENT_USERACCOUNT_CouldNotRetrieve = 11000,

			/// <summary>
			/// Useraccount lacks authorization
			/// </summary>
			ENVIRONMENT_USERACCOUNT_FailedValidation = 11001,

			/// <summary>
			/// Unknown error when checking user account
			/// </summary>
			ENVIRONMENT_USERACCOUNT_UNKNOWN = 11003,
			#endregion USERACCOUNT

			#region SERVICE
			/// <summary>
			/// Service not running
			/// </summary>
			ENVIRONMENT_SERVICE_PellaLor_NotRunning = 11004,

			/// <summary>
			/// Service not running
			/// </summary>
			ENVIRONMENT_SERVICE_MSExchangeIS_NotRunning = 11005,

			/// <summary>
			/// Service not running
			/// </summary>
			ENVIRONMENT_SERVICE_COMSysApp_NotRunning = 11006,

			/// <summary>
			/// Service not running
			/// </summary>
			ENVIRONMENT_SERVICE_SMTPSVC_NotRunning = 11007,

			/// <summary>
			/// Service not running
			/// </summary>
			ENVIRONMENT_SERVICE_W3SVC_NotRunning = 11008,

			/// <summary>
			/// Service not running
			/// </summary>
			ENVIRONMENT_SERVICE_IISADMIN_NotRunning = 11009,

			/// <summary>
			/// Service not running
			/// </summary>
			ENVIRONMENT_SERVICE_UNKNOWN = 11010,
			#endregion SERVICE

			/// <summary>
			/// Added only when reading the Exchange server configuration throws.
			/// </summary>
			ENVIRONMENT_Exchange_Unknown = 11011,
			/// <summary>
			/// Added by the port test when the administration port (default 2404) is not free.
			/// </summary>
			ENVIRONMENT_PortTest_AdminPortInUse = 11012,
			/// <summary>
			/// Added by the port test when the engine port (default 2412) is not free.
			/// </summary>
			ENVIRONMENT_PortTest_ServicePortInUse = 11013,
			/// <summary>
			/// Added by the port test when the remoting port (default 2410) is not free.
			/// </summary>
			ENVIRONMENT_PortTest_COMPortInUse = 11014,
			#endregion ENVIRONMENT

			#region UPDATE
			/// <summary>
			/// Core update is available
			/// </summary>
			UPDATE_CORE_AVAILABLE = 12000,
			/// <summary>
			/// Platform update is available
			/// </summary>
			UPDATE_SEM_AVAILABLE = 12001,
			/// <summary>
			/// OWA update is available
			/// </summary>
			UPDATE_OWA_AVAILABLE = 12002,
			/// <summary>
			/// Unknown error when checking for updates
			/// <para>Could not communicate with back end servers for notification on update availability</para>
			/// </summary>
			UPDATE_UNKNOWN = 12003,
			#endregion UPDATE

			#region OWA
			/// <summary>
			/// OWA Plugin registrations are bad
			/// </summary>
			OWA_INTEGRATION_FAILED = 13000,

			#region The names the diagnostics program (Form1) gives the codes
			ADScanner_UnknownError = ACTIVEDIRECTORY_UNKNOWN,
			UserDirClient_UnknownError = ACTIVEDIRECTORY_UserDirectory_FAILED,
			GroupDirClient_Command_Communication_Error = ACTIVEDIRECTORY_GroupDirectory_FAILED,
			DomainDirClient_Command_Communication_Error = ACTIVEDIRECTORY_DomainDirectory_FAILED,
			AdminModule_PortAlreadyUsed = ENVIRONMENT_PortTest_AdminPortInUse,
			AdminModule_Service_PortAlreadyUsed = ENVIRONMENT_PortTest_ServicePortInUse,
			AdminModule_Sink_PortAlreadyUsed = ENVIRONMENT_PortTest_COMPortInUse,
			Administration_User_Credentials_Process_Error = ENVIRONMENT_USERACCOUNT_CouldNotRetrieve,
			Administration_User_Credentials_Validate_Error = ENVIRONMENT_USERACCOUNT_FailedValidation,
			Environment_Service_PellaLor_Not_Running = ENVIRONMENT_SERVICE_PellaLor_NotRunning,
			Environment_Service_MSExchangeIS_Not_Running = ENVIRONMENT_SERVICE_MSExchangeIS_NotRunning,
			Environment_Service_COM_Not_Running = ENVIRONMENT_SERVICE_COMSysApp_NotRunning,
			Environment_Service_SMTPSVC_Not_Running = ENVIRONMENT_SERVICE_SMTPSVC_NotRunning,
			Environment_Service_W3SVC_Not_Running = ENVIRONMENT_SERVICE_W3SVC_NotRunning,
			Environment_Service_IISAdmin_Not_Running = ENVIRONMENT_SERVICE_IISADMIN_NotRunning,
			Environment_Service_Unknown_Error = ENVIRONMENT_SERVICE_UNKNOWN,
			Environment_ExchangeInformation_Error = ENVIRONMENT_Exchange_Unknown,
			AntiMalwareFilter_SpamScan_Unknown_Error = CORE_VIRUS_UNKNOWN,
			AntiMalwareFilter_SpamScan_MalwareScanUser_Error = CORE_VIRUS_CouldNotClassify,
			AntiMalwareFilter_SpamScan_Command_Communication_Error = CORE_VIRUS_CouldNotInitialize,
			CommunityFilter_FilterMail_Unknown_Error = CORE_COMMUNITY_UNKNOWN,
			CommunityFilter_FilterMail_Command_Communication_Error = CORE_COMMUNITY_CouldNotClassify,
			LanguageFilter_FilterMail_Unknown_Error = CORE_LANGUAGE_UNKNOWN,
			LanguageFilter_FilterMail_MailMessageLang_Error = CORE_LANGUAGE_CouldNotClassify,
			LanguageFilter_FilterMail_Command_Communication_Error = CORE_LANGUAGE_CouldNotGetNextLanguage,
			RuleEngine_FilterMail_Unknown_Error = CORE_RULE_UNKNOWN,
			RuleEngine_FilterMail_RuleActionType_Error = CORE_RULE_StateIncorrect,
			RuleEngine_FilterMail_Command_Communication_Error = CORE_RULE_CouldNotClassify,
			MimeParser_ParseMimeMessage_Unknown_Error = CORE_MIME_CouldNotParseMessage,
			ReputationServerLookup_Error = BACKEND_UDP_FAILED,
			License_Connectivity_Error = BACKEND_TCP_LICENSE_FAILED,
			Update_Connectivity_Error = BACKEND_TCP_UPDATE_FAILED,
			LicTest_CoreLicense_SignIn_Error = LICENSE_SignIn_FAILED,
			LicTest_InstallationIdMissing = LICENSE_InstallationID_MISSING,
			LicTest_InstallationIdNotInPartner = LICENSE_InstallationID_MAILFORMED,
			UpdateTest_SignIn_Error = LICENSE_UpdateModules_FAILED,
			UpdateTest_UpdateStatistics_Error = LICENSE_UpdateStatistics_FAILED,
			UpdateTest_CoreAvailable_Info = UPDATE_CORE_AVAILABLE,
			UpdateTest_SemAvailable_Info = UPDATE_SEM_AVAILABLE,
			UpdateTest_OWAAvailable_Info = UPDATE_OWA_AVAILABLE,
			License_Ghost_Registration = SINK_GhostCheck_FAILED,
			OWA_Plugin_Error = OWA_INTEGRATION_FAILED,
			PellaLor_Service_Error = ENVIRONMENT_SERVICE_PellaLor_NotRunning,
			Environment_ExchangeSystemCheck_Unknown_Error = SINK_Registration_UNKNOWN,
			#endregion
			#region Codes the diagnostics program explains that this suite's groups do not report
			AdminModule_Service_COM_Not_Running = 14000,
			AdminModule_Serialize_Exception = 14001,
			Administration_Installation_Service_Error = 14002,
			Administration_Module_COMPlusException = 14003,
			Administration_Module_NetworkException = 14004,
			Administration_Module_Not_Registered = 14005,
			MimeParser_ParseMimeMessage_Command_Communication_Error = 14006,
			License_Connectivity_Warning = 14007,
			SwitchConfiguration_Error = 14008,
			#endregion
			#endregion OWA
		}
		#endregion UnitTest_ErrorCodes

		#region LogProgress_Type
		/// <summary>
		/// Type of logprogress message
		/// </summary>
		public enum LogProgress_Type
		{
			/// <summary>
			/// A test is about to begin
			/// </summary>
			Information = 0,

			/// <summary>
			/// A test were successfull
			/// </summary>
			Success,

			/// <summary>
			/// A test has failed
			/// </summary>
			Error,

			/// <summary>
			/// A test is beginning
			/// </summary>
			TestBegin,

			/// <summary>
			/// A test has ended and were successfull
			/// </summary>
			TestEndSuccessfull,

			/// <summary>
			/// A test has ended and has failed
			/// </summary>
			TestEndFailure,

			/// <summary>
			/// A test has ended and has a warning
			/// </summary>
			TestEndWarning,

			/// <summary>The names the diagnostics program (Form1) gives the types.</summary>
			Info = Information,
			Task_Begin = TestBegin,
			Task_Success = TestEndSuccessfull,
			Task_Failure = TestEndFailure
		}
		#endregion LogProgress_Type

		#region CoreEngine_TestType
		/// <summary>
		/// Test that can be executed on the CoreEngine
		/// </summary>
		private enum CoreEngine_TestType
		{
			/// <summary>
			/// Execute all the tests on the CoreEnigne
			/// </summary>
			ALL = 0,

			/// <summary>
			/// Execute a spamcheck on a clean mail
			/// </summary>
			CLEAN,

			/// <summary>
			/// Execute a spamcheck on a plain spam mail
			/// </summary>
			PLAIN_SPAM,

			/// <summary>
			/// Execute a spamcheck on a spam mail with image spam
			/// </summary>
			IMAGE_SPAM,

			/// <summary>
			/// Execute a spamcheck on a mail with animated image spam
			/// </summary>
			ANIMATED_IMAGE_SPAM,

			/// <summary>
			/// Execute a virus scan on a mail with one viriii
			/// </summary>
			VIRUS,

			/// <summary>
			/// 	Retrieve information on the different engines used by PellaLor.
			/// </summary>
			ENGINE_INFORMATION,

			/// <summary>
			/// Execute a rulecheck with a mail with an unknown rule
			/// </summary>
			RULE_UNKNOWN,

			/// <summary>
			/// Execute a rulecheck with a mail with an wanted rule
			/// </summary>
			RULE_WANTED,

			/// <summary>
			/// Execute a rulecheck with a mail with an illegal rule
			/// </summary>
			RULE_INVALID,

			/// <summary>
			/// Execute a languagecheck with a mail
			/// </summary>
			LANGUAGE
		}
		#endregion CoreEngine_TestType

		#region SinkRegistration_TestType
		/// <summary>
		/// Type of test for SinkRegistration test
		/// </summary>
		private enum SinkRegistration_TestType
		{
			/// <summary>
			/// Is the PellaLor fully registered with an Exchange and it's event sinks.
			/// </summary>
			Registration = 0,

			/// <summary>
			/// Are there any ghost registrations in an Exchange.
			/// </summary>
			GhostRegistration
		}
		#endregion SinkRegistration_TestType

		#region IIS_TestType
		/// <summary>
		/// Type of test for IIS test
		/// </summary>
		private enum IIS_TestType
		{
			/// <summary>
			/// Is the IIS administration module reachable
			/// </summary>
			AdministrationModule = 0
		}
		#endregion IIS_TestType

		#region BackEndTest_TestType
		private enum BackEndTest_TestType
		{
			/// <summary>
			/// Test connetivity TCP port 80
			/// </summary>
			TCP = 0,

			/// <summary>
			/// Test connetivity UDP port 2409
			/// </summary>
			UDP
		}
		#endregion BackEndTest_TestType

		#region License_TestType
		/// <summary>
		/// Types of tests that can be performed on the License Module
		/// </summary>
		private enum License_TestType
		{
			/// <summary>
			/// Tests if PellaLor can sign into PellaLor backend licensing service
			/// </summary>
			SignIn = 0,

			/// <summary>
			/// Tests if PellaLor can retrieve module updates from PellaLor backend licensing service
			/// </summary>
			UpdateModules,

			/// <summary>
			/// Tests if PellaLor can send statistics to PellaLor backend licensing service
			/// </summary>
			UpdateStatistics,

			/// <summary>
			/// Test if PellaLor has a valid InstallationID 
			/// </summary>
			InstallationID
		}
		#endregion License_TestType

		#region ActiveDirectory_TestType
		/// <summary>
		/// Types of tests that is supported by the ActiveDirectory test
		/// </summary>
		private enum ActiveDirectory_TestType
		{
			/// <summary>
			/// Test if monitored USER mailboxes can be retrieved
			/// </summary>
			UserDirectory = 0,

			/// <summary>
			/// Test if monitored Groups can be retrieved
			/// </summary>
			GroupDirectory,

			/// <summary>
			/// Test if monitored Domains can be retrieved
			/// </summary>
			DomainDirectory
		}
		#endregion ActiveDirectory_TestType

		#region Update_TestType
		/// <summary>
		/// Type of test to execute in the UpdateTest module
		/// </summary>
		private enum Update_TestType
		{
			/// <summary>
			/// Test if Core libraryupdates is available
			/// </summary>
			Core = 0,

			/// <summary>
			/// Test if SEM is upgradeavailable
			/// </summary>
			SEM,

			/// <summary>
			/// Test if OWA is upgradeavailable
			/// </summary>
			OWA
		}
		#endregion Update_TestType

		#region OWA_TestType
		/// <summary>
		/// Type of test to execute in the OWATest module
		/// </summary>
		private enum OWA_TestType
		{
			/// <summary>
			/// Test if Integration of the SEM & OWA is Successful 
			/// </summary>
			Integration = 0
		}
		#endregion OWA_TestType

		#region Environment_TestType
		/// <summary>
		/// Type of test to execute in the EnvironmentTest module
		/// </summary>
		private enum Environment_TestType
		{
			/// <summary>
			/// Test if SEM useraccount has correct permissions
			/// </summary>
			UserAccount = 0,

			/// <summary>
			/// Test if Exchange is valid
			/// </summary>
			Exchange,

			/// <summary>
			/// Logs OS, framework and version details. It fails only if reading them throws.
			/// </summary>
			Windows,

			/// <summary>
			/// Checks required Windows services. Some checks depend on the Exchange version and the
			/// OS.
			/// </summary>
			Services,

			/// <summary>
			/// Runs while the PellaLor service and the administration website are stopped.
			/// </summary>
			PortTest
		}
		#endregion Environment_TestType

		#endregion Enums

		#region Events
		/// <summary>
		/// The event is static and is raised without a null check. The private constructor attaches
		/// a handler, so raising it from any instance method is valid once Current has built the
		/// instance.
		/// </summary>
		public static event LogProgressHandler OnLogProgress;
		#endregion Events

		#region Singleton

		/// <summary>
		/// Created on first access to Current and kept for the life of the process.
		/// </summary>
		private static UnitTest _instance;

		#endregion Singleton

		#region Data
		private IEngine _engine;

		/// <summary>
		/// Holds UnitTest_ErrorCodes values in the order they were raised. Duplicates are kept.
		/// Only the UDP backend test removes entries, and only its own trailing range.
		/// </summary>
		private ArrayList _errorCodes = new ArrayList();
		
		private StringCollection _activityLog = new StringCollection();
		private StringCollection _coreLog = new StringCollection();
		private StringCollection _exceptionLog = new StringCollection();
		private StringCollection _notificationLog = new StringCollection();

		/// <summary>
		/// Receives every progress event, every Log* entry and the Initialize header.
		/// </summary>
		private StringCollection _fullLog = new StringCollection();
		private StringCollection _progressLog = new StringCollection();
		#endregion Data

		#region Constructor
		/// <summary>
		/// Creation is only possible from the singleton
		/// </summary>
		private UnitTest()
		{
			// Attached once per instance. Because construction only happens through Current, every
			// progress message reaches the full and progress logs exactly once.
			OnLogProgress += new LogProgressHandler(UnitTest_OnLogProgress);
		}

		private void UnitTest_OnLogProgress(UnitTest_Type testType, LogProgress_Type logType, string text)
		{
			// Each line is timestamp, tab, test-type name, " : ", message-type name, " : ", text.
			// For example: "<timestamp>\tEnvironmentTest : Error : Validation failed".
			_fullLog.Add(DateTime.Now.ToString(@"yyyyMMdd HH:mm:ss") + "\t" + Enum.GetName(typeof(UnitTest_Type), testType) + " : " + Enum.GetName(typeof(LogProgress_Type), logType) + " : " + text);
			// The same line also goes into the progress log, which keeps only these event lines
			// and the Initialize header.
			_progressLog.Add(DateTime.Now.ToString(@"yyyyMMdd HH:mm:ss") + "\t" + Enum.GetName(typeof(UnitTest_Type), testType) + " : " + Enum.GetName(typeof(LogProgress_Type), logType) + " : " + text);
		}
		
		/// <summary>
		/// Returns the singleton instance
		/// </summary>
		public static UnitTest Current
		{
			get
			{
				if (_instance == null)
				{
					_instance = new UnitTest();
				}
				return _instance;
			}
		}
		#endregion Constructor

		#region Methods
		/// <summary>
		/// Reuses the engine already running in the process when EngineBase.Current is set, and
		/// otherwise builds one. The result is cached for later tests.
		/// </summary>
		internal IEngine GetEngine()
		{
			if (_engine == null)
			{
				if (EngineBase.Current == null)
				{
					_engine = new Engine();
				}
				else
				{
					_engine = EngineBase.Current;
				}
			}
			return _engine;
		}

		/// <summary>
		/// Call before a run. It resets the error codes and most logs, then writes the identity,
		/// version and framework header into both the full and the progress log. The progress and
		/// core logs are not cleared here, so their lines carry over between runs.
		/// </summary>
		public void Initialize()
		{
			_errorCodes.Clear();
			_activityLog.Clear();
			_exceptionLog.Clear();
			_notificationLog.Clear();
			_fullLog.Clear();

			string identity = Configuration.Identity;
			string version = Configuration.SEMVersion;
			string framework = Configuration.FrameworkVersion;

			_progressLog.Add("IDENTITY: " + identity);
			_fullLog.Add("IDENTITY: " + identity);
			_progressLog.Add("SEMVersion: " + version);
			_fullLog.Add("SEMVersion: " + version);
			_progressLog.Add("FRAMEWORK: " + framework);
			_fullLog.Add("FRAMEWORK: " + framework);
		}
		#region Log
		/// <summary>
		/// Each Log* method appends to its own collection and adds a prefixed copy to _fullLog,
		/// which therefore holds every entry in the order it was written.
		/// </summary>
		internal void LogNotification(string txt)
		{
			this._notificationLog.Add(txt);
			_fullLog.Add("NOTIFICATON: " + txt);
		}

		internal void LogActivity(string txt)
		{
			this._activityLog.Add(txt);
			_fullLog.Add("ACTIVITY: " + txt);
		}

		internal void LogCore(string txt)
		{
			this._coreLog.Add(txt);
			_fullLog.Add("CORE: " + txt);
		}
 
		internal void LogException(string txt)
		{
			this._exceptionLog.Add(txt);
			_fullLog.Add("EXCEPTION: " + txt);
		}

		/// <summary>
		/// Returns the errorcodes collected through testing
		/// </summary>
		public ArrayList GetErrorCodes()
		{
			return _errorCodes;
		}

		/// <summary>
		/// Returns the full log of information from testing
		/// </summary>
		public StringCollection GetFullLog()
		{
			return _fullLog;
		}

		/// <summary>
		/// Returns the log of test information from testing
		/// </summary>
		public StringCollection GetProgressLog()
		{
			return _progressLog;
		}

		public StringCollection GetNotificationLog()
		{
			return this._notificationLog;
		}

		public StringCollection GetActivityLog()
		{
			return this._activityLog;
		}

		public StringCollection GetCoreLog()
		{
			return this._coreLog;
		}

		public StringCollection GetExceptionLog()
		{
			return _exceptionLog;
		}
		#endregion Log

		#region Environment

		/// <summary>
		/// Matches the five Environment_Test calls made in Environment_TestAll.
		/// </summary>
		public int EnvironmentTest_Count
		{
			get
			{
				return 5;
			}
			
		}


		/// <summary>
		/// Executes all Environment test and return an result
		/// </summary>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		public bool Environment_TestAll()
		{
			bool result = true;

			OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.TestBegin, "Environment Test");
			bool serviceIsRunning = ServiceHelper.IsPellaLorServiceRunning();

			// stop PellaLor service if running
			if (serviceIsRunning)
			{
				// The service is stopped before the port test so that ports it would otherwise
				// hold are not reported as in use. It is restarted before the Services step, so
				// that step sees the service in the state it had before the run. A service that
				// was stopped beforehand stays stopped and is reported as
				// ENVIRONMENT_SERVICE_PellaLor_NotRunning.
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Service is running - stopping service during test");
				ServiceHelper.StopPellaLorService();
			}
			else
			{
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Service is not running");
			}

			// Every step runs even after an earlier one fails. The overall result is false if any
			// step returned false.
			if (!Environment_Test(Environment_TestType.PortTest))
			{
				result = false;
			}

			// start PellaLor if originally running
			if (serviceIsRunning)
			{
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Starting service");
				HelperFunctions.StartSEMService();
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Service started");
			}

			if (!Environment_Test(Environment_TestType.Windows))
			{
				result = false;
			}

			if (!Environment_Test(Environment_TestType.Exchange))
			{
				result = false;
			}

			if (!Environment_Test(Environment_TestType.UserAccount))
			{
				result = false;
			}

			if (!Environment_Test(Environment_TestType.Services))
			{
				result = false;
			}

			if (result)
			{
				OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.TestEndSuccessfull, "Environment Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.TestEndFailure, "Environment Test");
			}
			return result;


		}
		private bool Environment_Test(Environment_TestType type)
		{
			bool result = true;
			try
			{
				if (type == Environment_TestType.PortTest)
				{
					//Administration port
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Checking Administration Port");
					// The website is stopped while the administration port is checked, so that its
					// own binding does not count as occupying the port. It is started again before
					// the engine port is checked.
					IISHelper.StopWebsite();

					bool isFree = false;
					// setNewPort collects the ports found so far and is passed to every CheckPort
					// call. Slot 0 is filled before the engine check and slot 1 before the
					// remoting check, so each later check is given the earlier results. The
					// remoting result itself is not stored; only isFree is used.
					int[] setNewPort = new int[2];

					// Each call gets the default port, the registry key and value that hold the
					// configured port, and the ports collected so far. isFree reports whether that
					// port is available.
					setNewPort[0] = IISHelper.CheckPort(2404, @"SOFTWARE\PellaLor\Installation", "AdministrationPort", setNewPort, false, out isFree);
					if (!isFree)
					{
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_PortTest_AdminPortInUse);
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "Administration Port already occupied");
						result = false;
					}

					IISHelper.StartWebsite();

					//Service port
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Checking Engine Port");
					setNewPort[1] = IISHelper.CheckPort(2412, @"Software\PellaLor\Enterprise\Settings", "EnginePort", setNewPort, false, out isFree);

					if (!isFree)
					{
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_PortTest_ServicePortInUse);
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "Engine Port already occupied");
						result = false;
					}

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Remoting Engine Port");
					IISHelper.CheckPort(2410, @"Software\PellaLor\Enterprise\Modules\E000835D-EEFB-41e2-AFEA-D77C7795C78D", "Remoting", setNewPort, false, out isFree);

					if (!isFree)
					{
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_PortTest_COMPortInUse);
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "Remoting Port already occupied");
						result = false;
					}

				}
				else if (type == Environment_TestType.Windows)
				{
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "OSName: " + OSInfo.GetOSName());
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "OSProductType: " + OSInfo.GetOSProductType());
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "OSServicePack: " + OSInfo.GetOSServicePack());
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "64 bit: " + Configuration.Is64Bit);
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Cluster: " + Configuration.IsCluster);
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Framework: " + FrameWorkHelper.GetSEMFrameworkVersion());
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "SEMVersion: " + Configuration.SEMVersion);

					result = true;
				}
				else if (type == Environment_TestType.Exchange)
				{
					string directoryServer;
					string exchangeFullVersion;
					int exchangeVersion;
					string machineName;
					bool isBackendServer;
					string[] storageGroups;
					string distinguishedName;
					string installPath;

					ExchangeServer.GetServerConfiguration(out directoryServer, out exchangeFullVersion, out exchangeVersion, out machineName, out isBackendServer, out storageGroups, out distinguishedName, out installPath);

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "DirectoryServer: " + directoryServer);
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "FullVersion: " + exchangeFullVersion);
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Version: " + exchangeVersion);
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "MachineName: " + machineName);
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "IsBackendServer: " + isBackendServer);

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "StorageGroups:");
					if (storageGroups != null)
					{
						foreach (string group in storageGroups)
						{
							OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "   " + group);
						}
					}

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "DistinguishedName: " + distinguishedName);
					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "InstallPath: " + installPath);

					result = true;
				}
				else if (type == Environment_TestType.UserAccount)
				{
					// The engine is needed for credential validation and is fetched lazily.
					if (_engine == null)
					{
						_engine = GetEngine();
					}
					string username;
					string password;
					string domain;

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Retrieving PellaLor user account credentials");
					if (!HelperFunctions.GetPellaLorUserAccountCredentials(out username, out password, out domain))
					{
						// A false return counts as a retrieval failure only when one of the three
						// values came back null. If all three are set, validation still runs.
						if (username == null || password == null || domain == null)
						{
							_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_USERACCOUNT_CouldNotRetrieve);
							OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "Could not retrieve PellaLor user account credentials");
							result = false;
							// This early return skips validation. The catch is not involved, so
							// only CouldNotRetrieve is recorded.
							return result;
						}
					}

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Validating PellaLor user account credentials");

					if (_engine.UserDirectory.ValidateCredentials(username, password, domain))
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Success, "Validation successfull");
						result = true;
					}
					else
					{
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_USERACCOUNT_FailedValidation);
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "Validation failed");
						result = false;
					}
				}
				else if (type == Environment_TestType.Services)
				{
					result = true;

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Checking PellaLor service");
					if (ServiceHelper.IsPellaLorServiceRunning())
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Success, "PellaLor service running");
					}
					else
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "PellaLor service not running");
						result = false;
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_SERVICE_PellaLor_NotRunning);
					}

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Checking Exchange Information Store service");
					if (ServiceHelper.IsServiceRunning("MSExchangeIS"))
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Success, "Exchange Information Store running");
					}
					else
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "Exchange Information Store not running");
						result = false;
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_SERVICE_MSExchangeIS_NotRunning);
					}

					// SMTPSVC is not required on Exchange 2007, so that check is skipped there.
					if (Configuration.ExchangeVersion != ExchangeServerVersion.Exchange_2007)
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Checking Simple Mail Transport Protocol (SMTP) service");
						if (ServiceHelper.IsServiceRunning("SMTPSVC"))
						{
							OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Success, "Simple Mail Transport Protocol (SMTP) running");
						}
						else
						{
							OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "Simple Mail Transport Protocol (SMTP) not running");
							result = false;
							_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_SERVICE_SMTPSVC_NotRunning);
						}
					}

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Checking World Wide Web Publishing Service service");
					if (ServiceHelper.IsServiceRunning("W3SVC"))
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Success, "World Wide Web Publishing Service running");
					}
					else
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "World Wide Web Publishing Service not running");
						result = false;
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_SERVICE_W3SVC_NotRunning);
					}

					OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Checking IIS Admin Service service");
					if (ServiceHelper.IsServiceRunning("IISADMIN"))
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Success, "IIS Admin Service running");
					}
					else
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "IIS Admin Service not running");
						result = false;
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_SERVICE_IISADMIN_NotRunning);
					}

					// COM+ System Application is only checked when the product type contains
					// "Small business" or the OS name contains "Windows Server 2003".
					// IndexOf(string) is case-sensitive, so a different casing skips the check.
					if (OSInfo.GetOSProductType().IndexOf("Small business") != -1 || OSInfo.GetOSName().IndexOf("Windows Server 2003") != -1)
					{
						OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Information, "Checking COM+ System Application service");
						if (ServiceHelper.IsServiceRunning("COMSysApp"))
						{
							OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Success, "COM+ System Application running");
						}
						else
						{
							OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "COM+ System Application not running");
							result = false;
							_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_SERVICE_COMSysApp_NotRunning);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Only UserAccount, Services and Exchange map to an error code. An exception in
				// PortTest or Windows returns false with log entries but no code.
				switch(type)
				{
					case Environment_TestType.UserAccount:
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_USERACCOUNT_UNKNOWN);
						break;
					case Environment_TestType.Services:
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_SERVICE_UNKNOWN);
						break;
					case Environment_TestType.Exchange:
						_errorCodes.Add(UnitTest_ErrorCodes.ENVIRONMENT_Exchange_Unknown);
						break;
				}
				OnLogProgress(UnitTest_Type.EnvironmentTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				result = false;
			}
			return result;
		}
		#endregion Environment

		#region SinkRegistration
		/// <summary>
		/// Matches the ghost check and the registration check.
		/// </summary>
		public int SinkRegistrationTest_Count
		{
			get
			{
				return 2;
			}
			
		}
		/// <summary>
		/// Executes all Integration test and return an result
		/// </summary>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		public bool SinkRegistration_TestAll()
		{
			bool result = true;

			OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.TestBegin, "Integration Test");
			OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Testing PellaLor service status");

			bool serviceIsRunning = ServiceHelper.IsPellaLorServiceRunning();

			// stop PellaLor service if running
			if (serviceIsRunning)
			{
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Service is running - stopping service during test");
				ServiceHelper.StopPellaLorService();
			}
			else
			{
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Service is not running");
			}

			// The ghost check runs first so it sees the registrations as found, before the
			// Registration step adds and removes its own.
			if (!SinkRegistration_Test(SinkRegistration_TestType.GhostRegistration))
			{
				result = false;
			}

			if (!SinkRegistration_Test(SinkRegistration_TestType.Registration))
			{
				result = false;
			}

			// start PellaLor if originally running
			if (serviceIsRunning)
			{
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Starting service");
				HelperFunctions.StartSEMService();
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Service started");
			}

			if (result)
			{
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.TestEndSuccessfull, "Integration Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.TestEndFailure, "Integration Test");
			}
			return result;
		}
		/// <summary>
		/// Executes a spesific Integration test and return an result
		/// </summary>
		/// <param name="type">
		/// The constant that defines which test is to be executed
		/// </param>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		private bool SinkRegistration_Test(SinkRegistration_TestType type)
		{
			// Starts false, so a test type not handled below reports failure.
			bool result = false;
			try
			{
				if (type == SinkRegistration_TestType.GhostRegistration)
				{
					OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Information, "Checking for Ghost registrations");
					using (ExchangeServer exchange = new ExchangeServer())
					{
						StringCollection ghostRegistrations = exchange.CheckGhostRegistrations();
						if (ghostRegistrations.Count != 0)
						{
							result = false;
							OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Error, "Ghost Registrations found");
							foreach(string registration in ghostRegistrations)
							{
								OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Error, "Registration: " + registration);
							}
							_errorCodes.Add(UnitTest_ErrorCodes.SINK_GhostCheck_FAILED);
						}
						else
						{
							result = true;
							OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Success, "No Ghost registrations");
						}
					}
				}
				else if (type == SinkRegistration_TestType.Registration)
				{
					OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Testing Exchange Integration");
					using (ExchangeServer exchange = new ExchangeServer())
					{
						
						OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Information, "Integrating into Exchange");
						// Only the exception-log entries added while Integrate runs are replayed
						// into the progress log on failure. Entries from earlier tests are left
						// out.
						int offset = _exceptionLog.Count;
						if (exchange.Integrate())
						{
							OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Success, "Integration successfull");
							result = true;
						}
						else
						{
							_errorCodes.Add(UnitTest_ErrorCodes.SINK_Registration_FAILED);
							OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Error, "Integration failed");
							for (int i=offset;i<_exceptionLog.Count;i++)
							{
								OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Error, _exceptionLog[i]);
							}
						}
						// Integration is removed after success and failure alike. Only an
						// exception thrown earlier in the block skips this call.
						OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Information, "Removing integrations");
						exchange.RemoveIntegration();
					}
				}

			}
			catch (Exception e)
			{
				switch (type)
				{
					case SinkRegistration_TestType.GhostRegistration:
						_errorCodes.Add(UnitTest_ErrorCodes.SINK_GhostCheck_UNKNOWN);
						break;
					case SinkRegistration_TestType.Registration:
						_errorCodes.Add(UnitTest_ErrorCodes.SINK_Registration_UNKNOWN);
						break;
				}
				OnLogProgress(UnitTest_Type.SinkIntegrationTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				result = false;
			}

			return result;
		}
		#endregion SinkRegistration

		#region CoreEngine
		public int CoreEngineTest_Count
		{
			get
			{
				return 4;
			}
			
		}
		/// <summary>
		/// Executes all CoreEngine test and return an result
		/// </summary>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		public bool CoreEngine_TestAll()
		{
			bool result = true;

			OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.TestBegin, "Core Engine Test");

			if(!CoreEngine_TestVirus())
			{
				result = false;
			}
			if(!CoreEngine_TestCommunity())
			{
				result = false;
			}
			if(!CoreEngine_TestLanguage())
			{
				result = false;
			}
			if (result)
			{
				OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.TestEndSuccessfull, "Core Engine Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.TestEndFailure, "Core Engine Test");
			}
			return result;
		}
		#region Language
		private bool CoreEngine_TestLanguage()
		{
			bool result = true;

			if(!CoreEngine_TestLanguage(CoreEngine_TestType.LANGUAGE))
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Executes a spesific CoreEngine language test and return an result
		/// </summary>
		/// <param name="type">
		/// The constant that defines which test is to be executed
		/// </param>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		private bool CoreEngine_TestLanguage(CoreEngine_TestType type)
		{
			bool result = false;
			uint messageHandle = 0;
			bool isMessageHandled = false;

			SessionHandler sessionHandler = null;
			LanguageCore language = null;

			try
			{
				byte[] corpusBuf = null;
				if (type == CoreEngine_TestType.LANGUAGE)
				{
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Testing Language");
					ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.TestMailLanguage.eml", out corpusBuf);
				}

				if (corpusBuf != null)
				{
					sessionHandler = SessionHandler.Current;
					if (sessionHandler.CreateFromMemory(corpusBuf, out messageHandle))
					{
						isMessageHandled = true;

						language = LanguageCore.Current;

						uint result1 = 0;
						uint result2 = 0;
						// Only the return value decides the outcome. The two outputs are not
						// examined.
						result = language.GetLanguageRelevance(messageHandle, "<TEST_MESSAGE_ID>", 0, out result1, out result2);

						if (result)
						{
							OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Success, "Classify successfull.");
						}
						else
						{
							_errorCodes.Add(UnitTest_ErrorCodes.CORE_LANGUAGE_CouldNotClassify);
							OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not classify mail");
						}
					}
					else
					{
						_errorCodes.Add(UnitTest_ErrorCodes.CORE_MIME_CouldNotParseMessage);
						OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not parse message");
						result = false;
					}
				}
				else
				{
					// A missing resource returns false with no error code.
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not extract resource");
				}
			}
			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				_errorCodes.Add(UnitTest_ErrorCodes.CORE_LANGUAGE_UNKNOWN);
				result = false;
			}
			finally
			{
				// A handle is released only if CreateFromMemory succeeded. A failed release turns
				// a pass into a failure. The release happens before the session handler is
				// disposed, because it goes through that handler.
				if (isMessageHandled)
				{
					if (!sessionHandler.Release(messageHandle))
					{
						OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not release handle: " + messageHandle);
						result = false;
					}
				}
				if(language != null)
				{
					language.Dispose();
					language = null;
				}
				if(sessionHandler != null)
				{
					sessionHandler.Dispose();
					sessionHandler = null;
				}
			}
			return result;
		}
		#endregion Language
		#region Virus
		private bool CoreEngine_TestVirus()
		{
			bool result = true;

			using (AntivirusCore antivirus = AntivirusCore.Current)
			{
				if (!CoreEngine_TestVirus(CoreEngine_TestType.ENGINE_INFORMATION))
				{
					result = false;
				}
				if (!CoreEngine_TestVirus(CoreEngine_TestType.ANIMATED_IMAGE_SPAM))
				{
					result = false;
				}
				if (!CoreEngine_TestVirus(CoreEngine_TestType.VIRUS))
				{
					result = false;
				}
			}
			return result;
		}
		/// <summary>
		/// Executes a spesific CoreEngine virus test and return an result
		/// </summary>
		/// <param name="type">
		/// The constant that defines which test is to be executed
		/// </param>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		private bool CoreEngine_TestVirus(CoreEngine_TestType type)
		{
			bool result = false;
			bool virusInformation = false;

			AntivirusCore antivirus = null;

			try
			{
				antivirus = AntivirusCore.Current;
				if (antivirus == null)
				{
					_errorCodes.Add(UnitTest_ErrorCodes.CORE_VIRUS_CouldNotRetrieveEngineInformation);
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Could not initialize VIRUSfighter Core");
					result = false;
					return result;
				}

				byte[] corpusBuf = null;

				string engineVersion;
				string definitionVersion;
				DateTime definitionDate;

				if (type == CoreEngine_TestType.ENGINE_INFORMATION)
				{
					if (!antivirus.GetEngineInformation(out engineVersion, out definitionVersion, out definitionDate))
					{
						_errorCodes.Add(UnitTest_ErrorCodes.CORE_VIRUS_CouldNotRetrieveEngineInformation);
						OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not retrieve VIRUSfighter engine information");
						result = false;
					}
					else
					{
						OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Success, "VIRUSfighter engine information :: " +
						"engineVersion=" + engineVersion + " ; definitionVersion=" + definitionVersion + " ; definitionDate=" + definitionDate.ToString("yyyyMMdd HH:mm"));
						result = true;
					}
					// Engine information needs no sample, so it returns here. The finally still
					// runs.
					return result;
				}
				else if (type == CoreEngine_TestType.ANIMATED_IMAGE_SPAM)
				{
					// The animated image spam mail serves as the clean sample for the virus scan,
					// so it is expected to scan with zero infections.
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Testing Virus clean mail");
					ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.TestMailSPAMAnimatedImage.eml", out corpusBuf);
				}
				else if (type == CoreEngine_TestType.VIRUS)
				{
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Testing Virus infected mail");
					ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.TestMailVirus.obscurificated", out corpusBuf);
					if (corpusBuf != null)
					{
						// The virus sample is stored encoded in the assembly and is restored in
						// place before scanning.
						Obscurificator.DeObscurificate(ref corpusBuf, corpusBuf.Length, 0);
					}
					virusInformation = true;
				}

				uint infections;

				if (corpusBuf != null)
				{
						IntPtr scanResultHandle = IntPtr.Zero;
						try
						{
							result = antivirus.Scan(corpusBuf, Convert.ToUInt32(corpusBuf.Length), true, true, AntivirusCore.AVE_Scan_type_t.AVE_Scan_type_full, AntivirusCore.AVE_Heu_level_t.AVE_Heu_high, out scanResultHandle, out infections);
							if (result)
							{
								// A pass needs zero infections for a sample not flagged as a
								// virus, and at least one infection for the virus sample. A scan
								// that runs but disagrees with that expectation adds
								// CORE_VIRUS_CouldNotClassify.
								if ((!virusInformation && infections == 0) || (virusInformation && infections != 0))
								{
									OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Success, "Scan successfull ; Infections=" + infections);
									result = true;
								}
								else
								{
									_errorCodes.Add(UnitTest_ErrorCodes.CORE_VIRUS_CouldNotClassify);
									OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Scan failed; Infections=" + infections);
									result = false;
								}

								if (infections != 0)
								{
									// Indices run from 0 to infections - 1. A failed lookup adds
									// CORE_VIRUS_CouldNotGetNextInfected but does not change the
									// scan result.
									for (uint i = 0; i != infections; i++)
									{
										string nextScanResult;
										if (antivirus.GetScanResult(scanResultHandle,i,out nextScanResult))
										{
											OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Infection found. Mail infected with=" + nextScanResult);
										}
										else
										{
											_errorCodes.Add(UnitTest_ErrorCodes.CORE_VIRUS_CouldNotGetNextInfected);
											OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Failed to GetScanResult");
										}
									}
								}
							}
							else
							{
								_errorCodes.Add(UnitTest_ErrorCodes.CORE_VIRUS_CouldNotClassify);
								OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not scan mail");
							}
						}
						finally
						{
							// The scan result handle is released whenever the scan set one,
							// including when the scan reported failure or a later step threw.
							if (scanResultHandle != IntPtr.Zero)
							{
								antivirus.ReleaseHandle(scanResultHandle);
								scanResultHandle = IntPtr.Zero;
							}
						}
				}
				else
				{
					// A missing resource returns false with only a log line and no error code.
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not extract resource");
				}
			}
			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				_errorCodes.Add(UnitTest_ErrorCodes.CORE_VIRUS_UNKNOWN);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				result = false;
			}
			finally
			{
				if (antivirus != null)
				{
					antivirus.Dispose();
					antivirus = null;
				}
			}
			return result;
		}
		#endregion Virus
		#region Community
		private bool CoreEngine_TestCommunity()
		{
			bool result = true;

			if (!CoreEngine_TestCommunity(CoreEngine_TestType.CLEAN))
			{
				result = false;
			}
			if (!CoreEngine_TestCommunity(CoreEngine_TestType.PLAIN_SPAM))
			{
				result = false;
			}
			if (!CoreEngine_TestCommunity(CoreEngine_TestType.IMAGE_SPAM))
			{
				result = false;
			}
			if (!CoreEngine_TestCommunity(CoreEngine_TestType.ANIMATED_IMAGE_SPAM))
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Executes a spesific CoreEngine Community test and return an result
		/// </summary>
		/// <param name="type">
		/// The constant that defines which test is to be executed
		/// </param>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		private bool CoreEngine_TestCommunity(CoreEngine_TestType type)
		{
			bool result = false;
			uint messageHandle = 0;
			bool isMessageHandled = false;

			SessionHandler sessionHandler = null;
			CommunityCore community = null;

			try
			{
				byte[] corpusBuf = null;
				if (type == CoreEngine_TestType.CLEAN)
				{
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Testing Community plain clean mail");
					ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.TestMailCleanPlain.eml", out corpusBuf);
				}
				else if (type == CoreEngine_TestType.PLAIN_SPAM)
				{
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Testing Community plain spam mail");
					ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.TestMailSPAMPlain.eml", out corpusBuf);
				}
				else if (type == CoreEngine_TestType.IMAGE_SPAM)
				{
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Testing Community image spam mail");
					ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.TestMailSPAMImage.eml", out corpusBuf);
				}
				else if (type == CoreEngine_TestType.ANIMATED_IMAGE_SPAM)
				{
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Information, "Testing Community animated image spam mail");
					ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.TestMailSPAMAnimatedImage.eml", out corpusBuf);
				}
				if (corpusBuf != null)
				{
					sessionHandler = SessionHandler.Current;
					if (sessionHandler.CreateFromMemory(corpusBuf, out messageHandle))
					{
						isMessageHandled = true;
						community = CommunityCore.Current;

						uint returnScore;
						// Only the return value of Classify decides the outcome. The score is
						// logged but not judged, so a spam sample scored as clean still passes.
						result = community.Classify(messageHandle, "<TEST_MESSAGE_ID>", out returnScore);

						if (result)
						{
							OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Success, "Classify successfull. Mail got score=" + returnScore);
						}
						else
						{
							_errorCodes.Add(UnitTest_ErrorCodes.CORE_COMMUNITY_CouldNotClassify);
							OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not classify mail"); 
						}
					}
					else
					{
						_errorCodes.Add(UnitTest_ErrorCodes.CORE_MIME_CouldNotParseMessage);
						OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not parse message");
						result = false;
					}
				}
				else
				{
					OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not extract resource");
				}
			}
			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				_errorCodes.Add(UnitTest_ErrorCodes.CORE_COMMUNITY_UNKNOWN);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				result = false;
			}
			finally
			{
				if (isMessageHandled)
				{
					if (!sessionHandler.Release(messageHandle))
					{
						OnLogProgress(UnitTest_Type.CoreEngine, LogProgress_Type.Error, "Could not release handle: " + messageHandle);
						result = false;
					}
				}
				if (community != null)
				{
					community.Dispose();
					community = null;
				}
				if (sessionHandler != null)
				{
					sessionHandler.Dispose();
					sessionHandler = null;
				}
			}
			return result;
		}
		#endregion Community

		#endregion CoreEngine

		#region BackEndTest
		public int BackEndTest_Count
		{
			get
			{
				// Two steps for the TCP check (license probe and update probe), plus one UDP step
				// per address the backend name resolves to. For example, three addresses give 5.
				// If resolution throws, one step is counted for the failed resolve, giving 3.
				int result = 2;
				try
				{
					result += Dns.GetHostByName("servers.backend.example").AddressList.Length;
				}
				catch
				{
					result += 1;
				}
				return result;
			}

		}

		/// <summary>
		/// Executes all BackEnd test and return an result
		/// </summary>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		public bool BackEndTest_TestAll()
		{
			bool result = true;

			OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.TestBegin, "Backend Test");
			if (!BackEndTest_TestTCP())
			{
				result = false;
			}
			if (!BackEndTest_TestUDP())
			{
				result = false;
			}
			if (result)
			{
				OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.TestEndSuccessfull, "Backend Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.TestEndFailure, "Backend Test");
			}
			return result;
		}

		#region BackEndTest_TestUDP

		private bool BackEndTest_TestUDP()
		{
			bool result = true;

			try
			{
				bool oneTest = false;
				/// This will make a test in case of errors and
				/// clear these errors if one test completed successfull
				int oldErrorCodes = _errorCodes.Count;

				OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Information, "Resolving servers.backend.example");
				IPAddress[] ipadresses = Dns.GetHostByName("servers.backend.example").AddressList;

				foreach (IPAddress ipadress in ipadresses)
				{

					if (BackEndTest_TestUDP(ipadress.ToString()))
					{
						oneTest = true;
					}
				}
				// The UDP check passes if any one resolved address answers. If no address answers,
				// every per-address code stays in _errorCodes. If the name resolves to zero
				// addresses, the method returns false without adding any code.
				if (!oneTest)
				{
					result = false;
				}
				else
				{
					if (oldErrorCodes != _errorCodes.Count)
					{
						// When at least one address answered, the error codes added by the failed
						// addresses are removed again, so a partly reachable backend leaves no UDP
						// codes behind. For example, with three addresses of which two fail, two
						// BACKEND_UDP_FAILED entries are added and then removed, and the method
						// returns true.
						_errorCodes.RemoveRange(oldErrorCodes, _errorCodes.Count - oldErrorCodes);
					}
				}


			}
			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				_errorCodes.Add(UnitTest_ErrorCodes.BACKEND_UDP_UNKNOWN);
				result = false;
			}

			return result;
		}
		private bool BackEndTest_TestUDP(String hostname)
		{
			bool result = false;
			string filename = null;

			try
			{
				byte[] corpusBuf = null;

				OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Information, "Testing Backend " + hostname + " UDP port 2409");
				ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.BackendTestSEM.exe", out corpusBuf);

				if (corpusBuf != null)
				{
					// Each UDP probe gets its own GUID-based file name. Probes of different
					// addresses, and the TCP check's fixed-name file, therefore never overwrite
					// one another.
					filename = System.Environment.GetEnvironmentVariable("TEMP") + @"\backendtestsem" + Guid.NewGuid().ToString("D") + ".exe";

					if (File.Exists(filename))
					{
						File.Delete(filename);
					}

					using (FileStream replaceStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
					{
						replaceStream.Write(corpusBuf, 0, corpusBuf.Length);
						replaceStream.Flush();
						replaceStream.Close();
					}

					int exitCode = -1000;
					// The exit code starts at -1000 so that a value RunFile never set cannot read
					// as success (0).
					if (HelperFunctions.RunFile(filename, new string[] {"sfp", hostname, "3"}, true, out exitCode))
					{
						if (exitCode != 0)
						{
							_errorCodes.Add(UnitTest_ErrorCodes.BACKEND_UDP_FAILED);
							OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Could not connect to " + hostname);
							result = false;
						}
						else
						{
							OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Success, "Successfull connection to " + hostname);
							result = true;
						}
					}
					else
					{
						OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Could not run backendtest");
						result = false;
					}
				}
				else
				{
					OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Could not extract resource");
				}
			}
			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				_errorCodes.Add(UnitTest_ErrorCodes.BACKEND_UDP_UNKNOWN);
				result = false;
			}
			finally
			{
				// The extracted program is deleted whether the probe passed, failed or threw. A
				// failure to delete is swallowed so it cannot change the result.
				if (filename != null)
				{
					try
					{
						if (File.Exists(filename))
						{
							File.Delete(filename);
						}
					}
					catch
					{
					}
				}
			}

			return result;
		}
		#endregion BackEndTest_TestUDP
		#region BackEndTest_TestTCP
		/// <remarks>
		/// True : Web service could be contacted
		/// False : One or more tests failed
		/// </remarks>
		public bool BackEndTest_TestTCP()
		{
			bool result = false;

			string filename = null;

			try
			{
				byte[] corpusBuf = null;

				ResourceExtractor.ExtractAssemblyResource(@"PellaLor.Enterprise.SystemDiagnostics.Core.Resources.BackendTestSEM.exe", out corpusBuf);

				if (corpusBuf != null)
				{
					// The TCP check always uses the same file name in TEMP. Any leftover copy is
					// deleted first so the freshly extracted program is the one that runs.
					filename = System.Environment.GetEnvironmentVariable("TEMP") + @"\backendtestsem.exe";

					if (File.Exists(filename))
					{
						File.Delete(filename);
					}

					using (FileStream replaceStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
					{
						replaceStream.Write(corpusBuf, 0, corpusBuf.Length);
						replaceStream.Flush();
						replaceStream.Close();
					}
					OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Information, "Testing Backend connectivity sem.licensing.example TCP port 80");
					{
						int exitCode = -1000;
						// The backend test program is run with a mode argument and a target. A
						// zero exit code counts as reachable. If RunFile itself returns false,
						// only a log line is written and no error code is added.
						if (HelperFunctions.RunFile(filename, new string[] { "http", "http://sem.licensing.example/enterprise/connect/licencing.asmx/LoginTest" }, true, out exitCode))
						{
							if (exitCode != 0)
							{
								_errorCodes.Add(UnitTest_ErrorCodes.BACKEND_TCP_LICENSE_FAILED);
								OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Could not connect to backend license server");
								result = false;
							}
							else
							{
								OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Success, "Successfull connection to backend license server");
								result = true;
							}
						}
						else
						{
							OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Could not run backendtest");
							result = false;
						}
					
						OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Information, "Testing Update connectivity download.example TCP port 80");
						{
							if (HelperFunctions.RunFile(filename, new string[] { "http", "http://download.example/download/enterprise/semupgrade.exe.cfg" }, true, out exitCode))
							{
								if (exitCode != 0)
								{
									_errorCodes.Add(UnitTest_ErrorCodes.BACKEND_TCP_UPDATE_FAILED);
									OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Could not connect to update server");
									result = false;
								}
								else
								{
									OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Success, "Successfull connection to update server");
									// This assignment overwrites the outcome of the license probe.
									// The returned value therefore reflects only the update probe.
									// A failed license probe still shows through
									// BACKEND_TCP_LICENSE_FAILED in _errorCodes.
									result = true;
								}
							}
							else
							{
								OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Could not run backendtest");
								result = false;
							}
						}
					}
				}
				else
				{
					OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Could not extract resource");
				}
			}
			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.BackEndTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				_errorCodes.Add(UnitTest_ErrorCodes.BACKEND_TCP_UNKNOWN);
				result = false;
			}
			finally
			{
				if (filename != null)
				{
					try
					{
						if (File.Exists(filename))
						{
							File.Delete(filename);
						}
					}
					catch
					{
					}
				}
			}

			return result;
		}
		#endregion BackEndTest_TestTCP
		#endregion BackEndTest

		#region License
		public int LicenseTest_Count
		{
			get
			{
				return 3;
			}
			
		}
		/// <summary>
		/// Executes all License test and return an result
		/// </summary>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		public bool License_TestAll()
		{
			bool result = true;

			OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.TestBegin, "License Test");

			//First, test if the installation ID is valid
			if (!License_Test(License_TestType.InstallationID))
			{
				result = false;
			}
			// Sign-in, module update and statistics run only when the installation ID is present
			// and well formed. Among those three, each runs regardless of the others.
			if (result)
			{
				if (!License_Test(License_TestType.SignIn))
				{
					result = false;
				}

				if (!License_Test(License_TestType.UpdateModules))
				{
					result = false;
				}
				if (!License_Test(License_TestType.UpdateStatistics))
				{
					result = false;
				}
			}

			if (result)
			{
				OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.TestEndSuccessfull, "License Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.TestEndFailure, "License Test");
			}
			return result;
		}
		private bool License_Test(License_TestType type)
		{
			bool result = false;
			try
			{
				if (_engine == null)
				{
					_engine = GetEngine();
				}
				if (type == License_TestType.InstallationID)
				{
					OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Information, "Testing installation ID");
					RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Installation", false);
					if (key == null)
					{
						_errorCodes.Add(UnitTest_ErrorCodes.LICENSE_InstallationID_MISSING);
						OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Error, "Installation details could not be read");
						result = false;
					}
					else
					{
						// A missing value reads as "", which is reported as
						// LICENSE_InstallationID_MISSING, the same as a missing key.
						string installationID = Convert.ToString(key.GetValue("Identity", ""));
						if (installationID == null || installationID.Length == 0)
						{
							_errorCodes.Add(UnitTest_ErrorCodes.LICENSE_InstallationID_MISSING);
							OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Error, "Installation details could not be read");
							result = false;
						}
						else if (installationID.IndexOf("{") != -1)
						{
							_errorCodes.Add(UnitTest_ErrorCodes.LICENSE_InstallationID_MAILFORMED);
							OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Information, "InstallationID: " + installationID);
							OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Error, "InstallationID mailformed");
							result = false;
						}
						else
						{
							OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Information, "InstallationID: " + installationID);
							result = true;
						}
						// The key is closed only on the branch where it was opened.
						key.Close();
						key = null;
					}
				}
				else if (type == License_TestType.SignIn)
				{
					OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Information, "Trying to SignIn");
					result = License.Current.SignIn();

					if (result)
					{
						OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Success, "Successfully signed in");
					}
					else
					{
						_errorCodes.Add(UnitTest_ErrorCodes.LICENSE_SignIn_FAILED);
						OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Error, "Failed to sign in");
					}
				}
				else if (type == License_TestType.UpdateModules)
				{
					OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Information, "Trying to update modules");
					result = License.Current.UpdateModules();
					if (result)
					{
						OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Success, "Successfully updated modules");
					}
					else
					{
						_errorCodes.Add(UnitTest_ErrorCodes.LICENSE_UpdateModules_FAILED);
						OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Error, "Failed to update modules");
					}
				}
				else if (type == License_TestType.UpdateStatistics)
				{
					OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Information, "Trying to update statistics");
					result = License.Current.UpdateStatistics();
					if (result)
					{
						OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Success, "Successfully updated statistics");
					}
					else
					{
						_errorCodes.Add(UnitTest_ErrorCodes.LICENSE_UpdateStatistics_FAILED);
						OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Error, "Failed to update statistics");
					}
				}
			}
			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.LicenseTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				_errorCodes.Add(UnitTest_ErrorCodes.LICENSE_UNKNOWN);
				result = false;
			}
			return result;
		}
		#endregion License

		#region ActiveDirectory
		/// <summary>
		/// Matches the user, group and domain lookups.
		/// </summary>
		public int ActiveDirectoryTest_Count
		{
			get
			{
				return 3;
			}
			
		}
		/// <summary>
		/// Executes all ActiveDirectory test and return an result
		/// </summary>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		public bool ActiveDirectory_TestAll()
		{
			bool result = true;

			OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.TestBegin, "ActiveDirectory Test");

			if (!ActiveDirectory_Test(ActiveDirectory_TestType.UserDirectory))
			{
				result = false;
			}
			if (!ActiveDirectory_Test(ActiveDirectory_TestType.GroupDirectory))
			{
				result = false;
			}
			if (!ActiveDirectory_Test(ActiveDirectory_TestType.DomainDirectory))
			{
				result = false;
			}

			if (result)
			{
				OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.TestEndSuccessfull, "ActiveDirectory Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.TestEndFailure, "ActiveDirectory Test");
			}
			return result;
		}
		private bool ActiveDirectory_Test(ActiveDirectory_TestType type)
		{
			bool result = false;


			string databaseFile = "semtest.dat";
			string oldDatabaseFile = null;
			DataManagerTest dataManager = null;
			try
			{
				if (_engine == null)
				{
					_engine = GetEngine();
				}

				dataManager = (DataManagerTest)IDataManager.Current;

				// Set test file
				oldDatabaseFile = ((SQLiteDataProviderTest) dataManager.CurrentTestProvider).DatabaseName;
				((SQLiteDataProviderTest)dataManager.CurrentTestProvider).DatabaseName = databaseFile;

				if (type == ActiveDirectory_TestType.UserDirectory)
				{
					OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.Information, "Testing UserDirectory");
					_engine.UserDirectory.ClearCache();
					IUser[] mailboxes = _engine.UserDirectory.AllUsers;
					// Success means only that the lookup returned without throwing. An empty
					// directory still passes.
					result = true;
					OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.Information, "Testing UserDirectory successfull : Mailboxes retrieved=" + mailboxes.Length);
					foreach (IUser mailbox in mailboxes)
					{
						LogActivity("User: " + mailbox.ToString());
					}
				}
				else if (type == ActiveDirectory_TestType.GroupDirectory)
				{
					OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.Information, "Testing GroupDirectory");
					_engine.GroupDirectory.ClearCache();
					IGroup[] groups = ((IEngine)_engine).GroupDirectory.AllGroups;
					result = true;
					OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.Information, "Testing GroupDirectory successfull : Groups retrieved=" + groups.Length);
					foreach (IGroup group in groups)
					{
						LogActivity("Group: " + group.ToString());
					}
				}
				else if (type == ActiveDirectory_TestType.DomainDirectory)
				{
					OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.Information, "Testing DomainDirectory");
					_engine.GroupDirectory.ClearCache();
					String[] domains = ((IEngine) _engine).DomainDirectory.Domains;
					result = true;
					OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.Information, "Testing DomainDirectory successfull : Domains retrieved=" + domains.Length);
					foreach (String domain in domains)
					{
						LogActivity("Domain: " + domain);
					}
				}

			}
			catch (Exception e)
			{
				switch (type)
				{
					case ActiveDirectory_TestType.UserDirectory:
						_errorCodes.Add(UnitTest_ErrorCodes.ACTIVEDIRECTORY_UserDirectory_FAILED);
						break;
					case ActiveDirectory_TestType.GroupDirectory:
						_errorCodes.Add(UnitTest_ErrorCodes.ACTIVEDIRECTORY_GroupDirectory_FAILED);
						break;
					case ActiveDirectory_TestType.DomainDirectory:
						_errorCodes.Add(UnitTest_ErrorCodes.ACTIVEDIRECTORY_GroupDirectory_FAILED);
						break;
					default:
						_errorCodes.Add(UnitTest_ErrorCodes.ACTIVEDIRECTORY_UNKNOWN);
						break;
				}
				OnLogProgress(UnitTest_Type.ActiveDirectoryTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				result = false;
			}
			finally
			{
				// The previous name is restored only if it was read. If the cast or the read
				// threw, the provider is left as it was.
				if (oldDatabaseFile != null && dataManager != null)
				{
					((SQLiteDataProviderTest)dataManager.CurrentTestProvider).DatabaseName = oldDatabaseFile;
				}
				// A failure to delete the scratch file is ignored so it cannot change the result.
				try
				{
					if (File.Exists(Path.Combine(Configuration.AssemblyPath, databaseFile)))
					{
						File.Delete(Path.Combine(Configuration.AssemblyPath, databaseFile));
					}
				}
				catch
				{

				}
			}
			return result;
		}
		#endregion ActiveDirectory

		#region IIS
		public int IISTest_Count
		{
			get
			{
				return 1;
			}
			
		}
		/// <summary>
		/// Executes all IIS test and return an result
		/// </summary>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		public bool IISTest_TestAll()
		{
			bool result = true;
			OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.TestBegin, "IIS Test");
		
			if (!IISTest_Test(IIS_TestType.AdministrationModule))
			{
				result = false;
			}

			if (result)
			{
				OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.TestEndSuccessfull, "IIS Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.TestEndFailure, "IIS Test");
			}
			return result;
		}
		private bool IISTest_Test(IIS_TestType type)
		{
			string username;
			string password;
			string domain;
			if (_engine == null)
			{
				_engine = GetEngine();
			}
			OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.Information, "Retrieving PellaLor user account credentials");
			// Missing credentials are only logged. The request is still made, without a query
			// string.
			if (!HelperFunctions.GetPellaLorUserAccountCredentials(out username, out password, out domain))
			{
				if (username == null || password == null || domain == null)
				{
					OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.Error, "Could not retrieve PellaLor user account credentials");
				}
			}

			return IIS_Test(type, username, password, domain);
		}

		/// <summary>
		/// Up to three attempts, stopping at the first success. Each failed attempt adds its own
		/// error code, so three failures leave three codes.
		/// </summary>
		private bool IIS_Test(IIS_TestType type, string username, string password, string domain)
		{
			bool result = true;
			int attempts = 3;
			do
			{
				try
				{
					int port = IISHelper.GetAdministrationPort();
					string host = IISHelper.GetAdministrationLocation();
					
					string page = "Mailboxes.aspx";

					string url = String.Format(@"http://{0}:{1}/{2}",host,port, page);

					OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.Information, "Testing Administration Module at " + url);
					// The query is appended, and the URL encrypted, only when all three
					// credentials are present.
					if (username != null && password != null && domain != null)
					{
						url = url + "?username=" + HttpUtility.UrlEncode(username) + "&password=" + HttpUtility.UrlEncode(password) + "&domain=" + HttpUtility.UrlEncode(domain);
						url = Cryptography.EncryptUrl(url);
					}

					LogActivity("Testing url: " + url);

					StatefullHttpWebRequest request = new StatefullHttpWebRequest(url, username, password, domain);

					HttpWebResponse response = request.GetResponse();

					Stream receiveStream = response.GetResponseStream();
					// The buffer uses ContentLength when it is positive. Otherwise (for example -1
					// when the length is unknown) it uses 4096. The body is read to the end but
					// not inspected, so any response returned without an exception counts as
					// success.
					Byte[] read = new byte[response.ContentLength > 0 ? response.ContentLength : 4096];

					int bytes = 0;
					StringBuilder buffer = new StringBuilder(read.Length);

					
					do
					{
						bytes = receiveStream.Read(read, 0, read.Length);
						buffer.Append(Encoding.ASCII.GetString(read, 0, bytes));
					}
					while (bytes != 0);

					receiveStream.Close();
					response.Close();

					OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.Success, "Test successfull");
					result = true;

				}
				catch (WebException we)
				{

					// The error code is chosen from WebExceptionStatus, not from the HTTP status
					// code. Any protocol error is recorded as IIS_500 and any connect failure as
					// IIS_404.
					switch (we.Status)
					{
						case WebExceptionStatus.ProtocolError:
							{
								_errorCodes.Add(UnitTest_ErrorCodes.IIS_500);
								break;
							}
						case WebExceptionStatus.ConnectFailure:
							{
								_errorCodes.Add(UnitTest_ErrorCodes.IIS_404);
								break;
							}
						default:
							{
								_errorCodes.Add(UnitTest_ErrorCodes.IIS_UNKNOWN);
								break;
							}
					}
					OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.Error, "Exception thrown: " + we.Message + System.Environment.NewLine + we.StackTrace);
					LogException("Exception thrown: " + we.Message + System.Environment.NewLine + we.StackTrace);
					result = false;
				}
				catch (Exception e)
				{
					_errorCodes.Add(UnitTest_ErrorCodes.IIS_UNKNOWN);
					OnLogProgress(UnitTest_Type.IISTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
					LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
					result = false;
				}
				attempts--;
			}
			while (attempts != 0 && !result);

			return result;
		}
		#endregion IIS

		#region OWA

		public int OWA_Count
		{
			get
			{
				return 1;
			}
			
		}

		public bool OWA_TestAll()
		{
			bool result = true;

			OnLogProgress(UnitTest_Type.OWATest, LogProgress_Type.TestBegin, "OWA Test");

			if (!OWA_Test(OWA_TestType.Integration))
			{
				result = false;
			}

			if (result)
			{
				OnLogProgress(UnitTest_Type.OWATest, LogProgress_Type.TestEndSuccessfull, "OWA Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.OWATest, LogProgress_Type.TestEndFailure, "OWA Test");
			}

			return result;

		}

		private bool OWA_Test(OWA_TestType type)
		{
			bool result = true;
			try
			{
				if (type == OWA_TestType.Integration)
				{
					// When the plugin is not installed, the test passes without checking
					// integration.
					if (Configuration.OWAPluginInstalled)
					{
						if (OWAVerificator.IsIntegrated(Environment.ExchangeVersion, Environment.ExchangePath))
						{
							OnLogProgress(UnitTest_Type.OWATest, LogProgress_Type.Success, "OWA Plugin is correctly integrated");
							result = true;
						}
						else
						{
							_errorCodes.Add(UnitTest_ErrorCodes.OWA_INTEGRATION_FAILED);
							OnLogProgress(UnitTest_Type.OWATest, LogProgress_Type.Error, "OWA Plugin may not have been integrated properly");
							result = false;
						}
					}
					else
					{
						OnLogProgress(UnitTest_Type.OWATest, LogProgress_Type.Information, "OWA Plugin not installed");
						result = true;
					}
				}
			}

			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.OWATest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				// An exception here adds no error code; the result is only false.
				result = false;
			}
			return result;
		}

		#endregion OWA

		#region Update

		/// <summary>
		/// Matches the Core, SEM and OWA checks. The OWA check still counts when it is skipped.
		/// </summary>
		public int Update_Count
		{
			get
			{
				return 3;
			}
		}
		/// <summary>
		/// Executes all update test and return an result
		/// </summary>
		/// <remarks>
		/// True : All tests passed successfull
		/// False : One or more tests failed
		/// </remarks>
		public bool Update_TestAll()
		{
			bool result = true;

			OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.TestBegin, "Update Test");

			if (!Update_Test(Update_TestType.Core))
			{
				result = false;
			}

			if (!Update_Test(Update_TestType.SEM))
			{
				result = false;
			}

			if (!Update_Test(Update_TestType.OWA))
			{
				result = false;
			}

			if (result)
			{
				OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.TestEndSuccessfull, "Update Test");
			}
			else
			{
				OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.TestEndFailure, "Update Test");
			}
			return result;
		}
		private bool Update_Test(Update_TestType type)
		{
			bool result = false;
			try
			{
				if (_engine == null)
				{
					_engine = GetEngine();
				}
				if (type == Update_TestType.Core)
				{
					OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Information, "Checking for Core update");
					// An available update counts as a failure and records the matching
					// UPDATE_*_AVAILABLE code.
					if (_engine.UpdateEngine.IsUpdateAvailable(UpdateProductTypeEnum.Core, UpdateTypeEnum.Release))
					{
						_errorCodes.Add(UnitTest_ErrorCodes.UPDATE_CORE_AVAILABLE);
						OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Error, "Core update available");
						result = false;
					}
					else
					{
						OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Success, "No Core update available");
						result = true;
					}
				}
				else if (type == Update_TestType.SEM)
				{
					OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Information, "Checking for SEM update");
					if (_engine.UpdateEngine.IsUpdateAvailable(UpdateProductTypeEnum.SEM, UpdateTypeEnum.Release))
					{
						_errorCodes.Add(UnitTest_ErrorCodes.UPDATE_SEM_AVAILABLE);
						OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Error, "SEM update available");
						result = false;
					}
					else
					{
						OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Success, "No SEM update available");
						result = true;
					}
				}
				else if (type == Update_TestType.OWA )
				{
					// When the OWA plugin is not installed, the OWA update check is skipped and
					// passes.
					if (Configuration.OWAPluginInstalled)
					{
						OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Information, "Checking for OWA update");
						if (_engine.UpdateEngine.IsUpdateAvailable(UpdateProductTypeEnum.OWA, UpdateTypeEnum.Release))
						{
							_errorCodes.Add(UnitTest_ErrorCodes.UPDATE_OWA_AVAILABLE);
							OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Error, "OWA update available");
							result = false;
						}
						else
						{
							OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Success, "No OWA update available");
							result = true;
						}
					}
					else
					{
						result = true;
					}
				}
			}
			catch (Exception e)
			{
				OnLogProgress(UnitTest_Type.UpdateTest, LogProgress_Type.Error, "Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				LogException("Exception thrown: " + e.Message + System.Environment.NewLine + e.StackTrace);
				_errorCodes.Add(UnitTest_ErrorCodes.UPDATE_UNKNOWN);
				result = false;
			}

			return result;
		}
		#endregion Update

		/// <summary>
		/// Disposes the cached engine. The singleton itself stays in _instance.
		/// </summary>
		public void Dispose()
		{
			if (_engine != null)
			{
				((Engine)_engine).Dispose();
			}
		}
		#endregion Methods
	}
}
