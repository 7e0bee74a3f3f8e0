using System.Threading;

using Microsoft.Exchange.Data.Transport.Routing;

using PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.Handlers;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing
{
    /// <summary>
    /// The routing agent that hands each resolved mail to the engine (ResolvedMessageHandler), at once or, in asynchronous
    /// mode, on a worker thread that completes the event's asynchronous context when it is done.
    /// </summary>
    public class RoutingAgentOnResolvedMessage : RoutingAgent
    {
        /// <summary>
        /// Whether the events are handled on a worker thread.
        /// </summary>
        protected readonly bool _async;

        internal RoutingAgentOnResolvedMessage(bool async, bool processOnResolvedMessage)
        {
            _async = async;

            if (processOnResolvedMessage)
                OnResolvedMessage += new ResolvedMessageEventHandler(RoutingAgent_OnResolvedMessage);
        }

        private void RoutingAgent_OnResolvedMessage(ResolvedMessageEventSource source, QueuedMessageEventArgs args)
        {
            if (_async)
            {
                ThreadPool.QueueUserWorkItem(ProcessResolvedMessage, new RoutingAsyncState<ResolvedMessageEventSource, QueuedMessageEventArgs>(source, args, GetAgentAsyncContext()));
            }
            else
            {
                ResolvedMessageHandler.ProcessMessage(source, args, null);
            }
        }

        private static void ProcessResolvedMessage(object asyncState)
        {
            var state = (RoutingAsyncState<ResolvedMessageEventSource, QueuedMessageEventArgs>)asyncState;
            try
            {
                ResolvedMessageHandler.ProcessMessage(state.Source, state.Args, state.Resume);
            }
            finally
            {
                state.Complete();
            }
        }
    }
}
