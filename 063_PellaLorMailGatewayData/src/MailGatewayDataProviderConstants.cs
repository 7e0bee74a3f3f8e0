/*
 * Defines one internal constant: the logical database name string SMTP.
 */
namespace PellaLor.MailGateway.Data
{
    internal static class MailGatewayDataProviderConstants
    {
        internal const string DATABASE_LOGICAL_NAME = "SMTP";
    }
}
