using System;
using System.IO;
using System.Web;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Web.Controls;
using Xunit;

namespace PellaLor.Tests.Web
{
	/// <summary>
	/// The PellaLor.axd handler factory base: the "sfh" parameter of a URL that BuildHandlerUrl made names the
	/// handler the factory creates.
	/// </summary>
	public class HttpHandlerFactoryTests
	{
		/// <summary>A site's handler factory that maps no short names of its own.</summary>
		private sealed class SiteHttpHandlerFactory : DynamicHttpHandlerFactory
		{
		}

		private static IHttpHandler GetHandler(string url)
		{
			int query = url.IndexOf('?');
			HttpContext context = new HttpContext(
				new HttpRequest("PellaLor.axd", "http://127.0.0.1/" + url, query < 0 ? "" : url.Substring(query + 1)),
				new HttpResponse(TextWriter.Null));
			return new SiteHttpHandlerFactory().GetHandler(context, "GET", url, null);
		}

		[Fact]
		public void TheHandlerNamedByItsUrlIsCreated()
		{
			string url = ResourceExtractionHttpHandler.BuildResourceUrl(
				"PellaLor.Common.Resources.Web.Scripts.JavaScript.ZeroClipboard.ZeroClipboard.min.js", "text/javascript", typeof(DynamicHttpHandlerFactory).Assembly);

			Assert.StartsWith("PellaLor.axd?sfh=", url);
			Assert.IsType<ResourceExtractionHttpHandler>(GetHandler(url));
		}

		[Fact]
		public void ATypeThatIsNoHandlerIsNotCreated()
		{
			HttpException unknown = Assert.Throws<HttpException>(() => GetHandler("PellaLor.axd?sfh=" + HttpUtility.UrlEncode(typeof(System.Collections.ArrayList).AssemblyQualifiedName)));
			Assert.Equal(404, unknown.GetHttpCode());
			Assert.Throws<ArgumentException>(() => DynamicHttpHandlerFactory.BuildHandlerUrl(typeof(string)));
		}
	}
}
