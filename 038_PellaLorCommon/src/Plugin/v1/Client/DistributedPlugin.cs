#region Imports

using System;
using System.Reflection;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;

#endregion

namespace PellaLor.Common.Plugin.v1.Client
{
    /// <summary>
    /// The common base of mail filters, policy actions and plug-in services: it holds the host, the
    /// lock and the settings of the plug-in, loads settings through LoadSettingsCallback and lets
    /// the host call the plug-in's methods by name (only those marked with
    /// <see cref="PluginMethodInvokeTypeAttribute"/>).
    /// </summary>
    public abstract class DistributedPlugin<TSETTINGS> : ExDisposable, IDistributedPlugin<TSETTINGS>, IPluginConfigurable
        where TSETTINGS : class, ISettings
    {
        #region Private member variables

        private IPluginHost _pluginHost;

        private readonly IReaderWriterLock _syncObject = new PellaLor.Common.Threading.ReaderWriterLock();

        private TSETTINGS _settings;

        private bool _isDisposed;

        #endregion

        #region Constructors

        protected DistributedPlugin()
        {
        }

        #endregion

        #region IPluginModule members

        public abstract Guid ModuleGUID { get; }

        public abstract string GetModuleDescription(int languageID);

        public abstract string GetModuleFullName(int languageID);

        #endregion

        #region IPlugin members

        public virtual IPluginHost PluginHost
        {
            get { return _pluginHost; }
            set { _pluginHost = value; }
        }

        public virtual int PluginOrder
        {
            get { return 0; }
        }

        public virtual bool PluginAdmin
        {
            get { return false; }
        }

        public IReaderWriterLock SyncObject
        {
            get { return _syncObject; }
        }

        /// <summary>
        /// Whether this plug-in may run in the product it is loaded into (the product host type and
        /// its licence). The host does not use a plug-in whose PluginAllowed is false.
        /// </summary>
        public virtual bool PluginAllowed
        {
            get { return true; }
        }

        public virtual SecurityTypeEnum PluginVisibleTo
        {
            get { return SecurityTypeEnum.SolutionAdministration; }
        }

        public virtual bool NotifyOnDeletedUsers
        {
            get { return false; }
        }

        public virtual bool NotifyOnMergedUsers
        {
            get { return false; }
        }

        /// <summary>
        /// True once the plug-in has been disposed; background work of the plug-in ends on it.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        #region IPluginConfigurable members

        /// <summary>
        /// Returns the loaded settings, or the default settings while none have been set.
        /// </summary>
        public TSETTINGS GetSettings()
        {
            TSETTINGS settings;
            _syncObject.AcquireReaderLock();
            try
            {
                settings = _settings;
            }
            finally
            {
                _syncObject.ReleaseReaderLock();
            }

            if (settings == null)
            {
                settings = CreateDefaultPluginSettings();
            }
            return GetSettingsCallback(settings);
        }

        /// <summary>
        /// Loads new settings into the plug-in. Null loads the default settings.
        /// </summary>
        public void SetSettings(TSETTINGS settings)
        {
            if (settings == null)
            {
                settings = CreateDefaultPluginSettings();
            }

            _syncObject.AcquireWriterLock();
            try
            {
                _settings = settings;
                LoadSettingsCallback(settings);
            }
            finally
            {
                _syncObject.ReleaseWriterLock();
            }
        }

        // the settings as plain ISettings, as the SMTP edition's administration reads and sets a policy's filters and actions
        ISettings IPluginConfigurable.GetSettings() { return GetSettings(); }
        void IPluginConfigurable.SetSettings(ISettings settings) { SetSettings((TSETTINGS)settings); }

        /// <summary>
        /// The settings the plug-in uses while none have been set.
        /// </summary>
        protected abstract TSETTINGS CreateDefaultPluginSettings();

        /// <summary>
        /// Called under the writer lock when settings are loaded into the plug-in.
        /// </summary>
        protected abstract void LoadSettingsCallback(TSETTINGS settings);

        /// <summary>
        /// Lets the plug-in complete the settings it hands out (e.g. with data it keeps elsewhere).
        /// </summary>
        protected virtual TSETTINGS GetSettingsCallback(TSETTINGS settings)
        {
            return settings;
        }

        #endregion

        #region Users deleted or merged

        /// <summary>
        /// Called by the host for plug-ins whose NotifyOnDeletedUsers is true.
        /// </summary>
        public void UsersDelete(Guid[] uniqueUserIDs)
        {
            if (NotifyOnDeletedUsers && uniqueUserIDs != null && uniqueUserIDs.Length != 0)
            {
                UsersDeleteCallback(uniqueUserIDs);
            }
        }

        protected virtual void UsersDeleteCallback(Guid[] uniqueUserIDs)
        {
        }

        /// <summary>
        /// Called by the host for plug-ins whose NotifyOnMergedUsers is true: the users of
        /// sourceUniqueUserIDs became the user targetUniqueUserID.
        /// </summary>
        public void UserMerge(Guid targetUniqueUserID, Guid[] sourceUniqueUserIDs)
        {
            if (NotifyOnMergedUsers && sourceUniqueUserIDs != null && sourceUniqueUserIDs.Length != 0)
            {
                UserMergeCallback(targetUniqueUserID, sourceUniqueUserIDs);
            }
        }

        protected virtual void UserMergeCallback(Guid targetUniqueUserID, Guid[] sourceUniqueUserIDs)
        {
        }

        #endregion

        #region IDistributedPlugin members

        /// <summary>
        /// Invokes a method of this plug-in by name. Only methods marked with
        /// <see cref="PluginMethodInvokeTypeAttribute"/> can be invoked; SingleInstanceRead and
        /// SingleInstanceWrite methods run under the plug-in's reader or writer lock.
        /// </summary>
        public virtual object PluginMethodInvocation(String methodName, object[] parameters, bool returnValueExpected)
        {
            MethodInfo method = FindPluginMethod(methodName, parameters);
            if (method == null)
            {
                throw new MissingMethodException(GetType().FullName, methodName);
            }

            PluginMethodInvokeTypeAttribute attribute =
                (PluginMethodInvokeTypeAttribute)Attribute.GetCustomAttribute(method, typeof(PluginMethodInvokeTypeAttribute), true);

            object result;
            try
            {
                switch (attribute.InvokeType)
                {
                    case PluginInvokeTypeEnum.SingleInstanceRead:
                        _syncObject.AcquireReaderLock();
                        try
                        {
                            result = method.Invoke(this, parameters);
                        }
                        finally
                        {
                            _syncObject.ReleaseReaderLock();
                        }
                        break;
                    case PluginInvokeTypeEnum.SingleInstanceWrite:
                        _syncObject.AcquireWriterLock();
                        try
                        {
                            result = method.Invoke(this, parameters);
                        }
                        finally
                        {
                            _syncObject.ReleaseWriterLock();
                        }
                        break;
                    default:
                        result = method.Invoke(this, parameters);
                        break;
                }
            }
            catch (TargetInvocationException ex)
            {
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                throw;
            }

            return returnValueExpected ? result : null;
        }

        private MethodInfo FindPluginMethod(String methodName, object[] parameters)
        {
            int parameterCount = parameters == null ? 0 : parameters.Length;
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.Name != methodName ||
                    !Attribute.IsDefined(method, typeof(PluginMethodInvokeTypeAttribute), true))
                {
                    continue;
                }

                ParameterInfo[] methodParameters = method.GetParameters();
                if (methodParameters.Length != parameterCount)
                {
                    continue;
                }

                bool matches = true;
                for (int i = 0; i != parameterCount; i++)
                {
                    object parameter = parameters[i];
                    Type parameterType = methodParameters[i].ParameterType;
                    if (parameter == null ? (parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null) : !parameterType.IsInstanceOfType(parameter))
                    {
                        matches = false;
                        break;
                    }
                }

                if (matches)
                {
                    return method;
                }
            }
            return null;
        }

        #endregion

        #region IClusterAwareObject members

        public virtual bool IsClusterMaster
        {
            get { return true; }
        }

        /// <summary>
        /// The keys of the cluster data this plug-in follows; none by default.
        /// </summary>
        public virtual string[] ClusterObjectKeys
        {
            get { return new string[0]; }
        }

        public virtual void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
        }

        #endregion

        #region IEquatable members

        /// <summary>
        /// Two plug-ins are equal when they are the same module.
        /// </summary>
        public bool Equals(IPlugin<TSETTINGS> other)
        {
            return other != null && other.ModuleGUID == ModuleGUID;
        }

        #endregion

        #region ExDisposable members

        public override void Dispose()
        {
            _isDisposed = true;
            base.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            _isDisposed = true;
            if (disposing)
            {
                _syncObject.Dispose();
            }
        }

        #endregion
    }
}
