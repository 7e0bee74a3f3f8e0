using System;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins.JSON;
using PellaLor.Common.Policy.Filter.TrustedSender.Outbound;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization.Web;

namespace PellaLor.Common.Web.Plugins.Filters.TrustedSender.Web.WebMethods
{
    /// <summary>
    /// <para>Tag class that represents the plugin web method handler class for the filter endpoint.</para>
    /// <para>Web requests targeted at specific method handlers implementing <see cref="PellaLor.Common.Web.Plugins.WebMethods.IPluginWebMethodHandler" />
    /// are handled by the static <see cref="PellaLor.Common.Web.Plugins.WebMethods.PluginWebMethodRequestHandler" /> handler method.</para>
    /// </summary>
    /// <typeparam name="TREQUESTCONTEXT">The subclass type of <see cref="PellaLor.Common.Web.RequestHandlerContext" />.</typeparam>
    /// <typeparam name="TADMININTERACTION">The subclass type of <see cref="PellaLor.Common.Web.Administration.IAdminInteraction" />.</typeparam>
    public sealed class TrustedSenderFilterWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : MailFilterWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
      where TREQUESTCONTEXT : RequestHandlerContext
      where TADMININTERACTION : IAdminInteraction
    {
        #region Variables

        /// <summary>
        /// A method handler tag.
        /// </summary>
        private const string METHOD_CLEAR_TRUSTLIST = "cleartrustlist";

        #endregion
        /// <summary>
        /// Reads the plugin call data from the request body and invokes the plugin's ClearTrustList
        /// method; success returns 204 with no body.
        /// </summary>
        private static HttpErrorCodeEnum ClearTrustList(TREQUESTCONTEXT handlerContext)
        {
            PolicyPluginMethodCallRequestData pluginMessageRequestData =
              WebObjectSerializer.Deserialize<PolicyPluginMethodCallRequestData>(handlerContext.Context, true);

            PolicyPluginMethodInvocation(pluginMessageRequestData, "ClearTrustList");

            return HttpErrorCodeEnum.No_Content;
        }
        /// <summary>
        /// Gets the supported web method names which can be handled by this object.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new string[] { METHOD_CLEAR_TRUSTLIST };
            }
        }
        /// <summary>
        /// Callback fired by the request handler when the request is ready to be processed by this object.
        /// </summary>
        /// <param name="handlerContext">The shared application context for request handlers.</param>
        /// <returns>The <see cref="HttpErrorCodeEnum" /> status of the request.</returns>
        protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
        {
            // The first 32 characters of the context name are skipped and the rest is taken as the
            // method name; a name shorter than 32 characters makes Substring throw.
            string handlingMethodName = handlerContext.ContextName.Substring(32);

            switch (handlingMethodName)
            {
                // Matching is exact and case-sensitive against METHOD_CLEAR_TRUSTLIST.
                case METHOD_CLEAR_TRUSTLIST:
                    {
                     return   ClearTrustList(handlerContext);
                    }
            }

            // Any other method name is answered with Not Found.
            return HttpErrorCodeEnum.Not_Found;
        }

        /// <summary>
        /// <para>Gets a list of module guids which are supported by the plugin (both in and out).</para>
        /// <para>Assert: Shall not be null, nor empty.</para>
        /// </summary>
        public override System.Guid[] ModuleGuids
        {
            get 
            {
                // Must stay non-null and non-empty; only the outbound trusted sender module is
                // listed.
                return new Guid[] { Common.Policy.Filter.TrustedSender.Outbound.TrustedSenderFilter.MODULE_GUID };
            }
        }
    }
}
