namespace DalveNia
{
    /// <summary>
    /// The base of the migrated rows: Connection.Get builds each one from a row of the reader
    /// through its IDataRecord constructor.
    /// </summary>
    public abstract class DomainBase
    {
    }
}
