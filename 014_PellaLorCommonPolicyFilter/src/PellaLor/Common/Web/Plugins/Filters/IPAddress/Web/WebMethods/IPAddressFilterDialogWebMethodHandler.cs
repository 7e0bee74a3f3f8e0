/*
 * Handles the web method "validateipaddressentry" for the IP filter dialog. A POST request
 * carrying a non-empty "entry" value is parsed with ExIPAddressEntryParser. The result is returned
 * as IPAddressEntryValidationResultData JSON. Unknown method names get Not_Found.
 */
using System;
using System.Web;
using PellaLor.Common.Policy.Filter.IPAddress;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Policy.Filter.IPAddress.Inbound;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Plugins.Filters.IPAddress.Web.JSON;
using PellaLor.Common.Web.Administration;

namespace PellaLor.Common.Web.Plugins.Filters.IPAddress.Web.WebMethods
{
    public sealed class IPAddressFilterDialogWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : MailFilterWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
          where TREQUESTCONTEXT : RequestHandlerContext
          where TADMININTERACTION : IAdminInteraction
    {
        private const string METHOD_VALIDATE_IPADDRESSENTRY = "validateipaddressentry";

        /// <summary>
        /// Any request that does not produce output falls through to the throw. That covers a verb
        /// other than POST and also a POST with a missing or empty "entry". Both get the same
        /// Method_Not_Allowed JSONException.
        /// </summary>
        private static HttpErrorCodeEnum ValidateIPAddressEntry(TREQUESTCONTEXT handlerContext)
        {
            if (handlerContext.HttpVerb == HttpVerbEnum.POST)
            {
                string entry = handlerContext.GetRequestValue("entry", String.Empty);
                if (!String.IsNullOrEmpty(entry))
                {
                    IPAddressEntryValidationResultData data =
                        new IPAddressEntryValidationResultData(ExIPAddressEntryParser.Parse(entry));
                    // Text the parser cannot read still returns normally; the result data then
                    // reports valid false instead of an error code.
                    return JSONHelper.OutputJSON(handlerContext, data);
                }
            }

            throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
        }

        /// <summary>
        /// Must list the same names that the switch in ProcessRequestCallback handles.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new[] { METHOD_VALIDATE_IPADDRESSENTRY };
            }
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
        {
            // Compares ContextName from its 33rd character onward with the method names. A
            // ContextName shorter than 32 characters makes Substring throw
            // ArgumentOutOfRangeException.
            switch (handlerContext.ContextName.Substring(32))
            {
                case METHOD_VALIDATE_IPADDRESSENTRY:
                    return ValidateIPAddressEntry(handlerContext);
            }

            // Any suffix not matched above maps to Not_Found rather than an exception.
            return HttpErrorCodeEnum.Not_Found;
        }

        public override Guid[] ModuleGuids
        {
            get
            {
                return new[] { IPAddressFilter.MODULE_GUID };
            }
        }

    }
}
