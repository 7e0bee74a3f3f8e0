namespace PellaLor.SMTP.Net
{
    /// <summary>
    /// Unknown (0) is the default value for a fresh field.
    /// </summary>
    public enum RoutingStateEnum : byte
    {
        Unknown = 0x00,
        Ok = 0x01,
        Error = 0x02,
        // The name the routing entries' readers give a route that answers
        Online = Ok,
        // The names the administration site gives them: every route whatever its state (RoutingList.GetRouteEntries
        // takes Unknown for all), and a route that does not answer
        All = Unknown,
        Normal = Unknown,
        Enabled = Unknown,
        Failed = Error,
        Offline = Error
    }

    /// <summary>
    /// Direction of a routing, stored as a byte.
    /// </summary>
    public enum RoutingTypeEnum : byte
    {
        Inbound = 0x00,
        Outbound = 0x01
    }
}
