namespace PellaLor.Exchange.Toolbar.OWA {
	#region Using Directives

	using System;
	using System.Runtime.InteropServices;
	using System.Security;

	using Microsoft.Win32;

	using PellaLor.Common;
	using PellaLor.Common.IO.Compression;
	using PellaLor.Exchange.Security;

	#endregion

	/// <summary>
	/// Settings of the OWA toolbar, read by the web mail server's processes (the HTTP module, the COM+ component) and
	/// written by the registration provider: the address, port and compression of the toolbar service's IPC, the
	/// logging switch and the COM+ identity. They are kept in the machine's registry under the product's root, in
	/// "OWAToolbar", so that every process on the web mail server reads the same values.
	/// </summary>
	[ComVisible(false)]
	public static class OWAToolbarConfiguration {
		internal const string REGISTRY_KEY_NAME = "OWAToolbar";

		internal static string RegistryPath {
			get { return WhitelabelConfiguration.RegistryRootPath + REGISTRY_KEY_NAME; }
		}

		/// <summary>
		/// Activity and exception logs are written only while this is set (value "LogEnabled", off when missing).
		/// </summary>
		public static bool LogEnabled {
			get { return Convert.ToInt32 ( GetValue ( "LogEnabled", 0 ) ) != 0; }
		}

		/// <summary>
		/// The COM+ application runs as the product's own account (SystemUserAccount) when this is set (value
		/// "COMUseSEMAccount", on when missing).
		/// </summary>
		public static bool COMUseSEMAccount {
			get { return Convert.ToInt32 ( GetValue ( "COMUseSEMAccount", 1 ) ) != 0; }
		}

		public static string GetOWAIpcTcpServerAddress() {
			return Convert.ToString ( GetValue ( "IpcTcpAddress", WhitelabelConfiguration.EngineIPCAddress ) );
		}

		public static int GetOWAIpcTcpPortNumber() {
			return Convert.ToInt32 ( GetValue ( "IpcTcpPort", WhitelabelConfiguration.EngineIPCPort ) );
		}

		public static CompressionTypeEnum GetOWAIpcTcpCompressionType() {
			return ( CompressionTypeEnum ) Convert.ToByte ( GetValue ( "IpcTcpCompressionType", ( int ) CompressionTypeEnum.LZ4 ) );
		}

		/// <summary>
		/// The product's own account, as its configuration stores it; false when none is stored.
		/// </summary>
		public static bool GetCOMUserAccountDetails(out string username, out string domain, out SecureString password) {
			using ( SystemUserAccount account = new SystemUserAccount () ) {
				if ( account.LoadFromStore () && !String.IsNullOrEmpty ( account.Username ) ) {
					username = account.Username;
					domain = account.Domain;
					password = account.Password == null ? null : account.Password.Copy ();
					return true;
				}
			}
			username = null;
			domain = null;
			password = null;
			return false;
		}

		/// <summary>
		/// Writes the IPC settings (the registration provider, through the configuration application).
		/// </summary>
		internal static void SetValues(string address, int port, CompressionTypeEnum compressionType) {
			using ( RegistryKey key = Registry.LocalMachine.CreateSubKey ( RegistryPath ) ) {
				key.SetValue ( "IpcTcpAddress", address, RegistryValueKind.String );
				key.SetValue ( "IpcTcpPort", port, RegistryValueKind.DWord );
				key.SetValue ( "IpcTcpCompressionType", ( int ) compressionType, RegistryValueKind.DWord );
			}
		}

		static object GetValue(string name, object defaultValue) {
			using ( RegistryKey key = Registry.LocalMachine.OpenSubKey ( RegistryPath, false ) ) {
				return key == null ? defaultValue : key.GetValue ( name, defaultValue );
			}
		}
	}
}
