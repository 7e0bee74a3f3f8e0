/*
 * Makes the enterprise license provider produce ExchangeLicenseManagement objects through the
 * CreateInstance factory hook; everything else is inherited.
 */
using PellaLor.Common.License;
using PellaLor.Enterprise.License;

namespace PellaLor.Exchange.License
{
    internal sealed class ExchangeLicenseManagementProvider : EnterpriseLicenseManagementProvider
    {
        public ExchangeLicenseManagementProvider()
            : base()
        {
        }

        protected override EnterpriseLicenseManagement CreateInstance()
        {
            return new ExchangeLicenseManagement();
        }
    }
}
