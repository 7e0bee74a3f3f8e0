#if !COMMUNITY
namespace PellaLor.Enterprise.License
{
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.License;
    using PellaLor.Common.Plugin.v1.Client.Filter;

    internal abstract class EnterpriseLicenseManagement : LicenseManagement
    {
        protected EnterpriseLicenseManagement()
        { }
    }
}
#endif
