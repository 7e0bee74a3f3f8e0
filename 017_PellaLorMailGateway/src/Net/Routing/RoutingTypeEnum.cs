namespace PellaLor.MailGateway.Net.Routing
{
    public enum RoutingTypeEnum : byte
    {
        /// <summary>
        /// Inbound is 0, the default for an uninitialized field.
        /// </summary>
        Inbound = 0,
        Outbound = 1,
        /// <summary>
        /// The names the web administration gives Inbound (the connector that takes mail
        /// directly over SMTP) and Outbound (the connector that delivers the mail of its domains
        /// to the local mail server: the one type whose domains may not clash and whose routing
        /// RoutingManager.CheckRouting tests).
        /// </summary>
        DirectSMTP = Inbound,
        LocalDelivery = Outbound,
    }
}
