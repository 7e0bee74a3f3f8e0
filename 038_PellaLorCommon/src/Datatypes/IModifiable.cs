namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Marks an object whose content may be changed after it was made (the SMTP edition's inbound mail, 032).
    /// </summary>
    public interface IModifiable
    {
    }
}
