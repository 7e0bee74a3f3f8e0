namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Marks a plain data object that is handed between the event sink and the service as a whole
    /// (it is ISerializable and carries only values, no references to the service's objects).
    /// </summary>
    public interface ISimpleSerializableObject
    {
    }
}
