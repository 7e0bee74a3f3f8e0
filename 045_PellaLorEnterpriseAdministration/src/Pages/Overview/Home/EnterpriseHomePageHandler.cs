/*
 * Abstract base for "home" page handlers, serving only authenticated users. It offers helpers that
 * format resource text and split the result on '|' into separate pieces. It builds the
 * browser-cache ETag from the current usergroup's company details. It also fills the content
 * template in two passes. PostProcessContentTemplate fills the localized statistics labels and
 * re-emits placeholders {0} to {11}. ProcessRequestCallback formats the HTML template with the
 * company name, contact full name and contact email.
 */
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Resources.Text;
using System;
using System.Collections.Specialized;

namespace PellaLor.Enterprise.Administration.Pages.Overview.Home
{
    /// <summary>
    /// Base view of the enterprise home page, requires an authenticated user
    /// </summary>
    public abstract class EnterpriseHomePageHandler : EnterprisePageHandler
    {
        protected EnterpriseHomePageHandler()
            : base("home")
        { }

        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// The arguments fill {0}, {2}, {6} and {8} with the product name, and {1}, {5} and {7}
        /// with '|' separators. {3} and {4} receive numbers wrapped in spans, the first converted
        /// to the language's number format. Splitting on '|' with RemoveEmptyEntries drops empty
        /// pieces, such as one left by a separator at the very end.
        /// </summary>
        protected static string[] FormatDescription(int languageID, string text)
        {
            var strText = String.Format(text, WhitelabelConfiguration.ProductName,
                "|", WhitelabelConfiguration.ProductName, "<span class='frontpage-bottom-number'>" + Conversion.ConvertToCultureNumberFormat(8755724, languageID) + "</span>", "<span class='frontpage-bottom-number'>237</span>", "|",
                WhitelabelConfiguration.ProductName, "|", WhitelabelConfiguration.ProductName);
            return strText.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Every ':' is stripped first. Then {0} becomes empty and {1} to {4} become '|'. Empty
        /// pieces are kept, so the array always has one more element than there are pipes. Example:
        /// "A{1}B{2}C" becomes "A|B|C", giving three elements.
        /// </summary>
        protected static string[] FormatRegisteredInfo(int languageID, string text)
        {
            var strText = String.Format(text.Replace(":", String.Empty), String.Empty, "|", "|", "|", "|");
            return strText.Split(new[] { '|' });
        }

        protected override NameValueCollection InitializeI18(int languageID)
        {
            var nvc = new NameValueCollection();
            // This value is a hard-coded English phrase made uppercase, not taken from a text
            // resource.
            nvc.Add("SpamRatio", "Spam ratio".ToUpperInvariant());
            return nvc;
        }

        /// <summary>
        /// The ETag combines the language ID with the company's contact email, contact full name
        /// and name, so a change to any of them produces a new tag. Any exception, such as a failed
        /// usergroup lookup, falls back to the base class's values.
        /// </summary>
        protected override void GetBrowserCacheValues(EnterprisePageHandlerContext handlerContext, out string etag, out int secondsInCache)
        {
            try
            {
                // Resolve user
                var ug = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(EnterpriseSecurityManager.GetUserGroupID());
                etag = new BaseRequestHandler<EnterprisePageHandlerContext>.EtagBuilder(handlerContext.LanguageID)
                    .Append(ug.CompanyContactEmail)
                    .Append(ug.CompanyContactFullName)
                    .Append(ug.CompanyName)
                    .ToString();
                secondsInCache = Int32.MinValue;
            }
            catch // default values
            { base.GetBrowserCacheValues(handlerContext, out etag, out secondsInCache); }
        }

        /// <summary>
        /// Arguments 1 to 11 are localized labels, some made uppercase. Argument 0 re-emits "{0}",
        /// and arguments 12 to 22 re-emit "{1}" to "{11}", so the result still holds placeholders
        /// {0} to {11} for a later String.Format. Any literal braces in the template must be
        /// doubled.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return String.Format(dialogTemplate,
                                 "{0}", // We need to add this parameter as we fill in the details later
                                 StatisticsTextResource.GetText(languageID, 68),
                                 StatisticsTextResource.GetText(languageID, 69),
                                 StatisticsTextResource.GetText(languageID, -2147483648).ToUpperInvariant(),
                                 StatisticsTextResource.GetText(languageID, -2147483647).ToUpperInvariant(),
                                 StatisticsTextResource.GetText(languageID, -2147483646).ToUpperInvariant(),
                                 StatisticsTextResource.GetText(languageID, 6).ToUpperInvariant(),
                                 StatisticsTextResource.GetText(languageID, -2147483645).ToUpperInvariant(),
                                 StatisticsTextResource.GetText(languageID, -2147483644).ToUpperInvariant(),
                                 StatisticsTextResource.GetText(languageID, -2147483643),
                                 StatisticsTextResource.GetText(languageID, 72),
                                 StatisticsTextResource.GetText(languageID, -2147483642),
                                 "{1}", "{2}", "{3}", "{4}", "{5}", "{6}", "{7}", "{8}", "{9}", "{10}", "{11}"); // These parameters are the remaining parameters in the special template (not to be replaced here)
        }

        /// <summary>
        /// The usergroup is resolved again here. The HTML template's {0}, {1} and {2} receive the
        /// company name, contact full name and contact email, in that order.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
            var ug = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(EnterpriseSecurityManager.GetUserGroupID());
            // Add extra parameters
            handlerContext.AppendHtml(String.Format(GetHtmlTemplate(handlerContext), ug.CompanyName, ug.CompanyContactFullName, ug.CompanyContactEmail));
            handlerContext.AppendCustomJavaScript(GetCustomJavaScript(handlerContext));
            return HttpErrorCodeEnum.OK;
        }
    }
}
