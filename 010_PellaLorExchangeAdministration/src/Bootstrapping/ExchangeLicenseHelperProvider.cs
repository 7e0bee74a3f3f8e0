/*
 * Holds one ExchangeLicenseHelper, created by a static field initializer and shared by every
 * caller in the application domain.
 */
using PellaLor.Exchange.Administration.Pages.Administration.ProductKeys;

namespace PellaLor.Exchange.Administration.Bootstrapping
{
    internal static class ExchangeLicenseHelperProvider
    {
        internal static ExchangeLicenseHelper LicenseHelper = new ExchangeLicenseHelper();
    }
}
