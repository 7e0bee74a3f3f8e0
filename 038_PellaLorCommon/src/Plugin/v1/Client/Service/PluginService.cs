#region Imports

using System;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    /// <summary>
    /// Base of every plug-in service: a long-running part of a plug-in that the plug-in service
    /// manager starts with the engine and stops with it. Start runs StartPluginServiceCallback once
    /// (a service that may not start, or that runs only on the server, is not started elsewhere),
    /// Stop runs StopPluginServiceCallback once.
    /// </summary>
    public abstract class PluginService : DistributedPlugin<IPluginServiceSettings>, IPluginService
    {
        #region Private member variables

        private readonly PluginServiceInformationProviderBase _informationProvider;

        private readonly object _startStopLock = new object();

        private bool _isStarted;

        private bool _isOnServer;

        #endregion

        #region Constructors

        protected PluginService(PluginServiceInformationProviderBase informationProvider)
        {
            _informationProvider = informationProvider;
        }

        /// <summary>
        /// A service of the older plug-in generation (the SMTP edition's), which tells its title, description and
        /// default settings itself and has no information provider.
        /// </summary>
        protected PluginService()
            : this(null)
        {
        }

        #endregion

        #region IPluginService members

        /// <summary>
        /// Starts the service. Nothing happens when it already runs, when PluginAllowed or CanStart
        /// is false, or when it runs only on the server and this is not the server.
        /// </summary>
        public void Start(bool isOnServer)
        {
            lock (_startStopLock)
            {
                if (_isStarted || IsDisposed || !PluginAllowed || !CanStart || (RunOnlyOnServer && !isOnServer))
                {
                    return;
                }

                _isOnServer = isOnServer;
                StartPluginServiceCallback();
                _isStarted = true;
            }
        }

        /// <summary>
        /// Stops the service; nothing happens when it does not run.
        /// </summary>
        public void Stop()
        {
            lock (_startStopLock)
            {
                if (!_isStarted)
                {
                    return;
                }

                _isStarted = false;
                StopPluginServiceCallback();
            }
        }

        protected abstract void StartPluginServiceCallback();

        protected abstract void StopPluginServiceCallback();

        public bool IsStarted
        {
            get { return _isStarted; }
        }

        /// <summary>
        /// True when the service was started on the server.
        /// </summary>
        public bool IsOnServer
        {
            get { return _isOnServer; }
        }

        public virtual bool CanStart
        {
            get { return true; }
        }

        public virtual bool RunOnlyOnServer
        {
            get { return false; }
        }

        public abstract IPluginServiceSettings CreateDefaultSettings();

        public virtual PluginServiceInformationProviderBase InformationProvider
        {
            get { return _informationProvider; }
        }

        #endregion

        #region Cache

        /// <summary>
        /// Request the service to clear any cached data.
        /// </summary>
        public virtual void ClearCache()
        {
        }

        #endregion

        #region DistributedPlugin members

        protected override IPluginServiceSettings CreateDefaultPluginSettings()
        {
            return CreateDefaultSettings();
        }

        #endregion

        #region IPluginSupportsUpdate members

        public abstract Guid UpdateModuleGUID { get; }

        #endregion

        #region ExDisposable members

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
