/*
 * Hooks into the ASP.NET pipeline of an OWA site to serve the toolbar's command endpoint and
 * rewrite selected OWA responses. Handlers are attached only when the Exchange server version is
 * known. After authentication, requests for the command processor file go to
 * ExchangeOWACommandProcessor and are ended, while requests for the ISAPI dll get an empty 404.
 * When request state is released, a 200 response whose content type and file name match the
 * running version's lists gets an ExchangeOWAIntegratorFilter on its output and has caching turned
 * off.
 */
namespace PellaLor.Exchange.Toolbar.OWA.HttpModule {
	#region Using Directives

	using System;
	using System.Runtime.InteropServices;
	using System.Web;

	using PellaLor.Common;
	using PellaLor.Common.Net.Http;

	using PellaLor.Exchange.Platform.Exchange.Server;
	using PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange;
	using PellaLor.Exchange.Toolbar.OWA.Processing;

	#endregion

	[ComVisible(false)]
	public sealed class OWAIntegratorHttpModule : IHttpModule {
		public OWAIntegratorHttpModule() {
		}

		#region IHttpModule Members

		public void Dispose() {
			GC.SuppressFinalize (this);
		}

		public void Init(HttpApplication context) {
			// With an unknown version no handlers are attached, so the module leaves every request
			// unchanged.
			if ( ExchangeServerContext.Version != ExchangeServerVersionEnum.Unknown ) {
				context.PostAuthenticateRequest += new EventHandler ( context_PostAuthenticateRequest );
				context.ReleaseRequestState += new EventHandler ( context_ReleaseRequestState );
			}
		}

		#endregion

		private static void context_PostAuthenticateRequest(object sender, EventArgs e) {
			HttpContext app = ((HttpApplication) sender).Context;
			HttpRequest request = app.Request;
			HttpResponse response = app.Response;

			string[] segments = request.Url.Segments;
			// The last URL segment is taken as the file name; for /owa/x.aspx the segments are
			// "/", "owa/" and "x.aspx".
			string filename = segments [ segments.Length - 1 ];
			// Exact, case-sensitive comparison, unlike the dll check below.
			if ( filename == ExchangeServerContext.COMMAND_PROCESSOR_FILENAME ) {
				// A false result marks the response no-cache. CompleteRequest then jumps to
				// EndRequest, skipping ReleaseRequestState, so command replies are never filtered.
				if ( ExchangeOWACommandProcessor.ProcessRequest ( new ExHttpContext ( app ) ) == false )
					response.Cache.SetCacheability ( HttpCacheability.NoCache );
				app.ApplicationInstance.CompleteRequest ();
			}
			else if ( Functions.StringCompareIgnoreCase ( filename, "PellaLor.Exchange.Toolbar.ISAPI.dll" ) ) {
				// Direct access to the ISAPI Filter dll is not allowed.
				response.StatusCode = 404;
				// Drops any body, so the 404 is sent empty.
				response.SuppressContent = true;

				app.ApplicationInstance.CompleteRequest ();
			}
		}

		private static void context_ReleaseRequestState(object sender, EventArgs e) {
			HttpContext app = ( ( HttpApplication ) sender ).Context;
			HttpRequest request = app.Request;
			HttpResponse response = app.Response;

			// Only 200 responses are considered; errors and redirects keep their original output.
			if ( response.StatusCode == HttpErrorCodeEnum.OK.Value ) {
				ExchangeOWAIntegratorFilter filter = GetOWAIntegratorFilter ( request, response );
				if ( filter != null ) {
					response.Filter = filter;
					response.Cache.SetCacheability ( System.Web.HttpCacheability.NoCache );
				}
			}
		}

		/// <summary>
		/// Returns null when the URL has no segments, when the version has no case below, or when
		/// ShouldFilterContent reports no match.
		/// </summary>
		private static ExchangeOWAIntegratorFilter GetOWAIntegratorFilter(HttpRequest request, HttpResponse response) {
			ExchangeOWAIntegratorBase integrator = null;

			string[] segments = request.Url.Segments;
			if ( segments.Length != 0 ) {
				string filename = segments [ segments.Length - 1 ];

				switch ( ExchangeServerContext.Version ) {
				case ExchangeServerVersionEnum.Exchange2019:
					// Every case asks the same question against that version's integrator lists
					// and passes the matched file-name index to the integrator's constructor.
					int iX = ShouldFilterContent ( filename, response.ContentType, Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES, Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES );
					if ( iX != Int32.MinValue )
						integrator = new Exchange2019OWAIntegrator ( iX );
					break;
				case ExchangeServerVersionEnum.Exchange2016:
					int kX = ShouldFilterContent ( filename, response.ContentType, Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES, Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES );
					if ( kX != Int32.MinValue )
						integrator = new Exchange2016OWAIntegrator ( kX );
					break;
				case ExchangeServerVersionEnum.Exchange2013:
					int jX = ShouldFilterContent ( filename, response.ContentType, Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES, Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES );
					if ( jX != Int32.MinValue )
						integrator = new Exchange2013OWAIntegrator ( jX );
					break;
				case ExchangeServerVersionEnum.Exchange2010:
					int iiX = ShouldFilterContent ( filename, response.ContentType, Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES, Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES );
					if(iiX != Int32.MinValue)
						integrator = new Exchange2010OWAIntegrator(iiX);
					break;
				case ExchangeServerVersionEnum.Exchange2007:
					int hX = ShouldFilterContent(filename, response.ContentType, Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES, Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES);
					if(hX != Int32.MinValue)
						integrator = new Exchange2007OWAIntegrator(hX);
					break;
				case ExchangeServerVersionEnum.Exchange2003:
					int gX = ShouldFilterContent(filename, response.ContentType, Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES, Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES);
					if(gX != Int32.MinValue)
						integrator = new Exchange2003OWAIntegrator( gX );
					break;
				case ExchangeServerVersionEnum.Exchange2000:
					int fX = ShouldFilterContent(filename, response.ContentType, Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES, Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES);
					if(fX != Int32.MinValue)
						integrator = new Exchange2000OWAIntegrator(fX);
					break;
				}

				// The new filter chains onto the current response filter and encoding, so output
				// passes through the integrator before reaching the earlier stream.
				if ( integrator != null )
					// Filter will take ownership over the current response filter.
					return new ExchangeOWAIntegratorFilter ( response.Filter, response.ContentEncoding, integrator );
			}
			return null;
		}

		/// <summary>
		/// Returns the index of filename within shouldFilterContentFilenames when contentType
		/// matches an entry of shouldFilterContentTypes; otherwise it returns Int32.MinValue. Both
		/// checks use Functions.StringCompareIgnoreCase. For example, types {text/html}, names
		/// {a.aspx, b.aspx} and the inputs text/html, b.aspx return 1.
		/// </summary>
		private static int ShouldFilterContent(string filename, string contentType, string[] shouldFilterContentFilenames,
			string[] shouldFilterContentTypes) {
			// verify content type.
			for(int cx = 0, cxLen = shouldFilterContentTypes.Length; cx != cxLen; cx++) {
				if ( Functions.StringCompareIgnoreCase ( contentType, shouldFilterContentTypes [ cx ] ) ) {
					// verify URL.
					for(cx = 0, cxLen = shouldFilterContentFilenames.Length; cx != cxLen; cx++) {
						if ( Functions.StringCompareIgnoreCase ( filename, shouldFilterContentFilenames [ cx ] ) )
							// Match found.
							return cx;
					}
					// no match.
					return Int32.MinValue;
				}
			}
			// no match.
			return Int32.MinValue;
		}
	}
}
