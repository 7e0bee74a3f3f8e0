namespace PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange {
	#region Using Directives

	using System.Runtime.InteropServices;

	#endregion

	/// <summary>
	/// The toolbar's integration into the web mail pages of Exchange2000 (static pages, through the ISAPI filter; the toolbar's script of 2003).
	/// </summary>
	[ComVisible(false)]
	internal sealed class Exchange2000OWAIntegrator : ExchangeOWAIntegratorBase {
		internal static readonly string[] SHOULD_FILTER_CONTENT_FILENAMES = new string[] { "default.htm" };
		internal static readonly string[] SHOULD_FILTER_CONTENT_TYPES = new string[] { "text/html" };

		internal Exchange2000OWAIntegrator(int filenameIndex) :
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
