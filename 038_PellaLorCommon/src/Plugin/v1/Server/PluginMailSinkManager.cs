using System;
using System.Collections.Generic;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.Client.MailSink;

namespace PellaLor.Common.Plugin.v1.Server
{
    /// <summary>
    /// Holds an instance of every mail sink among the plug-ins of a plug-in manager, in plug-in order. The plug-in
    /// manager tells filters, policy actions and services apart (PluginTypeEnum); a mail sink is a plug-in of none
    /// of these kinds whose instance is an <see cref="IPluginMailSink"/>.
    /// </summary>
    public sealed class PluginMailSinkManager : IPluginMailSinkManager
    {
        private readonly List<IPluginMailSink> _sinkInstances = new List<IPluginMailSink>();

        public PluginMailSinkManager(IPluginManager pluginManager)
        {
            foreach (Guid pluginGuid in pluginManager.PluginOrder)
            {
                if (pluginManager.GetPluginType(pluginGuid) != PluginTypeEnum.Unknown)
                {
                    continue;
                }

                try
                {
                    IPluginMailSink sink = pluginManager.NewInstanceOf<IPluginMailSink, ISettings>(pluginGuid);
                    if (sink != null)
                    {
                        _sinkInstances.Add(sink);
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                }
            }
        }

        public List<IPluginMailSink> SinkInstances
        {
            get
            {
                lock (_sinkInstances)
                {
                    return new List<IPluginMailSink>(_sinkInstances);
                }
            }
        }

        /// <summary>
        /// Releases the sinks.
        /// </summary>
        public void Dispose()
        {
            lock (_sinkInstances)
            {
                foreach (IPluginMailSink sink in _sinkInstances)
                {
                    sink.Dispose();
                }
                _sinkInstances.Clear();
            }
        }
    }
}
