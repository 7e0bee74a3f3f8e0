using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Net.Distributed;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.Plugin.v1.Server;
using PellaLor.Enterprise.Processing;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Tests.Engine
{
	/// <summary>
	/// The engine's bases (044) joined as an edition joins them (017 MailGatewayEngine,
	/// MailGatewayMailProcessor, MailGatewayBootstrapper), with the least code that lets a mail be
	/// processed: a data manager over the SQLite data provider in a temporary folder, a licence
	/// management whose licence data the test stores, the performance monitor, the scanning engine
	/// login, the plug-in host (044 EnterprisePluginHost) whose service manager starts the plug-in
	/// services of bin and bin/Plugins with the engine (stopped when the licence login fails for
	/// good) and hands the mails of plug-ins to the engine, the policies set through the policy
	/// manager, and a mail processor that runs a mail of one recipient through the recipient's policy.
	/// </summary>
	/// <remarks>
	/// Use it in a test of the "Process state" collection:
	/// <code>
	/// using (EngineHarness harness = new EngineHarness())
	/// {
	///     harness.StoreLicense(EngineHarness.ValidLicense());     // licence data the test sets
	///     harness.Login();                                        // the licence login of the engine
	///     PolicySettings policy = harness.NewDefaultPolicy();     // the default policy of the user
	///     policy.GetMailFilterSettings(MailDirectionEnum.Outbound).Add(
	///         new PolicyMailFilterSettings(filterGuid, MailFilterLicenseTypeRequiredEnum.AntiSpam, filterSettings));
	///     policy.GetBlockActionsSettings(MailDirectionEnum.Outbound).Add(
	///         new PolicyActionSettings(actionGuid, PolicyActionTypeEnum.Block, actionSettings));
	///     harness.SetPolicy(policy);
	///     EngineHarness.Result result = harness.Process(EngineHarness.CreateMail(...), new EngineHarness.HarnessUser("user@example.test"),
	///         "user@example.test", "to@example.test", MailDirectionEnum.Outbound);
	///     // plug-in services: harness.StartServices(), harness.PluginServiceManager.GetPluginService(guid);
	///     // mails that a service hands to the host (for the users in harness.Users) end in harness.HandedResults
	/// }
	/// </code>
	/// </remarks>
	internal sealed class EngineHarness : IDisposable
	{
		#region Edition classes

		/// <summary>The product code of the harness's licence.</summary>
		public const string PRODUCT_CODE = "HARNESS";

		/// <summary>The key type of the harness's licence (editions number theirs 2, 4, 8 …).</summary>
		public static readonly LicenseKeyTypeEnum LicenseKeyType = (LicenseKeyTypeEnum)(byte)2;

		/// <summary>
		/// The data manager of the edition (an EnterpriseDataManager, as 017's MailGatewayDataManager),
		/// over the SQLite data provider of the framework: it keeps the configuration values, the
		/// cluster update keys and the core logins; the edition's users, statistics and log are not
		/// kept in its database.
		/// </summary>
		private sealed class HarnessDataManager : EnterpriseDataManager
		{
			private sealed class Provider : PellaLor.Enterprise.Data.SQLite.DataProvider, IEnterpriseDataProvider
			{
				public Provider(string fileName)
					: base("harness")
				{
					DatabaseFileName = fileName;
				}

				public override string DatabaseFileName { get; set; }

				public override bool IsSupportedBySolution
				{
					get { return true; }
				}

				public override string DatabaseLogicalName
				{
					get { return "Harness"; }
				}

				private static NotSupportedException NotKept()
				{
					return new NotSupportedException("The harness's database keeps no users, statistics or log.");
				}

				public List<Guid> GetAllUserUniqueIDs() { throw NotKept(); }
				public UserStateEnum GetUserStateByUniqueID(Guid uniqueID) { throw NotKept(); }
				public bool GetDatabaseUserByUniqueID<TDatabaseUserType>(Guid uniqueID, out TDatabaseUserType user) where TDatabaseUserType : PellaLor.Enterprise.UserDirectory.DatabaseDirectory.IEnterpriseDatabaseUser { throw NotKept(); }
				public void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user) where TUserType : IEnterpriseUser { throw NotKept(); }
				public void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user, bool reloadUserCache) where TUserType : IEnterpriseUser { throw NotKept(); }
				public void SetUserInformation<TUserType>(ClusterAwareDataList<TUserType> clusterAwareUserList, bool reloadUserCache) where TUserType : IEnterpriseUser { throw NotKept(); }
				public void UpdateDatabaseUserList<TUserType>(ClusterAwareDataList<TUserType> userList, bool reloadUserCache) where TUserType : IEnterpriseUser { throw NotKept(); }
				public void DeleteUser(ClusterAwareData<Guid> uniqueID) { throw NotKept(); }
				public void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache) { throw NotKept(); }
				public void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache) { throw NotKept(); }
				public void ReloadUserCache() { throw NotKept(); }
				public void AddLogMessage(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level, string message, Guid userID) { throw NotKept(); }
				public void ClearLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level) { throw NotKept(); }
				public void GetToolbarUserStatistics<TUserType>(TUserType user, PellaLor.Enterprise.Data.ToolbarUserStatisticsContainer statisticsContainer, MailDirectionEnum mailDirection) where TUserType : IEnterpriseUser { throw NotKept(); }
				public void IncrementStatistics(PellaLor.Enterprise.Data.IStatisticsContainer statContainer) { throw NotKept(); }
				public void IncrementStatistics(PellaLor.Enterprise.Data.IStatisticsContainer[] statContainer) { throw NotKept(); }
				public PellaLor.Enterprise.Data.Statistics.PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection) { throw NotKept(); }
				public PellaLor.Enterprise.Data.Statistics.TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries) { throw NotKept(); }
				public bool PerformRunOnceAction(int runOnceNumber, object data) { return false; }
			}

			public HarnessDataManager()
			{
				CurrentProvider = new Provider("harness.dat");
				CurrentProvider.ValidateDatabase();
			}
		}

		/// <summary>
		/// The licence management of the edition: its licence data is stored under ("License",
		/// name) of the data manager, as the editions store it; a licence whose keys of the
		/// harness's type are not valid is disabled.
		/// </summary>
		private sealed class HarnessLicenseManagement : EnterpriseLicenseManagement
		{
			private uint _errorCount;
			private byte _successCount;

			protected override void SaveLicenseDataList(string name)
			{
				DataManager.Current.SetConfigurationValue(LICENSE_CONFIGURATION_KEY, name, new ClusterAwareData<LicenseDataList>(_licenseDataList, this));
			}

			protected override void DisableAllUsers() { }
			protected override LicenseDataList CreateEmptyLicenseData() { return new LicenseDataList(); }
			protected override string[] GetLoginProductCodes() { return new string[] { PRODUCT_CODE }; }

			protected override void ValidateProductKeys(LicenseDataList licenseDataList)
			{
				foreach (LicenseData licenseData in licenseDataList)
				{
					LicenseDataList single = new LicenseDataList();
					single.Add(licenseData);
					LicenseKeyCheckStateEnum state;
					uint mailboxes;
					single.HasValidLicense(LicenseKeyType, out state, out mailboxes);
					licenseData.IsDisabled = (state & LicenseKeyCheckStateEnum.ValidKey) != LicenseKeyCheckStateEnum.ValidKey;
				}
			}

			protected override uint GetLoginSystemErrorCount() { return _errorCount; }
			protected override void SetLoginSystemErrorCount(uint errorCount) { _errorCount = errorCount; }
			protected override void DeleteLoginSystemErrorCount() { _errorCount = 0; }
			protected override void SetLoginSystemSuccessCount(byte successCount) { _successCount = successCount; }
			protected override byte GetLoginSystemSuccessCount() { return _successCount; }

			protected override bool ParseGetProfileResult(string productCode, System.Xml.XmlDocument xmlDoc, out List<LicenseData.ProductKeyData> productKeyList)
			{
				productKeyList = null;
				return false;
			}

			protected override void OnProductKeyAdded() { }
			protected override LicenseKeyTypeEnum ConvertProductCodeToLicenseKeyType(string productCode) { return LicenseKeyType; }
			protected override string ConvertLicenseKeyTypeToProductCode(LicenseKeyTypeEnum type) { return PRODUCT_CODE; }
			public override void AddNewUsergroup(Guid usergroupID) { }
			public override void LoginNewUsergroup(Guid usergroupID, Guid mailboxID) { }
			public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID) { }
			public override void RemoveUsergroup(Guid usergroupID) { }
			public override bool UsergroupInList(Guid usergroupID) { return true; }
		}

		/// <summary>The scanning engine logins of the edition (the engine's and its users').</summary>
		private sealed class HarnessCoreLoginTypeEnum : CoreLoginTypeEnum
		{
			public static readonly CoreLoginTypeEnum Engine = new HarnessCoreLoginTypeEnum(4, "Harness Server");
			public static readonly CoreLoginTypeEnum User = new HarnessCoreLoginTypeEnum(5, "Harness User");

			private HarnessCoreLoginTypeEnum(byte value, string description)
				: base(value, description)
			{
			}
		}

		private sealed class HarnessLicenseManagementProvider : EnterpriseLicenseManagementProvider
		{
			protected override EnterpriseLicenseManagement CreateInstance()
			{
				return new HarnessLicenseManagement();
			}
		}

		private sealed class HarnessPerformanceMonitor : EnterprisePerformanceMonitor
		{
			protected override PerformanceCounterContainer CreatePerformanceCounterContainer(List<IPair<Guid, string>> filterInfo)
			{
				return new PerformanceCounterContainer(filterInfo);
			}
		}

		/// <summary>The user directory the processor is typed by; the processing does not call it.</summary>
		public interface IHarnessUserDirectory : IEnterpriseUserDirectory<HarnessUser>
		{
		}

		/// <summary>The default usergroup of the edition, whose system address sends the product's own mails.</summary>
		private sealed class HarnessUsergroup : IPluginUsergroup
		{
			public const string SYSTEM_FROM_ADDRESS = "postmaster@harness.example.test";

			public Guid UsergroupID { get { return PluginUsergroupConstants.DEFAULT_USERGROUPID; } }
			public string Name { get { return "Default"; } }
			public int DefaultLanguageID { get { return 2057; } }
			public string AdministrationModuleAddress { get { return "http://127.0.0.1"; } }
			public int AdministrationModulePort { get { return 8080; } }
			public string SystemFromAddress { get { return SYSTEM_FROM_ADDRESS; } }
			public TimeZoneTypeEnum TimeZoneType { get { return default(TimeZoneTypeEnum); } }
		}

		/// <summary>The address the harness's usergroup sends the product's own mails from.</summary>
		public const string SYSTEM_FROM_ADDRESS = HarnessUsergroup.SYSTEM_FROM_ADDRESS;

		/// <summary>A user of the edition's user directory.</summary>
		public sealed class HarnessUser : IEnterpriseUser
		{
			public HarnessUser(string smtpAddress)
			{
				UniqueID = Guid.NewGuid();
				Username = smtpAddress;
				Name = smtpAddress;
				PrimarySMTPAddress = smtpAddress;
				UsergroupID = PluginUsergroupConstants.DEFAULT_USERGROUPID;
				UserState = UserStateEnum.FilterEnabled | UserStateEnum.AntivirusEnabled;
				SecurityType = SecurityTypeEnum.User;
				LanguageID = 2057;
			}

			public Guid UniqueID { get; private set; }
			public string Name { get; private set; }
			public string Username { get; private set; }
			public string PrimarySMTPAddress { get; private set; }
			public string[] SecondarySMTPAddresses { get { return new string[0]; } }
			public UserTypeEnum UserType { get { return UserTypeEnum.User; } }
			public UserStateEnum UserState { get; set; }
			public SecurityTypeEnum SecurityType { get; set; }
			public Guid PolicyGUID { get; set; }
			public Guid UserConfigurationPolicyGUID { get; set; }
			public int LanguageID { get; set; }
			public Guid UsergroupID { get; set; }
			public SolutionUserUpdateTypeEnum UpdateType { get { return SolutionUserUpdateTypeEnum.None; } }
			public void SetUpdateFlag() { }
			public void SetDeleteFlag() { }
			public void SaveToStore() { }
			public void SaveToStore(bool reloadUserCache) { }
			public void DeleteFromStore() { }
			public bool Equals(IPluginUser other) { return other != null && other.UniqueID == UniqueID; }
			public IPluginUser Clone() { return (IPluginUser)MemberwiseClone(); }
		}

		/// <summary>The transaction of one mail for one recipient.</summary>
		private sealed class HarnessMailTransaction : EnterpriseMailTransaction
		{
			public HarnessMailTransaction(ICoreMail mail, byte[] mailSignature, string mailFrom, string mailTo, IPAddress senderIPAddress, MailDirectionEnum mailDirection, long transactionID)
				: base(mail, false, mailSignature, mailFrom, mailTo, senderIPAddress, mailDirection, transactionID, new MailFilterSenderData(senderIPAddress, "harness.example.test", mailFrom))
			{
			}
		}

		/// <summary>
		/// The mail processor of the edition: as 017's, a mail for a user is only filtered while
		/// processing is allowed (the licence login allows it), and is run through the user's
		/// policy, whose verdict's actions change the mail afterwards.
		/// </summary>
		private sealed class HarnessMailProcessor : EnterpriseMailProcessor<IHarnessUserDirectory, HarnessUser, ICoreMail>
		{
			private long _transactionID;

			public HarnessMailProcessor()
				: base(Guid.NewGuid())
			{
			}

			protected override IHarnessUserDirectory UserDirectory
			{
				get { return null; }
			}

			protected override MailFilterUserSettingsMap GetMailFilterUserSettingsMap(ISolutionUser user)
			{
				return new MailFilterUserSettingsMap();
			}

			protected override ICoreMail HoneypotGetCoreMail(ICoreMail mailData)
			{
				return mailData;
			}

			public Result Process(ICoreMail mail, HarnessUser user, string mailFrom, string mailTo, MailDirectionEnum mailDirection, IPAddress senderIPAddress)
			{
				Result result = new Result { MailFrom = mailFrom, MailTo = mailTo };
				if (!ProcessingAllowed)
				{
					return result;
				}

				InitializeMail(mail);
				mail.SenderIPAddress = senderIPAddress; // as 017's InboundTransactionData gives the mail its client's address
				PolicyActionPostProcessingEmailManipulationManager postProcessing = new PolicyActionPostProcessingEmailManipulationManager();
				using (HarnessMailTransaction transaction = new HarnessMailTransaction(mail, CreateMailIdentifier(mail), mailFrom, mailTo, senderIPAddress, mailDirection, ++_transactionID))
				{
					MailFilterResponseEnum response;
					PolicyActionApplyActionResult actionResult;
					bool forward;
					ProcessMail(transaction, user, GetMailFilterUserSettingsMap(user), postProcessing, null, out response, out actionResult, out forward);
					bool deleteMail;
					postProcessing.Apply(out deleteMail);

					result.Processed = true;
					result.Response = response;
					result.ActionResult = actionResult.Result;
					result.Forward = forward && !deleteMail;
					result.Reason = transaction.FilterResult == null ? null : transaction.FilterResult.Reason;
					result.ReasonFilterGuid = transaction.FilterResult == null ? Guid.Empty : transaction.FilterResult.ReasonFilterGUID;
					result.Mail = transaction.Mail;
					transaction.Mail.AddReference();
				}

				return result;
			}
		}

		/// <summary>The distributed manager of a single server (no cluster): this engine is the server.</summary>
		private sealed class HarnessDistributedManager : IEnterpriseDistributedManager
		{
			private readonly Guid _distributedClientID = Guid.NewGuid();

			public void Initialize() { }
			public Guid DistributedClientID { get { return _distributedClientID; } }
			public TriState IsServer { get { return TriState.True; } }
			public void Start() { }
			public void Stop() { }
			public SingletonDisposeStrategyEnum DisposeStrategy { get { return SingletonDisposeStrategyEnum.Normal; } }
			public void Dispose() { }
		}

		/// <summary>
		/// The plug-in host of the edition (as 017's MailGatewayPluginHost): its licence check is the
		/// engine's, and a mail that a plug-in (the POP3 connector …) hands to it is processed by the
		/// engine for each recipient.
		/// </summary>
		private sealed class HarnessPluginHost : EnterprisePluginHost<IHarnessUserDirectory, HarnessUser>
		{
			private readonly EngineHarness _harness;

			public HarnessPluginHost(EngineHarness harness)
			{
				_harness = harness;
			}

			public override bool HasValidLicense
			{
				get { return _harness.HasValidLicense; }
			}

			/// <summary>The users of the edition's user directory: the harness's users.</summary>
			public override PluginUserList GetUserList(Guid usergroupID)
			{
				lock (_harness.Users)
				{
					return _harness.Users.GetUsergroupUsers(usergroupID);
				}
			}

			/// <summary>The usergroups of the edition's usergroup directory: the harness's one usergroup.</summary>
			public override IPluginUsergroupList UsergroupList
			{
				get
				{
					PluginUsergroupList usergroups = new PluginUsergroupList();
					usergroups.AddInternal(new HarnessUsergroup());
					return usergroups;
				}
			}

			protected override bool ProcessMailInternal(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail, object sender)
			{
				foreach (string toEmailAddress in toEmailAddresses)
				{
					HarnessUser user;
					lock (_harness.Users)
					{
						user = _harness.Users.Find(u => u.PrimarySMTPAddress == toEmailAddress) as HarnessUser ?? new HarnessUser(toEmailAddress);
					}
					using (CoreMail coreMail = new CoreMailInstantiator().Create(mail.GetMailBytes()))
					{
						Result result = _harness.Process(coreMail, user, fromEmailAddress, toEmailAddress, MailDirectionEnum.Inbound);
						lock (_harness.HandedResults)
						{
							_harness.HandedResults.Add(result);
						}
					}
				}
				return true;
			}
		}

		/// <summary>
		/// The bootstrapper of the edition (as 017's MailGatewayBootstrapper): the enterprise part of 044
		/// registers the cluster object manager, the mail instantiators, the master settings manager and
		/// the Windows Update list; the edition adds its own singletons. The harness's edition has no
		/// user directory provider, administration, host type resolver or video guides.
		/// </summary>
		private sealed class HarnessBootstrapper : EnterpriseBootstrapper<IHarnessUserDirectory, HarnessUser>
		{
			protected override void RegisterDistributedServerManagerSingleton()
			{
				ObjectContainer.RegisterSingleton<IEnterpriseDistributedManager>(new HarnessDistributedManager());
			}

			protected override void RegisterEnterpriseLicenseManagementFactorySingleton()
			{
				ObjectContainer.RegisterSingleton<EnterpriseLicenseManagementProvider>(new HarnessLicenseManagementProvider());
			}

			protected override void RegisterEnterprisePerformanceMonitorSingleton()
			{
				ObjectContainer.RegisterSingleton<EnterprisePerformanceMonitor>(typeof(HarnessPerformanceMonitor));
			}

			protected override void RegisterEnterpriseKeepAliveSingleton()
			{
				ObjectContainer.RegisterSingleton<EnterpriseKeepAlive>(CreateEnterpriseKeepAliveSingletonInstance());
			}

			protected override void RegisterEnterpriseCoreLoginIDProviderSingleton()
			{
				LicenseManagement.EnsureCoreLoginDelegate ensureCoreLoginDelegate = ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>().Current.EnsureCoreLoginID;
				ObjectContainer.RegisterSingleton<CommunityLoginIDProvider>(new CommunityLoginIDProvider(ensureCoreLoginDelegate, HarnessCoreLoginTypeEnum.Engine, HarnessCoreLoginTypeEnum.User));
			}

			protected override void RegisterEnterpriseUserDirectoryProviderSingleton() { }
			protected override void RegisterEnterpriseAdministrationSingleton() { }
			protected override void RegisterProductHostTypeResolverSingleton() { }
			protected override void RegisterEnterpriseVideoGuideInfoManagerSingleton() { }
			protected override void RunProductSpecificBootstrapper() { }
		}

		/// <summary>
		/// The engine of the edition (as 017's MailGatewayEngine): its service start starts the plug-in
		/// services through the host, its stop stops them. Its Initialize is not run: it binds the engine
		/// to the process for good (licence, restart and cache events it never leaves, the disposal of
		/// the process's singletons with the engine), so the harness subscribes to the licence events
		/// itself and stops the engine when it is disposed.
		/// </summary>
		private sealed class HarnessEngine : EnterpriseEngine<IHarnessUserDirectory, HarnessUser, HarnessPluginHost, HarnessMailProcessor, ICoreMail>
		{
			private readonly HarnessPluginHost _pluginHost;
			private readonly HarnessMailProcessor _mailProcessor;

			public HarnessEngine(HarnessPluginHost pluginHost, HarnessMailProcessor mailProcessor)
			{
				_pluginHost = pluginHost;
				_mailProcessor = mailProcessor;
			}

			internal override HarnessPluginHost PluginHost
			{
				get { return _pluginHost; }
			}

			internal override HarnessMailProcessor MailProcessor
			{
				get { return _mailProcessor; }
			}

			protected override void StartServiceCallback()
			{
				if (!IsRunning)
				{
					IsRunning = true;
					PluginHost.PluginServiceManager.Start();
				}
			}

			protected override void StopServiceCallback()
			{
				if (IsRunning)
				{
					PluginHost.PluginServiceManager.Stop();
					IsRunning = false;
				}
			}

			protected override EnterpriseEngineSettings CreateDefaultSettings() { return new EnterpriseEngineSettings(); }
			protected override void InitializeCallback() { }
			// the licence events reach the harness's own handlers (see the class comment)
			protected override void OnLoginSuccessfullCallback() { }
			protected override void OnLoginPermanentFailureCallback() { }
			protected override void OnLoginLicenseValidationErrorCallback() { }
			protected override void DisposeCallback(bool disposing) { }
		}

		#endregion

		/// <summary>What the processing of a mail gave.</summary>
		public sealed class Result
		{
			/// <summary>Whether the mail was run through the policy (false: processing not allowed).</summary>
			public bool Processed;
			/// <summary>The envelope of the mail: its sender and its one recipient.</summary>
			public string MailFrom;
			public string MailTo;
			public MailFilterResponseEnum Response;
			public PolicyActionApplyActionResultEnum ActionResult;
			public bool Forward;
			public string Reason;
			public Guid ReasonFilterGuid;
			/// <summary>The mail after the processing (changed by the actions).</summary>
			public IPluginMail Mail;
		}

		private readonly string _folder = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;
		private readonly HarnessDataManager _dataManager;
		private readonly HarnessMailProcessor _processor;
		private readonly EventHandler _onLoginSuccessfull;
		private readonly EventHandler _onLoginPermanentFailure;
		private readonly HarnessPluginHost _pluginHost;
		private readonly HarnessEngine _engine;
		private readonly NameValueCollection _originalAppSettings = Configuration.AppSettings;

		/// <summary>The users of the edition's user directory, as plug-ins (the POP3 connector …) find them through the host.</summary>
		public readonly PluginUserList Users = new PluginUserList();

		/// <summary>What the processing of the mails that plug-ins handed to the host gave.</summary>
		public readonly List<Result> HandedResults = new List<Result>();

		/// <summary>
		/// Sets the edition up as its bootstrapper and engine do (017 MailGatewayBootstrapper,
		/// MailGatewayEngine): data manager, the bootstrapper's singletons (licence management,
		/// scanning engine login, performance monitor, distributed manager, keep-alive …), mail
		/// processor, plug-in host, engine, and the licence login events that allow or stop the
		/// processing and the plug-in services.
		/// </summary>
		public EngineHarness()
		{
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
			_dataManager = new HarnessDataManager();

			// the installation's configuration file, which the engine's start reads, is named in the temporary folder
			NameValueCollection appSettings = new NameValueCollection(_originalAppSettings);
			appSettings["ConfigurationFile"] = Path.Combine(_folder, "harness.config");
			Configuration.AppSettings = appSettings;
			new HarnessBootstrapper().RunBootstrapper();
			ObjectContainer.ResolveSingleton<EnterprisePerformanceMonitor>(true).Initialize();

			_processor = new HarnessMailProcessor();

			// the usergroups of the edition, as 017's engine registers its usergroup directory
			ObjectContainer.RegisterSingleton<IUsergroupDirectoryProvider>(new HarnessUsergroupDirectoryProvider());

			_pluginHost = new HarnessPluginHost(this);
			ObjectContainer.RegisterSingleton<IPluginHost>(_pluginHost);
			_engine = new HarnessEngine(_pluginHost, _processor);

			// as 017's engine: the licence login allows the processing and starts the plug-in services,
			// its permanent failure stops both
			_onLoginSuccessfull = delegate
			{
				_processor.ProcessingAllowed = true;
				_pluginHost.PluginServiceManager.Start();
			};
			_onLoginPermanentFailure = delegate
			{
				_processor.ProcessingAllowed = false;
				_pluginHost.PluginServiceManager.Stop();
			};
			SolutionEventPool.Current.Subscribe("LICENSELOGINSUCCESSFULL", _onLoginSuccessfull);
			SolutionEventPool.Current.Subscribe("LICENSELOGINPERMANENTFAILURE", _onLoginPermanentFailure);
		}

		/// <summary>The licence management of the edition.</summary>
		public EnterpriseLicenseManagement LicenseManagement
		{
			get { return ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current; }
		}

		/// <summary>Whether the mail processor processes mail (the engine's licence gate).</summary>
		public bool ProcessingAllowed
		{
			get { return _processor.ProcessingAllowed; }
		}

		/// <summary>The engine's licence check (EnterpriseEngine.HasValidLicense), which the plug-in host asks.</summary>
		public bool HasValidLicense
		{
			get { return _engine.HasValidLicense; }
		}

		/// <summary>A licence of the harness's product with a key valid from yesterday for a year.</summary>
		public static LicenseDataList ValidLicense()
		{
			LicenseData data = new LicenseData();
			data.ProductCode = PRODUCT_CODE;
			data.ProductKeys.Add(new LicenseData.ProductKeyData(LicenseKeyType, "AAAAAAAA-BBBB-CCCC-DDDDDDDDD", 50, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(365)));
			LicenseDataList list = new LicenseDataList();
			list.Add(data);
			return list;
		}

		/// <summary>Stores licence data as the edition's licence management keeps it.</summary>
		public void StoreLicense(LicenseDataList licenseDataList)
		{
			DataManager.Current.SetConfigurationValue("License", "LicenseDataList", licenseDataList);
		}

		/// <summary>The engine's licence login (no licence server is set, so none answers).</summary>
		public void Login()
		{
			LicenseManagement.Login();
		}

		/// <summary>A new default policy of the default usergroup, with no filters or actions yet.</summary>
		public PolicySettings NewDefaultPolicy()
		{
			return new PolicySettings(Guid.NewGuid(), PluginUsergroupConstants.DEFAULT_USERGROUPID, "Default", true);
		}

		/// <summary>Makes the policy the only policy, through the policy manager (stored, then loaded from the store).</summary>
		public void SetPolicy(PolicySettings policy)
		{
			PolicySettingsListEx list = new PolicySettingsListEx();
			list.Policies.Add(policy);
			PolicyManager.Current.SetPolicyList(list);
			// the engine runs the policies as it loads them from the store: the filters get their
			// settings as stored (as the administration's settings reach the engine), not the objects
			PolicyManager.Current.Dispose();
		}

		/// <summary>Makes a mail of the given header lines and body.</summary>
		public static CoreMail CreateMail(string from, string[] to, string subject, string body)
		{
			string eml = "From: " + from + "\r\n" +
			             "To: " + string.Join(", ", to) + "\r\n" +
			             "Subject: " + subject + "\r\n" +
			             "Message-ID: <" + Guid.NewGuid().ToString("N") + "@harness.example.test>\r\n" +
			             "Date: " + DateTime.UtcNow.ToString("r") + "\r\n" +
			             "MIME-Version: 1.0\r\n" +
			             "Content-Type: text/plain; charset=us-ascii\r\n\r\n" +
			             body + "\r\n";
			return new CoreMailInstantiator().Create(Encoding.ASCII.GetBytes(eml));
		}

		/// <summary>The plug-in services of the plug-in paths, as the host's service manager holds them.</summary>
		public IPluginServiceManager PluginServiceManager
		{
			get { return _pluginHost.PluginServiceManager; }
		}

		/// <summary>
		/// Starts the engine (EnterpriseEngine.Start), whose service start starts the plug-in services
		/// through the host; the licence login that follows stops them again when it fails for good.
		/// </summary>
		public void StartServices()
		{
			_engine.Start();
		}

		/// <summary>Stops the engine (EnterpriseEngine.Stop) and with it the plug-in services.</summary>
		public void StopServices()
		{
			_engine.Stop();
		}

		/// <summary>Runs the mail for one recipient (the user) through the user's policy; the mail comes from the sender address (default 127.0.0.1).</summary>
		public Result Process(ICoreMail mail, HarnessUser user, string mailFrom, string mailTo, MailDirectionEnum mailDirection, IPAddress senderIPAddress = null)
		{
			return _processor.Process(mail, user, mailFrom, mailTo, mailDirection, senderIPAddress ?? IPAddress.Loopback);
		}

		public void Dispose()
		{
			SolutionEventPool.Current.Unsubscribe("LICENSELOGINSUCCESSFULL", _onLoginSuccessfull);
			SolutionEventPool.Current.Unsubscribe("LICENSELOGINPERMANENTFAILURE", _onLoginPermanentFailure);
			_engine.Stop();
			((IDisposable)_pluginHost.PluginServiceManager).Dispose();
			ObjectContainer.RemoveSingleton<IGlobalMasterServiceSettingsManager>();
			ObjectContainer.RemoveSingleton<EnterpriseKeepAlive>().Dispose();
			ObjectContainer.RemoveSingleton<IClusterAwareObjectManager>();
			Configuration.AppSettings = _originalAppSettings;
			ObjectContainer.RemoveSingleton<IPluginHost>();
			ObjectContainer.RemoveSingleton<IEnterpriseDistributedManager>();
			ObjectContainer.RemoveSingleton<IUsergroupDirectoryProvider>().Dispose();
			_processor.Dispose();
			PolicyManager.Current.Dispose();
			LicenseManagement.Stop();
			// the data manager registered itself as a singleton: a later one would dispose it again
			ObjectContainer.RemoveSingleton<HarnessDataManager>();
			_dataManager.Dispose();
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			try
			{
				Directory.Delete(_folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
