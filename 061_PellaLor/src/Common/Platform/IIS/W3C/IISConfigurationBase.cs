/*
 * Declares the IIS operations that each version-specific configuration must supply and adds two
 * shared helpers. One restarts the W3SVC service; the other detects the installed IIS major
 * version from the registry. GetIISVersionNumber is static, so it needs no configuration instance.
 */
using System.DirectoryServices;
using System.Runtime.InteropServices;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Platform.Webserver;
using Microsoft.Win32;
using System;

namespace PellaLor.Common.Platform.IIS.W3C
{
    [ComVisible(false)]
    public abstract class IISConfigurationBase : WebserverConfigurationBase, IIISConfiguration
    {
        public abstract void SetAccessExecute(DirectoryEntry websiteEntry, bool value);

        public abstract string GetAppPoolName(string websiteName);

        public abstract IISManagedPipelineModeEnum GetAppPoolMode(string applicationPoolName);

        public abstract bool Is32BitAppOnWin64(string applicationPoolName);

        public abstract DirectoryEntry GetISAPIFiltersNode(DirectoryEntry websiteEntry);

        public abstract void AddISAPIFilter(DirectoryEntry webFiltersEntry, string filterName, string filterPath);

        public abstract void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath);

        public abstract void AddWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier);

        public abstract void RemoveISAPIFilter(DirectoryEntry webFiltersEntry, string filterName);

        public abstract void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath);

        public abstract void RemoveWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier);

        public abstract void EnsureISAPIDirectoryACL(string directory);

        protected IISConfigurationBase()
            : base()
        {
        }

        public bool RestartIIS()
        {

            // Returns whatever ServiceHelper.RestartService reports for the W3SVC service.
            return ServiceHelper.RestartService("W3SVC");
        }

        public static WebserverTypeEnum GetIISVersionNumber()
        {
            // Starts as Unknown, so a path that reads nothing returns Unknown.
            WebserverTypeEnum version = WebserverTypeEnum.Unknown;
            // A missing InetStp key leaves the result Unknown.
            RegistryKey stpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\InetStp");
            if (stpKey != null)
            {
                // A missing MajorVersion value reads as the default -1 and falls to Unknown, as
                // does any unlisted major version such as 9; only 5, 6, 7, 8 and 10 map to IIS
                // members.
                switch (Convert.ToInt32(stpKey.GetValue("MajorVersion", -1)))
                {
                    case 5:
                        version = WebserverTypeEnum.IIS5;
                        break;

                    case 6:
                        version = WebserverTypeEnum.IIS6;
                        break;

                    case 7:
                        version = WebserverTypeEnum.IIS7;
                        break;

                    case 8:
                        version = WebserverTypeEnum.IIS8;
                        break;

                    case 10:
                        version = WebserverTypeEnum.IIS10;
                        break;

                    default:
                        version = WebserverTypeEnum.Unknown;
                        break;
                }

                stpKey.Close();
                stpKey = null;
            }

            return version;
        }
    }
}
