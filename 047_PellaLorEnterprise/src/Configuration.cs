using System;
using System.IO;
using System.Net;
using System.Data;
using System.Reflection;
using System.Diagnostics;
using System.Collections;

using Microsoft.Win32;
using System.Text;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.MailServer;


namespace PellaLor.Enterprise {
	public sealed class Configuration : IDisposable {
		private readonly object SyncObject = new object();

		private bool _disposed = false;

		private static Configuration _instance = null;

		public static Configuration Current {
			get {
				if ( _instance == null )
					_instance = new Configuration();
				return _instance;
			}
		}

		// LOCAL MACHINE SETTINGS

		private static TriState _adminKeepAlive = TriState.Unknown;
		private bool _antivirusLegacyVersionInstalled = false;
		private bool _antivirusInstalled = false;
		private bool _antivirusOutboundCheck = false;



		private string _antivirusVersion = "";
		private string _antivirusDefinitions = "";

		private static bool _installationBlocked = false;
		private string _machineName = "";

		private string _clusterName = null;
		private string _clusterQuorum = null;
		private string _clusterNodeID = null;

		private string _exchangeVersion = null;
		private string _exchangeServerName = null;
		private string _frameWorkVersion = null;

		/// <summary>
		/// This is writable and monitored, so its values are cached and reloaded on outside change.
		/// It is initialised before the constructor of Current reads MachineName from it.
		/// </summary>
		private static ConfigurationSection sInstallationData = new ConfigurationSection( "Software\\PellaLor\\Installation", false, true );

		private Configuration() {
			Initialize();
		}
		~Configuration() {
			Dispose( false );
		}


		private void Initialize() {
			_adminKeepAlive = TriState.Unknown;

			// it ensures the CachedExchangeServerName/ExchangeServerName is updated as soon as the query is called again
			_exchangeServerName = null;
			
			// Fully qualified because the bare name Environment in this class refers to another
			// type that exposes the Exchange properties. A MachineName value in the registry
			// overrides the OS name.
			_machineName = sInstallationData.GetString( "MachineName", System.Environment.MachineName );
		}



		#region Global Configuration Handling

		/// <summary>
		/// Each call creates a new section that the caller owns and must Dispose, which closes the
		/// key and stops any monitor.
		/// </summary>
		public static ConfigurationSection GetSection( string pLocalMachinePath, bool pIsReadOnly, bool pMonitorKey ) {
			return new ConfigurationSection( pLocalMachinePath, pIsReadOnly, pMonitorKey );
		}
		public static ConfigurationSection GetSection( Guid pModuleGuid ) {
			return GetSection( pModuleGuid, false );
		}
		/// <summary>
		/// Module sections sit under the Modules key, named by the GUID in "D" form (hyphenated, no
		/// braces); they are never monitored.
		/// </summary>
		public static ConfigurationSection GetSection( Guid pModuleGuid, bool pReadOnly ) {
			return new ConfigurationSection( pModuleGuid, pReadOnly );
		}


		
		/// <summary>
		/// ShutdownFlag
		/// </summary>
		public static bool ShutdownFlag {
			get { return _shutDownFlag; }
			set { _shutDownFlag = value; }
		}

		/// <summary>
		/// Commits all changes made to the installation data
		/// </summary>
		public static void AcceptChanges() {
			// Writes pending installation values, including those from setters that do not commit
			// themselves.
			sInstallationData.AcceptChanges();
		}
		#endregion

		#region Cluster Parameters

		/// <summary>
		/// Indicates whether the cluster is active
		/// </summary>
		public static bool ClusterActive {
			// Reads the key directly on every call, not through the installation cache; the result
			// is false whenever IsCluster is false.
			get {
				bool result = false;
				if ( IsCluster ) {
					using ( RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "SOFTWARE\\PellaLor\\Installation" ) ) {
						if ( k != null ) {
							//If key exists, take value and close key
							result = Convert.ToBoolean ( k.GetValue ( "ClusterActive", false ) );
							k.Close ();
						}
					}
				}
				return result;
			}
		}


		/// <summary>
		/// Checks if we are in a cluster
		/// </summary>
		public static bool IsCluster {
			// Any stored ClusterName counts, including an empty string.
			get { return ( ClusterName != null ); }
		}

		/// <summary>
		/// Cluster Node ID as specified number 1-nr of node
		/// </summary>
		public static string ClusterNodeID {
			// Only a non-null result is kept; a missing value is looked up again on every call.
			get {
				if ( Current._clusterNodeID == null && IsCluster )
					Current._clusterNodeID = sInstallationData.GetString( "ClusterNodeID", null );
				return Current._clusterNodeID;
			}
			// Null removes the registry value. Because ClearValue resets the section, pending
			// installation values from setters that do not commit (Company, Email, Contact) are
			// discarded along with it.
			set {
				if ( value != null )
					sInstallationData.SetString( "ClusterNodeID", value );
				else
					sInstallationData.ClearValue( "ClusterNodeID" );
				sInstallationData.AcceptChanges();
				Current._clusterNodeID = value;
			}
		}
		/// <summary>
		/// The cluster resource-name of the "PellaLor for Exchange Admin" resource
		/// </summary>
		public static string ClusterName {
			get {
				if ( Current._clusterName == null )
					Current._clusterName = sInstallationData.GetString( "ClusterName", null );
				return Current._clusterName;
			}
			set {
				if ( value != null )
					sInstallationData.SetString( "ClusterName", value );
				else
					sInstallationData.ClearValue( "ClusterName" );
				sInstallationData.AcceptChanges();
				Current._clusterName = value;
			}
		}
		/// <summary>
		/// The cluster Quorum resource specified in format MachineName\PathToQuorum
		/// </summary>
		public static string ClusterQuorum {
			get {
				if ( Current._clusterQuorum == null )
					Current._clusterQuorum = sInstallationData.GetString( "ClusterQuorum", null );
				return Current._clusterQuorum;
			}
			set {
				if ( value != null )
					sInstallationData.SetString( "ClusterQuorum", value );
				else
					sInstallationData.ClearValue( "ClusterQuorum" );
				Current._clusterQuorum = value;
				sInstallationData.AcceptChanges();
			}
		}

		#endregion

		#region Global Installation parameters
		public static bool IsProxyClient {
			get { return ( sInstallationData.GetBoolean( "IsProxyClient", false ) ); }
		}
		public static bool IsProxyServer {
			get { return ( sInstallationData.GetBoolean( "IsProxyServer", false ) ); }
		}
		public static string ProxyServerEngineServerName {
			get { return ( sInstallationData.GetString( "ProxyServerEngineServerName", "" ) ); }
			set {
				sInstallationData.SetString( "ProxyServerEngineServerName", value );
				sInstallationData.AcceptChanges();
			}
		}
		public static bool IsHosted {
			get { return ( sInstallationData.GetBoolean( "IsHosted", false ) ); }
		}
		public static string HostedKey {
			get { return ( sInstallationData.GetString( "HostedKey", "" ) ); }
		}



		/// <summary>
		/// Returns null when the "proxy" value is empty or anything fails. The value is Base64 of
		/// UTF-8 text with three '|'-separated parts, passed in reverse order as user, password and
		/// domain. For example, "a|b|c" gives user c, password b and domain a. With any other part
		/// count, the default proxy is returned without credentials.
		/// </summary>
		public static WebProxy GetProxy() {
			string spxyURL = sInstallationData.GetString( "proxy", "" ).Trim();

			if ( spxyURL != "" ) {
				WebProxy tempProxy = null;
				try {
					byte[] bp = Convert.FromBase64String( sInstallationData.GetString( "proxy" ) );
					string bps = Encoding.UTF8.GetString( bp );
					string[] dec = bps.Split( '|' );
					if ( dec.Length == 3 ) {
						if ( sInstallationData.GetString( "proxyurl", "" ).Trim() != "" ) {
							try {
								// An explicit proxy is used only when "proxyurl" is set, with port
								// 8080 when "proxyport" is missing. If construction throws, the
								// system default proxy receives the credentials instead.
								tempProxy = new WebProxy( sInstallationData.GetString( "proxyurl" ), sInstallationData.GetInt32 ( "proxyport", 8080 ) );
								tempProxy.BypassProxyOnLocal = true;
							}
							catch { }
						}
						if ( tempProxy == null )
							tempProxy = WebProxy.GetDefaultProxy();

						tempProxy.Credentials = new NetworkCredential( dec[2], dec[1], dec[0] );
					}
					if ( tempProxy == null )
						tempProxy = WebProxy.GetDefaultProxy();
					return ( tempProxy );
				}
				catch ( Exception ) { }
			}
			return null;
		}
		public static string CRLUrl {
			get { return ( sInstallationData.GetString( "CRLUrl", "http://crl.thawte.com/ThawteCodeSigningCA.crl" ) ); }
		}
		public static string Identity {
			get { return ( sInstallationData.GetString( "Identity", "" ) ); }
		}
		public static string MachineKey {
			get { return ( sInstallationData.GetString( "MachineKey", "" ) ); }
		}
		public static string Company {
			get { return ( sInstallationData.GetString( "Company", "" ) ); }
			set { sInstallationData.SetString( "Company", value ); }
		}
		public static string Email {
			get { return ( sInstallationData.GetString( "Email", "" ) ); }
			set { sInstallationData.SetString( "Email", value ); }
		}
		public static string Contact {
			get { return ( sInstallationData.GetString( "Contact", "" ) ); }
			set { sInstallationData.SetString( "Contact", value ); }
		}
		public static string CustomerId {
			get { return ( sInstallationData.GetString( "CustomerID", "" ) ); }
			set { sInstallationData.SetString( "CustomerID", value ); sInstallationData.AcceptChanges(); }
		}
		public static string LicenseServer {
			get { return ( sInstallationData.GetString( "Connect", "" ) ); }
		}
		public static string ProxyLicenseServer {
			get { return ( sInstallationData.GetString( "ProxyConnect", "" ) ); }
		}
		public static bool OWAPluginInstalled {
			get { return ( sInstallationData.GetBoolean( "OWAPlugin", false ) ); }
		}
		/// <summary>
		/// Opens a fresh read-only, unmonitored section on every read, so the registry is read
		/// directly; the default is true when the value is missing. The setter commits at once.
		/// </summary>
		public static bool DefaultMailboxFilteringEnabled {
			get {
				using ( ConfigurationSection AppSection = GetSection( "Software\\PellaLor\\Enterprise\\Settings", true, false ) ) {
					return ( AppSection.GetBoolean( "defaultmailboxenabledstate", true ) );
				}
			}
			set {
				using ( ConfigurationSection AppSection = GetSection( "Software\\PellaLor\\Enterprise\\Settings", false, false ) ) {
					AppSection.SetBoolean( "defaultmailboxenabledstate", value );
					AppSection.AcceptChanges();
				}
			}
		}
		public static bool DefaultAntivirusFilteringEnabled {
			get {
				using ( ConfigurationSection AppSection = GetSection( "Software\\PellaLor\\Enterprise\\Settings", true, false ) ) {
					return ( AppSection.GetBoolean( "defaultantivirusenabledstate", true ) );
				}
			}
			set {
				using ( ConfigurationSection AppSection = GetSection( "Software\\PellaLor\\Enterprise\\Settings", false, false ) ) {
					AppSection.SetBoolean( "defaultantivirusenabledstate", value );
					AppSection.AcceptChanges();
				}
			}
		}
		public static string MachineName {
			get { return ( Current._machineName ); }
		}
		/// <summary>
		/// Path to Installation Directory
		/// </summary>
		public static string InstallationPath {
			// Requires a managed entry assembly. The installation directory is the parent of the
			// folder holding that assembly.
			get { return ( new DirectoryInfo( AssemblyPath ).Parent.FullName ); }
		}
		/// <summary>
		/// Path to Assembly Directory
		/// </summary>
		public static string AssemblyPath {
			get { return ( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ) ); }
		}
		/// <summary>
		/// The work path for files used during processing
		/// </summary>
		public static string MessageWorkPath {
			get {
				return ( InstallationPath + "\\Work" );
			}
		}
		public static bool InstallationBlocked {
			get { return _installationBlocked; }
			set { _installationBlocked = value; }
		}
		public static string CoreVersion {
			get { return ( FileVersionInfo.GetVersionInfo(Path.Combine(new DirectoryInfo(AssemblyPath).FullName, "sfse.dll")).FileVersion.Replace(", ", ".") ); }
		}
		public static string SEMVersion {
			// Throws when the entry assembly has no AssemblyInformationalVersion attribute,
			// because index 0 of an empty array is read.
			get { return ( ( (AssemblyInformationalVersionAttribute) ( Assembly.GetEntryAssembly().GetCustomAttributes( typeof( AssemblyInformationalVersionAttribute ), false )[0] ) ).InformationalVersion ); }
		}
		public static string OWAVersion {
			get { return ( sInstallationData.GetString( "OWAPluginVersion", "" ) ); }
		}
		public static ExchangeServerVersion ExchangeVersion {
			get { return ( Environment.ExchangeVersion ); }
		}
		public static bool ExchangeIsHubTransport {
			get { return ( Environment.ExchangeIsHubTransport ); }
		}
		public static string ExchangeVersionNumber {
			get {
				if ( Current._exchangeVersion == null )
					Current._exchangeVersion = Convert.ToString( Environment.ExchangeVersionNumber );
				return ( Current._exchangeVersion );
			}
		}
		/// <summary>
		/// ExchangeServerName
		/// </summary>
		public static string ExchangeServerName {
			// Derived on first read: the cluster name when clustered, otherwise the machine name.
			// Setting null makes the next read derive it again.
			get {
				if ( Current._exchangeServerName == null )
					ExchangeServerName = ( IsCluster ? ClusterName : MachineName );
				return Current._exchangeServerName;
			}
			set {
				Current._exchangeServerName = value;
			}
		}

		public static string LatestNewsRSSUrl {
			get {
				string result = "http://download.example/download/enterprise/semrss.xml";
				// A "url" value overrides the built-in address; it is read on every call without
				// caching.
				using ( RegistryKey k =Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\PellaLor\\Enterprise\\Settings\\News" ) ) {
					if ( k != null ) {
						result = k.GetValue ( "url", result ).ToString ();
						k.Close ();
					}
				}
				return result;
			}
		}

		#endregion

		#region AntiVirus stuff

		/// <summary>
		/// VIRUSfighterFenvonixUseState
		/// </summary>
		public static int VIRUSfighterFenvonixUseState {
			// Stored as text under "AVTP". Missing or unparsable text, or any failure reaching the
			// data manager, reads as 0. Failures on write are swallowed.
			get {
				try {
					string sSetting = IDataManager.Current.GetSEMSetting( "AVTP" );
					if ( sSetting != null ) {
						return Convert.ToInt32( sSetting );
					}
				}
				catch ( Exception ) { }
				return 0;
			}
			set {
				try {
					IDataManager.Current.SetSEMSetting( "AVTP", Convert.ToString( value ) );
				}
				catch ( Exception ) { }
			}
		}
		/// <summary>
		/// VIRUSfighterVersion
		/// </summary>
		public static string VIRUSfighterVersion {
			// Held only in memory on the singleton; nothing here reads these from or writes them
			// to the registry.
			get {
				return ( Current._antivirusVersion );
			}
			set {
				Current._antivirusVersion = value;
			}
		}
		/// <summary>
		/// VIRUSfighterDefinitions
		/// </summary>
		public static string VIRUSfighterDefinitions {
			get {
				return ( Current._antivirusDefinitions );
			}
			set {
				Current._antivirusDefinitions = value;
			}
		}

		public static bool VIRUSfighterInstalled {
			get { return Current._antivirusInstalled; }
			set { Current._antivirusInstalled = value; }
		}
		public static bool VIRUSfighterOutboundCheck {
			get { return Current._antivirusOutboundCheck; }
			set { Current._antivirusOutboundCheck = value; }
		}
		#endregion

		/// <summary>
		/// A missing key or value reads as false.
		/// </summary>
		public static bool Is64Bit {
			get {
				bool result = false;
				using ( RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\PellaLor\\Enterprise\\Settings" ) ) {
					if ( k != null ) {
						//If key exists, take value and close key
						result = Convert.ToBoolean ( k.GetValue ( "Is64Bit", false ) );
						k.Close ();
					}
				}
				return result;
			}
		}

		public static string FrameworkVersion {
			get {
				// Defaults to "1.1" when the value is not recorded, and the result is cached for
				// the life of the instance.
				if ( Current._frameWorkVersion == null )
					Current._frameWorkVersion = sInstallationData.GetString( "FrameworkVersion", "1.1" );
				return Current._frameWorkVersion;
			}
		}
		#region KeepAlive
		/// <summary>
		/// The value is cached as a tri-state so the data manager is asked once; a missing value
		/// counts as enabled. The setter updates the cache before persisting, so the cache holds
		/// the new value even if the write throws.
		/// </summary>
		public static bool AdministrationModuleKeepAlive {
			get {
				if ( _adminKeepAlive == TriState.Unknown ) {
					object value = IDataManager.Current.GetConfigurationValue( "Global\\Settings", "AdministrationKeepAlive" );
					if ( value == null || Convert.ToBoolean( value ) )
						_adminKeepAlive = TriState.True;
					else
						_adminKeepAlive = TriState.False;
				}
				return _adminKeepAlive == TriState.True;
			}
			set {
				_adminKeepAlive = ( value ? TriState.True : TriState.False );
				IDataManager.Current.SetConfigurationValue( "Global\\Settings", "AdministrationKeepAlive", value );
			}
		}
		#endregion

		#region Affiliate things
		public static string AffiliateProviderName {
			//If configured, it is always RegNow
			get {
				if ( AffiliateBuyLink != null )
					return ( "RegNow" );
				return null;
			}
		}

		public static string AffiliateBuyLink {
			get {
				string result = null;
				// An existing key without BuyUrl gives an empty string rather than null, because
				// Convert.ToString(null) returns "". The provider name is therefore still returned
				// in that case.
				using ( RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\Digital River\\SoftwarePassport\\PellaLor ApS\\PellaLor Exchange Module\\0" ) ) {
					if ( k != null ) {
						result = Convert.ToString ( k.GetValue ( "BuyUrl" ) );
						k.Close ();
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Only the part after '?' is searched. The name matches case-insensitively and the last
		/// match wins. For example, "...?x=1&amp;Affiliate=42" gives "42", and "affiliate=a=b"
		/// gives "a". Any exception yields null.
		/// </summary>
		public static string AffiliateID {
			get {
				string result = null;
				try {
					//Checking that the affiliateBuyLink is configured
					string affiliateBuyLink = AffiliateBuyLink;
					if ( affiliateBuyLink != null ) {
						//Checking if there are any parameters specified
						int iPos = affiliateBuyLink.IndexOf ( '?' );
						if ( iPos != -1 ) {
							//Extracting the parameters
							string affiliatesParams = affiliateBuyLink.Substring ( iPos + 1 );
							//Splitting the parameters into single parameters
							string[] affiliateParams = affiliatesParams.Split ( '&' );
							//Checking each param
							foreach ( string s in affiliateParams ) {
								if ( s.ToLower ().StartsWith ( "affiliate=" ) ) 	//If parameter is the affiliate id
									result = s.Split ( '=' )[1];
							}
						}
					}
				}
				catch {
					//Any error just means no affiliate id is returned
				}
				return result;
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Frees static resources
		/// </summary>
		public static void StaticDispose() {
			if ( _instance != null )
				_instance.Dispose();
		}

		public void Dispose() {
			if ( !_disposed ) {
				Dispose( true );
				GC.SuppressFinalize( this );
			}
		}

		private void Dispose( bool disposing ) {
			_disposed = true;
		}

		#endregion

		#region Caching

		/// <summary>
		/// Clears all cached values, forcing the data to be re-read from the database
		/// </summary>
		public void ClearCache() {
            lock ( SyncObject ) {
            }
		}
		/// <summary>
		/// Static call to clear cache from non instanced classes
		/// </summary>
		public static void StaticClearCache() {
			// Does nothing before Current has been created.
			if ( _instance != null ) {
				_instance.ClearCache();
			}
		}
		#endregion

		private static bool _shutDownFlag = false;

		#region Inner Classes

		/// <summary>
		/// Represents a configuration section in the Windows registry.
		/// </summary>
		public sealed class ConfigurationSection : IDisposable {
			private const string ModulePrefix = "Software\\PellaLor\\Enterprise\\Modules\\";

			/// <summary>
			/// Initializes a new instance of the ConfigurationSection class.
			/// </summary>
			/// <param name="pLocalMachinePath">Path to the configuration section, relative to LocalMachine in the registry</param>
			/// <param name="pIsReadOnly">Indicates if the section should be locked for changes</param>
			/// <param name="pMonitorKey">Indicates if the section should be monitored for external changes</param>
			internal ConfigurationSection( string pLocalMachinePath, bool pIsReadOnly, bool pMonitorKey ) {
				Initialize( pLocalMachinePath, pIsReadOnly, pMonitorKey );
			}			
			/// <summary>
			/// Initializes a new instance of the ConfigurationSection class.
			/// </summary>
			/// <param name="pModuleGuid">Module identifier specifying which module the section should be located in</param>
			/// <param name="pIsReadOnly">Indicates if the section should be locked for changes</param>
			/// <param name="pMonitorKey">Indicates if the section should be monitored for external changes</param>
			internal ConfigurationSection( Guid pModuleGuid, bool pIsReadOnly, bool pMonitorKey ) {
				Initialize( ModulePrefix + pModuleGuid.ToString( "D" ), pIsReadOnly, pMonitorKey );
			}

			/// <summary>
			/// Initializes a new instance of the ConfigurationSection class.
			/// </summary>
			/// <param name="pModuleGuid">Module identifier specifying which module the section should be located in</param>
			/// <param name="pIsReadOnly">Indicates if the section should be locked for changes</param>
			internal ConfigurationSection( Guid pModuleGuid, bool pIsReadOnly ) {
				Initialize( ModulePrefix + pModuleGuid.ToString( "D" ), pIsReadOnly, false );
			}

			/// <summary>
			/// Initializes a new instance of the ConfigurationSection class.
			/// </summary>
			/// <param name="pSectionPath">Path to the configuration section, relative to LocalMachine in the registry</param>
			/// <param name="pIsReadOnly">Indicates if the section should be locked for changes</param>
			internal ConfigurationSection( string pSectionPath, bool pIsReadOnly ) {
				Initialize( pSectionPath, pIsReadOnly, false );
			}

			/// <summary>
			/// Perform initialization
			/// </summary>
			/// <param name="pPath">Path of registry key</param>
			/// <param name="pIsReadonly">Indicates that key is readonly</param>
			/// <param name="pMonitorKey">Indicates that key's values should be monitored</param>
			private void Initialize( string pPath, bool pIsReadonly, bool pMonitorKey ) {
				// The monitor is built on the opened key and started before the first cache load,
				// so a change made after loading is reported. OpenSubKey returns null when the key
				// does not exist.
				mMyPath = pPath;
				mIsReadOnly = pIsReadonly;
				if ( pMonitorKey ) {
					mMyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( pPath, !pIsReadonly );
					mKeyMonitor = new Tools.RegistryMonitor( mMyKey );
					mKeyMonitor.RegChangeNotifyFilter = PellaLor.Enterprise.Tools.REG_CHANGE_NOTIFY_FILTER.Key | Tools.REG_CHANGE_NOTIFY_FILTER.Value;
					mKeyMonitor.RegChanged += new EventHandler( this.KeyMonitor_RegChanged );
					mKeyMonitor.Start();
					ReloadCache();
				} else
					mMyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( mMyPath, !mIsReadOnly );
			}

			/// <summary>
			/// Reloads local cache
			/// </summary>
			private void ReloadCache() {
                // While mIsTempLocked is set, KeyMonitor_RegChanged ignores notifications, so a
                // reload does not trigger another reset.
                lock ( mUpdateLock ) {
					mIsTempLocked = true;
					try {
						// A key missing at construction is retried here, opened read-only whatever
						// mIsReadOnly says.
						if ( mMyKey == null )
							mMyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( mMyPath );
						if ( mMyKey != null ) {
							string[] valueNames = mMyKey.GetValueNames();
							// The table is case-insensitive to match registry value names. It is
							// rebuilt from scratch so that values deleted outside the process drop
							// out. On any exception the previous cache is kept; if the key still
							// does not exist, mCachedData stays null and reads fall through.
							mCachedData = new Hashtable( valueNames.Length, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer() );
							foreach ( string key in mMyKey.GetValueNames() ) {
								mCachedData.Add( key, mMyKey.GetValue( key ) );
							}
						}
					}
					catch { }
					finally {
						mIsTempLocked = false;
					}
				}
			}

			/// <summary>
			/// Clears the section entirely of values
			/// </summary>
			public void Clear() {
				// Deletes the whole key, which throws if it has subkeys. The Reset that follows
				// drops staged changes.
				Microsoft.Win32.Registry.LocalMachine.DeleteSubKey( mMyPath, false );
				Reset();
			}

			/// <summary>
			/// Deletes a specific value from the configuration section
			/// </summary>
			/// <param name="valueName">Name of the value to remove</param>
			public void ClearValue( string valueName ) {
				// Deletes immediately rather than staging. The Reset that follows throws away
				// every other staged change in this section, so a caller that set values and then
				// cleared one loses the earlier sets, and its later AcceptChanges does nothing.
				if ( mIsReadOnly )
					throw new System.InvalidOperationException( "Configuration Section is ReadOnly" );
				mMyKey.DeleteValue( valueName, false );
				Reset();
			}


			/// <summary>
			/// Commits all changes made to the configuration section
			/// </summary>
			public void AcceptChanges() {
				// Nothing is written unless something was staged; the key is created if it is
				// missing. Staged rows and mIsDirty are left as they are afterwards, so later
				// reads still return the staged values and a later call writes them again. A null
				// staged value deletes the registry value. Any exception ends the loop silently,
				// so some values may have been written and others not.
				if ( mIsDirty && mModifiedRows != null ) {
					if ( mMyKey == null )
						mMyKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( mMyPath );
					lock ( mUpdateLock ) {
						// Change notifications that arrive while this is set are ignored, so this
						// section's own writes do not cause a reload.
						mIsTempLocked = true;
						try {
							foreach ( object obj in mModifiedRows.Keys ) {
								if ( mModifiedRows[obj] == null )
									mMyKey.DeleteValue( obj.ToString(), false );
								else
									mMyKey.SetValue( obj.ToString(), mModifiedRows[obj] );
							}
						}
						catch { }
						finally {
							mIsTempLocked = false;
						}
					}
				}
			}

			/// <summary>
			/// Resets all changes made to the configuration section (since last AcceptChanged)
			/// </summary>
			public void Reset() {
				//Really only needed, if key has been modified
				if ( mIsDirty ) {
                    lock ( mUpdateLock ) {
						if ( mModifiedRows != null )
							mModifiedRows.Clear();
						ReloadCache();
						mIsDirty = false;
					}
				}
			}

			/// <summary>
			/// Gets an array of all the child section names available for the section.
			/// </summary>
			/// <returns></returns>
			public string[] GetChildSectionNames() {
				if ( mMyKey == null )
					return new string[] { };
				return ( mMyKey.GetSubKeyNames() );
			}

			/// <summary>
			/// Opens a Configuration Section with the specified name from the current section
			/// </summary>
			/// <param name="pSectionName">Name of the section to open</param>
			/// <param name="pIsReadOnly">Indicates if the section should be locked</param>
			/// <returns></returns>
			public Configuration.ConfigurationSection GetChildSection( string pSectionName, bool pIsReadOnly ) {
				// A child is monitored exactly when this section holds a cache, that is, when this
				// section is monitored and its key existed.
				return new ConfigurationSection( mMyPath + "\\" + pSectionName, pIsReadOnly, mCachedData != null );
			}

			/// <summary>
			/// Gets the names of all values in the section
			/// </summary>
			/// <returns></returns>
			public string[] GetValueNames() {
				if ( mMyKey == null )
					return new string[] { };
				return mMyKey.GetValueNames();
			}


			/// <summary>
			/// Gets the name of the section - by itseld without path
			/// </summary>
			public string SectionName {
				get {
					// Text after the last backslash, for example
					// "Software\\PellaLor\\Installation" gives "Installation". It also names the
					// DataTable, so sections with the same last segment share a table name.
					return mMyPath.Substring( mMyPath.LastIndexOf( "\\" ) + 1 );
				}
			}

			/// <summary>
			/// Gets a variable of any type from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value from the section</returns>
			public Object GetObject( string pValueName ) {
				// Staged values win, including a staged null, which means a pending deletion.
				if ( mIsDirty && mModifiedRows.ContainsKey( pValueName ) )
					return mModifiedRows[pValueName];
				if ( mCachedData != null )
					return mCachedData[pValueName];
				if ( mMyKey != null )
					return mMyKey.GetValue( pValueName );
				return null;
			}

			/// <summary>
			/// Gets a variable of any type from the section - if the value does not exist, the default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <param name="pDefaultObject">Default value used in case the value does not exist</param>
			/// <returns>Value from the section</returns>
			public Object GetObject( string pValueName, object pDefaultObject ) {
				if ( mIsDirty && mModifiedRows.ContainsKey( pValueName ) )
					return mModifiedRows[pValueName];
				// With a cache present, a name not in it returns the default without reading the
				// registry.
				if ( mCachedData != null ) {
					if ( mCachedData.ContainsKey( pValueName ) )
						return mCachedData[pValueName];
					else
						return pDefaultObject;
				}
				if ( mMyKey != null )
					return mMyKey.GetValue( pValueName, pDefaultObject );
				return pDefaultObject;
			}

			/// <summary>
			/// Gets a short/UInt16 integer from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a short integer</returns>
			public short GetInt16( string pValueName ) {
				return Convert.ToInt16( GetObject( pValueName ) );
			}
			/// <summary>
			/// Gets a integer value from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a integer</returns>
			public int GetInt32( string pValueName ) {
				return Convert.ToInt32( GetObject( pValueName ) );
			}

			/// <summary>
			/// Gets a long integer from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a long integer</returns>
			public long GetInt64( string pValueName ) {
				return Convert.ToInt64( GetObject( pValueName ) );
			}

			/// <summary>
			/// Gets a string value from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a string</returns>
			public string GetString( string pValueName ) {
				// Throws when the value is missing, since null has no ToString; use the overload
				// with a default instead.
				return GetObject( pValueName ).ToString();
			}

			/// <summary>
			/// Gets a multistring value from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a multistring</returns>
			public string[] GetMultiString( string pValueName ) {
				return GetObject( pValueName ) as string[];
			}

			/// <summary>
			/// Gets a boolean value from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a boolean</returns>
			public bool GetBoolean( string pValueName ) {
				// Integers read as nonzero = true, so a DWORD 1 or the string "1" gives true. The
				// value -1 is used as the "not an integer" marker: a stored -1 goes to
				// Convert.ToBoolean and is still true, and a string such as "True" fails the
				// integer conversion and is parsed as text.
				if ( GetInt32( pValueName, -1 ) == -1 )
					return Convert.ToBoolean( GetObject( pValueName ) );
				else
					return GetInt32( pValueName ) != 0;
			}

			/// <summary>
			/// Gets a binary value from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section returned as the byte[] it is cast into</returns>
			public byte[] GetBytes( string pValueName ) {
				return GetObject( pValueName ) as byte[];
			}

			/// <summary>
			/// Gets a datetime value from the section
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a DateTime</returns>
			public DateTime GetDateTime( string pValueName ) {
				return Convert.ToDateTime( GetObject( pValueName ) );
			}

			/// <summary>
			/// Gets a short/UInt16 value from the section - if the value does not exist, the supplied default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a short integer</returns>
			public short GetInt16( string pValueName, short pDefaultValue ) {
				try {//If anything fails, just return the default value, instead of throwing an exception
					return Convert.ToInt16( GetObject( pValueName, pDefaultValue ) );
				}
				catch {
					return pDefaultValue;
				}
			}
			/// <summary>
			/// Gets a integer value from the section - if the value does not exist, the supplied default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a integer</returns>
			public int GetInt32( string pValueName, int pDefaultValue ) {
				try {//If anything fails, just return the default value, instead of throwing an exception
					return Convert.ToInt32( GetObject( pValueName, pDefaultValue ) );
				}
				catch {
					return pDefaultValue;
				}
			}

			/// <summary>
			/// Gets a long integer from the section - if the value does not exist, the supplied default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a long integer</returns>
			public long GetInt64( string pValueName, long pDefaultValue ) {
				try {//If anything fails, just return the default value, instead of throwing an exception
					return Convert.ToInt64( GetObject( pValueName, pDefaultValue ) );
				}
				catch {
					return pDefaultValue;
				}
			}

			/// <summary>
			/// Gets a string value from the section - if the value does not exist, the supplied default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a string</returns>
			public string GetString( string pValueName, string pDefaultValue ) {
				// The default is also returned when the conversion throws. A missing value with a
				// null default gives null, because the failing ToString is caught; ClusterName and
				// ClusterNodeID depend on this. A stored DWORD 5 reads as "5".
				try {//If anything fails, just return the default value, instead of throwing an exception
					return GetObject( pValueName, pDefaultValue ).ToString();
				}
				catch {
					return pDefaultValue;
				}
			}

			/// <summary>
			/// Gets a multistring value from the section - if the value does not exist, the supplied default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a multistring</returns>
			public string[] GetMultiString( string pValueName, string[] pDefaultValue ) {
				try {//If anything fails, just return the default value, instead of throwing an exception
					// A stored value of another type yields null, not the default.
					return GetObject( pValueName, pDefaultValue ) as string[];
				}
				catch {
					return pDefaultValue;
				}
			}

			/// <summary>
			/// Gets a boolean value from the section - if the value does not exist, the supplied default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a boolean</returns>
			public bool GetBoolean( string pValueName, bool pDefaultValue ) {
				try {//If anything fails, just return the default value, instead of throwing an exception
					if ( GetInt32( pValueName, -1 ) == -1 )
						return Convert.ToBoolean( GetObject( pValueName, pDefaultValue ) );
					else
						return GetInt32( pValueName ) != 0;
				}
				catch {
					return pDefaultValue;
				}
			}

			/// <summary>
			/// Gets a binary value from the section - if the value does not exist, the supplied default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section returned as the byte[] it is cast into</returns>
			public byte[] GetBytes( string pValueName, byte[] pDefaultValue ) {
				try {    //If anything fails, just return the default value, instead of throwing an exception
					return GetObject( pValueName, pDefaultValue ) as byte[];
				}
				catch {
					return pDefaultValue;
				}
			}

			/// <summary>
			/// Gets a datetime value from the section - if the value does not exist, the supplied default value is returned
			/// </summary>
			/// <param name="pValueName">Name of the value to read</param>
			/// <returns>Value of the section cast into a DateTime</returns>
			public DateTime GetDateTime( string pValueName, DateTime pDefaultValue ) {
				try {//If anything fails, just return the default value, instead of throwing an exception
					return Convert.ToDateTime( GetObject( pValueName, pDefaultValue ) );
				}
				catch {
					return pDefaultValue;
				}
			}

			/// <summary>
			/// Sets a variable of any type into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetObject( string pValueName, Object pValue ) {
				// The first staging call creates a fresh case-insensitive table. Nothing reaches
				// the registry until AcceptChanges.
				if ( mIsReadOnly )
					throw new System.InvalidOperationException( "Configuration Section is ReadOnly" );
				if ( !mIsDirty ) {
					//Initialize hashtable, if this is the first save call made for this key
					mModifiedRows = new Hashtable( new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer() );
					mIsDirty = true;
				}
				mModifiedRows[pValueName] = pValue;
			}

			/// <summary>
			/// Sets a short/UInt16 integer value into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetInt16( string pValueName, short pValue ) {
				SetObject( pValueName, pValue );
			}

			/// <summary>
			/// Sets a integer value into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetInt32( string pValueName, int pValue ) {
				SetObject( pValueName, pValue );
			}

			/// <summary>
			/// Sets a long integer into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetInt64( string pValueName, long pValue ) {
				SetObject( pValueName, pValue );
			}

			/// <summary>
			/// Sets a boolean value into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetBoolean( string pValueName, bool pValue ) {
				SetObject( pValueName, pValue );
			}

			/// <summary>
			/// Sets a binary value into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetBytes( string pValueName, byte[] pValue ) {
				SetObject( pValueName, pValue );
			}

			/// <summary>
			/// Sets a datetime value into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetDateTime( string pValueName, DateTime pValue ) {
				SetObject( pValueName, pValue );
			}

			/// <summary>
			/// Sets a multistring value into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetMultiString( string pValueName, string[] pValue ) {
				SetObject( pValueName, pValue );
			}

			/// <summary>
			/// Sets a string value into the section
			/// </summary>
			/// <param name="pValueName">Name of the value to set</param>
			/// <param name="pValue">Value to be stored</param>
			public void SetString( string pValueName, string pValue ) {
				SetObject( pValueName, pValue );
			}

			#region IDisposable Members

			public void Dispose() {
				// The monitor is stopped before the key is closed because it was built on this key
				// handle.
				if ( mKeyMonitor != null ) {
					mKeyMonitor.Stop();
					mKeyMonitor.Dispose();
				}
				if ( mMyKey != null ) {
					mMyKey.Close();
					mMyKey = null;
				}
			}

			#endregion

			/// <summary>
			/// Handles errors reported by the registry monitor
			/// </summary>
			private void KeyMonitor_Error( object sender, System.IO.ErrorEventArgs e ) {
			}


			/// <summary>
			/// Reloads the cache when the key has been changed externally
			/// </summary>
			private void KeyMonitor_RegChanged( object sender, EventArgs e ) {
				// Forces mIsDirty so that Reset reloads even when nothing was staged. This also
				// discards any values staged but not yet accepted. Notifications are ignored while
				// this section is loading or writing.
				if ( !mIsTempLocked ) {
					mIsDirty = true;
					Reset();
				}
			}




			/// <summary>
			/// UDPates the configuration section from a dataset
			/// </summary>
			/// <param name="pData"></param>
			public void UpdateFromDataSet( ref DataSet pData, bool pIncludeChildSections ) {
				// The table is found by SectionName. Column 0 is the value name and column 1 the
				// value. Added, Modified and Unchanged rows are staged as values; Deleted rows are
				// staged for removal.
				DataTable mySection = pData.Tables[SectionName];
				if ( mySection != null ) {
					foreach ( DataRow mySectionRow in mySection.Rows ) {
						if ( mySectionRow.RowState == DataRowState.Added || mySectionRow.RowState == DataRowState.Modified || mySectionRow.RowState == DataRowState.Unchanged ) {
							SetObject( mySectionRow[0].ToString(), mySectionRow[1] );
						} else if ( mySectionRow.RowState == DataRowState.Deleted ) {
							SetObject( mySectionRow[0, DataRowVersion.Original].ToString(), null );
						}
					}
					AcceptChanges();
				}
				// Each child is matched against the table named after its own last path segment.
				if ( pIncludeChildSections ) {
					foreach ( string sChildSectionName in GetChildSectionNames() ) {
						using ( Configuration.ConfigurationSection cChildSection = GetChildSection( sChildSectionName, false ) ) {
							cChildSection.UpdateFromDataSet( ref pData, pIncludeChildSections );
						}
					}
				}
			}
			/// <summary>
			/// Builds a dataset based on the configuration section
			/// </summary>
			/// <param name="pIncludeChildSections">If set true child sections will be included</param>
			/// <returns></returns>
			public DataSet BuildDataSet( bool pIncludeChildSections ) {
				// After AcceptChanges every row is Unchanged, which UpdateFromDataSet still
				// applies. Rows deleted from the returned set then become Deleted and are removed
				// on import.
				DataSet result = new DataSet();
				BuildDataTable( pIncludeChildSections, ref result );
				result.AcceptChanges();
				return result;
			}
			/// <summary>
			/// Private method for building datatables recursively from sections
			/// </summary>
			/// <param name="pIncludeChildSections">Indicates if child sections should be included</param>
			/// <param name="pResultSet">Destination dataset</param>
			private void BuildDataTable( bool pIncludeChildSections, ref DataSet pResultSet ) {
				DataTable mySection = new DataTable( SectionName );

				mySection.BeginInit();
				mySection.Columns.Add( "Property", typeof( System.String ) );
				mySection.Columns.Add( "Value", typeof( System.Object ) );
				mySection.EndInit();

				mySection.BeginLoadData();
				foreach ( string sValueName in GetValueNames() ) {
					mySection.Rows.Add( new object[] { sValueName, GetObject( sValueName ) } );
				}
				mySection.EndLoadData();
				mySection.AcceptChanges();

				// Throws when two sections in the tree share a last path segment, for example two
				// children named the same at different depths.
				if ( pResultSet.Tables.Contains( SectionName ) )
					throw new InvalidOperationException( "Section already added" );
				pResultSet.Tables.Add( mySection );
				if ( pIncludeChildSections ) {
					foreach ( string sChildSectionName in GetChildSectionNames() ) {
						GetChildSection( sChildSectionName, true ).BuildDataTable( pIncludeChildSections, ref pResultSet );
					}
				}
			}
			
			
			/// <summary>
			/// Values modified since the last AcceptChanges
			/// </summary>
			private Hashtable mModifiedRows;

					
			/// <summary>
			/// Cached values of the registry key
			/// </summary>
			private Hashtable mCachedData;
			
			private readonly object mUpdateLock = new object();
				
			private bool mIsDirty = false;
			private bool mIsReadOnly = false;
			private bool mIsTempLocked = false;
			private String mMyPath = "";

			private Microsoft.Win32.RegistryKey mMyKey = null;

			private Tools.RegistryMonitor mKeyMonitor = null;
		}



		#endregion		
	}
}
