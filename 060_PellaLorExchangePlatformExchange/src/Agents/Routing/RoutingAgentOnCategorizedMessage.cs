using System.Threading;

using Microsoft.Exchange.Data.Transport.Routing;

using PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.Handlers;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing
{
    /// <summary>
    /// The routing agent that also hands each categorized mail (internal and outbound) to the engine
    /// (CategorizedMessageHandler), as the resolved one does with resolved mail.
    /// </summary>
    public class RoutingAgentOnCategorizedMessage : RoutingAgentOnResolvedMessage
    {
        internal RoutingAgentOnCategorizedMessage(bool async, bool processOnResolvedMessage, bool processOnCategorizedMessage)
            : base(async, processOnResolvedMessage)
        {
            if (processOnCategorizedMessage)
                OnCategorizedMessage += new CategorizedMessageEventHandler(RoutingAgent_OnCategorizedMessage);
        }

        private void RoutingAgent_OnCategorizedMessage(CategorizedMessageEventSource source, QueuedMessageEventArgs args)
        {
            if (_async)
            {
                ThreadPool.QueueUserWorkItem(ProcessCategorizedMessage, new RoutingAsyncState<CategorizedMessageEventSource, QueuedMessageEventArgs>(source, args, GetAgentAsyncContext()));
            }
            else
            {
                CategorizedMessageHandler.CategorizedMessageInternal(source, args, null);
            }
        }

        private static void ProcessCategorizedMessage(object asyncState)
        {
            var state = (RoutingAsyncState<CategorizedMessageEventSource, QueuedMessageEventArgs>)asyncState;
            try
            {
                CategorizedMessageHandler.CategorizedMessageInternal(state.Source, state.Args, state.Resume);
            }
            finally
            {
                state.Complete();
            }
        }
    }
}
