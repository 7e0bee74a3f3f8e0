using System.Web;

namespace PellaLor.Common.Plugin.v1.Client.Web.HttpHandler
{
    /// <summary>
    /// Base of a plug-in's HTTP handler: the administration's handler factory hands it the connection to the
    /// service's plug-ins (RemotingHandle) before it serves the request (the Exchange site's ExchangeHandlerFactory).
    /// </summary>
    public abstract class BasePluginHttpHandler : IHttpHandler
    {
        /// <summary>
        /// The service's plug-in remoting, through which the handler calls its plug-in.
        /// </summary>
        public IPluginRemoting RemotingHandle { get; set; }

        public abstract void ProcessRequest(HttpContext context);

        public virtual bool IsReusable
        {
            get { return false; }
        }
    }
}
