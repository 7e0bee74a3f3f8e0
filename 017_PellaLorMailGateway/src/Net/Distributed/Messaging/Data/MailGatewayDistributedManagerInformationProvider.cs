/*
 * Holds a single internal constant, the logical name of the distributed manager's database.
 */
namespace PellaLor.MailGateway.Net.Distributed.Messaging.Data
{
    internal static class MailGatewayDistributedManagerInformationProvider
    {
        internal const string DATABASE_LOGICAL_NAME = "SMGDistributed";
    }
}
