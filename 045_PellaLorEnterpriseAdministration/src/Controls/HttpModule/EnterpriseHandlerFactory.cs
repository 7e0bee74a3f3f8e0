/*
 * Picks the HTTP handler for a request from the "sfh" value of the decrypted query string. Four
 * names map to handlers in this namespace or in plugin code, and any other value is passed to the
 * base factory.
 */
using System.Web;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Controls.Data.Statistics;
using PellaLor.Enterprise.Administration.Controls.HttpHandler;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;

namespace PellaLor.Enterprise.Administration.Controls.HttpModule {
  public class EnterpriseHandlerFactory : Common.Web.Controls.HttpHandlerFactory {

    public override IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
    {
            // The query string is decrypted first, and the handler name is read from the decrypted
            // collection, not the raw one.
            DecryptedNameValueCollection linkToDecryptCollection = Cryptography.DecryptUrl(context.Request.QueryString);

 
        IHttpHandler retVal = null;
            switch (linkToDecryptCollection["sfh"])
            {
              case "GraphImage":
                            retVal = GetGenericHandler<GraphImageStreamer>();
                            break;


              
                case "Pluginv1PluginPageControlHandler":
                            // This handler needs a container page name, so it is built directly.
                            // It is looked up by type in the base class cache and is created and
                            // added only on a miss.
                            retVal = GetHandlerFromCache(typeof(PluginPageControlHttpHandler));
                            if (retVal == null)
                            {
                              retVal = new PluginPageControlHttpHandler("PluginPageContainer.aspx");
                                AddHandlerToCache(retVal);
                            }
                            break;
                case UpdateInProgressHttpHandler.HANDLER_NAME:
                            retVal = GetGenericHandler<UpdateInProgressHttpHandler>();
                            break;
                case "SolutionAdministratorLoginHttpHandler":
                            retVal = GetGenericHandler<EnterpriseSolutionAdministratorLoginHttpHandler>();
                            break;
                // A missing or unrecognized sfh value goes to the base factory's own routing.
                default:
                    retVal = base.GetHandler(context, requestType, url, pathTranslated);
                    break;

            }
            return retVal;
        }

    }
}
