/*
 * Answers requests to Toolbar.axd. When the form field type is 2 and both data and smtp are
 * non-empty, it Base64-decodes data, passes it with smtp to the toolbar module's
 * ProcessWebProxyToolbarCommand, and writes any returned byte array. Every other case writes the
 * WebProxyNoDataAvailable bytes.
 */
using System;
using System.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.HttpHandler;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Web.HttpHandler
{
    public sealed class OutlookToolbarHttpHandler<TADMININTERACTION> : SolutionHttpHandlerBase<TADMININTERACTION>
       where TADMININTERACTION : IAdminInteraction
    {
        public override string Url
        {
            get { return "Toolbar.axd"; }
        }

        public override void ProcessRequest(HttpContext context)
        {
            // The no-cache policy and the binary content type apply to the command result and to
            // the fallback alike.
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.ContentType = "application/octet-stream";

            int type;

            // A missing or non-numeric type fails TryParse and falls through to the fallback.
            if (int.TryParse(context.Request.Form["type"], out type))
            {
                if (type == 2)
                {
                    string data = context.Request.Form["data"];

                    if (!string.IsNullOrEmpty(data))
                    {
                        string smtp = context.Request.Form["smtp"];

                        if (!string.IsNullOrEmpty(smtp))
                        {
                            // Invalid Base64 in data makes Convert.FromBase64String throw
                            // FormatException, which is not caught here.
                            object result = PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "ProcessWebProxyToolbarCommand", true, smtp, Convert.FromBase64String(data));
                            byte[] resultByteArray = result as byte[];

                            if (resultByteArray != null)
                            {
                                context.Response.BinaryWrite(resultByteArray);
                                context.Response.End();

                                // This return keeps the fallback bytes from being written after
                                // the result.
                                return;
                            }
                        }
                    }
                }
            }

            context.Response.BinaryWrite(UserOutlookToolbarConfigurationMailHandler.WebProxyNoDataAvailable);
            context.Response.End();
        }
    }
}
