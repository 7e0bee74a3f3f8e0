namespace PellaLor.Common.Net.Distributed.Messaging.Transport
{
    /// <summary>
    /// The transport handler a grid's server names in its configuration (by type name): the commands of the grid go
    /// over TCP in their binary serialization
    /// </summary>
    public sealed class BinaryCommandTransportHandler
    {
    }
}
