using System;
using System.Threading;
using System.Web.Hosting;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Http.AspNet
{
	/// <summary>
	/// Hands requests to ASP.NET: the web application runs in its own application domain, created
	/// through System.Web's hosting API on the first request and again after ASP.NET unloaded it
	/// </summary>
	public sealed class AspNetRequestHandler : IHttpServerRequestHandler, IDisposable
	{
		private readonly AspNetHttpApplicationConfiguration _httpApplicationConfiguration;
		private readonly object _hostLock = new object();
		private AspNetApplicationHost _host;
		private bool _disposed;

		public AspNetRequestHandler(AspNetHttpApplicationConfiguration httpApplicationConfiguration)
		{
			_httpApplicationConfiguration = httpApplicationConfiguration;
		}

		public bool CanProcessRequest(IRequestData request)
		{
			return _httpApplicationConfiguration.ContainsPage(request.Page);
		}

		private AspNetApplicationHost GetHost(bool renew)
		{
			lock (_hostLock)
			{
				// a request cut off by the unload at the server's stop starts no web application anew
				if (_disposed)
				{
					throw new ObjectDisposedException(GetType().Name);
				}
				if (_host == null || renew)
				{
					_host = (AspNetApplicationHost)ApplicationHost.CreateApplicationHost(typeof(AspNetApplicationHost),
						_httpApplicationConfiguration.VirtualDirectory, _httpApplicationConfiguration.PhysicalDirectory);
				}
				return _host;
			}
		}

		public void ProcessRequest(IRequestData request, out IASCIIStringBuffer output, out HttpErrorCodeEnum errorCode)
		{
			AspNetWorkerResponse response;
			try
			{
				response = GetHost(false).ProcessRequest(request, _httpApplicationConfiguration.GetRelativePath(request.Page));
			}
			catch (AppDomainUnloadedException)
			{
				// ASP.NET unloads its domain when the application's files change
				response = GetHost(true).ProcessRequest(request, _httpApplicationConfiguration.GetRelativePath(request.Page));
			}

			using (response)
			{
				errorCode = response.StatusCode;
				ASCIIStringBuffer body = response.Body;
				output = HttpServer.OutputResponse(request.HttpVersion, response.StatusCode, response.StatusDescription,
					response.Headers, body.InternalBuffer, 0, body.Length);
			}
		}

		/// <summary>
		/// Unloads the web application when the server stops, and returns once its domain is gone. The unload aborts the
		/// threads that are in the web application's domain then, so the call into that domain is made by a thread of its
		/// own, not the stopping one. That thread unloads the domain from outside it: a domain that unloads itself from a
		/// thread of its pool, as ASP.NET's own unload does, waits for the jobs of its pool, that one among them, and at
		/// times waits for ever, which keeps the process from ending
		/// </summary>
		public void Dispose()
		{
			lock (_hostLock)
			{
				_disposed = true;
				if (_host != null)
				{
					AspNetApplicationHost host = _host;
					Thread shutdown = new Thread(() =>
					{
						try
						{
							AppDomain.Unload(host.Domain);
						}
						catch (AppDomainUnloadedException)
						{
						}
						catch (CannotUnloadAppDomainException)
						{
							// ASP.NET unloads it already
						}
					});
					shutdown.Start();
					shutdown.Join();
					_host = null;
				}
			}
		}
	}
}
