#region Imports

using System;
using System.Collections.Generic;
using System.Reflection;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Policy.PolicyAction;

#endregion

namespace PellaLor.Common.Plugin.v1.Server
{
    /// <summary>
    /// Finds the plug-ins (mail filters, policy actions and plug-in services) in the plug-in paths
    /// and creates instances of them by module GUID. Plug-ins are found by type: every class of an
    /// assembly in the paths that implements IMailFilter, IPolicyAction or IPluginService. Each is
    /// created once to learn its module GUID; a plug-in whose PluginAllowed is false (its product or
    /// licence does not allow it) is not taken, and of two plug-ins with one module GUID the first
    /// found is kept.
    /// </summary>
    public sealed class PluginManager : IPluginManager, ISingleton
    {
        #region Private types

        /// <summary>
        /// What the manager knows of one plug-in module without keeping an instance of it.
        /// </summary>
        private sealed class PluginInformation
        {
            public Type PluginType;
            public PluginTypeEnum Type;
            public Guid UpdateModuleGuid;
            public bool HasAdministrationModule;
            public int Order;
            public MailFilterProcessingResultTypeEnum ProcessingResultTypes;
            public MailFilterLicenseTypeRequiredEnum LicenseTypeRequired;
        }

        #endregion

        #region Private member variables

        private static readonly object _currentLock = new object();

        private readonly string[] _pluginPaths;

        private readonly Dictionary<Guid, PluginInformation> _plugins = new Dictionary<Guid, PluginInformation>();

        private Guid[] _pluginOrder = new Guid[0];

        #endregion

        #region Construction

        /// <summary>
        /// Creates a manager over the plug-ins found in the given folders.
        /// </summary>
        public PluginManager(string[] pluginPaths)
        {
            _pluginPaths = pluginPaths ?? new string[0];
            LoadPlugins();
        }

        /// <summary>
        /// The manager of the process: the one registered in the ObjectContainer, else one over
        /// Configuration.PluginPaths, created and registered on first use.
        /// </summary>
        public static PluginManager Current
        {
            get
            {
                PluginManager current;
                if (ObjectContainer.TryResolveSingleton(out current) && current != null)
                {
                    return current;
                }

                lock (_currentLock)
                {
                    if (ObjectContainer.TryResolveSingleton(out current) && current != null)
                    {
                        return current;
                    }
                    current = new PluginManager(Configuration.PluginPaths);
                    ObjectContainer.RegisterSingleton<PluginManager>(current);
                    return current;
                }
            }
        }

        /// <summary>
        /// The folders searched for plug-ins.
        /// </summary>
        public string[] PluginPaths
        {
            get { return _pluginPaths; }
        }

        #endregion

        #region Discovery

        private void LoadPlugins()
        {
            AssemblyInspector inspector = new AssemblyInspector(_pluginPaths, "*.dll",
                new Type[] { typeof(IMailFilter), typeof(IPolicyAction), typeof(IPluginService) }, false);
            // Plug-ins are plain objects of this domain, no remoting objects.
            inspector.RequiresMarshalByRef = false;
            inspector.PerformSearch();

            List<KeyValuePair<Guid, PluginInformation>> found = new List<KeyValuePair<Guid, PluginInformation>>();
            HashSet<string> seenTypes = new HashSet<string>();

            foreach (AssemblyInspector.AssemblyInformation assemblyInformation in inspector.FoundAssemblies)
            {
                Assembly assembly = AssemblyLoader.GetAssembly(assemblyInformation.Filename, true);
                if (assembly == null)
                {
                    continue;
                }

                foreach (string typeName in assemblyInformation.TypeNames)
                {
                    Type type = assembly.GetType(typeName, false);
                    // A type is taken once, even when it is found under several plug-in
                    // interfaces or in several assemblies of the same identity.
                    if (type == null || !seenTypes.Add(type.AssemblyQualifiedName))
                    {
                        continue;
                    }

                    Guid moduleGuid;
                    PluginInformation information = InspectPlugin(type, out moduleGuid);
                    if (information != null)
                    {
                        found.Add(new KeyValuePair<Guid, PluginInformation>(moduleGuid, information));
                    }
                }
            }

            foreach (KeyValuePair<Guid, PluginInformation> foundPair in found)
            {
                KeyValuePair<Guid, PluginInformation> pair = foundPair;
                // The enterprise engine's plug-ins over an edition's directory (the notification manager) stand in this library for the Mail
                // Gateway and in the Exchange edition's assembly under one module GUID: where the plug-in paths
                // show both, the edition's own copy takes the place of this library's
                PluginInformation kept;
                Type genericBase = GenericBase(pair.Value.PluginType);
                if (genericBase != null && _plugins.TryGetValue(pair.Key, out kept) && kept.PluginType.Assembly == typeof(PluginManager).Assembly &&
                    pair.Value.PluginType.Assembly != kept.PluginType.Assembly && genericBase == GenericBase(kept.PluginType))
                {
                    _plugins[pair.Key] = pair.Value;
                    pair = new KeyValuePair<Guid, PluginInformation>(pair.Key, kept);
                }
                if (_plugins.ContainsKey(pair.Key))
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish("PluginManager: " + pair.Value.PluginType.FullName + " has the module GUID " +
                                         pair.Key.ToString("B") + " of " + _plugins[pair.Key].PluginType.FullName + " and is not used",
                                         ExceptionLevelEnum.Medium);
                    continue;
                }
                _plugins.Add(pair.Key, pair.Value);
            }

            // Filters, then policy actions, then services; each kind in its default order.
            List<KeyValuePair<Guid, PluginInformation>> ordered = new List<KeyValuePair<Guid, PluginInformation>>(_plugins);
            ordered.Sort(delegate(KeyValuePair<Guid, PluginInformation> a, KeyValuePair<Guid, PluginInformation> b)
            {
                int result = a.Value.Type.CompareTo(b.Value.Type);
                if (result == 0)
                {
                    result = a.Value.Order.CompareTo(b.Value.Order);
                }
                if (result == 0)
                {
                    result = a.Key.CompareTo(b.Key);
                }
                return result;
            });

            Guid[] pluginOrder = new Guid[ordered.Count];
            for (int i = 0; i != pluginOrder.Length; i++)
            {
                pluginOrder[i] = ordered[i].Key;
            }
            _pluginOrder = pluginOrder;
        }

        /// <summary>
        /// The generic type definition of the plug-in's base class, or null when its base is no generic class.
        /// </summary>
        private static Type GenericBase(Type type)
        {
            return type.BaseType != null && type.BaseType.IsGenericType ? type.BaseType.GetGenericTypeDefinition() : null;
        }

        /// <summary>
        /// Creates the plug-in once to read what the manager keeps of it; null when it cannot be
        /// created or its PluginAllowed is false.
        /// </summary>
        private static PluginInformation InspectPlugin(Type type, out Guid moduleGuid)
        {
            moduleGuid = Guid.Empty;
            if (type.IsAbstract || type.IsGenericTypeDefinition || type.GetConstructor(Type.EmptyTypes) == null)
            {
                return null;
            }

            object instance = null;
            try
            {
                instance = AssemblyInspector.CreateInstance(type);

                PluginInformation information = new PluginInformation();
                information.PluginType = type;

                IMailFilter mailFilter = instance as IMailFilter;
                IPolicyAction policyAction = instance as IPolicyAction;
                IPluginService pluginService = instance as IPluginService;

                if (mailFilter != null)
                {
                    if (!mailFilter.PluginAllowed)
                    {
                        return null;
                    }
                    moduleGuid = mailFilter.ModuleGUID;
                    information.Type = PluginTypeEnum.MailFilter;
                    information.UpdateModuleGuid = mailFilter.UpdateModuleGUID;
                    information.HasAdministrationModule = mailFilter.PluginAdmin;
                    MailFilterInformationProviderBase informationProvider = mailFilter.InformationProvider;
                    information.Order = informationProvider != null ? informationProvider.DefaultFilterOrder : mailFilter.PluginOrder;
                    information.ProcessingResultTypes = informationProvider != null ? informationProvider.ProcessingResultTypes : 0;
                    information.LicenseTypeRequired = informationProvider != null ? informationProvider.LicenseTypeRequired : MailFilterLicenseTypeRequiredEnum.None;
                }
                else if (policyAction != null)
                {
                    if (!policyAction.PluginAllowed)
                    {
                        return null;
                    }
                    moduleGuid = policyAction.ModuleGUID;
                    information.Type = PluginTypeEnum.PolicyAction;
                    information.UpdateModuleGuid = policyAction is IPluginSupportsUpdate ? ((IPluginSupportsUpdate)policyAction).UpdateModuleGUID : Guid.Empty;
                    information.HasAdministrationModule = policyAction.PluginAdmin;
                    information.Order = policyAction.ActionOrder;
                }
                else if (pluginService != null)
                {
                    if (!pluginService.PluginAllowed)
                    {
                        return null;
                    }
                    moduleGuid = pluginService.ModuleGUID;
                    information.Type = PluginTypeEnum.PluginService;
                    information.UpdateModuleGuid = pluginService.UpdateModuleGUID;
                    information.HasAdministrationModule = pluginService.PluginAdmin;
                    information.Order = pluginService.PluginOrder;
                }
                else
                {
                    return null;
                }

                return moduleGuid == Guid.Empty ? null : information;
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish("PluginManager: " + type.FullName + " cannot be loaded: " + ex.Message, ExceptionLevelEnum.Medium);
                return null;
            }
            finally
            {
                IDisposable disposable = instance as IDisposable;
                if (disposable != null)
                {
                    try
                    {
                        disposable.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private PluginInformation GetPluginInformation(Guid pluginGuid)
        {
            PluginInformation information;
            _plugins.TryGetValue(pluginGuid, out information);
            return information;
        }

        #endregion

        #region IPluginManager members

        /// <summary>
        /// The module GUIDs of all plug-ins: the mail filters, then the policy actions, then the
        /// plug-in services, each in its default order.
        /// </summary>
        public Guid[] PluginOrder
        {
            get { return (Guid[])_pluginOrder.Clone(); }
        }

        public Guid GetPluginUpdateModuleGuid(Guid pluginGuid)
        {
            PluginInformation information = GetPluginInformation(pluginGuid);
            return information == null ? Guid.Empty : information.UpdateModuleGuid;
        }

        /// <summary>
        /// The full name of the plug-in in the given language, or null for an unknown GUID.
        /// </summary>
        public string GetPluginName(Guid pluginGuid, int languageID)
        {
            PluginInformation information = GetPluginInformation(pluginGuid);
            if (information == null)
            {
                return null;
            }

            IPluginModule module = (IPluginModule)AssemblyInspector.CreateInstance(information.PluginType);
            try
            {
                return module.GetModuleFullName(languageID);
            }
            finally
            {
                module.Dispose();
            }
        }

        public PluginTypeEnum GetPluginType(Guid pluginGuid)
        {
            PluginInformation information = GetPluginInformation(pluginGuid);
            return information == null ? PluginTypeEnum.Unknown : information.Type;
        }

        public bool IsMailFilter(Guid pluginGuid)
        {
            return GetPluginType(pluginGuid) == PluginTypeEnum.MailFilter;
        }

        public bool IsPolicyAction(Guid pluginGuid)
        {
            return GetPluginType(pluginGuid) == PluginTypeEnum.PolicyAction;
        }

        public bool IsPluginService(Guid pluginGuid)
        {
            return GetPluginType(pluginGuid) == PluginTypeEnum.PluginService;
        }

        public bool HasPluginAdministrationModule(Guid pPluginGuid)
        {
            PluginInformation information = GetPluginInformation(pPluginGuid);
            return information != null && information.HasAdministrationModule;
        }

        /// <summary>
        /// The module GUIDs of the mail filters that may produce any of the given results.
        /// </summary>
        public HashSet<Guid> GetPluginGuidsByProcessingResultType(MailFilterProcessingResultTypeEnum processingResultType)
        {
            HashSet<Guid> result = new HashSet<Guid>();
            foreach (KeyValuePair<Guid, PluginInformation> pair in _plugins)
            {
                if (pair.Value.Type == PluginTypeEnum.MailFilter && (pair.Value.ProcessingResultTypes & processingResultType) != 0)
                {
                    result.Add(pair.Key);
                }
            }
            return result;
        }

        /// <summary>
        /// The module GUIDs of the mail filters that need any of the given licence types.
        /// </summary>
        public HashSet<Guid> GetPluginGuidsByLicenseTypeRequired(MailFilterLicenseTypeRequiredEnum licenseTypeRequired)
        {
            HashSet<Guid> result = new HashSet<Guid>();
            foreach (KeyValuePair<Guid, PluginInformation> pair in _plugins)
            {
                if (pair.Value.Type == PluginTypeEnum.MailFilter && (pair.Value.LicenseTypeRequired & licenseTypeRequired) != 0)
                {
                    result.Add(pair.Key);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a new instance of the plug-in with the given module GUID, joined to the plug-in
        /// host of the process. Null when no such plug-in was found or it is not a TPLUGIN.
        /// </summary>
        public TPLUGIN NewInstanceOf<TPLUGIN, TSETTINGS>(Guid pPluginGuid)
            where TPLUGIN : class, IPlugin<TSETTINGS>
            where TSETTINGS : ISettings
        {
            PluginInformation information = GetPluginInformation(pPluginGuid);
            if (information == null || !typeof(TPLUGIN).IsAssignableFrom(information.PluginType))
            {
                return null;
            }

            TPLUGIN plugin = (TPLUGIN)AssemblyInspector.CreateInstance(information.PluginType);
            IPluginHost pluginHost;
            if (ObjectContainer.TryResolveSingleton(out pluginHost) ||
                (pluginHost = ObjectContainer.ResolveSingleton<IPluginHost>(true)) != null)
            {
                plugin.PluginHost = pluginHost;
            }
            return plugin;
        }

        public IMailFilter NewMailFilterInstance(Guid mailFilterGuid)
        {
            return NewInstanceOf<IMailFilter, IMailFilterSettings>(mailFilterGuid);
        }

        public IPolicyAction NewPolicyActionInstance(Guid policyActionGuid)
        {
            return NewInstanceOf<IPolicyAction, IPolicyActionSettings>(policyActionGuid);
        }

        public IPluginService NewPluginServiceInstance(Guid pluginServiceGuid)
        {
            return NewInstanceOf<IPluginService, IPluginServiceSettings>(pluginServiceGuid);
        }

        /// <summary>
        /// Releases an instance created by this manager.
        /// </summary>
        public void ReleaseInstanceOf<TSETTINGS>(IPlugin<TSETTINGS> pPlugin) where TSETTINGS : ISettings
        {
            if (pPlugin != null)
            {
                pPlugin.Dispose();
            }
        }

        public void ReleaseInstanceOf<TSETTINGS>(Guid pPluginGuid, IPlugin<TSETTINGS> pFilter) where TSETTINGS : ISettings
        {
            ReleaseInstanceOf(pFilter);
        }

        #endregion

        #region ISingleton members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Normal; }
        }

        public void Dispose()
        {
            _plugins.Clear();
            _pluginOrder = new Guid[0];
        }

        #endregion
    }
}
