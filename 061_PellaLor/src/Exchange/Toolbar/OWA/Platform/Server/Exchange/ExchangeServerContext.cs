namespace PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange {
	#region Using Directives

	using System.Runtime.InteropServices;

	using PellaLor.Exchange.Platform.Exchange.Server;

	#endregion

	/// <summary>
	/// The web mail server the toolbar runs on: its Exchange version (the installation's simple check, taken once per
	/// process) and the name under which the toolbar's commands are requested beside the web mail pages.
	/// </summary>
	[ComVisible(false)]
	internal static class ExchangeServerContext {
		/// <summary>
		/// The extension that the ISAPI extension is mapped to on IIS 6 (the last segment of a command's URL ends in it).
		/// </summary>
		internal const string COMMAND_PROCESSOR_FILEEXT = ".semowa";
		/// <summary>
		/// The last URL segment of a toolbar command, for example "/owa/toolbar.semowa?cmd=1".
		/// </summary>
		internal const string COMMAND_PROCESSOR_FILENAME = "toolbar" + COMMAND_PROCESSOR_FILEEXT;

		static ExchangeServerVersionEnum? _version;
		static readonly object _versionLock = new object ();

		/// <summary>
		/// Unknown where no Exchange server is installed. The web server initializes its applications' modules on several
		/// threads at once, and Mono's registry gives a key that another thread closes meanwhile as missing (Exchange 2016
		/// was then read as 2013): the version is read once, by one thread.
		/// </summary>
		internal static ExchangeServerVersionEnum Version {
			get {
				lock ( _versionLock ) {
					if ( _version == null )
						_version = new SimpleServerDirectory ().GetExchangeServerVersionUsingSimpleCheck ();
					return _version.Value;
				}
			}
		}
	}
}
