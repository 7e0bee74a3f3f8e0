using PellaLor.Common.Datatypes;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// The engine of an edition, as the engine registers itself in the object container: the
    /// master settings manager reaches it through this interface.
    /// </summary>
    public interface IEnterpriseEngine : ISingleton
    {
        /// <summary>
        /// Gets whether the edition's licence data holds a licence that is not disabled.
        /// </summary>
        bool HasValidLicense { get; }
    }
}
