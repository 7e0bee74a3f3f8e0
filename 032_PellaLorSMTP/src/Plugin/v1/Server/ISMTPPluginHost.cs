/*
 * Extends the common plug-in host as a disposable distributed object that exposes its plug-in
 * service manager and mail sink manager.
 */
using System;

using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1.Server;

namespace PellaLor.SMTP.Plugin.v1.Server
{
    public interface ISMTPPluginHost : IPluginHost, IDisposable, IDistributedObject
    {
        #region Public Properties
        //---PROPERTIES---
        IPluginServiceManager PluginServiceManager { get; }
        IPluginMailSinkManager PluginMailSinkManager { get; }
        #endregion Public Properties
    }
}
