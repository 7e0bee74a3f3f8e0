using Microsoft.Exchange.Data.Transport;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing
{
    /// <summary>
    /// Asynchronous state for the Routing agent
    /// </summary>
    /// <typeparam name="TSourceType">Type of the source variable</typeparam>
    /// <typeparam name="TArgsType">Type of the args variable</typeparam>
    internal sealed class RoutingAsyncState<TSourceType, TArgsType>
    {
        /// <summary>
        /// Source object
        /// </summary>
        private TSourceType _source;

        /// <summary>
        /// Event arguments
        /// </summary>
        private TArgsType _args;

        /// <summary>
        /// Asynchronous context
        /// </summary>
        private AgentAsyncContext _asyncContext;


        /// <summary>
        /// Initializes a new instance of the <see cref="RoutingAsyncState&lt;TSourceType, TArgsType&gt;"/> class with default values
        /// </summary>
        private RoutingAsyncState()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutingAsyncState&lt;TSourceType, TArgsType&gt;"/> class
        /// </summary>
        /// <param name="source">Source of the event</param>
        /// <param name="args">Event arguments</param>
        /// <param name="asyncContext">Asynchronous context of agent</param>
        internal RoutingAsyncState(TSourceType source, TArgsType args, AgentAsyncContext asyncContext)
        {
            _source = source;
            _args = args;
            _asyncContext = asyncContext;
        }


        /// <summary>
        /// Gets the source of the event
        /// </summary>
        internal TSourceType Source
        {
            get { return _source; }
        }

        /// <summary>
        /// Gets the arguments of the event
        /// </summary>
        internal TArgsType Args
        {
            get { return _args; }
        }


        /// <summary>
        /// Resume the agent processing
        /// </summary>
        internal void Resume()
        {
            // Resume may run many times; only Complete releases the context.
            RoutingAsyncResumeMethodHandler.Invoke(_asyncContext);
        }

        /// <summary>
        /// Complete the agent processing
        /// </summary>
        internal void Complete()
        {
            // Complete runs at most once per context because the field is cleared afterwards, so a
            // second call does not complete it again.
            if (_asyncContext != null)
            {
                _asyncContext.Complete();
                _asyncContext = null;
            }

            // The source and args are released so this state keeps no message alive after
            // completion.
            _source = default(TSourceType);
            _args = default(TArgsType);
        }
    }
}
