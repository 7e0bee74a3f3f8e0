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
        /// a type, whatever the states of its addresses; the state nothing has set, as the
        /// connector grid of the web administration asks for every connector by it.
        /// </summary>
        All = Unknown,
        /// <summary>
        /// The names the system notifications of the web administration give All (a
        /// connector is configured) and Error (a connector failed its check).
        /// </summary>
        Enabled = All,
        FailiureDetected = Error,
        /// <summary>
        /// The names the connectors of the web administration give Unknown (an address whose
        /// routing was never checked), Ok (the check reached it: routed) and Error (the connection
        /// test failed, which RoutingManager.CheckRouting counts as unreachable: unrouted).
        /// </summary>
        NotChecked = Unknown,
        Routed = Ok,
        Unrouted = Error,
        Unreachable = Error,
        /// <summary>
        /// A bad address: the web administration's connector grid ranks it before Unreachable in one switch, so it
        /// cannot share Error's value. No check of the Mail Gateway sets it.
        /// </summary>
        Bad = 3,
    }
}
