namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Marks an object whose content may be changed after it was made (the SMTP edition's inbound mail).
    /// </summary>
    public interface IModifiable
    {
    }
}
