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

        /// <summary>
        /// Outbound delivery by the DNS auto discovery of the representative domain (a plug-in's
        /// OnlyAttemptAsMailExchanger): a new meaning, its own bit.
        /// </summary>
        RepresentativeDomainDnsAutoDiscovery = 32,

        // The same flags under the names the routing manager, the mail processor, the outbound
        // queue and the queue reader use. Internal is the flag that inbound and internal mail drops:
        // mail for the local domains is never routed by their MX records, which name this gateway.
        // External is the flag that outbound mail drops and that the recipient test asks for: a
        // route that the administrator set up (the organisation's mail server). The queue retries
        // only DirectMail transactions; RelayMail ones end without a move to errors, NDR or delay
        // message.
        AutoDiscoverRoutings = DnsAutoDiscovery,
        AutoDiscoveryUsingDns = DnsAutoDiscovery,
        SaveAutoDiscoveredRoutings = SaveAutoDiscovery,
        SaveAutoDiscoveryResult = SaveAutoDiscovery,
        Internal = DnsAutoDiscovery,
        External = UseExistingRoutings,
        DirectMail = RetryOnFailure,
        RelayMail = SuppressNDRIfFailed,
    }
}
