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
        /// <summary>
        /// No address state: the filter of RoutingList.GetRouteEntries that takes every entry of
        /// a type, whatever the states of its addresses.
        /// </summary>
        All = 0xFF,
        /// <summary>
        /// The names the system notifications of the web administration (009) give All (a
        /// connector is configured) and Error (a connector failed its check).
        /// </summary>
        Enabled = All,
        FailiureDetected = Error,
    }
}
