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
        Online = Ok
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
