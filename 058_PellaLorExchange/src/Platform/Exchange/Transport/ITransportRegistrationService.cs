/*
 * Names the Windows services and the IIS application pool involved in transport integration, and
 * the status values that an integration check reports.
 */
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Platform.Exchange.Transport
{
    public static class TransportRegistrationServiceConstants
    {
        public const string EXCHANGE_TRANSPORT_SERVICE_NAME = @"MSExchangeTransport";
        public const string IIS_W3C_SERVICE_NAME = @"W3SVC";
        public const string EXCHANGE_INFORMATION_STORE_SERVICE_NAME = @"MSExchangeIS";
        /// <summary>
        /// An IIS application pool, not a service, so it goes to RecycleAppPool rather than to the
        /// service start and stop calls.
        /// </summary>
        public const string EXCHANGE_POWERSHELL_APPLICATION_POOL_NAME = @"MSExchangePowerShellAppPool";

        public const string WINDOWS_REMOTE_MANAGEMENT_SERVICE_NAME = @"WinRM";
        public const string WINDOWS_PROCESS_ACTIVATION_SERVICE = @"WAS";
    }

    /// <summary>
    /// Unknown is 0, so an unset value reads as Unknown. The aliases Integrated and FactoryMismatch
    /// share the values 2 and 3, so either name compares equal.
    /// </summary>
    public enum TransportRegistrationIntegrationStatusEnum
    {
        Unknown = 0,
        NotIntegrated = 1,
        IntegratedSuccessfully = 2,
        InvalidRegistration = 3,
        // the names the transport agents' registration provider (TransportRegistrationProvider) gives them: integrated, and agents installed from another factory
        Integrated = IntegratedSuccessfully,
        FactoryMismatch = InvalidRegistration
    }
}
