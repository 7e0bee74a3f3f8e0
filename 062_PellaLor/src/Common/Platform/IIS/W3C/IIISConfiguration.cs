/*
 * Configuration operations for IIS: application pool queries and recycling, ISAPI filters and
 * extensions, web service extensions on DirectoryEntry nodes, directory ACLs and an IIS restart.
 * Each Add method has a matching Remove method.
 */
using System.DirectoryServices;

namespace PellaLor.Common.Platform.IIS.W3C
{
	using System.Runtime.InteropServices;
	[ComVisible(false)]
    public interface IIISConfiguration : Webserver.IWebserverConfiguration
    {
        /// <summary>
        /// Only IIS 7 and later have pipeline modes; older versions report Classic.
        /// </summary>
        IISManagedPipelineModeEnum GetAppPoolMode(string applicationPoolName);

        /// <summary>
        /// The returned pool name is the input that GetAppPoolMode, RecycleAppPool and
        /// Is32BitAppOnWin64 take.
        /// </summary>
        string GetAppPoolName(string websiteName);

        /// <summary>
        /// Recycles an application pool (the Exchange edition's transport registration after installing its OWA parts).
        /// </summary>
        bool RecycleAppPool(string applicationPoolName);

        bool Is32BitAppOnWin64(string applicationPoolName);

        void SetAccessExecute(DirectoryEntry websiteEntry, bool value);

        /// <summary>
        /// Returns the node that AddISAPIFilter and RemoveISAPIFilter take as webFiltersEntry.
        /// </summary>
        DirectoryEntry GetISAPIFiltersNode(DirectoryEntry websiteEntry);

        void AddISAPIFilter(DirectoryEntry webFiltersEntry, string filterName, string filterPath);

        void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath);

        void AddWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier);

        void RemoveISAPIFilter(DirectoryEntry webFiltersEntry, string filterName);

        void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath);

        /// <summary>
        /// Takes the same four values as AddWebServiceExtension, so pass the ones used when adding.
        /// </summary>
        void RemoveWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier);

        void EnsureISAPIDirectoryACL(string directory);

        bool RestartIIS();
    }
}
