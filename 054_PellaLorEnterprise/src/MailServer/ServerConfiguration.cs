/*
 * Loads facts about the mail server once, in a static constructor, into static fields that the
 * read-only properties then return. When Configuration reports Exchange 2007, the values come from
 * a COM method call through a wrapper, and the install path comes from the local machine registry.
 * Otherwise a CDOEXM ExchangeServer is opened read-only on the configured server name, and its
 * properties and fields are read. Both paths then read FixedMailboxDomain from the same
 * configuration section and trim it. An exception in the static constructor leaves the type
 * unusable for the rest of the process.
 */
using System;
using System.Collections.Specialized;
using System.Collections;
using System.Diagnostics;

using Microsoft.Win32;

using ADODB;
using CDO;

using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Query data about the exchange server
	/// </summary>
	[DebuggerStepThrough]
	internal class ServerConfiguration
	{
		#region Private Fields
		private static string _directoryServer;
		private static string _exchangeVersion;
		/// <summary>
		/// Assigned only on the non-2007 path, so for Exchange 2007 it stays 0; _serverType and
		/// _storageGroups likewise keep their defaults there.
		/// </summary>
		private static int _version;
		private static string _serverName; 
		private static CDOEXMServerType _serverType;
		private static string[] _storageGroups;
		private static string _adsPath;
		private static string _distinguishedName;
		private static string _installPath;
		private static string _fixedMailboxDomain = "";
		#endregion
		
		[DebuggerHidden]
		static ServerConfiguration()
		{
			if(Configuration.ExchangeVersion == ExchangeServerVersion.Exchange_2007)
			{
				using(COMWrapper wrapper = new COMWrapper("PellaLor.ExchangeServer2007"))
				{
					object[] result= new object[5];
					
					// The fields are filled only when the call returns true; otherwise they stay
					// null.
					if(Convert.ToBoolean(wrapper.callMethod("GetExchangeServer", ref result, new bool[] { true, true, true, true, true })))
					{
						_directoryServer = Convert.ToString(result[0]);
						_exchangeVersion = Convert.ToString(result[1]);
						_serverName = Convert.ToString(result[2]);
						_adsPath = Convert.ToString(result[3]);
						_distinguishedName = Convert.ToString(result[4]);			
					}
				}

				using(Configuration.ConfigurationSection cs  = Configuration.GetSection("Software\\PellaLor\\Enterprise\\Modules\\MSExchange",true, false))
				{
					_fixedMailboxDomain = cs.GetString("FixedMailboxDomain", "");
					if (cs.GetString("FixedMailboxDomain", "") != "")
						_fixedMailboxDomain = cs.GetString("FixedMailboxDomain", "");
				}
				_fixedMailboxDomain = _fixedMailboxDomain.Trim();

				// A missing Setup key leaves _installPath null; an existing key is closed right
				// after its value is read.
				RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\Setup", false);
				if (rk != null)
				{
					_installPath = Convert.ToString(rk.GetValue("Services",""));
					rk.Close();
					rk = null;
				}
			}
			else
			{
				ExchangeServer es = new ExchangeServer();
				es.DataSource.Open(Configuration.ExchangeServerName, null,
					ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

				_directoryServer = es.DirectoryServer;
				_exchangeVersion = es.ExchangeVersion;
				_serverName = es.Name;
				_serverType = es.ServerType;

				// Copies the COM array into a string[]; ArrayList.ToArray throws
				// InvalidCastException if any element is not a string.
				ArrayList tmp = new ArrayList(es.StorageGroups as Array);
				_storageGroups = tmp.ToArray(typeof(string)) as string[];

				_adsPath = es.Fields["ADsPath"].Value.ToString();
				_distinguishedName = es.Fields["distinguishedName"].Value.ToString();
				_installPath = es.Fields["msExchInstallPath"].Value.ToString();
				// Takes the second space-separated word and drops its dots, so for "X 6.5 Y" the
				// word "6.5" becomes 65; a version string with no space or a non-numeric second
				// word throws.
				_version = int.Parse( _exchangeVersion.Split(' ')[1].Replace(".", "") );

				using(Configuration.ConfigurationSection cs  = Configuration.GetSection("Software\\PellaLor\\Enterprise\\Modules\\MSExchange",true, false))
				{
					_fixedMailboxDomain = cs.GetString("FixedMailboxDomain", "");
					if (cs.GetString("FixedMailboxDomain", "") != "")
						_fixedMailboxDomain = cs.GetString("FixedMailboxDomain", "");
				}
				_fixedMailboxDomain = _fixedMailboxDomain.Trim();
			}
		}		

		#region Public Public
		public static string DirectoryServer
		{
			get { return _directoryServer; }
		}

		public static string FullVersion
		{
			get { return _exchangeVersion; }
		}

		public static int Version
		{
			get { return _version; }
		}

		public static string MachineName
		{
			get { return _serverName; }
		}

		/// <summary>
		/// On the 2007 path _serverType is never assigned, so the comparison is made against the
		/// enum's default value.
		/// </summary>
		public static bool IsBackendServer
		{
			get { return _serverType == CDOEXMServerType.cdoexmBackEnd; }
		}

		public static string[] StorageGroups
		{
			get { return _storageGroups; }
		}

		public static string DistinguishedName
		{
			get { return _distinguishedName; }
		}

		public static string InstallPath
		{
			get { return _installPath; }
		}

		/// <summary>
		/// Builds a new collection on each read, so callers' changes do not reach the stored
		/// fields; StorageGroups and FixedMailboxDomain are not included.
		/// </summary>
		public static NameValueCollection GetExceptionDetails
		{
			get
			{
				NameValueCollection result = new NameValueCollection();
				result.Add("DirectoryServer", _directoryServer);
				result.Add("FullVersion", _exchangeVersion);
				result.Add("Version", _version.ToString());
				result.Add("MachineName", _serverName);
				result.Add("IsBackendServer", (_serverType == CDOEXMServerType.cdoexmBackEnd).ToString());
				result.Add("DistinguishedName", _distinguishedName);
				result.Add("InstallPath", _installPath);

				return result;
			}
		}

		public static string FixedMailboxDomain
		{
			get { return _fixedMailboxDomain; }
		}
		#endregion
	}
}
