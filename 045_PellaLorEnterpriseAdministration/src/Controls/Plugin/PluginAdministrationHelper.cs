/*
 * Creates the web administration controls for filters, per-user filter settings, policy actions
 * and plugin services. Each of the four methods looks up its module by GUID in the cached
 * installation details. It then asks BasePluginAdministration.CreatePluginAdmin to build the admin
 * type recorded for that module from the module's file, and gives the control an ID made from the
 * normalized GUID. None of the methods catches exceptions or reports errors, unlike the dialog's
 * own GetPluginServiceAdministration.
 */
using System;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Data;
using System.Security.Policy;


namespace PellaLor.Enterprise.Administration.Controls.Plugin
{
    internal sealed class PluginAdministrationHelper
    {
        /// <summary>
        /// Get an instance of a Filter User Settings Administration-object - does not set the ServerInterface
        /// </summary>
        internal static bool GetFilterUserSettingsAdministration(Guid filterModuleGUID,
                                                                 ISettings filterSettings,
                                                                 out MailFilterUserSettingsAdministration adminCtrl)
        {
            // isOK only reports whether CreatePluginAdmin succeeded, so it can be true while
            // adminCtrl is still null if the created object is not a
            // MailFilterUserSettingsAdministration; callers need to test adminCtrl as well. It
            // stays false when the details or the filter are missing.
            bool isOK = false;
            adminCtrl = null;
            InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
            if (details != null)
            {
                InstallationDetails.FilterInformation filter = details.GetFilter(filterModuleGUID);

                if (filter != null)
                {
                    BasePluginAdministration pluginAdmin;
                    // Builds the filter's UserAdminTypeName, the per-user settings admin type,
                    // rather than its AdminTypeName.
                    isOK = BasePluginAdministration.CreatePluginAdmin(filter.Filename, filter.UserAdminTypeName.FullName, filterSettings, out pluginAdmin);
                    if (isOK && pluginAdmin is MailFilterUserSettingsAdministration)
                    {
                        adminCtrl = pluginAdmin as MailFilterUserSettingsAdministration;
                        ((System.Web.UI.Control)adminCtrl).ID = ASPNetHelper.NormalizeControlID(filterModuleGUID.ToString());
                    }
                }
            }

            return isOK;
        }

        /// <summary>
        /// Get an instance of a Filter Administration-object - does not set the ServerInterface
        /// </summary>
        internal static bool GetFilterAdministration(Guid filterModuleGUID,
                                                     ISettings filterSettings,
                                                     out CustomPluginAdministration adminCtrl)
        {
            // Same lookup as the previous method, but it builds the filter's AdminTypeName and
            // accepts any CustomPluginAdministration; a true result with a null control is
            // possible here too.
            bool isOK = false;
            adminCtrl = null;
            InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
            if (details != null)
            {
                InstallationDetails.FilterInformation filter = details.GetFilter(filterModuleGUID);

                if (filter != null)
                {
                    BasePluginAdministration pluginAdmin;
                    isOK = BasePluginAdministration.CreatePluginAdmin(filter.Filename, filter.AdminTypeName.FullName, filterSettings, out pluginAdmin);
                    if (isOK && pluginAdmin is CustomPluginAdministration)
                    {
                        adminCtrl = pluginAdmin as CustomPluginAdministration;
                        ((System.Web.UI.Control)adminCtrl).ID = ASPNetHelper.NormalizeControlID(filterModuleGUID.ToString());
                    }
                }
            }

            return isOK;
        }

        /// <summary>
        /// Get an instance of a Policy Action Administration-object - does not set the ServerInterface
        /// </summary>
        internal static bool GetPolicyActionAdministration(Guid policyActionGUID,
                                                           ISettings policyActionSettings,
                                                           out CustomPluginAdministration adminCtrl)
        {
            bool isOK = false;
            adminCtrl = null;
            InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
            if (details != null)
            {
                // Policy actions are looked up with GetPolicyAction and built from their own file
                // and admin type.
                InstallationDetails.PolicyActionInformation policyAction = details.GetPolicyAction(policyActionGUID);
                
                if (policyAction != null)
                {
                    BasePluginAdministration pluginAdmin;
                    isOK = BasePluginAdministration.CreatePluginAdmin(policyAction.Filename, policyAction.AdminTypeName.FullName, policyActionSettings, out pluginAdmin);
                    if (isOK && pluginAdmin is CustomPluginAdministration)
                    {
                        adminCtrl = pluginAdmin as CustomPluginAdministration;
                        ((System.Web.UI.Control)adminCtrl).ID = ASPNetHelper.NormalizeControlID(policyActionGUID.ToString());
                    }
                }
            }

            return isOK;
        }

        /// <summary>
        /// Get an instance of a Plugin Service Administration-object - does not set the ServerInterface
        /// </summary>
        internal static bool GetServicePluginAdministration(Guid serviceGUID,
                                                            ISettings serviceSettings,
                                                            out CustomPluginAdministration adminCtrl)
        {
            // Any exception thrown while reading the details or creating the control reaches the
            // caller.
            bool isOK = false;
            adminCtrl = null;
            InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
            if (details != null)
            {
                InstallationDetails.PluginServiceInformation srv = details.GetPluginService(serviceGUID);
                
                if (srv != null)
                {
                    BasePluginAdministration pluginAdmin;
                    // Builds from the plugin service's file and AdminTypeName, the same pair that
                    // the dialog's GetPluginServiceAdministration uses.
                    isOK = BasePluginAdministration.CreatePluginAdmin(srv.Filename, srv.AdminTypeName.FullName, serviceSettings, out pluginAdmin);
                    if (isOK && pluginAdmin is CustomPluginAdministration)
                    {
                        adminCtrl = pluginAdmin as CustomPluginAdministration;
                        ((System.Web.UI.Control)adminCtrl).ID = ASPNetHelper.NormalizeControlID(serviceGUID.ToString());
                    }
                }
            }

            return isOK;
        }
    }
}
