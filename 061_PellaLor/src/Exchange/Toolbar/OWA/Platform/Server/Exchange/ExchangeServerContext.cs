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

		/// <summary>
		/// Unknown where no Exchange server is installed.
		/// </summary>
		internal static ExchangeServerVersionEnum Version {
			get {
				if ( _version == null )
					_version = new SimpleServerDirectory ().GetExchangeServerVersionUsingSimpleCheck ();
				return _version.Value;
			}
		}
	}
}
