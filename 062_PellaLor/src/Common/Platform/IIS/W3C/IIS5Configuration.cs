using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using PellaLor.Common.IO;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Platform.IIS.W3C
{
    /// <summary>
    /// Encapsulates the IIS v5 and v6 configuration
    /// </summary>
    [ComVisible(false)]
    public class IIS5Configuration : IISConfigurationBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IIS5Configuration()
            : base()
        { }

        /// <summary>
        /// Locate a website entry in the IIS v5 metabase
        /// </summary>
        /// <param name="websiteName">The friendly name of the website</param>
        /// <returns>A directory entry for the website found, null otherwise</returns>
        public static DirectoryEntry LocateWebSiteEntry(string websiteName)
        {
            using (DirectoryEntry entry = new DirectoryEntry("IIS://localhost/w3svc"))
                return LocateWebSiteEntry(entry, websiteName);
        }

        /// <summary>
        /// Locate a website entry in the IIS v5 metabase
        /// </summary>
        /// <param name="websiteName">The friendly name of the website</param>
        /// <param name="instanceNumber">The number of the website's instance for multiple instance positioning, 1-...</param>
        /// <returns>A directory entry for the website found, null otherwise</returns>
        public static DirectoryEntry LocateWebSiteEntry(string websiteName, int instanceNumber)
        {
            using (DirectoryEntry entry = new DirectoryEntry("IIS://localhost/w3svc"))
                return LocateWebSiteEntry(entry, websiteName, instanceNumber);
        }

        /// <summary>
        /// Locate a website entry in the IIS v5 metabase
        /// </summary>
        /// <param name="parent">The parent entry to search</param>
        /// <param name="websiteName">The website name to find</param>
        /// <returns>A directory entry for the website found, null otherwise</returns>
        public static DirectoryEntry LocateWebSiteEntry(DirectoryEntry parent, string websiteName)
        {
            return LocateWebSiteEntry(parent, websiteName, 1);
        }

        /// <summary>
        /// Locate a website entry in the IIS v5 metabase
        /// </summary>
        /// <param name="parent">The parent entry to search</param>
        /// <param name="websiteName">The website name to find</param>
        /// <param name="instanceNumber">The number of the website's instance for multiple instance positioning, 1-...</param>
        /// <returns>A directory entry for the website found, null otherwise</returns>
        public static DirectoryEntry LocateWebSiteEntry(DirectoryEntry parent, string websiteName, int instanceNumber)
        {
            // The name is split on '/' with empty parts dropped, so "Site/App" and "/Site/App/"
            // both become ["Site", "App"]. An empty or all-slash name gives an empty list, and the
            // index [0] further down then throws.
            List<string> websitePathList = new List<string>(websiteName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            return LocateWebSiteEntry(parent, websitePathList, instanceNumber);
        }

        /// <summary>
        /// Locate a website entry in the IIS v5 metabase
        /// </summary>
        /// <param name="parent">The parent entry to search</param>
        /// <param name="websitePathList">The website name to find</param>
        /// <param name="instanceNumber">The number of the website's instance for multiple instance positioning, 1-...</param>
        /// <returns>A directory entry for the website found, null otherwise</returns>
        public static DirectoryEntry LocateWebSiteEntry(DirectoryEntry parent, List<string> websitePathList, int instanceNumber)
        {
            // Depth-first search over the metabase children. The first path segment matches a
            // site's ServerComment or a directory's node name, case-insensitively. Any remaining
            // segments are then searched beneath the node that matched.
            if (parent != null)
            {
                int foundInstances = 0;
                // Matches are counted in enumeration order across the whole subtree. With
                // instanceNumber 2, the second matching node is returned, not the second site.
                foreach (DirectoryEntry entry in parent.Children)
                {
                    DirectoryEntry rentry = null;
                    switch (entry.SchemaClassName)
                    {
                        case "IIsWebServer":
                            PropertyValueCollection pvc = entry.Properties["ServerComment"];
                            if (pvc != null)
                            {
                                object value = pvc.Value;
                                if (value != null && Functions.StringCompareIgnoreCase(value.ToString(), websitePathList[0]))
                                    rentry = entry;
                            }
                            // If the ServerComment does not match, the search goes into the site's
                            // own children. This way a directory of that name under any site can
                            // still match the first segment.
                            if (rentry == null)
                                rentry = LocateWebSiteEntry(entry, websitePathList[0]);
                            break;
                        case "IIsWebDirectory":
                        case "IIsWebVirtualDir":
                            // Directories and virtual directories match by their node name, not a
                            // comment. Otherwise the search recurses into them.
                            rentry = Functions.StringCompareIgnoreCase(entry.Name, websitePathList[0]) ? entry : LocateWebSiteEntry(entry, websitePathList[0]);
                            break;
                    }
                    // If segments remain, the remaining tail is searched under the match, with
                    // instanceNumber passed on. A nested match therefore has to be found
                    // instance-many times inside that one branch.
                    if (rentry != null && websitePathList.Count != 1)
                    {
                        int count = websitePathList.Count;
                        List<string> nwebsitePathList = new List<string>(count);
                        // This copies segments 1..count-1. For example, ["Site","App","Sub"]
                        // becomes ["App","Sub"].
                        for (int i = 1; i != count; ++i)
                            nwebsitePathList.Add(websitePathList[i]);
                        rentry = LocateWebSiteEntry(rentry, nwebsitePathList, instanceNumber);
                    }
                    if (rentry != null)
                    {
                        // The node that is returned is not disposed here, so the caller owns it.
                        if (++foundInstances == instanceNumber)
                            return rentry;
                    }
                    // Entries that are not returned are disposed as enumeration goes on.
                    entry.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the AccessExecute property for a directory
        /// <remarks>AccessExecute must be set for root directories if ASP.NET is needed</remarks>
        /// </summary>
        /// <param name="websiteEntry">The directory entry to be used (e.g. /W3SVC/1/ROOT)</param>
        /// <param name="value">The value to be set</param>
        public override void SetAccessExecute(DirectoryEntry websiteEntry, bool value)
        {
            // Index [0] assumes the property already has a value, and the write goes to the
            // metabase only on CommitChanges.
            websiteEntry.Properties["AccessExecute"][0] = value;
            websiteEntry.CommitChanges();
        }
        /// <summary>
        /// Determines if an ASP.NET website is configured for 32-bits on Win64
        /// </summary>
        /// <param name="applicationPoolName">The name of the application pool to check</param>
        /// <returns>True or False, based on the configuration's information</returns>
        public override bool Is32BitAppOnWin64(string applicationPoolName)
        {
            // On this server generation the method always reports true, whatever pool name is
            // given.
            return true;
        }

        /// <summary>
        /// This method has no implementation
        /// </summary>
        /// <param name="websiteName">The friendly name of the website</param>
        /// <returns>Empty string all time</returns>
        public override string GetAppPoolName(string websiteName)
        {
            return string.Empty;
        }

        /// <summary>
        /// This method is not implemented -- returns Classic at all time
        /// </summary>
        /// <param name="applicationPoolName">The name of the application pool to examine</param>
        /// <returns>IISManagedPipelineModeEnum.Classic</returns>
        public override IISManagedPipelineModeEnum GetAppPoolMode(string applicationPoolName)
        {
            return IISManagedPipelineModeEnum.Classic;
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
        /// Removes a previously created iisweb website
        /// </summary>
        /// <param name="name">The name of the website</param>
        /// <returns>True, if the website was successfully removed, false otherwise</returns>
        public override bool RemoveWebsite(string name)
        {
            // Removal runs only when the W3SVC service is installed and not disabled. Otherwise it
            // returns false without touching the script.
            return ServiceHelper.IsServiceInstalled("W3SVC") && !ServiceHelper.IsServiceDisabled("W3SVC") && RunISSSetupScript(string.Empty, name, 0, true);
        }

        /// <summary>
        /// Removes the WhiteLabel's solution website
        /// </summary>
        /// <returns>True, if the website was successfully removed, false otherwise</returns>
        public override bool RemoveSolutionWebsite()
        {
            return RemoveWebsite(WhitelabelConfiguration.AdministrationWebsiteName);
        }

        /// <summary>
        /// Starts the IIS (if needed) and the Solution's website
        /// </summary>
        /// <returns>True, if the website was successfully started, false otherwise</returns>
        public override bool EnsureSolutionWebsiteRunning()
        {
            // The web service is started first, because a site cannot be started while W3SVC is
            // down. A failed service start means the site start is skipped.
            bool res = ServiceHelper.IsServiceRunning("W3SVC");
            if (!res)
                res = ServiceHelper.StartService("W3SVC");
            if (res)
                res = StartWebsite(WhitelabelConfiguration.AdministrationWebsiteName);
            return res;
        }

        /// <summary>
        /// Gets the ISAPI filters node from a website's or webserver's root
        /// </summary>
        /// <param name="websiteEntry">The websites' or webservers' root</param>
        /// <returns>The child node containing a website's filters</returns>
        public override DirectoryEntry GetISAPIFiltersNode(DirectoryEntry websiteEntry)
        {
            // Returns the first existing IIsFilters child. Other children are disposed as they are
            // passed over.
            foreach (DirectoryEntry entry in websiteEntry.Children)
            {
                if (entry.SchemaClassName.Equals("IIsFilters"))
                    return entry;
                entry.Dispose();
            }

            // When no Filters node exists, one is created under the given root. The new node is
            // not committed here.
            return websiteEntry.Invoke("Create", new object[] { "IIsFilters", "Filters" }) as DirectoryEntry;
        }

        /// <summary>
        /// Adds an ISAPI filter to a previously defined filter container node (i.e. to a Filters node of a website)
        /// <remarks>This method may cause a RPC_E_SERVERFAULT (0x80010105) COMException to be thrown</remarks>
        /// </summary>
        /// <param name="webFiltersEntry">The container node</param>
        /// <param name="filterName">The name of the filter</param>
        /// <param name="filterPath">The path of the ISAPI filter dll</param>
        public override void AddISAPIFilter(DirectoryEntry webFiltersEntry, string filterName, string filterPath)
        {
            // The filter node is committed before the load order is updated, so that
            // FilterLoadOrder names a filter that exists.
            using (DirectoryEntry newFilterEntry = webFiltersEntry.Invoke("Create", new object[] { "IIsFilter", filterName }) as DirectoryEntry)
            {
                newFilterEntry.InvokeSet("FilterDescription", new object[] { "PellaLor Exchange Module OWA Toolbar ISAPI filter" });
                newFilterEntry.InvokeSet("FilterEnabled", new object[] { true });
                newFilterEntry.InvokeSet("FilterPath", new object[] { filterPath });
                newFilterEntry.CommitChanges();
                newFilterEntry.Close();
            }
            // The filter is put at the front of FilterLoadOrder, and any earlier occurrence of the
            // name is dropped. It therefore appears exactly once and loads first.
            SetFilterName(webFiltersEntry, filterName, true);
        }
        /// <summary>
        /// Not supported by this IIS version
        /// </summary>
        /// <param name="websiteRoot">Specifies the websiteroot object</param>
        /// <param name="fileExtension">The file extension to add</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        public override void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this IIS version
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
        /// Removes an ISAPI filter to a previously defined filter container node (i.e. to a Filters node of a website)
        /// </summary>
        /// <param name="webFiltersEntry">The container node</param>
        /// <param name="filterName">The name of the filter</param>
        public override void RemoveISAPIFilter(DirectoryEntry webFiltersEntry, string filterName)
        {
            foreach (DirectoryEntry entry in webFiltersEntry.Children)
            {
                // Filter names are compared case-sensitively here. The load-order cleanup below
                // ignores case.
                if (entry.SchemaClassName.Equals("IIsFilter") && entry.Name == filterName)
                {
                    webFiltersEntry.Invoke("Delete", new object[] { entry.SchemaClassName, entry.Name });
                    entry.Dispose();
                    break;
                }
                entry.Dispose();
            }
            // The name is removed from FilterLoadOrder even when no matching filter node was
            // found.
            UnsetFilterName(webFiltersEntry, filterName);
        }
        /// <summary>
        /// Not supported by this IIS version
        /// </summary>
        /// <param name="websiteRoot">Specifies the websiteroot object</param>
        /// <param name="fileExtension">The file extension to remove</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        public override void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this IIS version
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
        /// Ensures all application pools have appropriate permissions on the directory to use the module's ISAPI filter
        /// </summary>
        /// <param name="directory">The directory to set permissions on (the installation folder where the .dll is)</param>
        public override void EnsureISAPIDirectoryACL(string directory)
        {
            // Read-and-execute access goes to both worker accounts. Each grant fails quietly on
            // its own, so a missing account does not block the other.
            AddDirectoryACL("IIS_WPG", directory);
            AddDirectoryACL("ASPNET", directory);
        }

        /// <summary>
        /// Gets a value indicating whether to enable 32Bit App on Win64.
        /// </summary>
        /// <value><c>true</c> if configuration supports it and 32Bit App on Win64 functionality enabled; otherwise, <c>false</c>.</value>
        protected virtual bool Enable32BitAppOnWin64
        {
            // The base generation never reports 32-bit mode. Derived classes may read it from
            // configuration instead.
            get { return false; }
        }

        /// <summary>
        /// Locates a website's metabase path
        /// </summary>
        /// <param name="websiteName">The website's name</param>
        /// <returns>The metabase path of the website</returns>
        protected static string LocateWebSitePath(string websiteName)
        {
            // Returns the metabase path of the first match, or an empty string when the site is
            // missing or the lookup throws.
            DirectoryEntry entry = null;
            try
            {
                entry = LocateWebSiteEntry(websiteName);
                if (entry != null)
                    return entry.Path;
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
        /// Start or Stops a website according to cmd parameter
        /// </summary>
        /// <param name="websiteName">Name of the website</param>
        /// <param name="cmd">command to execute</param>
        /// <returns>Return true if the command was successfully executed, false otherwise</returns>
        protected static bool StartStopWebsite(string websiteName, WebsiteCommand cmd)
        {
            bool res = false;
            DirectoryEntry entry = null;
            try
            {
                string path = LocateWebSitePath(websiteName);
                if (!string.IsNullOrEmpty(path))
                {
                    int dxroot = path.ToLowerInvariant().IndexOf("/root", StringComparison.InvariantCulture);
                    if (dxroot == path.Length - 5)
                        path = path.Substring(0, path.Length - 5);
                    entry = new DirectoryEntry(path);
                    // Stop runs before Start, so passing both flags restarts the site.
                    if ((cmd & WebsiteCommand.Stop) == WebsiteCommand.Stop)
                        entry.Invoke("stop", new object[0]);
                    if ((cmd & WebsiteCommand.Start) == WebsiteCommand.Start)
                        entry.Invoke("start", new object[0]);
                }
                // A site that cannot be found still gives true, because only exceptions give
                // false.
                res = true;
            }
            catch (Exception) { res = false; }
            finally
            {
                if (entry != null)
                {
                    entry.Dispose();
                    entry = null;
                }
            }
            return res;
        }
        /// <summary>
        /// Runs an iis website setup vbs script -- IIS v5 or IIS v6
        /// </summary>
        /// <param name="installdir">The installation directory of a website</param>
        /// <param name="websiteName">The friendly name of a website</param>
        /// <param name="port">The port number of a website</param>
        /// <param name="removeOnly">True to just remove a website, false to remove and create again</param>
        /// <returns>True or False, based on the success of the setup operation</returns>
        protected bool RunISSSetupScript(string installdir, string websiteName, int port, bool removeOnly)
        {
            string iisWebScriptContent = string.Empty;

            if (OSInfoEx.GetOperatingSystemType() == OperatingSystemVersionEnum.Windows2000_Server)
            {
                // The script is decoded as code page 1252 before it is written back out with the
                // writer's default encoding. The Windows 2000 script is picked by operating system
                // type, and the Windows 2003 script is used for all others.
                iisWebScriptContent = Encoding.GetEncoding(1252).GetString(ResourceExtractor.LoadFile("PellaLor.Common.Resources.Platform.Webserver.IIS.iisweb2k.vbs"));
            }
            else
            {
                iisWebScriptContent = Encoding.GetEncoding(1252).GetString(ResourceExtractor.LoadFile("PellaLor.Common.Resources.Platform.Webserver.IIS.iisweb2k3.vbs"));
            }

            // The file has a fixed name in the temp folder, so two runs at the same time would
            // overwrite each other's script.
            string filename = Path.GetTempPath() + "_0x1248446_.vbs";
            using (StreamWriter sw = new StreamWriter(filename, false))
            {
                sw.WriteLine(iisWebScriptContent);
                sw.Flush();
                sw.Close();
            }
            {
                // Quotes are stripped so that each value stays inside its own quoted argument.
                installdir = StripQuotes(installdir);
                websiteName = StripQuotes(websiteName);

                // The site is always deleted first. When removeOnly is false, it is then created
                // again at the given install directory and port.
                ShellExecute runProcess = new ShellExecute("\"" + filename + "\"", " /delete \"" + websiteName + "\"", true);

                runProcess.Launch();

                if (!removeOnly)
                {
                    runProcess = new ShellExecute("\"" + filename + "\"", " /create \"" + installdir + "\" \"" + websiteName + "\" /b " + port, true);
                    runProcess.Launch();
                }

                FileHelper.FileDelete(filename);

                // Only the exit code of the last launched process counts. When a site is
                // recreated, a failed delete does not affect the result.
                return runProcess.ExitCode == 0;
            }
        }

        /// <summary>
        /// Removes double quotes so a value cannot break out of its quoted command line argument
        /// </summary>
        /// <param name="value">The value to be placed between quotes</param>
        /// <returns>The value without double quotes</returns>
        private static string StripQuotes(string value)
        {
            // Null passes through unchanged.
            return value == null ? value : value.Replace("\"", string.Empty);
        }

        /// <summary>
        /// Unsets a (ISAPI) filter from the FilterLoadOrder property
        /// </summary>
        /// <param name="webFiltersEntry">The parent node of all filters of a website</param>
        /// <param name="filterName">The name of the filter</param>
        private static void UnsetFilterName(DirectoryEntry webFiltersEntry, string filterName)
        {
            SetFilterName(webFiltersEntry, filterName, false);
        }
        private static void SetFilterName(DirectoryEntry webFilters, string filterName, bool toAdd)
        {
            // Duplicates of the name are removed in all cases. When adding, the name is then put
            // in front. For example, "a,f,b" with f added becomes "f,a,b", and with f removed
            // becomes "a,b".
            string filterLoadOrder = webFilters.InvokeGet("FilterLoadOrder") as string;
            filterLoadOrder = RemoveFromList(filterLoadOrder, filterName);
            if (toAdd)
            {
                if (!string.IsNullOrEmpty(filterLoadOrder))
                    filterLoadOrder = filterName + "," + filterLoadOrder;
                else
                    filterLoadOrder = filterName;
            }
            webFilters.InvokeSet("FilterLoadOrder", new object[] { filterLoadOrder });
            webFilters.CommitChanges();
        }
        private static string RemoveFromList(string commaSeparatedList, string newElementName)
        {
            // Empty entries are dropped and every case-insensitive match of the name is left out.
            // A null or empty list gives an empty string.
            StringBuilder sb = new StringBuilder(256);
            if (!string.IsNullOrEmpty(commaSeparatedList))
                foreach (string filter in commaSeparatedList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    if (!Functions.StringCompareIgnoreCase(filter, newElementName))
                    {
                        if (sb.Length != 0)
                            sb.Append(',');
                        sb.Append(filter);
                    }
            return sb.ToString();
        }
        private static void AddDirectoryACL(string accountName, string directory)
        {
            try
            {
                System.Security.Principal.NTAccount acc = new System.Security.Principal.NTAccount(accountName);
                System.Security.AccessControl.FileSystemAccessRule fsAccessRule = new System.Security.AccessControl.FileSystemAccessRule(acc, System.Security.AccessControl.FileSystemRights.ReadAndExecute, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);

                System.Security.AccessControl.DirectorySecurity dirSecurity = System.IO.Directory.GetAccessControl(directory);
                try
                {
                    // The rule is added to the directory's existing ACL instead of replacing it.
                    dirSecurity.AddAccessRule(fsAccessRule);
                    System.IO.Directory.SetAccessControl(directory, dirSecurity);
                }
                catch (System.Security.Principal.IdentityNotMappedException)
                {
                    // this occures when we want to grant permissions for example on IISWPG, when we have a W2000 local
                    // win2003 might also need the same
                }
            }
            catch (Exception)
            {
                // do not stop the search for the other accounts
            }
        }
    }
}
