/*
 * Answers Outlook toolbar web proxy posts by reading the form fields "type", "data" and "smtp".
 * For type 2 with both strings non-empty, it base64-decodes the data and passes the recipient
 * address and bytes to the toolbar service module through the administration client's plugin
 * remoting. A byte-array result is written straight back. Every other path writes the no-data
 * payload instead. The handler keeps no fields, so reusing one instance shares nothing between
 * requests.
 */
namespace PellaLor.Exchange.Administration.Controls.HttpModule.Toolbar
{
    using System;
    using System.Web;
    using PellaLor.Common;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Web.Controls.Administration.Client;
    using PellaLor.Common.Web.Administration.Client;
    using PellaLor.Enterprise.Administration;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;

    /// <summary>
    /// Handles Outlook Toolbar WebProxy Requests.
    /// </summary>
    public sealed class ExchangeToolbarHttpHandler : IHttpHandler
    {
        #region IHttpHandler Members

        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="T:IHttpHandler"/> instance.
        /// </summary>
        /// <returns>
        /// true if the <see cref="T:IHttpHandler"/> instance is reusable; otherwise, false.
        /// </returns>
        public bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">An <see cref="T:HttpContext"/> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
        public void ProcessRequest(HttpContext context)
        {
            // No caching, so every toolbar poll reaches the service instead of getting a stale
            // binary reply.
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.ContentType = "application/octet-stream";

            int requestType;
            // A missing or non-numeric "type" makes TryParse return false, which falls through to
            // the no-data output.
            if (Int32.TryParse(context.Request.Form["type"], out requestType))
            {
                if (requestType == 2)
                {
                    String toolbarData = context.Request.Form["data"];
                    String recipientSmtp = context.Request.Form["smtp"];

                    if (!String.IsNullOrEmpty(toolbarData) && !String.IsNullOrEmpty(recipientSmtp))
                    {
                        // Arguments go in order: recipient address, then decoded bytes. Malformed
                        // base64 in "data" makes FromBase64String throw a FormatException rather
                        // than reaching the no-data output.
                        Object response = ExchangeToolbarHttpHandler.PluginMethodInvocation(
                            ToolbarServiceConstants.MODULE_GUID,
                            "ProcessWebProxyToolbarCommand",
                            true,
                            recipientSmtp, Convert.FromBase64String(toolbarData));

                        // A null result or any non-byte-array result gives null here, so the
                        // no-data payload is sent.
                        byte[] serializedResponse = response as byte[];
                        if (serializedResponse != null)
                        {
                            context.Response.BinaryWrite(serializedResponse);
                            context.Response.End();
                            // Returning skips the fallback write below, so a valid reply is never
                            // followed by the no-data bytes.
                            return;
                        }
                    }
                }
            }

            // Issue erroneous output.
            context.Response.BinaryWrite(UserOutlookToolbarConfigurationMailHandler.WebProxyNoDataAvailable);
            context.Response.End();
        }

        private static Object PluginMethodInvocation(Guid moduleGUID, String methodName, bool returnValueExpected, params Object[] parameters)
        {
            Object[] parametersConv = null;

            if (parameters != null)
            {
                int parametersLength = parameters.Length;
                parametersConv = new Object[parametersLength];
                // Copies the arguments one by one into a fresh array of the same length; two
                // arguments give a two-element array.
                for (int parameterLCV = 0; parameterLCV != parametersLength; parameterLCV++)
                {
                    parametersConv[parameterLCV] = parameters[parameterLCV];
                }
            }

            // The remote call takes the arguments before the return-value flag, the reverse of
            // this helper's parameter order.
            return ((IPluginRemoting)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).PluginMethodInvocation(moduleGUID, methodName, parametersConv, returnValueExpected);
        }

        #endregion IHttpHandler Members
    }
}
