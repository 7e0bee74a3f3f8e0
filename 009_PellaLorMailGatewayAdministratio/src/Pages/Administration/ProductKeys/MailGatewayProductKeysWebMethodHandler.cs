/*
 * Builds the enterprise product-key web-method handler around the license helper exposed by
 * MailGatewayLicenseHelperProvider; all request handling is inherited unchanged from the base
 * class.
 */
namespace PellaLor.MailGateway.Administration.Pages.Administration.ProductKeys
{

    using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
    using PellaLor.MailGateway.Administration.Bootstrapping;

    internal sealed class MailGatewayProductKeysWebMethodHandler : EnterpriseProductKeysWebMethodHandler
    {
        internal MailGatewayProductKeysWebMethodHandler()
            : base(MailGatewayLicenseHelperProvider.LicenseHelper)
        { }
    }
}
