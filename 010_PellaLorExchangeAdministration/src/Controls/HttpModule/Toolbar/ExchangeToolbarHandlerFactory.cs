namespace PellaLor.Exchange.Administration.Controls.HttpModule.Toolbar
{
    using System.Linq;
    using System.Web;
    using PellaLor.Common;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Web.Controls.Administration.Client;
    using PellaLor.Enterprise.Administration;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;

    /// <summary>
    /// Create an instance of the request type.
    /// </summary>
    public sealed class ExchangeToolbarHandlerFactory : IHttpHandlerFactory
    {
        #region IHttpHandlerFactory Members

        /// <summary>
        /// Gets the <see cref="T:IHttpHandler"/> instance to use for processing a request.
        /// </summary>
        /// <param name="context">The <see cref="T:HttpContext"/> instance that provides access to the intrinsic objects for an HTTP request.</param>
        /// <param name="requestType">The HTTP data transfer method used by the client, GET or POST.</param>
        /// <param name="url">The raw URL requested.</param>
        /// <param name="pathTranslated">The physical path that is mapped from the virtual path indicated in the url parameter.</param>
        /// <returns>
        /// Returns an <see cref="T:IHttpHandler"/> instance of the specified type, selected based on the processor mapping.
        /// </returns>
        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            // A new handler is made per request even though the handler reports itself reusable.
            return new ExchangeToolbarHttpHandler();
        }

        /// <summary>
        /// Enables a factory to reuse an existing handler instance.
        /// </summary>
        /// <param name="handler">The <see cref="T:IHttpHandler"/> object to reuse.</param>
        public void ReleaseHandler(IHttpHandler handler)
        {
        }

        #endregion IHttpHandlerFactory Members
    }
}
