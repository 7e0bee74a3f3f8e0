using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration;
using PellaLor.Common.Platform.Service;

namespace PellaLor.Common.Platform.IIS.W3C
{
    /// <summary>
    /// Encapsulates the IIS v7 and v8 admin system
    /// </summary>
    /// <remarks>IIS6 and IIS7 differ only in since IIS6 has an exe to configure it trough exes and IIS7 has an API</remarks>
    [ComVisible(false)]
    public class IIS7Configuration : IISConfigurationBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IIS7Configuration()
            : base()
        {

        }

        /// <summary>
        /// Sets the AccessExecute property for a directory
        /// <remarks>A non-functional dummy to eliminate the if (vista) then set AccessExecute</remarks>
        /// </summary>
        /// <param name="websiteEntry">The directory entry to be used (e.g. /W3SVC/1/ROOT)</param>
        /// <param name="value">The value to be set</param>
        public override void SetAccessExecute(DirectoryEntry websiteEntry, bool value)
        {
            // do not use for Vista,Win7,Win8, etc.
        }
        /// <summary>
        /// Determines if an ASP.NET website is configured for 32-bits on Win64
        /// </summary>
        /// <param name="applicationPoolName">The name of the application pool to check</param>
        /// <returns>True or False, based on the configuration's information</returns>
        public override bool Is32BitAppOnWin64(string applicationPoolName)
        {
            try
            {
                // Any failure, or a pool that is not found, gives false.
                ApplicationPoolWrapper apw = GetApplicationPool(applicationPoolName);
                if (apw != null)
                    return apw.Enable32BitAppOnWin64;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Stops a website
        /// </summary>
        /// <param name="websiteName">The friendly name of the website</param>
        /// <returns>True, if the website was successfully stopped, false otherwise</returns>
        public override bool StopWebsite(string websiteName)
        {
            return StartStopWebsite(websiteName, WebsiteCommand.Stop);
        }
        /// <summary>
        /// Starts a website
        /// </summary>
        /// <param name="websiteName">The friendly name of the website</param>
        /// <returns>True, if the website was successfully started, false otherwise</returns>
        public override bool StartWebsite(string websiteName)
        {
            return StartStopWebsite(websiteName, WebsiteCommand.Start);
        }

        /// <summary>
        /// Gets the app pool mode.
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        public override IISManagedPipelineModeEnum GetAppPoolMode(string applicationPoolName)
        {
            try
            {
                ApplicationPoolWrapper apw = GetApplicationPool(applicationPoolName);
                if (apw != null)
                {
                    // A mode that is neither Integrated nor Classic, or a lookup failure, gives
                    // Unknown.
                    switch (apw.ManagedPipelineMode)
                    {
                        case ManagedPipelineMode.Integrated: return IISManagedPipelineModeEnum.Integrated;
                        case ManagedPipelineMode.Classic: return IISManagedPipelineModeEnum.Classic;
                    }
                }
            }
            catch (Exception) { }
            return IISManagedPipelineModeEnum.Unknown;
        }

        /// <summary>
        /// Gets the application pool name of a given website
        /// </summary>
        /// <param name="websiteName">The friendly name of the website</param>
        /// <returns>The application pool of the givne website</returns>
        public override string GetAppPoolName(string websiteName)
        {
            try
            {
                using (ServerManagerWrapper serverManager = new ServerManagerWrapper())
                {
                    SiteWrapper site; ApplicationWrapper application;
                    if (GetApplication(websiteName, serverManager, out site, out application))
                        return application.ApplicationPoolName;
                }
            }
            catch (Exception) { }
            return string.Empty;
        }

        /// <summary>
        /// Deletes an application pool
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool</param>
        /// <returns>Returns true if successfull, false otherwise</returns>
        private static bool DeleteAppPool(string applicationPoolName)
        {
            try
            {
                using (ServerManagerWrapper serverManager = new ServerManagerWrapper())
                {
                    // Changes are committed even when the pool is missing. A missing pool counts
                    // as success.
                    ApplicationPoolWrapper appPool = serverManager.ApplicationPools[applicationPoolName];
                    if (appPool != null)
                        serverManager.ApplicationPools.Remove(appPool);
                    serverManager.CommitChanges();
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Gets the application pool
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool</param>
        /// <returns>Returns the specified application pool object, null otherwise</returns>
        private static ApplicationPoolWrapper GetApplicationPool(string applicationPoolName)
        {
            try
            {
                using (ServerManagerWrapper serverManager = new ServerManagerWrapper())
                    return serverManager.ApplicationPools[applicationPoolName];
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Start or Stops a website according to cmd parameter
        /// </summary>
        /// <param name="websiteName">Name of the website</param>
        /// <param name="cmd">command to execute</param>
        /// <returns>Return true if the command was successfully executed, false otherwise</returns>
        private static bool StartStopWebsite(string websiteName, WebsiteCommand cmd)
        {
            bool retVal = true;
            try
            {
                using (ServerManagerWrapper serverManager = new ServerManagerWrapper())
                {
                    SiteWrapper site; ApplicationWrapper application;
                    if (GetApplication(websiteName, serverManager, out site, out application))
                    {
                        // Stop runs before Start, and each is committed on its own, so passing
                        // both flags restarts the site.
                        if ((cmd & WebsiteCommand.Stop) == WebsiteCommand.Stop)
                        {
                            site.Stop();
                            serverManager.CommitChanges();
                        }
                        if ((cmd & WebsiteCommand.Start) == WebsiteCommand.Start)
                        {
                            site.Start();
                            serverManager.CommitChanges();
                        }
                    }
                }
            }
            catch
            { retVal = false; }
            // A site that cannot be found still gives true, because only exceptions give false.
            return retVal;
        }

        private static bool GetApplication(string websitePath, /*form siteName and all parent WebSite and Virtual Dir names*/ ServerManagerWrapper serverManager, out SiteWrapper site, out ApplicationWrapper application)
        {
            // The first segment is the site name and the rest form the application path. For
            // example, "Site/App/Sub" looks up site "Site" and application "/App/Sub", while
            // "Site" alone looks up "/". An empty path throws at websitePathList[0].
            System.Collections.Generic.List<string> websitePathList = new System.Collections.Generic.List<string>(websitePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            string searchApplication = string.Empty;
            if (websitePathList.Count > 1)
            {
                for (int i = 1, count = websitePathList.Count; i != count; ++i)
                    searchApplication += "/" + websitePathList[i];
            }
            else
                searchApplication = "/";
            foreach (SiteWrapper s in serverManager.Sites)
            {
                if (Functions.StringCompareIgnoreCase(s.Name, websitePathList[0]))
                {
                    foreach (ApplicationWrapper a in s.Applications)
                    {
                        if (Functions.StringCompareIgnoreCase(a.Path, searchApplication))
                        {
                            site = s;
                            application = a;
                            return true;
                        }
                    }
                }
            }
            site = null;
            application = null;
            return false;
        }

        /// <summary>
        /// Removes a previously created website
        /// </summary>
        /// <param name="name">The name of the website</param>
        /// <returns>True, if the website was successfully removed, false otherwise</returns>
        public override bool RemoveWebsite(string name)
        {
            bool retVal = true;
            try
            {
                using (ServerManagerWrapper serverManager = new ServerManagerWrapper())
                {
                    SiteWrapper site; ApplicationWrapper application;
                    if (GetApplication(name, serverManager, out site, out application))
                    {
                        // The whole site is removed, even when the name pointed at one of its
                        // applications. A site that cannot be found still gives true.
                        serverManager.Sites.Remove(site);
                        serverManager.CommitChanges();
                    }
                }

            }
            catch (Exception)
            { retVal = false; }
            return retVal;
        }

        /// <summary>
        /// This method throws a NotSupportedException
        /// </summary>
        /// <param name="websiteEntry">The websites' or webservers' root</param>
        /// <returns>The child node containing a website's filters</returns>
        public override DirectoryEntry GetISAPIFiltersNode(DirectoryEntry websiteEntry)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method throws a NotSupportedException
        /// </summary>
        /// <param name="webFiltersEntry">The container node</param>
        /// <param name="filterName">The name of the filter</param>
        /// <param name="filterPath">The path of the ISAPI filter dll</param>
        public override void AddISAPIFilter(DirectoryEntry webFiltersEntry, string filterName, string filterPath)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// This method throws a NotSupportedException
        /// </summary>
        /// <param name="websiteRoot">Specifies the websiteroot object</param>
        /// <param name="fileExtension">The file extension to add</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        public override void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method throws a NotSupportedException
        /// </summary>
        /// <param name="webserverRoot">The IIIsWebServer node to add the new extension to</param>
        /// <param name="description">The description of the extension</param>
        /// <param name="extensionPath">The path to the ISAPI webservice extension</param>
        /// <param name="identifier">The unique identifier of the webservice extension</param>
        public override void AddWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// This method throws a NotSupportedException
        /// </summary>
        /// <param name="webFiltersEntry">The container node</param>
        /// <param name="filterName">The name of the filter</param>
        public override void RemoveISAPIFilter(DirectoryEntry webFiltersEntry, string filterName)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// This method throws a NotSupportedException
        /// </summary>
        /// <param name="websiteRoot">Specifies the websiteroot object</param>
        /// <param name="fileExtension">The file extension to remove</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        public override void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method throws a NotSupportedException
        /// </summary>
        /// <param name="webserverRoot">The IIIsWebServer node to remove the extension from</param>
        /// <param name="description">The description of the extension</param>
        /// <param name="extensionPath">The path to the ISAPI webservice extension</param>
        /// <param name="identifier">The unique identifier of the webservice extension</param>
        public override void RemoveWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method throws a NotSupportedException
        /// </summary>
        /// <param name="directory">The directory to set permissions on (the installation folder where the .dll is)</param>
        public override void EnsureISAPIDirectoryACL(string directory)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the WhiteLabel's solution website and its application pool
        /// </summary>
        /// <returns>True, if the website was successfully removed, false otherwise</returns>
        public override bool RemoveSolutionWebsite()
        {
            bool result = RemoveWebsite(WhitelabelConfiguration.AdministrationWebsiteName);
            if (result)
            {
                // The pool is deleted only after the site is removed successfully. A failed pool
                // deletion does not change the result.
                DeleteAppPool(WhitelabelConfiguration.AdministrationApplicationPoolName);
            }
            return result;
        }

        /// <summary>
        /// Starts the IIS (if needed) and the Solution's website
        /// </summary>
        /// <returns>True, if the website was successfully started, false otherwise</returns>
        public override bool EnsureSolutionWebsiteRunning()
        {
            // The web service is started first, because the site cannot start while W3SVC is down.
            bool res = ServiceHelper.IsServiceRunning("W3SVC");
            if (!res)
                res = ServiceHelper.StartService("W3SVC");
            if (res)
                res = StartWebsite(WhitelabelConfiguration.AdministrationWebsiteName);
            return res;
        }
    }
}
