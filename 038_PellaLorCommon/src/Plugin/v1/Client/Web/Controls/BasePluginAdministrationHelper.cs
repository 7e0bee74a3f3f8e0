/*
 * Creates administration controls by reflection from a plug-in assembly and reports whether it got
 * one of the expected generic type. The second overload works out the assembly path and type name
 * from a mail filter's information provider and then defers to the first.
 */
using System.Xml.XPath;
using System.Reflection;
using System.Configuration.Assemblies;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    public static class BasePluginAdministrationHelper
    {
        /// <summary>
        /// Creates a plugin admin control.
        /// </summary>
        public static bool CreatePluginAdmin<TSETTINGS>(string filename, string adminTypeName, ISettings pluginSettings, out BasePluginAdministration<TSETTINGS> adminCtrl) where TSETTINGS : ISettings
        {
            adminCtrl = null;

            Assembly assem = IO.AssemblyLoader.GetAssembly(filename);

            // The type name is matched ignoring case, and the settings are passed as the only
            // constructor argument. A type that is not found, or that is not a
            // BasePluginAdministration<TSETTINGS>, leaves adminCtrl null.
            adminCtrl = assem.CreateInstance(adminTypeName, true, BindingFlags.CreateInstance, null, new object[] { pluginSettings }, System.Threading.Thread.CurrentThread.CurrentCulture, null) as BasePluginAdministration<TSETTINGS>;

            if (adminCtrl == null)
                return false;
            return true;
        }

        public static bool CreatePluginAdmin<TSETTINGS>(IMailFilter mailFilter, ISettings pluginSettings, out BasePluginAdministration<TSETTINGS> adminCtrl) where TSETTINGS : ISettings
        {
            // The assembly file and full name of the provider's administration type become the
            // filename and type name.
            return CreatePluginAdmin<TSETTINGS>(Assembly.GetAssembly(mailFilter.InformationProvider.WebGlobalSettingsAdministration).Location,
                mailFilter.InformationProvider.WebGlobalSettingsAdministration.FullName, pluginSettings, out adminCtrl);
        }

    }
}
