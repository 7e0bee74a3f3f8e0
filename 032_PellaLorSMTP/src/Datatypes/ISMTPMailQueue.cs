/*
 * Declares three configurable queue contracts. The base can be paused and resumed, the inbound
 * queue is told of each finished inbound transaction and answers with a Boolean, and the outbound
 * queue accepts outbound transactions through Enqueue.
 */
using System;

namespace PellaLor.SMTP.Datatypes
{
    public interface ISMTPMailQueue : PellaLor.Common.Data.IConfigurable, PellaLor.Common.Plugin.v1.IPluginConfigurable
    {
        #region Public Methods
        //---METHODS---
        void PauseQueue();
        void ResumeQueue();
        #endregion Public Methods
    }

    /// <summary>
    /// Naming the configurable interfaces again, although ISMTPMailQueue already inherits them,
    /// adds no members.
    /// </summary>
    public interface ISMTPInboundQueue : ISMTPMailQueue, PellaLor.Common.Data.IConfigurable, PellaLor.Common.Plugin.v1.IPluginConfigurable
    {
        #region Public Methods
        //---METHODS---
        Boolean OnTransactionComplete(IInboundTransactionData transaction);
        #endregion Public Methods
    }

    public interface ISMTPOutboundQueue : ISMTPMailQueue, PellaLor.Common.Data.IConfigurable, PellaLor.Common.Plugin.v1.IPluginConfigurable
    {
        #region Public Methods
        //---METHODS---
        void Enqueue(IOutboundTransactionData transaction);
        #endregion Public Methods
    }
}
