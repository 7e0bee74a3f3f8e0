/*
 * Makes the enterprise license provider create ExchangeLicenseManagementTest instances through its
 * CreateInstance override.
 */
using PellaLor.Enterprise.License;

namespace PellaLor.Exchange.License.TestCases
{
	internal sealed class ExchangeLicenseManagementProviderTest : EnterpriseLicenseManagementProvider
	{
		protected override EnterpriseLicenseManagement CreateInstance()
		{
			return new ExchangeLicenseManagementTest();
		}
	}
}
