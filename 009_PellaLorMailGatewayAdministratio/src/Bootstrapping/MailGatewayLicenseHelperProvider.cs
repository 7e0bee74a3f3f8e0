/*
 * Keeps a single MailGatewayLicenseHelper in a static field, created on the class's first use, for
 * other administration code to share.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Administration.Bootstrapping;
using PellaLor.MailGateway.Administration.Pages.Administration.ProductKeys;


namespace PellaLor.MailGateway.Administration.Bootstrapping
{
  internal static class MailGatewayLicenseHelperProvider
  {
    internal static MailGatewayLicenseHelper LicenseHelper = new MailGatewayLicenseHelper();
  }
}
