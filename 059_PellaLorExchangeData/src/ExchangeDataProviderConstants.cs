namespace PellaLor.Exchange.Data
{
    /// <summary>
    /// Constants for database provider.
    /// </summary>
    internal static class ExchangeDataProviderConstants
    {
        internal const string DATABASE_LOGICAL_NAME = "SEM";
    }
}
