using System;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Smtp
{

    /// <summary>
    /// This class implements abstract SmtpReceiveAgentFactory. It is a custom factory class
    /// </summary>
    public sealed class SmtpReceiveAgentFactory : Microsoft.Exchange.Data.Transport.Smtp.SmtpReceiveAgentFactory
    {

        /// <summary>
        /// The static constructor runs before the first agent is created, so registration settings
        /// are read once before any CreateAgent call.
        /// </summary>
        static SmtpReceiveAgentFactory()
        {
            TransportRegistrationBootstrapper.EnsureBootstrapperRun();
        }

        /// <summary>
        /// Get SmtpReceiveAgent instance
        /// </summary>
        /// <returns>the actual instance of SmtpReceiveAgent</returns>
        public override Microsoft.Exchange.Data.Transport.Smtp.SmtpReceiveAgent CreateAgent(SmtpServer server)
        {
            // If the extended agent cannot be built, fall back to the end-of-headers agent so mail
            // still reaches the engine.
            try
            {
                return new SmtpReceiveAgentExtended(server, TransportRegistrationConfiguration.SMTPOnRcptCommand, TransportRegistrationConfiguration.SMTPOnEndOfHeaders, TransportRegistrationConfiguration.SMTPOnEndOfData);
            }
            catch (Exception)
            {
                return new SmtpReceiveAgent(TransportRegistrationConfiguration.SMTPOnEndOfHeaders);
            }
        }
    }
}
