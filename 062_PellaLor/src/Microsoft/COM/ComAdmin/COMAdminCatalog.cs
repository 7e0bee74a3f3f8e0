using System.Runtime.InteropServices;

namespace Microsoft.COM.ComAdmin
{
    /// <summary>
    /// The COM+ catalog as its type library names it: the interface of the catalog class (COMAdminCatalogClass), so that
    /// "new COMAdminCatalog()" creates that class.
    /// </summary>
    [ComImport, Guid("DD662187-DFC2-11D1-A2CF-00805FC79235"), CoClass(typeof(COMAdminCatalogClass))]
    public interface COMAdminCatalog : ICOMAdminCatalog
    {
    }

    /// <summary>
    /// A collection of the COM+ catalog, as its type library names it (the interface of COMAdminCatalogCollectionClass).
    /// </summary>
    [ComImport, Guid("6EB22872-8A19-11D0-81B6-00A0C9231C29"), CoClass(typeof(COMAdminCatalogCollectionClass))]
    public interface COMAdminCatalogCollection : ICatalogCollection
    {
    }

    /// <summary>
    /// An object of the COM+ catalog, as its type library names it (the interface of COMAdminCatalogObjectClass).
    /// </summary>
    [ComImport, Guid("6EB22871-8A19-11D0-81B6-00A0C9231C29"), CoClass(typeof(COMAdminCatalogObjectClass))]
    public interface COMAdminCatalogObject : ICatalogObject
    {
    }
}
