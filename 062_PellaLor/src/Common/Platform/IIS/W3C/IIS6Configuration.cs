using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PellaLor.Common.Platform.Service;

namespace PellaLor.Common.Platform.IIS.W3C
{
    /// <summary>
    /// Encapsulates the IIS v6 configuration
    /// </summary>
    /// <remarks>IIS6 and IIS7 differ only in since IIS6 has an exe to configure it trough exes and IIS7 has an API</remarks>
    [ComVisible(false)]
    public sealed class IIS6Configuration : IIS5Configuration
    {
        #region IIS6,IIS7, IIS8 configuration interface implementation

        /// <summary>
        /// Determines if an ASP.NET website is configured for 32-bits on Win64
        /// </summary>
        /// <param name="applicationPoolName">The name of the application pool to check</param>
        /// <returns>True or False, based on the configuration's information</returns>
        public override bool Is32BitAppOnWin64(string applicationPoolName)
        {
            // Reads the setting for all application pools. The pool name passed in is not used.
            return Enable32BitAppOnWin64;
        }

        /// <summary>
        /// Gets value indicating whether to enable 32 Bit App On Win64
        /// </summary>
        protected override bool Enable32BitAppOnWin64
        {
            get
            {
                DirectoryEntry entryAppPools = null;
                try
                {
                    entryAppPools = new DirectoryEntry("IIS://localhost/w3svc/AppPools");
                    // Any failure to read the value, including a missing property, gives false.
                    return Convert.ToBoolean(entryAppPools.Properties["Enable32BitAppOnWin64"].Value);
                }
                catch { } // false
                finally
                {
                    if (entryAppPools != null)
                    {
                        entryAppPools.Dispose();
                        entryAppPools = null;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Removes the WhiteLabel's solution website and its application pool
        /// </summary>
        /// <returns>True, if the website was successfully removed, false otherwise</returns>
        public override bool RemoveSolutionWebsite()
        {
            // The application pool is deleted only after the site is removed, so the pool is never
            // taken out from under a live site.
            bool result = base.RemoveSolutionWebsite();
            if (result)
            {
                DeleteAppPool(WhitelabelConfiguration.AdministrationApplicationPoolName);
            }
            return result;
        }
        /// <summary>
        /// Gets the application pool name of a given website
        /// </summary>
        /// <param name="websiteName">The friendly name of the website</param>
        /// <returns>The application pool of the givne website</returns>
        public override string GetAppPoolName(string websiteName)
        {
            DirectoryEntry entry = null;
            try
            {
                // The site's own node is searched for a path, and AppPoolId is read from it. A
                // missing property throws, and that gives an empty string.
                entry = LocateWebSiteEntry(websiteName);
                if (entry != null)
                {
                    return GetAppPoolName(entry);
                }
            }
            catch (Exception) { }
            finally
            {
                if (entry != null)
                {
                    entry.Dispose();
                    entry = null;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the application pool name from a directory entry
        /// </summary>
        /// <param name="websiteEntry">The input website entry</param>
        /// <returns>The application pool name of the given website</returns>
        private static string GetAppPoolName(DirectoryEntry websiteEntry)
        {
            return websiteEntry.Properties["AppPoolId"].Value.ToString();
        }

        /// <summary>
        /// Builds a string representation of an ISAPI extension according to the IIS format
        /// </summary>
        /// <param name="fileExtension">The file extension to add</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        /// <returns>A string representation of an ISAPI extension</returns>
        private static string BuildISAPIExtensionString(string fileExtension, string extensionPath)
        {
            // Builds a ScriptMaps entry such as ".x,C:\a.dll,0,GET,POST". Removal rebuilds the
            // same string to find the entry, so both must keep this format.
            return fileExtension + "," + extensionPath + ",0,GET,POST";
        }
        /// <summary>
        /// Adds a required ISAPI extension to a webserver or website
        /// </summary>
        /// <param name="websiteRoot">Specifies the websiteroot object</param>
        /// <param name="fileExtension">The file extension to add</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        public override void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            // The entry is appended even when it is already there, so repeated calls add
            // duplicates.
            websiteRoot.Properties["ScriptMaps"].Add(BuildISAPIExtensionString(fileExtension, extensionPath));
            websiteRoot.CommitChanges();
        }

        /// <summary>
        /// Builds a string representation of an ISAPI webservice extension according to the IIS format
        /// </summary>
        /// <param name="description">The description of the extension</param>
        /// <param name="extensionPath">The path to the ISAPI webservice extension</param>
        /// <param name="identifier">The unique identifier of the webservice extension</param>
        /// <returns>A string representation of an ISAPI webservice extension</returns>
        private static string BuildWebServiceExtensionString(string description, string extensionPath, string identifier)
        {
            // Builds a restriction-list entry such as "1,C:\a.dll,1,id,desc". Removal looks it up
            // by exact case-insensitive text, so the order and format must match the text added.
            return "1," + extensionPath + ",1," + identifier + "," + description;
        }
        /// <summary>
        /// Adds a webserver extension (IIS6+) to the web server's root
        /// </summary>
        /// <param name="webserverRoot">The IIIsWebServer node to add the new extension to</param>
        /// <param name="description">The description of the extension</param>
        /// <param name="extensionPath">The path to the ISAPI webservice extension</param>
        /// <param name="identifier">The unique identifier of the webservice extension</param>
        public override void AddWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier)
        {
            webserverRoot.Properties["WebSvcExtRestrictionList"].Add(BuildWebServiceExtensionString(description, extensionPath, identifier));
            webserverRoot.CommitChanges();
        }

        /// <summary>
        /// Removes an ISAPI extension from a webserver or website
        /// </summary>
        /// <param name="websiteRoot">Specifies the websiteroot object</param>
        /// <param name="fileExtension">The file extension to remove</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        public override void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            string ext = BuildISAPIExtensionString(fileExtension, extensionPath);
            PropertyValueCollection pvc = websiteRoot.Properties["ScriptMaps"];
            int i = 0;
            foreach (object o in pvc)
            {
                if (Functions.StringCompareIgnoreCase(o.ToString(), ext))
                    break;
                ++i;
            }
            // The index i equals Count when nothing matched, and only the first match is removed.
            if (pvc.Count != i)
            {
                websiteRoot.Properties["ScriptMaps"].RemoveAt(i);
                websiteRoot.CommitChanges();
            }
        }

        /// <summary>
        /// Removes a webserver extension (IIS6+) from the web server's root
        /// </summary>
        /// <param name="webserverRoot">The IIIsWebServer node to remove the extension from</param>
        /// <param name="description">The description of the extension</param>
        /// <param name="extensionPath">The path to the ISAPI webservice extension</param>
        /// <param name="identifier">The unique identifier of the webservice extension</param>
        public override void RemoveWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier)
        {
            string ext = BuildWebServiceExtensionString(description, extensionPath, identifier);
            PropertyValueCollection pvc = webserverRoot.Properties["WebSvcExtRestrictionList"];
            int i = 0;
            foreach (object o in pvc)
            {
                if (Functions.StringCompareIgnoreCase(o.ToString(), ext))
                    break;
                ++i;
            }
            // The index i equals Count when nothing matched, and only the first match is removed.
            if (pvc.Count != i)
            {
                webserverRoot.Properties["WebSvcExtRestrictionList"].RemoveAt(i);
                webserverRoot.CommitChanges();
            }
        }
        #endregion

        #region IIS6 metabase specific implementation

        /// <summary>
        /// Locates the application pool
        /// </summary>
        /// <param name="poolName">Name of the application pool</param>
        /// <returns>Returns the path of the specified application pool, an empty string otherwise</returns>
        private static string LocateAppPool(string poolName)
        {
            string sPath = string.Empty;
            DirectoryEntry appPoolsEntry = null;
            try
            {
                appPoolsEntry = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
                foreach (DirectoryEntry appPoolEntry in appPoolsEntry.Children)
                {
                    // Pool names are compared case-sensitively. An empty result means the pool was
                    // not found or the lookup failed.
                    if (appPoolEntry.Name == poolName)
                    {
                        sPath = appPoolEntry.Path;
                        appPoolEntry.Dispose();
                        break;
                    }
                    appPoolEntry.Dispose();
                }
            }
            catch (Exception)
            {
                sPath = string.Empty;
            }
            finally
            {
                if (appPoolsEntry != null)
                {
                    appPoolsEntry.Dispose();
                    appPoolsEntry = null;
                }
            }
            return sPath;
        }

        /// <summary>
        /// Deletes an application pool
        /// </summary>
        /// <param name="poolName">Name of the pool to delete</param>
        /// <returns>Returns true if successfull, false otherwise</returns>
        private static bool DeleteAppPool(string poolName)
        {
            bool result = true;
            // Skipped on OS version 5.0, where the method reports true without deleting anything.
            if (Environment.OSVersion.Version.Major != 5 || Environment.OSVersion.Version.Minor != 0) //we don't delete it on W2000, might cause trouble to PCS
            {
                DirectoryEntry appPoolEntry = null;
                try
                {
                    string path = LocateAppPool(poolName);
                    // A missing pool counts as success.
                    if (!string.IsNullOrEmpty(path))
                    {
                        appPoolEntry = new DirectoryEntry(path);
                        appPoolEntry.DeleteTree();
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
                finally
                {
                    if (appPoolEntry != null)
                    {
                        appPoolEntry.Dispose();
                        appPoolEntry = null;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
