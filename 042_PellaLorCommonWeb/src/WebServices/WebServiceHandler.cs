using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.Services;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.WebServices;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Resources;

namespace PellaLor.Common.Web.WebServices
{
	/// <summary>
	/// Chooses the handler per request from a fixed name-to-type table, and writes "Unknown web
	/// service" when nothing matches.
	/// </summary>
	public class WebServiceHandler : IHttpHandlerFactory
	{
		private const string WEB_SERVICE_QUERY_PARAMETER = "webservice";
		private const string SERVICE_SUFFIX = ".asmx";
		private static readonly Dictionary<string, Type> _webServiceList;

		/// <summary>
		/// Initializes the <see cref="WebServiceHandler"/> class.
		/// </summary>
		static WebServiceHandler()
		{
			// The table is fetched once through the administration client when the type is first
			// used. Services added later are not seen until the process restarts.
			IAdminInteraction administrationClientInteraction = IPCClientInteractionFactory<IAdminInteraction,
				IPCAdministrationClientInteractionConfiguration,
				ClientAdministrationInterface>.Current;

			_webServiceList = administrationClientInteraction.GetWebserviceList();
		}

		#region IHttpHandlerFactory Members
		/// <summary>
		/// Gets the handler.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="requestType">Type of the request.</param>
		/// <param name="url">The URL.</param>
		/// <param name="pathTranslated">The path translated.</param>
		/// <returns>
		/// The <see cref="System.Web.IHttpHandler"/>.
		/// </returns>
		public virtual IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			try
			{
				Uri uri = context.Request.Url;
				// The service name is the last path segment, or the one before it, with ".asmx"
				// removed and lower-cased.
				string serviceName = GetWebServiceName(uri.Segments);
				if (!string.IsNullOrEmpty(serviceName))
				{
					// A name missing from the table throws here, and the catch below turns that
					// into the "Unknown web service" reply.
					Type type = _webServiceList[serviceName];
					return WebServiceHandlerFactoryManager.GetHandler(context, requestType, url, pathTranslated, type);
				}
				else
				{
					context.Response.Write("Unknown web service");
				}
			}
			catch (Exception)
			{
				context.Response.Write("Unknown web service");
			}
			// Null is returned after the message has been written, in both the empty-name case and
			// the failure case.
			return null;
		}

		/// <summary>
		/// Releases the handler.
		/// </summary>
		/// <param name="handler">The handler.</param>
		public void ReleaseHandler(IHttpHandler handler)
		{
			// This method is not implemented
		}

		#endregion

		/// <summary>
		/// Gets the name of the web service.
		/// </summary>
		/// <param name="segments">The segments.</param>
		/// <returns></returns>
		protected string GetWebServiceName(string[] segments)
		{
			string serviceName = string.Empty;

			if (segments.Length != 0)
			{
				// Lower-casing means the keys of the table must be lower-case for a lookup to
				// match.
				serviceName = segments[segments.Length - 1].Trim().ToLowerInvariant();

				if (!serviceName.Contains(SERVICE_SUFFIX))
				{
					// Handles a trailing part after the service, e.g. "/svc.asmx/Method" gives
					// segments "svc.asmx/" and "Method". The slash is stripped, giving "svc.asmx".
					// With only one segment this index is -1 and throws.
					serviceName = segments[segments.Length - 2].Trim().ToLowerInvariant().Replace("/", string.Empty);
				}

				// Assumes the name ends in ".asmx" and cuts off the last five characters, e.g.
				// "mail.asmx" becomes "mail".
				serviceName = serviceName.Substring(0, serviceName.Length - SERVICE_SUFFIX.Length);
			}

			return serviceName;
		}
	}
}
