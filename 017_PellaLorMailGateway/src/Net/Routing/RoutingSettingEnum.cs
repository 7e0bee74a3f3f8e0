namespace PellaLor.MailGateway.Net.Routing
{
    using System;

    /// <summary>
    /// Flags combine, e.g. DnsAutoDiscovery | SaveAutoDiscovery = 6; all five set is 31, within the
    /// byte.
    /// </summary>
    [Flags]
    public enum RoutingSettingEnum : byte
    {
        UseExistingRoutings = 1,
        DnsAutoDiscovery = 2,
        SaveAutoDiscovery = 4,
        RetryOnFailure = 8,
        SuppressNDRIfFailed = 16,
    }
}
