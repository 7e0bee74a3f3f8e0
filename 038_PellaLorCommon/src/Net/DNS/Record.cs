namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// The data part of a resource record; each record type reads its own layout.
    /// </summary>
    public abstract class Record
    {
    }
}
