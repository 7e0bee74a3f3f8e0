/*
 * Builds, once per process in the static constructor, lookup tables from plugin GUID to a
 * prototype settings-data object, then hands out clones of those prototypes through the four
 * getters. The constructor first finds one generic data type for each of four data interfaces in
 * the assembly that holds EnterprisePoliciesWebMethodHandler. It then creates each mail filter,
 * policy action and plugin service type found under the configured plugin paths, asks it for
 * default settings, and wraps those settings in the matching data type closed over the settings'
 * runtime type. Getters return null for unknown GUIDs and never hand out the stored prototype
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Enterprise.Administration.Pages.Configuration.Policies;
using PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins
{
    /// <summary>Static class containing helper methods related to serializing and deserialize plugin settings data.</summary>
    internal static class PluginSettingsSerializationHelper
    {
        /// <summary>Dictionary mapping plugin GUID to type information of actual <see cref="IMailFilterSettingsData"/> instances.</summary>
        private static readonly Dictionary<Guid, IMailFilterSettingsData> _globalMailFilterSettingsTypeMap;

        /// <summary>Dictionary mapping plugin GUID to type information of actual <see cref="IMailFilterUserSettingsData"/> instances.</summary>
        private static readonly Dictionary<Guid, IMailFilterUserSettingsData> _userMailFilterSettingsTypeMap;

        /// <summary>Dictionary mapping plugin GUID to type information of actual <see cref="IPolicyActionSettingsData"/> instances.</summary>
        private static readonly Dictionary<Guid, IPolicyActionSettingsData[]> _globalPolicyActionSettingsTypeMap;

        /// <summary>Dictionary mapping plugin GUID to type information of actual <see cref="IPluginServiceSettingsData"/> instances.</summary>
        private static readonly Dictionary<Guid, IPluginServiceSettingsData> _globalPluginServiceSettingsTypeMap;

        /// <summary>Gets plugin service settings data for a specific plugin service plugin GUID.</summary>
        /// <param name="pluginServiceGuid">Plugin service plugin GUID to retrieve settings data for.</param>
        /// <returns>A settings data object if found, otherwise null.</returns>
        internal static IPluginServiceSettingsData GetGlobalPluginServiceSettingsData(Guid pluginServiceGuid)
        {
            IPluginServiceSettingsData data;
            // TryGetValue gives null instead of a KeyNotFoundException for GUIDs of plugins that
            // failed to load or returned no default settings; cloning keeps the cached prototype
            // from being changed by a caller, for example by a later JsonDeserialize into the
            // returned object.
            if (_globalPluginServiceSettingsTypeMap.TryGetValue(pluginServiceGuid, out data))
                return data.Clone();
            else
                return null;
        }

        /// <summary>Gets policy action settings data for a specific policy action plugin GUID.</summary>
        /// <param name="policyActionGuid">Policy action plugin GUID to retrieve settings data for.</param>
        /// <param name="policyActionType">Policy action type to retrieve settings data for.</param>
        /// <returns>A settings data object if found, otherwise null.</returns>
        internal static IPolicyActionSettingsData GetGlobalPolicyActionSettingsData(Guid policyActionGuid, PolicyActionTypeEnum policyActionType)
        {
            IPolicyActionSettingsData[] data;
            // Each entry holds two prototypes filled by the static constructor, with accept
            // settings at index 0 and block settings at index 1, so the enum's integer value picks
            // the entry; a value outside 0..1 throws IndexOutOfRangeException rather than
            // returning null.
            if (_globalPolicyActionSettingsTypeMap.TryGetValue(policyActionGuid, out data))
                return data[(int)policyActionType].Clone();
            else
                return null;
        }

        /// <summary>Gets mail filter settings data for a specific mail filter plugin GUID.</summary>
        /// <param name="filterGuid">Filter plugin GUID to retrieve settings data for.</param>
        /// <returns>A settings data object if found, otherwise null.</returns>
        internal static IMailFilterSettingsData GetGlobalMailFilterSettingsData(Guid filterGuid)
        {
            IMailFilterSettingsData data;
            // Unknown GUIDs give null; found entries are cloned so the shared prototype in the
            // static map keeps its default values.
            if (_globalMailFilterSettingsTypeMap.TryGetValue(filterGuid, out data))
                return data.Clone();
            else
                return null;
        }

        /// <summary>Gets mail filter user settings data for a specific mail filter plugin GUID.</summary>
        /// <param name="filterGuid">Filter plugin GUID to retrieve settings data for.</param>
        /// <returns>A settings data object if found, otherwise null.</returns>
        internal static IMailFilterUserSettingsData GetUserMailFilterSettingsData(Guid filterGuid)
        {
            IMailFilterUserSettingsData data;
            // This map is separate from the global one: a filter may have user settings, global
            // settings, both or neither, depending on which of its default-settings calls returned
            // non-null.
            if (_userMailFilterSettingsTypeMap.TryGetValue(filterGuid, out data))
                return data.Clone();
            else
                return null;
        }

        /// <summary>Initializes the static type by figuring out data types.</summary>
        #pragma warning disable 612
        static PluginSettingsSerializationHelper()
        {
            // The four maps are filled only here, inside the static constructor, so they are
            // complete before any getter runs; the getters only read them afterwards.
            _globalMailFilterSettingsTypeMap      = new Dictionary<Guid, IMailFilterSettingsData>();
            _userMailFilterSettingsTypeMap        = new Dictionary<Guid, IMailFilterUserSettingsData>();
            _globalPolicyActionSettingsTypeMap    = new Dictionary<Guid, IPolicyActionSettingsData[]>();
            _globalPluginServiceSettingsTypeMap   = new Dictionary<Guid, IPluginServiceSettingsData>();

            // These slots hold the generic data types found below; a slot stays null if no
            // matching type is found in the assembly.
            Type mailFilterSettingsDataType       = null;
            Type mailFilterUserSettingsDataType   = null;
            Type policyActionSettingsDataType     = null;
            Type pluginServiceSettingsDataType    = null;

            // The data types are searched for in this web application's own assembly, not in the
            // plugin assemblies.
            Assembly enterpriseGUIAssembly = typeof(EnterprisePoliciesWebMethodHandler).Assembly;

            // Figure out the additional types
            string[] typeNames = AssemblyInspector.PerformSearch(enterpriseGUIAssembly, new Type[]
                {
                    typeof(IMailFilterSettingsData),
                    typeof(IMailFilterUserSettingsData),
                    typeof(IPolicyActionSettingsData),
                    typeof(IPluginServiceSettingsData)
                }, false);
            foreach (string typeName in typeNames)
            {
                Type type = enterpriseGUIAssembly.GetType(typeName);

                // The first type assignable to each interface wins, and the else-if chain gives
                // one type at most one slot; a later type implementing the same interface is
                // ignored once its slot is filled.
                if (mailFilterSettingsDataType == null && typeof(IMailFilterSettingsData).IsAssignableFrom(type))
                    mailFilterSettingsDataType = type;
                else if (mailFilterUserSettingsDataType == null && typeof(IMailFilterUserSettingsData).IsAssignableFrom(type))
                    mailFilterUserSettingsDataType = type;
                else if (policyActionSettingsDataType == null && typeof(IPolicyActionSettingsData).IsAssignableFrom(type))
                    policyActionSettingsDataType = type;
                else if (pluginServiceSettingsDataType == null && typeof(IPluginServiceSettingsData).IsAssignableFrom(type))
                    pluginServiceSettingsDataType = type;

                // Scanning stops as soon as all four slots are filled, since later names could not
                // change any of them.
                if (mailFilterSettingsDataType     != null
                    && mailFilterUserSettingsDataType != null
                    && policyActionSettingsDataType   != null
                    && pluginServiceSettingsDataType  != null)
                {
                    break;
                }
            }

            // Find plugins and their relationship to these types
            AssemblyInspector.AssemblyInformation[] assemblies = AssemblyInspector.PerformSearch(Configuration.PluginPaths,
                new Type[]
                {
                    typeof(IMailFilter),
                    typeof(IPolicyAction),
                    typeof(IPluginService)
                }, "*.dll", false);
            // Each result carries a DLL filename and type names from it; every name is
            // instantiated in turn.
            foreach (AssemblyInspector.AssemblyInformation assemblyInformation in assemblies)
            {
                foreach (string typeName in assemblyInformation.TypeNames)
                {
                    IDisposable disposable = null;
                    // Each type is handled in its own try block, so an exception from one plugin,
                    // such as a failing constructor or a duplicate GUID in Dictionary.Add, skips
                    // only that type and the loop moves on.
                    try
                    {
                        // The plugin is created with an empty argument array; the instance is
                        // needed only to read its information provider and default settings.
                        object plugin = AssemblyInspector.CreateInstance(typeName, assemblyInformation.Filename, new object[] {});
                        // Captured before any plugin work so the finally block disposes the
                        // instance even if a later step throws.
                        disposable = plugin as IDisposable;

                        // The checks run in this order, so a type implementing more than one
                        // plugin interface is registered only under its first match: mail filter,
                        // then policy action, then plugin service.
                        if (plugin is IMailFilter)
                        {
                            IMailFilter filter = plugin as IMailFilter;
                            MailFilterInformationProviderBase informationProvider = filter.InformationProvider;
                            // Both default-settings calls run before either map is touched; a null
                            // result means the filter gets no entry of that kind.
                            IMailFilterSettings globalSettings = informationProvider.CreateDefaultGlobalSettings();
                            IMailFilterUserSettings userSettings = informationProvider.CreateDefaultUserSettings();

                            // Global settings
                            if (globalSettings != null)
                            {
                                // Closes the found generic data type over the runtime settings
                                // type; for example a settings class S gives DataType<S>.
                                // MakeGenericType throws if S breaks the generic's constraints,
                                // such as the new() constraint on PolicyActionSettingsData.
                                Type settingsType = mailFilterSettingsDataType.MakeGenericType(new[]
                                    {
                                        globalSettings.GetType()
                                    });
                                // Activator uses the data type's public parameterless constructor,
                                // which leaves the settings empty, so they are set through the
                                // interface property afterwards.
                                IMailFilterSettingsData data = Activator.CreateInstance(settingsType) as IMailFilterSettingsData;
                                data.Settings = globalSettings;
                                // Only the global data gets the license requirement here.
                                data.LicenseTypeRequired = informationProvider.LicenseTypeRequired;
                                // Dictionary.Add throws on a GUID already present, so the first
                                // plugin with a given ModuleGUID keeps its entry, and the throw
                                // skips the rest of this plugin, including its user settings.
                                _globalMailFilterSettingsTypeMap.Add(filter.ModuleGUID, data);
                            }

                            // User Settings
                            if (userSettings != null)
                            {
                                Type settingsType = mailFilterUserSettingsDataType.MakeGenericType(new[]
                                    {
                                        userSettings.GetType()
                                    });
                                IMailFilterUserSettingsData data = Activator.CreateInstance(settingsType) as IMailFilterUserSettingsData;
                                data.Settings = userSettings;
                                _userMailFilterSettingsTypeMap.Add(filter.ModuleGUID, data);
                            }
                        }
                        else if (plugin is IPolicyAction)
                        {
                            IPolicyAction policyAction = plugin as IPolicyAction;
                            PolicyActionInformationProviderBase informationProvider = policyAction.InformationProvider;
                            // Accept and block settings are requested separately because the data
                            // type is closed over each result's own runtime type, which may
                            // differ.
                            IPolicyActionSettings accept = informationProvider.CreateDefaultSettings(PolicyActionTypeEnum.Accept);
                            IPolicyActionSettings block  = informationProvider.CreateDefaultSettings(PolicyActionTypeEnum.Block);

                            // Global settings
                            if (accept != null && block != null)
                            {
                                // A policy action is registered only when both defaults are
                                // non-null; the order of this two-slot array must match the index
                                // cast used by GetGlobalPolicyActionSettingsData.
                                IPolicyActionSettingsData[] data = new IPolicyActionSettingsData[2];

                                Type[] settingsTypes = new[]
                                    {
                                        policyActionSettingsDataType.MakeGenericType(new[]
                                            {
                                                accept.GetType()
                                            }),
                                        policyActionSettingsDataType.MakeGenericType(new[]
                                            {
                                                block.GetType()
                                            })
                                    };

                                // Index 0 is accept and index 1 is block, as
                                // GetGlobalPolicyActionSettingsData expects.
                                data[0] = Activator.CreateInstance(settingsTypes[0]) as IPolicyActionSettingsData;
                                data[0].Settings = accept;
                                data[1] = Activator.CreateInstance(settingsTypes[1]) as IPolicyActionSettingsData;
                                data[1].Settings = block;

                                _globalPolicyActionSettingsTypeMap.Add(policyAction.ModuleGUID, data);
                            }
                        }
                        else if (plugin is IPluginService)
                        {
                            IPluginService pluginService = plugin as IPluginService;
                            // Plugin services supply defaults directly rather than through an
                            // information provider, and only global settings are kept for them.
                            IPluginServiceSettings globalSettings = pluginService.CreateDefaultSettings();

                            // Global settings
                            if (globalSettings != null)
                            {
                                Type settingsType = pluginServiceSettingsDataType.MakeGenericType(new[]
                                    {
                                        globalSettings.GetType()
                                    });
                                IPluginServiceSettingsData data = Activator.CreateInstance(settingsType) as IPluginServiceSettingsData;
                                data.Settings = globalSettings;
                                _globalPluginServiceSettingsTypeMap.Add(pluginService.ModuleGUID, data);
                            }
                        }
                    }
                    catch {}
                    finally
                    {
                        if (disposable != null)
                        {
                            // Disposal runs after the settings are stored, so the maps keep
                            // settings objects that were created by a plugin instance that is now
                            // disposed.
                            disposable.Dispose();
                            disposable = null;
                        }
                    }
                }
            }
        }
        #pragma warning restore 612
    }
}
