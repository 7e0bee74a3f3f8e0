/*
 * Handler factory whose switch on the handler-name query value has no cases. Every request falls
 * to the default branch, so GetHandler always returns null.
 */
using System.Web;
using System.Security;

using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Summary description for AdministrationHTTPHandlerFactory.
	/// </summary>
	public class AdministrationHTTPHandlerFactory : GenericHTTPHandlerFactory
	{
		#region IHttpHandlerFactory Members
        public override IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			switch(context.Request.QueryString[HandlerNameKey])
			{
				default:
					break;
			}
			
			return null;
		}

		#endregion
	}
}
