/*
 * Reads and edits IIS 6 metabase settings through DirectoryServices entries: the server-wide
 * 32-bit flag on the AppPools node, a site's application pool id, and the entries of the
 * ScriptMaps and WebSvcExtRestrictionList lists. The lookups swallow every failure and fall back
 * to false or an empty string, disposing any entry they opened. The Add and Remove methods build
 * the same comma-joined entry text, so a Remove call matches only an entry written with the same
 * arguments. Each edit is committed at once with CommitChanges.
 */
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Platform.IIS.W3C
{
    [ComVisible(false)]
    public sealed class IIS6Configuration : IIS5Configuration
    {
        public IIS6Configuration()
            : base()
        {
        }

        /// <summary>
        /// The pool name is not used: every pool gets the one value stored on the shared AppPools
        /// node.
        /// </summary>
        public override bool Is32BitAppOnWin64(string applicationPoolName)
        {
            return Enable32BitAppOnWin64;
        }

        protected override bool Enable32BitAppOnWin64
        {
            get
            {
                DirectoryEntry appPoolsEntry = null;
                try
                {
                    // Any failure to bind to the AppPools node or to read the property lands in
                    // the empty catch, and the getter then returns false; Convert.ToBoolean also
                    // gives false when the property holds no value.
                    appPoolsEntry = new DirectoryEntry("IIS://localhost/w3svc/AppPools");
                    return Convert.ToBoolean(appPoolsEntry.Properties["Enable32BitAppOnWin64"].Value);
                }
                catch
                {
                }
                finally
                {
                    // Disposes the entry on every path, including the early return from inside the
                    // try.
                    if (appPoolsEntry != null)
                    {
                        appPoolsEntry.Dispose();
                        appPoolsEntry = null;
                    }
                }

                return false;
            }
        }

        public override string GetAppPoolName(string websiteName)
        {
            DirectoryEntry websiteEntry = null;
            try
            {
                // LocateWebSiteEntry resolves the site by name; when it finds nothing, or any step
                // throws (for example a site with no AppPoolId value), the method returns
                // string.Empty.
                websiteEntry = LocateWebSiteEntry(websiteName);
                if (websiteEntry != null)
                {
                    return GetAppPoolName(websiteEntry);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (websiteEntry != null)
                {
                    websiteEntry.Dispose();
                    websiteEntry = null;
                }
            }

            return string.Empty;
        }

        private static string GetAppPoolName(DirectoryEntry websiteEntry)
        {
            return websiteEntry.Properties["AppPoolId"].Value.ToString();
        }

        /// <summary>
        /// Example: (".foo", "ext.dll") gives ".foo,ext.dll,0,GET,POST", which is the exact text
        /// RemoveISAPIExtension searches for.
        /// </summary>
        private static string BuildISAPIExtensionString(string fileExtension, string extensionPath)
        {
            return fileExtension + "," + extensionPath + ",0,GET,POST";
        }

        public override void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            // Appends without checking for an equal entry, so calling this twice with the same
            // arguments leaves two copies.
            websiteRoot.Properties["ScriptMaps"].Add(BuildISAPIExtensionString(fileExtension, extensionPath));
            websiteRoot.CommitChanges();
        }

        /// <summary>
        /// Example: ("Desc", "ext.dll", "Id") gives "1,ext.dll,1,Id,Desc"; the description comes
        /// last although it is the first parameter.
        /// </summary>
        private static string BuildWebServiceExtensionString(string description, string extensionPath, string identifier)
        {
            return "1," + extensionPath + ",1," + identifier + "," + description;
        }

        public override void AddWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier)
        {
            webserverRoot.Properties["WebSvcExtRestrictionList"].Add(BuildWebServiceExtensionString(description, extensionPath, identifier));
            webserverRoot.CommitChanges();
        }

        public override void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            string extensionString = BuildISAPIExtensionString(fileExtension, extensionPath);
            PropertyValueCollection scriptMaps = websiteRoot.Properties["ScriptMaps"];
            // Linear search: index stops at the first entry whose text equals the built string,
            // compared ignoring case; with no match it ends equal to Count, so 3 entries with none
            // matching leave index at 3.
            int index = 0;
            foreach (object map in scriptMaps)
            {
                if (Functions.StringCompareIgnoreCase(map.ToString(), extensionString))
                {
                    break;
                }

                index++;
            }

            // Only the first match is removed, and nothing is committed when no entry matched.
            if (scriptMaps.Count != index)
            {
                websiteRoot.Properties["ScriptMaps"].RemoveAt(index);
                websiteRoot.CommitChanges();
            }
        }

        public override void RemoveWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier)
        {
            string extensionString = BuildWebServiceExtensionString(description, extensionPath, identifier);
            PropertyValueCollection webSvcExtRestrictionLists = webserverRoot.Properties["WebSvcExtRestrictionList"];
            // Same search as RemoveISAPIExtension, run over the web service extension restriction
            // list.
            int index = 0;
            foreach (object map in webSvcExtRestrictionLists)
            {
                if (Functions.StringCompareIgnoreCase(map.ToString(), extensionString))
                {
                    break;
                }

                index++;
            }

            if (webSvcExtRestrictionLists.Count != index)
            {
                webserverRoot.Properties["WebSvcExtRestrictionList"].RemoveAt(index);
                webserverRoot.CommitChanges();
            }
        }
    }
}
