namespace PellaLor.MailGateway.Net.Routing
{
    public enum RoutingTypeEnum : byte
    {
        /// <summary>
        /// Inbound is 0, the default for an uninitialized field.
        /// </summary>
        Inbound = 0,
        Outbound = 1,
    }
}
