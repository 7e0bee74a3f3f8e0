/*
 * Rewrites GET requests for paths that have no physical file by checking them against URL patterns
 * supplied by plug-in rewrite configurations. Derived classes name the configuration types in
 * GetUrlRewriteConfigTypes; those types are created once, on the first request that needs them,
 * and kept in a static list shared by every instance. Each configuration's patterns are tried in
 * order, first as a whole-path case-insensitive string match and then as a regular expression, and
 * the first hit builds the rewritten URL. The rewritten URL is always rooted with a leading slash,
 * and useServerSideRedirect is always left false.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Web.Http;

namespace PellaLor.Enterprise.Administration.Controls.HttpModule
{
    public abstract class EnterpriseUrlRewrite : UrlRewrite
    {
        /// <summary>
        /// Stays null until the configurations load; once loaded it is never rebuilt, and if it
        /// loads empty every later request skips rewriting.
        /// </summary>
        static List<IUrlRewriteConfig> _urlRewriteConfigList;


        protected abstract PellaLor.Common.Plugin.v1.Server.Web.HttpHandler.UrlRewriteConfigList GetUrlRewriteConfigTypes();


        protected override bool RewriteUrl(HttpRequest request, out string rewrittenUrl, out bool useServerSideRedirect)
        {
            rewrittenUrl = string.Empty;
            useServerSideRedirect = false;

            // Only GET requests are rewritten, and only when no file exists at the requested
            // physical path.
            if (request.HttpMethod == "GET" && !File.Exists(request.PhysicalPath))
            {
                string virtualFilePath = request.Url.LocalPath;
                if (virtualFilePath.IndexOf('/') == 0)
                {
                    virtualFilePath = virtualFilePath.Remove(0, 1);
                }

                // Requests for PellaLor.axd are never rewritten.
                if (virtualFilePath != "PellaLor.axd")
                {
                    // A null list means it hasn't been loaded yet; a loaded list with no entries
                    // means there is nothing to match.
                    if (_urlRewriteConfigList == null || _urlRewriteConfigList.Count != 0)
                    {
                        if (_urlRewriteConfigList == null)
                        {
                            PellaLor.Common.Plugin.v1.Server.Web.HttpHandler.UrlRewriteConfigList urlRewriteConfigList = GetUrlRewriteConfigTypes();
                            if (urlRewriteConfigList != null)
                            {
                                // A type that fails to load or does not implement
                                // IUrlRewriteConfig is skipped.
                                _urlRewriteConfigList = new List<IUrlRewriteConfig>(urlRewriteConfigList.Count);
                                foreach (PellaLor.Common.Plugin.v1.Server.Web.HttpHandler.UrlRewriteConfigList.UrlRewriteConfigInfo urlRewriteConfigInfo in urlRewriteConfigList)
                                {
                                    IUrlRewriteConfig urlRewriteConfigInstance = AssemblyInspector.CreateInstance(urlRewriteConfigInfo.TypeName, urlRewriteConfigInfo.FileName, new object[0]) as IUrlRewriteConfig;
                                    if (urlRewriteConfigInstance != null)
                                    {
                                        _urlRewriteConfigList.Add(urlRewriteConfigInstance);
                                    }
                                }
                            }
                            // When GetUrlRewriteConfigTypes returns null, the list stays null, so
                            // loading is tried again on the next request.
                            if (_urlRewriteConfigList == null)
                            {
                                return false;
                            }
                        }

                        // Unlike the PellaLor.axd check, matching uses the path with its query
                        // string, minus the leading slash.
                        string path = request.Url.PathAndQuery;
                        if (path[0] == '/')
                        {
                            path = path.Remove(0, 1);
                        }
                        foreach (IUrlRewriteConfig urlRewriteConfig in _urlRewriteConfigList)
                        {
                            // The index counts the patterns within one configuration and starts at
                            // zero for each one, so RewriteUrl receives the position of the
                            // matched pattern in that configuration's UrlRewriteList.
                            int index = 0;
                            foreach (string searchPattern in urlRewriteConfig.UrlRewriteList)
                            {
                                if (Functions.StringCompareIgnoreCase(searchPattern, path))
                                {
                                    rewrittenUrl = "/" + urlRewriteConfig.RewriteUrl(index, new string[0]);
                                    return true;
                                }
                                // Regex.Match searches anywhere in the path unless the pattern is
                                // anchored.
                                System.Text.RegularExpressions.Match match = new System.Text.RegularExpressions.Regex(searchPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Match(path);
                                System.Text.RegularExpressions.GroupCollection groupCollection = match.Groups;
                                int groupCount = groupCollection.Count;
                                // A regex match counts only when the pattern has at least one
                                // capture group; for example, "policy/(\d+)" against "policy/42"
                                // passes ["42"], while a group-less pattern never rewrites through
                                // this branch.
                                if (match.Success && groupCount > 1)
                                {
                                    List<string> captures = new List<string>(groupCount - 1);
                                    for (int groupIndex = 1; groupIndex != groupCount; groupIndex++)
                                    {
                                        captures.Add(groupCollection[groupIndex].Value);
                                    }

                                    rewrittenUrl = "/" + urlRewriteConfig.RewriteUrl(index, captures.ToArray());
                                    return true;
                                }
                                index++;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
