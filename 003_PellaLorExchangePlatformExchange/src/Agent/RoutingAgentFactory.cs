/*
 * Routing agent creation is handed to a factory built by reflection from the agent assembly. That
 * inner factory is made once, on first use of this type, and stays null if the type is missing or
 * is not a routing agent factory.
 */
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent
{
    /// <summary>
    /// Factory implementation for routing agent. 
    /// </summary>
    public sealed class RoutingAgentFactory : Microsoft.Exchange.Data.Transport.Routing.RoutingAgentFactory
    {
        private static readonly Microsoft.Exchange.Data.Transport.Routing.RoutingAgentFactory _factory;

        static RoutingAgentFactory()
        {
            // The name must be the full namespace and class in the agent assembly; the lookup
            // ignores case.
            _factory = BaseAgentFactory.CreateFactoryInstance<Microsoft.Exchange.Data.Transport.Routing.RoutingAgentFactory>("PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.RoutingAgentFactory");
        }
        
        /// <summary>
        /// Agent creation through the loaded agent factory.  
        /// </summary>
        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            // With no inner factory, Exchange gets null and this instance provides no routing
            // agent.
            if(_factory == null)
            {
                return null;
            }
            
            return _factory.CreateAgent(server);
        }
    }
}
