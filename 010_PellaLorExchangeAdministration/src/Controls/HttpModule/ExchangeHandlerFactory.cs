/*
 * Chooses the HTTP handler for a request from the "sfh" value of the decrypted query string. A
 * cached menu handler serves menu requests, a generic Ajax handler serves Ajax requests, and the
 * enterprise base factory handles every other value. A secure handler on an unauthenticated
 * request causes a redirect to SecureLogin.aspx that carries the current URL. Otherwise a plugin
 * handler receives the current admin interaction as its remoting handle.
 */
using System;
using System.Web;
using System.Collections.Specialized;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls.HttpModule;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;


namespace PellaLor.Exchange.Administration.Controls.HttpModule
{
	public sealed class ExchangeHandlerFactory : EnterpriseHandlerFactory
	{
		public override IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			// The query string is decrypted first, so "sfh" is read from the decrypted values and
			// not from the raw URL.
			NameValueCollection query = PellaLor.Common.Security.Cryptography.DecryptUrl(context.Request.QueryString);

			IHttpHandler handler = null;

			switch (query["sfh"])
			{
				case "MenuHttpHandler":
					// The menu handler is built only once; on a cache miss it is created with the
					// menu text resources and stored.
					handler = GetHandlerFromCache(typeof(MenuHttpHandler));
					if (handler == null)
                    {
                        handler = new MenuHttpHandler(new PellaLor.Exchange.Resources.Text.MenuDefinitionTextResources());
                        AddHandlerToCache(handler);
                    }
					break;

				case "Ajax":
					handler = GetGenericHandler<ExchangeAjaxHttpHandler>();
					break;

				default:
					handler = base.GetHandler(context, requestType, url, pathTranslated);
					break;
			}

			if (handler is ISecureHttpHandler && !context.Request.IsAuthenticated)
			{
				context.Response.Buffer = true;
				// Redirect with false does not end the request, so CompleteRequest skips the rest
				// of the pipeline, while the handler is still returned.
				context.Response.Redirect("SecureLogin.aspx?ReturnUrl=" + context.Request.Url.ToString().UrlEncode(), false);
				context.ApplicationInstance.CompleteRequest();
			}
			else
			{
				if (handler is BasePluginHttpHandler)
				{
					(handler as BasePluginHttpHandler).RemotingHandle = (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IPluginRemoting);
				}
			}

			return handler;
		}
	}
}
