namespace PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange {
	#region Using Directives

	using System.Runtime.InteropServices;

	#endregion

	/// <summary>
	/// The toolbar's integration into the web mail pages of Exchange2003 (static pages, through the ISAPI filter).
	/// </summary>
	[ComVisible(false)]
	internal sealed class Exchange2003OWAIntegrator : ExchangeOWAIntegratorBase {
		internal static readonly string[] SHOULD_FILTER_CONTENT_FILENAMES = new string[] { "default.htm" };
		internal static readonly string[] SHOULD_FILTER_CONTENT_TYPES = new string[] { "text/html" };

		internal Exchange2003OWAIntegrator(int filenameIndex) :
			base ( filenameIndex ) {
		}

		protected override int ExchangeVersionYear {
			get { return 2003; }
		}

		internal override bool CacheableFile {
			get { return true; }
		}
	}
}
