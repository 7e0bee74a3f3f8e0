/*
 * Holds the strings that identify the event sink: its ProgID, its GUID, the on-sync-save sink name
 * and the application display name.
 */
namespace PellaLor.Exchange.Platform.Exchange.Sink
{
    internal static class EventSinkConstants
    {
        internal const string SINKPROGID = "PellaLor.SinkProcessor";
        internal const string SINKGUID = "2461203B-1851-41F2-AAD3-333C3578E8D7";

        internal const string EXCHANGE_SINK_ONSYNCSAVE = "PellaLorSS";
        internal const string APPLICATION_NAME = "PellaLor for Microsoft Exchange";
    }
}
