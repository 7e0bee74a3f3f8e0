namespace PellaLor.MailGateway.Net.Routing
{
    public enum RoutingStateEnum : byte
    {
        /// <summary>
        /// Unknown is 0, the default for a field that was never set.
        /// </summary>
        Unknown = 0,
        Ok = 1,
        Error = 2,
    }
}
