/*
 * Answers IIS 7 application pool and site questions through the reflection wrappers over
 * Microsoft.Web.Administration rather than the metabase. Each query opens its own
 * ServerManagerWrapper, swallows every exception and returns a neutral value: false, Unknown, an
 * empty string or null. GetAppPoolName resolves a "site/app/path" string with GetApplication and
 * reads the pool name from the matched application. Execute-permission changes are ignored, and
 * the ISAPI filter, extension, web service extension and directory ACL operations throw
 * NotSupportedException.
 */
using PellaLor.Common.Diagnostics;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IIS.W3C
{
    [ComVisible(false)]
    public class IIS7Configuration : IISConfigurationBase
    {
        public IIS7Configuration()
            : base()
        {
        }

        /// <summary>
        /// Does nothing for any input: nothing is written and no error is raised.
        /// </summary>
        public override void SetAccessExecute(DirectoryEntry websiteEntry, bool value)
        {
            return;
        }

        public override bool Is32BitAppOnWin64(string applicationPoolName)
        {
            try
            {
                // GetApplicationPool yields null for an unknown pool or on any failure, and this
                // method then returns false.
                Microsoft_Web_Administration.ApplicationPoolWrapper appPool = GetApplicationPool(applicationPoolName);
                if (appPool != null)
                {
                    return appPool.Enable32BitAppOnWin64;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }


        public override IISManagedPipelineModeEnum GetAppPoolMode(string applicationPoolName)
        {
            try
            {
                Microsoft_Web_Administration.ApplicationPoolWrapper appPool = GetApplicationPool(applicationPoolName);
                if (appPool != null)
                {
                    // Only Integrated and Classic are mapped; any other mode value, a missing pool
                    // or an exception all give Unknown.
                    switch (appPool.ManagedPipelineMode)
                    {
                        case Microsoft_Web_Administration.ManagedPipelineMode.Integrated:
                            return IISManagedPipelineModeEnum.Integrated;

                        case Microsoft_Web_Administration.ManagedPipelineMode.Classic:
                            return IISManagedPipelineModeEnum.Classic;
                    }
                }
            }
            catch (Exception)
            {
            }

            return IISManagedPipelineModeEnum.Unknown;
        }

        public override string GetAppPoolName(string websiteName)
        {
            try
            {
                // The ServerManagerWrapper is disposed when the using block ends, whether or not
                // an application matched.
                using (Microsoft_Web_Administration.ServerManagerWrapper serverManager = new Microsoft_Web_Administration.ServerManagerWrapper())
                {
                    Microsoft_Web_Administration.SiteWrapper site;
                    Microsoft_Web_Administration.ApplicationWrapper appWrapper;
                    if (GetApplication(websiteName, serverManager, out site, out appWrapper))
                    {
                        return appWrapper.ApplicationPoolName;
                    }
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        private static Microsoft_Web_Administration.ApplicationPoolWrapper GetApplicationPool(string applicationPoolName)
        {
            try
            {
                using (Microsoft_Web_Administration.ServerManagerWrapper serverManager = new Microsoft_Web_Administration.ServerManagerWrapper())
                {
                    // Indexes the pools collection by name through the wrapper's string indexer,
                    // which returns null when the underlying lookup gives null.
                    return serverManager.ApplicationPools[applicationPoolName];
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static bool GetApplication(string websitePath,
                                           Microsoft_Web_Administration.ServerManagerWrapper serverManager,
                                           out Microsoft_Web_Administration.SiteWrapper site,
                                           out Microsoft_Web_Administration.ApplicationWrapper application)
        {
            // RemoveEmptyEntries drops empty pieces, so "/Site/app" and "Site/app/" split the same
            // as "Site/app". The first piece is the site name and the rest are rejoined as the
            // application path: "Site/app/sub" gives "/app/sub", and "Site" alone gives "/".
            List<string> split = new List<string>(websitePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            string applicationPath = string.Empty;
            if (split.Count > 1)
            {
                for (int i = 1, j = split.Count; i != j; i++)
                {
                    applicationPath += "/" + split[i];
                }
            }
            else
            {
                applicationPath = "/";
            }

            // Site names and application paths are compared ignoring case. If the first site with
            // a matching name has no matching application, later sites are still checked, and the
            // first matching pair in Sites order wins.
            foreach (Microsoft_Web_Administration.SiteWrapper websiteEntry in serverManager.Sites)
            {
                // An empty websitePath leaves split empty, so split[0] throws here as soon as
                // there is a site to check; GetAppPoolName catches that and returns string.Empty.
                if (Functions.StringCompareIgnoreCase(websiteEntry.Name, split[0]))
                {
                    foreach (Microsoft_Web_Administration.ApplicationWrapper appWrapper in websiteEntry.Applications)
                    {
                        if (Functions.StringCompareIgnoreCase(appWrapper.Path, applicationPath))
                        {
                            site = websiteEntry;
                            application = appWrapper;
                            return true;
                        }
                    }
                }
            }

            // Both out parameters are set to null when nothing matched.
            site = null;
            application = null;
            return false;
        }

        /// <summary>
        /// This method and every method below refuse the operation by throwing
        /// NotSupportedException.
        /// </summary>
        public override DirectoryEntry GetISAPIFiltersNode(DirectoryEntry websiteEntry)
        {
            throw new NotSupportedException();
        }

        public override void AddISAPIFilter(DirectoryEntry webFiltersEntry, string filterName, string filterPath)
        {
            throw new NotSupportedException();
        }

        public override void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            throw new NotSupportedException();
        }

        public override void AddWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier)
        {
            throw new NotSupportedException();
        }

        public override void RemoveISAPIFilter(DirectoryEntry webFiltersEntry, string filterName)
        {
            throw new NotSupportedException();
        }

        public override void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            throw new NotSupportedException();
        }

        public override void RemoveWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier)
        {
            throw new NotSupportedException();
        }

        public override void EnsureISAPIDirectoryACL(string directory)
        {
            throw new NotSupportedException();
        }
    }
}
