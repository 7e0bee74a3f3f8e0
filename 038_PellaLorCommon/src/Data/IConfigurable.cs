namespace PellaLor.Common.Data
{
    /// <summary>
    /// Marks an object of the engine whose settings are kept in the configuration (the gateway's queues and routing
    /// manager); it loads them itself.
    /// </summary>
    public interface IConfigurable
    {
    }
}
