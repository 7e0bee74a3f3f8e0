using System.Web;

namespace PellaLor.Common.Plugin.v1.Client.Web.HttpHandler
{
    /// <summary>
    /// A handler that serves signed-in users only: the administration's handler factory sends a request that is
    /// not authenticated to the login page instead (the Exchange site's ExchangeHandlerFactory).
    /// </summary>
    public interface ISecureHttpHandler : IHttpHandler
    {
    }
}
