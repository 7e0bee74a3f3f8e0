using System;
using System.Web;

using PellaLor.Common;
using PellaLor.Common.Net.Http;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Web
{
    /// <summary>
    /// HttpHandler for streaming image logo file.
    /// </summary>
    public sealed class ToolbarServiceAdministrationLogoStreamer : IHttpHandler
    {
        /// <summary>
        /// Gets a value that indicates if the instance is reusable or not.
        /// </summary>
        /// <value>Reusable.</value>
        public bool IsReusable
        {
            // Returning true lets ASP.NET reuse one instance across requests, so the handler must
            // keep no per-request state in fields.
            get { return true; }
        }

        /// <summary>
        /// Handles incoming http request.
        /// </summary>
        /// <param name="context">Current http context.</param>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // The cid query value is the key of a byte array that something else placed in the
                // application cache.
                string cacheID = context.Request["cid"];
                if (!string.IsNullOrEmpty(cacheID))
                {
                        // check cacheID
                        byte[] imageData = context.Cache[cacheID] as byte[];
                        // The entry is served only once. Removing it means a repeated request for
                        // the same cid gets 404.
                        if (imageData != null)
                        {
                            // remove data from cache !!
                            context.Cache.Remove(cacheID);

                            // print logo image data
                            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                            // The content type is always JPEG, whatever the format of the stored
                            // bytes.
                            context.Response.ContentType = "image/jpeg";
                            context.Response.OutputStream.Write(imageData, 0, imageData.Length);
                        }
                        else
                            throw new Exception("cache data missing");
                }
                else
                    throw new Exception("cacheID missing");
            }
            catch (Exception)
            {
                // Any failure, including a missing key, a missing entry or a write error, is
                // reported as 404 Not Found.
                context.Response.StatusCode = ((ExEnum<int>) HttpErrorCodeEnum.Not_Found).Value;
                context.Response.StatusDescription = HttpErrorCodeEnum.Not_Found.ToString();
            }

            // Ends the request pipeline here so no later module writes to the response.
            context.ApplicationInstance.CompleteRequest();
        }
    }
}
