/*
 * Builds the web method context, taking the method name from a URL of the form /wm/name.
 */
namespace PellaLor.Enterprise.Administration.WebMethods
{
    using System;

    using System.Web;
    using PellaLor.Common.Web;
    using PellaLor.Common;

    public class EnterpriseWebMethodContext : EnterpriseRequestHandlerContext
    {
        public EnterpriseWebMethodContext(HttpContext context)
            : base(DetermineMethodName(context.Request), context)
        {
        }

        private static string DetermineMethodName(HttpRequest request)
        {
            string[] segments = request.Url.Segments;
            //INVARIANT: the url is along the lines of /wm/methodname
            if (segments.Length == 3 && segments[0] == "/" && segments[1].StringCompareIgnoreCase("wm/"))
            {
                // For /wm/AutoCompleteMailbox the segments are /, wm/ and AutoCompleteMailbox,
                // which gives autocompletemailbox. Any other shape yields null.
                return segments[2].Replace("/", string.Empty).ToLowerInvariant();
            }
            return null;
        }
    }
}
