using System.IO;
using System.Net;

namespace PellaLor.Common.Net.Http.AspNet
{
	/// <summary>
	/// HTTP server that serves a web application: static files itself, everything else through
	/// ASP.NET
	/// </summary>
	public class AspNetHttpServer : HttpServer
	{
		/// <summary>
		/// Serves the given application at the given address and port
		/// </summary>
		public AspNetHttpServer(AspNetHttpApplicationConfiguration httpApplicationConfiguration, IPAddress address, int port)
			: base(address, port, httpApplicationConfiguration.PhysicalDirectory)
		{
			this.AddRequestHandler(new StaticHttpRequestHandler(httpApplicationConfiguration));
			this.AddRequestHandler(new AspNetRequestHandler(httpApplicationConfiguration));
		}

		/// <summary>
		/// The product's web site: the App folder of the installation (the folder of the programs' bin, where the
		/// site's web.config, templates and resources stand) at the root of the server
		/// </summary>
		public static AspNetHttpApplicationConfiguration DefaultHttpApplicationConfiguration
		{
			get
			{
				return new AspNetHttpApplicationConfiguration("/", Path.Combine(Configuration.InstallationPath, "App"));
			}
		}
	}
}
