using PellaLor.Enterprise.License;

namespace PellaLor.MailGateway.License
{
	/// <summary>
	/// Global class to access the LicenseManagement methods.
	/// </summary>
	internal sealed class MailGatewayLicenseManagementProvider : EnterpriseLicenseManagementProvider
	{
		/// <summary>
		/// Create and return a new Mailgateway License Management object
		/// </summary>
		/// <returns></returns>
		protected override EnterpriseLicenseManagement CreateInstance()
		{
			// Each call builds a fresh management object; the base decides when this runs.
			return new MailGatewayLicenseManagement();
		}
	}
}
