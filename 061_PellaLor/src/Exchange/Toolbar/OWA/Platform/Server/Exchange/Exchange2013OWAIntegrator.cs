namespace PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange {
	#region Using Directives

	using System.Runtime.InteropServices;

	#endregion

	/// <summary>
	/// The toolbar's integration into the web mail pages of Exchange2013 (its ASP.NET pages, through the HTTP module).
	/// </summary>
	[ComVisible(false)]
	internal sealed class Exchange2013OWAIntegrator : ExchangeOWAIntegratorBase {
		internal static readonly string[] SHOULD_FILTER_CONTENT_FILENAMES = new string[] { "default.aspx" };
		internal static readonly string[] SHOULD_FILTER_CONTENT_TYPES = new string[] { "text/html" };

		internal Exchange2013OWAIntegrator(int filenameIndex) :
			base ( filenameIndex ) {
		}

		protected override int ExchangeVersionYear {
			get { return 2013; }
		}
	}
}
