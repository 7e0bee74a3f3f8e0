/*
 * Routes requests for paths with no physical file. It first rebuilds the user principal from the
 * session and authentication ticket. It then offers the request in turn to the web method, page,
 * dialog, control and HTTP handler managers, and ends the request at the first one that handles
 * it. If none does, GET requests are matched against URL patterns from plugin rewrite configs and
 * redirected. The five managers and the config list are static and shared by every module
 * instance, and the nested bootstrapper must run before the first request, because the managers
 * stay null until it does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Plugins.UrlRewrite;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.HttpModules;
using PellaLor.Enterprise.Administration.HttpModules.Compress;
using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration
{
    public abstract class EnterpriseUrlRewrite<TPAGEMANAGER, TWEBMETHODMANAGER, TDIALOGMANAGER, TCONTROLMANAGER, THTTPHANDLER> : UrlRewrite where TPAGEMANAGER : EnterprisePageManager, new() where TWEBMETHODMANAGER : EnterpriseWebMethodManager<IEnterpriseAdminInteraction>, new() where TDIALOGMANAGER : EnterpriseDialogManager, new() where TCONTROLMANAGER : EnterpriseControlManager, new() where THTTPHANDLER : EnterpriseHttpHandlerManager<IEnterpriseAdminInteraction>, new()
    {
        /// <summary>
        /// Null means the plugins have not been scanned yet; an empty list means the scan found
        /// nothing, and LegacyRewriteUrl then never scans again.
        /// </summary>
        private static List<IPluginUrlRewriteConfig> _urlRewriteConfigList = null; //must be static for performance reasons

        /// <summary>
        /// These five are created once by EnterpriseUrlRewriteBootstrapper and shared by all
        /// application instances; AttemptProcessRequest calls each of them without a null check.
        /// </summary>
        private static TPAGEMANAGER _pageManager = null;
        private static TWEBMETHODMANAGER _webMethodManager = null;
        private static TDIALOGMANAGER _dialogManager = null;
        private static TCONTROLMANAGER _controlManager = null;
        private static THTTPHANDLER _httpHandler = null;

        protected EnterpriseUrlRewrite()
        {
        }

        public override void Init(HttpApplication context)
        {
            base.Init(context);
            // Both handlers run at the end of every request, including those ended early through
            // CompleteRequest below, so a redirect issued here gets its body replaced by the safe
            // redirect page.
            context.EndRequest += EnterpriseSafeRedirectHttpModule.Application_EndRequest;
            context.EndRequest += EnterpriseSecureHttpHeadersHttpModule.Application_EndRequest;
        }

        protected override void AttemptRewriteUrl(HttpContext context)
        {
            var request = context.Request;
            // Requests for files that exist on disk are left to the normal pipeline untouched.
            if (!File.Exists(request.PhysicalPath))
            {
                // Runs before the managers so that they see the restored context.User.
                InitializeAuthentication(context);

                if (!AttemptProcessRequest(context))
                {
                    string rewrittenUrl;
                    // Only GET requests are redirected; other methods with no handler and no file
                    // fall through to the rest of the pipeline.
                    if (request.HttpMethod == "GET" && LegacyRewriteUrl(context, out rewrittenUrl))
                    {
                        context.Response.Buffer = true;
                        // Passing false keeps the response open so that CompleteRequest, not a
                        // thread abort, ends processing; the resulting 302 status is what
                        // EnterpriseSafeRedirectHttpModule checks for.
                        context.Response.Redirect(rewrittenUrl, false);
                        //Skips all events in the HTTP pipeline preceding the EndRequest event
                        context.ApplicationInstance.CompleteRequest(); //performance improvement (does not call Response.End() to prevent ThreadAbortException)
                    }
                }
                else
                {
                    // Compression is applied only to responses produced by one of the managers.
                    HttpModule.CompressContent(context);
                    //Skips all events in the HTTP pipeline preceding the EndRequest event
                    context.ApplicationInstance.CompleteRequest(); //performance improvement (does not call Response.End() to prevent ThreadAbortException)
                }
            }
        }

        private static void InitializeAuthentication(HttpContext context)
        {
            // A valid session with no ticket leaves context.User as it was; an invalid session has
            // both its session entry and its ticket removed.
            if (EnterpriseSessionManagement.IsValidSession(context))
            {
                var authenticationTicket = EnterpriseSecurityManager.GetAuthenticationTicket(context);
                if (authenticationTicket != null)
                {
                    var identity = new GenericIdentity(authenticationTicket.Username, "PellaLorFormsAuthentication");
                    // The principal carries no roles.
                    var principal = new GenericPrincipal(identity, new string[0]);

                    context.User = principal;
                }
            }
            else
            {
                EnterpriseSessionManagement.RemoveSession(context);
                EnterpriseSecurityManager.DeleteAuthenticationTicket(context);
            }
        }

        private static bool AttemptProcessRequest(HttpContext context)
        {
            // Short-circuit evaluation makes this order a priority: web methods are tried first
            // and the HTTP handler manager last, and later managers never see a request that an
            // earlier one accepted.
            return (_webMethodManager.ProcessRequest(context) || _pageManager.ProcessRequest(context) || _dialogManager.ProcessRequest(context) || _controlManager.ProcessRequest(context) || _httpHandler.ProcessRequest(context));
        }

        private bool LegacyRewriteUrl(HttpContext context, out string rewrittenUrl)
        {
            var request = context.Request;

            // Entered when the list is not loaded yet or has entries; once a scan stores an empty
            // list, this test fails and the method returns false at once.
            if (_urlRewriteConfigList == null || _urlRewriteConfigList.Count > 0)
            {
                if (_urlRewriteConfigList == null)
                {
                    _urlRewriteConfigList = GetUrlRewriteConfigTypes();
                    if (_urlRewriteConfigList == null || _urlRewriteConfigList.Count == 0)
                    {
                        rewrittenUrl = string.Empty;
                        return false;
                    }
                }

                string relativeUrlPathAndQuery = request.Url.PathAndQuery;
                // Strips one leading slash so patterns are written relative to the site root, e.g.
                // "/page/42?x=1" becomes "page/42?x=1".
                if (relativeUrlPathAndQuery[0] == '/') 
                    relativeUrlPathAndQuery = relativeUrlPathAndQuery.Remove(0, 1);

                foreach (IPluginUrlRewriteConfig config in _urlRewriteConfigList)
                {
                    // Position of the current pattern in config.UrlRewriteList, passed to
                    // RewriteUrl so the config knows which pattern matched; it restarts at zero
                    // for each config.
                    int rewriteIndex = 0;
                    foreach (string originalRelativeUrlRegEx in config.UrlRewriteList)
                    {
                        // The pattern text is first compared as a plain string against the path
                        // and query; a hit calls RewriteUrl with no parameters.
                        if (Functions.StringCompareIgnoreCase(originalRelativeUrlRegEx, relativeUrlPathAndQuery))
                        {
                            rewrittenUrl = config.RewriteUrl(EnterpriseSecurityManager.GetClientDataManager(context), rewriteIndex);
                            if (!string.IsNullOrEmpty(rewrittenUrl))
                                if (rewrittenUrl[0] != '/') rewrittenUrl = '/' + rewrittenUrl;

                            return true;
                        }

                        // The regex is unanchored and built anew for each pattern on every call. A
                        // match counts only if the pattern has at least one capture group:
                        // "page/(\d+)" against "page/42?x=1" gives two groups, so parameters is
                        // ["42"]. A pattern without groups never matches here.
                        Match urlMatch = new Regex(originalRelativeUrlRegEx, RegexOptions.IgnoreCase).Match(relativeUrlPathAndQuery);
                        var matchCount = urlMatch.Groups.Count;
                        if (urlMatch.Success && matchCount > 1)
                        {
                            var parameters = new List<string>(matchCount - 1);
                            for (int parameterIndex = 1; parameterIndex != matchCount; parameterIndex++)
                            {
                                parameters.Add(urlMatch.Groups[parameterIndex].Value);
                            }

                            rewrittenUrl = config.RewriteUrl(EnterpriseSecurityManager.GetClientDataManager(context), rewriteIndex, parameters.ToArray());
                            if (!string.IsNullOrEmpty(rewrittenUrl))
                                if (rewrittenUrl[0] != '/') rewrittenUrl = '/' + rewrittenUrl;

                            return true;
                        }

                        // Reached only when the pattern did not match, which keeps the index
                        // aligned with the list position.
                        rewriteIndex++;
                    }
                }
            }

            rewrittenUrl = string.Empty;
            return false;
        }
        /// <summary>
        /// Searches the configured plugin paths for DLLs with types implementing
        /// IPluginUrlRewriteConfig and creates one instance per type name found.
        /// </summary>
        private static List<IPluginUrlRewriteConfig> GetUrlRewriteConfigTypes()
        {
            var urlRewriteConfigList = new List<IPluginUrlRewriteConfig>();

            foreach (AssemblyInspector.AssemblyInformation pluginAssemblyInformation in AssemblyInspector.PerformSearch(Configuration.PluginPaths, typeof(IPluginUrlRewriteConfig), "*.dll", false))
            {
                foreach (string typeName in pluginAssemblyInformation.TypeNames)
                {
                    urlRewriteConfigList.Add(AssemblyInspector.CreateInstance(typeName, pluginAssemblyInformation.Filename) as IPluginUrlRewriteConfig);
                }
            }

            return urlRewriteConfigList;
        }

        /// <summary>
        /// Fills each shared manager only if it is still null, so running it again keeps the
        /// existing instances.
        /// </summary>
        protected sealed class EnterpriseUrlRewriteBootstrapper : IBootstrapper
        {
            public void RunBootstrapper()
            {
                if (_pageManager == null) _pageManager = new TPAGEMANAGER();
                if (_webMethodManager == null) _webMethodManager = new TWEBMETHODMANAGER();
                if (_dialogManager == null) _dialogManager = new TDIALOGMANAGER();
                if (_controlManager == null) _controlManager = new TCONTROLMANAGER();
                if (_httpHandler == null) _httpHandler = new THTTPHANDLER();
            }
        }

    }
}
