using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.Client.MailSink;

namespace PellaLor.Common.Plugin.v1.Server
{
    /// <summary>
    /// The mail sinks of a plug-in host (the SMTP edition's), which releases them when the host is disposed.
    /// </summary>
    public interface IPluginMailSinkManager : IDisposable
    {
        /// <summary>
        /// The instances of the mail sinks, in plug-in order.
        /// </summary>
        List<IPluginMailSink> SinkInstances { get; }
    }
}
