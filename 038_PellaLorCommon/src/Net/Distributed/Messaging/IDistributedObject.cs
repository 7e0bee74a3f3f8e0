namespace PellaLor.Common.Net.Distributed.Messaging
{
    /// <summary>
    /// Marks an object that takes part in the distributed messaging between the servers of a
    /// grid: it publishes and subscribes to the events of the distributed event pool.
    /// </summary>
    public interface IDistributedObject
    {
    }
}
