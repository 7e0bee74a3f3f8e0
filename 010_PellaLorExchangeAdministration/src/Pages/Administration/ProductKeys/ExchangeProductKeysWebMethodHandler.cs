/*
 * Hands the enterprise product-keys web-method handler the licence helper from
 * ExchangeLicenseHelperProvider and adds no other behaviour.
 */
namespace PellaLor.Exchange.Administration.Pages.Administration.ProductKeys
{
  using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
  using PellaLor.Exchange.Administration.Bootstrapping;

  internal sealed class ExchangeProductKeysWebMethodHandler : EnterpriseProductKeysWebMethodHandler
  {
    internal ExchangeProductKeysWebMethodHandler() : base(ExchangeLicenseHelperProvider.LicenseHelper) { }
  }
}
