using System;
using System.Web.UI;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Data;

namespace PellaLor.SMTP.Administration.Controls.Plugin
{
    /// <summary>
    /// This is a helper class for the PluginAdministration classes.
    /// </summary>
    internal sealed class PluginAdministrationHelper
    {
        #region Methods

        /// <summary>
        /// Gets the filter administration.
        /// </summary>
        /// <param name="filterModuleGUID">The filter module GUID.</param>
        /// <param name="filterSettings">The filter settings.</param>
        /// <param name="adminCtrl">The admin ctrl.</param>
        /// <returns>True if the filter administration contol exists.</returns>
        internal static bool GetFilterAdministration(Guid filterModuleGUID, ISettings filterSettings, out CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> adminCtrl)
        {
            System.Data.DataRow[] drs;
            string filename;

            // Every early exit returns false with adminCtrl set to null, so callers can test the
            // return alone.
            bool result = false;
            adminCtrl = null;
            // If the cached installation details cannot be obtained, there is no panel to load and
            // the method reports none.
            InstallationDetailsEx installationDetails = CacheManager.GetInstallationDetails(true);

            if (installationDetails == null)
            {
                return result;
            }
            // Get information about from the filters.
            drs = installationDetails.Filters.Select(
                "Convert(FilterGUID,'System.String')='" + filterModuleGUID.ToString() + "'");
            // An unknown filter GUID is not an error; it simply means the filter has no
            // administration panel.
            if (drs.Length == 0)
            {
                return result;
            }
            // A DBNull file name becomes an empty string through Convert.ToString.
            filename = Convert.ToString(drs[0]["FilterFilename"]);

            //Get classId (type name) of the filter administration object
            // ClassID: assembly name of module + "," + type name e.g. PellaLor.SMTP.Administration.PellaLorSignatureFilterAdmin, PellaLorSMTPAdmin
            //We need full class name only
            string clsid = drs[0]["FilterAdminTypeName"].ToString().Split(',')[0];
            BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> pluginAdmin;
            result = BasePluginAdministrationHelper.CreatePluginAdmin(filename, clsid, filterSettings, out pluginAdmin);

            // CreatePluginAdmin can succeed with a panel that is not a CustomPluginAdministration;
            // the method then returns true while adminCtrl stays null, so callers must check both.
            if (result == true && pluginAdmin is CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>)
            {
                adminCtrl = pluginAdmin as CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;
                // The control ID is derived from the module GUID so that each plugin panel keeps a
                // stable ID across postbacks.
                adminCtrl.ID = ASPNetHelper.NormalizeControlID(filterModuleGUID.ToString());
            }

            return result;
        }

        /// <summary>
        /// Gets the policy action administration.
        /// </summary>
        /// <param name="policyActionGUID">The policy action GUID.</param>
        /// <param name="policyActionSettings">The policy action settings.</param>
        /// <param name="adminCtrl">The admin CTRL.</param>
        /// <returns>True if the policy action administration contol exists.</returns>
        internal static bool GetPolicyActionAdministration(Guid policyActionGUID, ISettings policyActionSettings, out CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> adminCtrl)
        {
            System.Data.DataRow[] drs;
            string filename;
            InstallationDetailsEx i18nSource;
            bool result = false;
            adminCtrl = null;

            // This method repeats the filter lookup but reads the PolicyActions table and its
            // PolicyAction columns.
            i18nSource = CacheManager.GetInstallationDetails(true);

            if (i18nSource == null)
            {
                return result;
            }

            // Get information about from the policyactions.
            drs = i18nSource.PolicyActions.Select(
                "Convert(PolicyActionGUID,'System.String')='" + policyActionGUID.ToString() + "'");
            if (drs.Length == 0)
            {
                return result;
            }
            filename = Convert.ToString(drs[0]["PolicyActionFilename"]);

            //ClassID: assembly name of module + "," + type name e.g. PellaLor.SMTP.Administration.PellaLorSignatureFilterAdmin, PellaLorSMTPAdmin
            //We need full class name only
            string clsid = drs[0]["PolicyActionAdminTypeName"].ToString().Split(',')[0];

            BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> pluginAdmin;
            result = BasePluginAdministrationHelper.CreatePluginAdmin(filename, clsid, policyActionSettings, out pluginAdmin);

            // As with filters, a true result does not guarantee a non-null adminCtrl.
            if (result == true && pluginAdmin is CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>)
            {
                adminCtrl = pluginAdmin as CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;
                adminCtrl.ID = ASPNetHelper.NormalizeControlID(policyActionGUID.ToString());
            }

            return result;
        }

        /// <summary>
        /// Gets the mail sink administration.
        /// </summary>
        /// <param name="mailSinkGUID">The mail sink GUID.</param>
        /// <param name="mailSinkSettings">The mail sink settings.</param>
        /// <param name="adminCtrl">The admin CTRL.</param>
        /// <returns>True if the mail sink administration contol exists.</returns>
        internal static bool GetMailSinkAdministration(Guid mailSinkGUID, ISettings mailSinkSettings, out CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> adminCtrl)
        {
            System.Data.DataRow[] drs;
            string filename;
            InstallationDetailsEx i18nSource;
            bool result = false;
            adminCtrl = null;

            i18nSource = CacheManager.GetInstallationDetails(true);

            if (i18nSource == null)
            {
                return result;
            }

            // Get information about from the mailsinks.
            drs = i18nSource.PluginMailSink.Select(
                "Convert(PluginModuleGUID,'System.String')='" + mailSinkGUID.ToString() + "'");
            if (drs.Length == 0)
            {
                return result;
            }
            filename = Convert.ToString(drs[0]["PluginFilename"]);

            //ClassID: assembly name of module + "," + type name e.g. PellaLor.SMTP.Administration.PellaLorSignatureFilterAdmin, PellaLorSMTPAdmin
            //We need full class name only
            string clsid = drs[0]["PluginAdminTypeName"].ToString().Split(',')[0];

            BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> pluginAdmin;
            result = BasePluginAdministrationHelper.CreatePluginAdmin(filename, clsid, mailSinkSettings, out pluginAdmin);

            // A true result with a null adminCtrl means the plugin loaded but its panel is not a
            // CustomPluginAdministration.
            if (result == true && pluginAdmin is CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>)
            {
                adminCtrl = pluginAdmin as CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;
                adminCtrl.ID = ASPNetHelper.NormalizeControlID(mailSinkGUID.ToString());
            }

            return result;
        }

        /// <summary>
        /// Gets the service plugin administration.
        /// </summary>
        /// <param name="serviceGUID">The service GUID.</param>
        /// <param name="serviceSettings">The service settings.</param>
        /// <param name="adminCtrl">The admin CTRL.</param>
        /// <returns>True if the service plugin administration contol exists.</returns>
        internal static bool GetServicePluginAdministration(Guid serviceGUID, ISettings serviceSettings, out CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> adminCtrl)
        {
            System.Data.DataRow[] drs;
            string filename;
            InstallationDetailsEx i18nSource;
            bool result = false;
            adminCtrl = null;

            i18nSource = CacheManager.GetInstallationDetails(true);

            if (i18nSource == null)
            {
                return result;
            }

            // Get information about from the services.
            drs = i18nSource.PluginService.Select(
                "Convert(PluginModuleGUID,'System.String')='" + serviceGUID.ToString() + "'");
            if (drs.Length == 0)
            {
                return result;
            }
            filename = Convert.ToString(drs[0]["PluginFilename"]);

            //ClassID: assembly name of module + "," + type name e.g. PellaLor.SMTP.Administration.PellaLorSignatureFilterAdmin, PellaLorSMTPAdmin
            //We need full class name only
            string clsid = drs[0]["PluginAdminTypeName"].ToString().Split(',')[0];

            BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> pluginAdmin;
            result = BasePluginAdministrationHelper.CreatePluginAdmin(filename, clsid, serviceSettings, out pluginAdmin);

            // Callers must check adminCtrl for null even when the result is true.
            if (result == true && pluginAdmin is CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>)
            {
                adminCtrl = pluginAdmin as CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;
                adminCtrl.ID = ASPNetHelper.NormalizeControlID(serviceGUID.ToString());
            }

            return result;
        }
        #endregion
    }
}
