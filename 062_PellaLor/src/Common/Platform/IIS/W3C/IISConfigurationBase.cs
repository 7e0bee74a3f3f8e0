using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Platform.Webserver;

namespace PellaLor.Common.Platform.IIS.W3C
{
    /// <summary>
    /// Encapsulates the general configuration functions of all IIS versions
    /// </summary>
    [ComVisible(false)]
    public abstract class IISConfigurationBase : WebserverConfigurationBase, IIISConfiguration
    {
        /// <summary>
        /// Defines values for starting and stopping a website
        /// </summary>
        [ComVisible(false)]
        [Flags]
        protected enum WebsiteCommand : byte
        {
            /// <summary>
            /// Start a website
            /// </summary>
            Start = 1,
            /// <summary>
            /// Stop a website
            /// </summary>
            Stop = 2,
        }

        /// <summary>
        /// Sets the AccessExecute property for a directory
        /// </summary>
        /// <param name="websiteEntry">The directory entry to be used (e.g. /W3SVC/1/ROOT)</param>
        /// <param name="value">The value to be set</param>
        public abstract void SetAccessExecute(DirectoryEntry websiteEntry, bool value);

        /// <summary>
        /// Gets the app pool name from a website
        /// </summary>
        /// <param name="websiteName">Name of the website.</param>
        public abstract string GetAppPoolName(string websiteName);

        /// <summary>
        /// Recycles an application pool with IIS's command tool (appcmd of IIS 7 and later); false when it is missing or fails.
        /// </summary>
        public virtual bool RecycleAppPool(string applicationPoolName)
        {
            string appcmd = System.IO.Path.Combine(System.Environment.SystemDirectory, @"inetsrv\appcmd.exe");
            if (!System.IO.File.Exists(appcmd))
                return false;
            return PellaLor.Common.Platform.Process.ProcessHelper.LaunchProcess(appcmd, "recycle apppool /apppool.name:\"" + applicationPoolName + "\"", true) == 0;
        }

        /// <summary>
        /// Gets the app pool mode (only IIS7 and above supports this functionality)
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        public abstract IISManagedPipelineModeEnum GetAppPoolMode(string applicationPoolName);

        /// <summary>
        /// Determines if an ASP.NET website is configured for 32-bits on Win64
        /// </summary>
        /// <param name="applicationPoolName">The name of the application pool to check</param>
        /// <returns>True or False, based on the configuration's information</returns>
        public abstract bool Is32BitAppOnWin64(string applicationPoolName);

        /// <summary>
        /// Removes a previously created website
        /// </summary>
        /// <param name="name">The name of the website</param>
        /// <returns>True, if the website was successfully removed, false otherwise</returns>
        public abstract bool RemoveWebsite(string name);

        /// <summary>
        /// Returns the IIS version number e.g. IIS5, IIS6, IIS7
        /// </summary>
        /// <returns>WebserverTypeEnum struct contains the IIS version</returns>
        public static WebserverTypeEnum GetIISVersionNumber()
        {
            WebserverTypeEnum result = WebserverTypeEnum.Unknown;
            // The major version comes from the InetStp key. A missing key or value, or any version
            // not listed, gives Unknown. There is no case for 9, so it also gives Unknown.
            RegistryKey IISInstallationInfo = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            if (IISInstallationInfo != null)
            {

                switch (Convert.ToInt32(IISInstallationInfo.GetValue("MajorVersion", -1)))
                {
                    case 5: result = WebserverTypeEnum.IIS5; break;
                    case 6: result = WebserverTypeEnum.IIS6; break;
                    case 7: result = WebserverTypeEnum.IIS7; break;
                    case 8: result = WebserverTypeEnum.IIS8; break;
                    case 10: result = WebserverTypeEnum.IIS10; break;
                    default: result = WebserverTypeEnum.Unknown; break;
                }

                IISInstallationInfo.Close();
                IISInstallationInfo = null;
            }

            return result;
        }

        /// <summary>
        /// Gets the ISAPI filters node from a website's or webserver's root
        /// </summary>
        /// <param name="websiteEntry">The websites' or webservers' root</param>
        /// <returns>The child node containing a website's filters</returns>
        public abstract DirectoryEntry GetISAPIFiltersNode(DirectoryEntry websiteEntry);

        /// <summary>
        /// Adds an ISAPI filter to a previously defined filter container node (i.e. to a Filters node of a website)
        /// <remarks>This method may cause a RPC_E_SERVERFAULT (0x80010105) COMException to be thrown</remarks>
        /// </summary>
        /// <param name="webFiltersEntry">The container node</param>
        /// <param name="filterName">The name of the filter</param>
        /// <param name="filterPath">The path of the ISAPI filter dll</param>
        public abstract void AddISAPIFilter(DirectoryEntry webFiltersEntry, string filterName, string filterPath);
        /// <summary>
        /// Adds a required ISAPI extension to a webserver or website
        /// </summary>
        /// <param name="websiteRoot">Specifies the websiteroot object</param>
        /// <param name="fileExtension">The file extension to add</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        public abstract void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath);

        /// <summary>
        /// Adds a webserver extension (IIS6+) to the web server's root
        /// </summary>
        /// <param name="webserverRoot">The IIIsWebServer node to add the new extension to</param>
        /// <param name="description">The description of the extension</param>
        /// <param name="extensionPath">The path to the ISAPI webservice extension</param>
        /// <param name="identifier">The unique identifier of the webservice extension</param>
        public abstract void AddWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier);

        /// <summary>
        /// Removes an ISAPI filter to a previously defined filter container node (i.e. to a Filters node of a website)
        /// </summary>
        /// <param name="webFiltersEntry">The container node</param>
        /// <param name="filterName">The name of the filter</param>
        public abstract void RemoveISAPIFilter(DirectoryEntry webFiltersEntry, string filterName);

        /// <summary>
        /// Removes an ISAPI extension from a webserver or website
        /// </summary>
        /// <param name="websiteRoot">Specifies the websiteroot object</param>
        /// <param name="fileExtension">The file extension to remove</param>
        /// <param name="extensionPath">The path to the ISAPI extension dll</param>
        public abstract void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath);

        /// <summary>
        /// Removes a webserver extension (IIS6+) from the web server's root
        /// </summary>
        /// <param name="webserverRoot">The IIIsWebServer node to remove the extension from</param>
        /// <param name="description">The description of the extension</param>
        /// <param name="extensionPath">The path to the ISAPI webservice extension</param>
        /// <param name="identifier">The unique identifier of the webservice extension</param>
        public abstract void RemoveWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier);
        
        /// <summary>
        /// Ensures all application pools have appropriate permissions on the directory to use the module's ISAPI filter
        /// </summary>
        /// <param name="directory">The directory to set permissions on (the installation folder where the .dll is)</param>
        public abstract void EnsureISAPIDirectoryACL(string directory);

        #region Platform independent implementation
        /// <summary>
        /// Restarts IIS
        /// </summary>
        /// <returns>Returns true if the IIS service could be restarted, false otherwise</returns>
        public bool RestartIIS()
        {
            // Restarts only the W3SVC service, not the other IIS services.
            return ServiceHelper.RestartService("W3SVC");
        }
        #endregion
    }
}
