using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// A data object of the products (a domain, a certificate policy): it is stored and sent to the
    /// service by fast serialization, and to and from the web administration as JSON.
    /// </summary>
    public interface IDatatype : IFastSerializableObject, IJSONSerializableObject
    {
    }
}
