/*
 * SMTP receive agent creation is passed on to a factory loaded by reflection from the agent
 * assembly. The inner factory is built once, on first use of this type, and stays null if the
 * named type is absent or of another factory kind.
 */
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent
{
    /// <summary>
    /// Factory implementation for smtp mail receive agent. 
    /// </summary>
    public sealed class SmtpReceiveAgentFactory : Microsoft.Exchange.Data.Transport.Smtp.SmtpReceiveAgentFactory
    {
        private static readonly Microsoft.Exchange.Data.Transport.Smtp.SmtpReceiveAgentFactory _factory;

        static SmtpReceiveAgentFactory()
        {
            // Any lookup failure leaves _factory null rather than throwing.
            _factory = BaseAgentFactory.CreateFactoryInstance<Microsoft.Exchange.Data.Transport.Smtp.SmtpReceiveAgentFactory>("PellaLor.Exchange.Platform.Exchange.Transport.Agents.Smtp.SmtpReceiveAgentFactory");
        }

        /// <summary>
        /// Agent creation through the loaded agent factory.  
        /// </summary>
        public override SmtpReceiveAgent CreateAgent(SmtpServer server)
        {
            // A null inner factory means no receive agent is created for this server.
            if(_factory == null)
            {
                return null;
            }
            
            return _factory.CreateAgent(server);
        }
    }
}
