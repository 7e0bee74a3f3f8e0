namespace PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange {
	#region Using Directives

	using System;
	using System.Globalization;
	using System.Runtime.InteropServices;

	#endregion

	/// <summary>
	/// Adds the toolbar to a web mail page of one Exchange version: the toolbar's script, which the command
	/// processor streams (command 12 with the version's year), is loaded at the end of the page's head, or of its
	/// body where it has no head. The file name index is the page's entry in the version's list of pages to filter.
	/// </summary>
	[ComVisible(false)]
	internal abstract class ExchangeOWAIntegratorBase {
		readonly int _filenameIndex;

		protected ExchangeOWAIntegratorBase(int filenameIndex) {
			_filenameIndex = filenameIndex;
		}

		/// <summary>
		/// The release year that the toolbar's script is chosen by ("exver").
		/// </summary>
		protected abstract int ExchangeVersionYear { get; }

		/// <summary>
		/// True where the filtered page is a static file, whose integrated content the web server may keep.
		/// </summary>
		internal virtual bool CacheableFile {
			get { return false; }
		}

		/// <summary>
		/// The page's content with the toolbar's script added; unchanged when it has neither a head nor a body end.
		/// </summary>
		internal string PerformIntegration(string content) {
			string script = "<script type=\"text/javascript\" src=\"" + ExchangeServerContext.COMMAND_PROCESSOR_FILENAME + "?cmd=12&" +
				"exver=" + ExchangeVersionYear.ToString ( CultureInfo.InvariantCulture ) + "\"></script>";

			int index = content.IndexOf ( "</head>", StringComparison.OrdinalIgnoreCase );
			if ( index == -1 )
				index = content.LastIndexOf ( "</body>", StringComparison.OrdinalIgnoreCase );
			return index == -1 ? content : content.Insert ( index, script );
		}
	}
}
