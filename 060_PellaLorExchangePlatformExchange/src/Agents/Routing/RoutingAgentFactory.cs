using System;

using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing
{

    /// <summary>
    /// This class implements base RoutingAgentFactory. It is a custom factory class
    /// </summary>
    public sealed class RoutingAgentFactory : Microsoft.Exchange.Data.Transport.Routing.RoutingAgentFactory
    {

        /// <summary>
        /// The static constructor runs before the first agent is created, so registration settings
        /// are read once before any CreateAgent call.
        /// </summary>
        static RoutingAgentFactory()
        {
            TransportRegistrationBootstrapper.EnsureBootstrapperRun();
        }

        /// <summary>
        /// Gets the instance of the RoutingAgent
        /// </summary>
        /// <returns>the actual instance of the RoutingAgent</returns>
        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            // If the extended agent cannot be built, fall back to the resolved-message agent so
            // routing keeps working without the categorized stage.
            try
            {
                return new RoutingAgentOnCategorizedMessage(TransportRegistrationConfiguration.RoutingAsync, TransportRegistrationConfiguration.RoutingOnResolvedMessage, TransportRegistrationConfiguration.RoutingOnCategorizedMessage);
            }
            catch (Exception)
            {
                return new RoutingAgentOnResolvedMessage(TransportRegistrationConfiguration.RoutingAsync, TransportRegistrationConfiguration.RoutingOnResolvedMessage);
            }
        }
    }
}
