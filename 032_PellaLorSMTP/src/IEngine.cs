/*
 * Declares the SMTP engine as a single configurable, caching and disposable object. It exposes its
 * inbound and outbound queues, mail processor and plug-in host, its distributed client id and
 * license state, and its remoting address, machine, port and name. Start, Stop and the restart
 * methods drive its lifecycle, and GenerateMessageID returns a message id string.
 */
using System;
using System.Data.SqlClient;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Plugin.v1;

using PellaLor.SMTP.Plugin.v1.Server;

namespace PellaLor.SMTP
{
    internal interface IEngine : IPluginConfigurable, PellaLor.Common.Data.IConfigurable, PellaLor.Common.ICachingObject, IDisposable, PellaLor.Common.Datatypes.ISingleton
    {
        #region Public Properties
        //---PROPERTIES---
        PellaLor.SMTP.Datatypes.ISMTPInboundQueue SMTPInboundQueue { get; }
        PellaLor.SMTP.Datatypes.ISMTPOutboundQueue SMTPOutboundQueue { get; }
        PellaLor.SMTP.Datatypes.IMailProcessor MailProcessor { get; }
        ISMTPPluginHost PluginHost { get; }
        Guid DistributedClientID { get; }
        bool HasValidLicense { get; }
        string EngineAddress { get; }
        string EngineMachineName { get; }
        int EngineRemotingPort { get; }
        string EngineRemotingName { get; }
        #endregion Public Properties

        #region Methods
        //---METHODS---
        void Start();
        void Stop();
        void RestartService();
        void RestartGrid();
        string GenerateMessageID();
        #endregion Methods
    }
}
