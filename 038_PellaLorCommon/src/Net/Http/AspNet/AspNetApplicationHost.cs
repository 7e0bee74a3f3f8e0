using System;
using System.Web;

namespace PellaLor.Common.Net.Http.AspNet
{
	/// <summary>
	/// Lives in the web application's domain and runs the requests handed across to it
	/// </summary>
	internal sealed class AspNetApplicationHost : MarshalByRefObject
	{
		/// <summary>
		/// Runs the request through ASP.NET and returns its response by value
		/// </summary>
		/// <param name="request">The request (serialized across the domains)</param>
		/// <param name="relativePath">The requested path relative to the application</param>
		public AspNetWorkerResponse ProcessRequest(IRequestData request, string relativePath)
		{
			AspNetWorkerResponse response = new AspNetWorkerResponse();
			AspNetWorkerRequest workerRequest = new AspNetWorkerRequest(request, relativePath, response);
			HttpRuntime.ProcessRequest(workerRequest);
			workerRequest.WaitForEndOfRequest();
			return response;
		}

		/// <summary>
		/// The web application's domain
		/// </summary>
		public AppDomain Domain
		{
			get { return AppDomain.CurrentDomain; }
		}

		/// <summary>
		/// The host lives as long as its domain
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
