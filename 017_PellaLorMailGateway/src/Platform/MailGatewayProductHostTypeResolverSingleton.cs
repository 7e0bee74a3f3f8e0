/*
 * Reports the mail gateway as the product host type, set once in the constructor, to code that
 * resolves it through ProductHostTypeResolver.
 */
using PellaLor.Common.Platform;

namespace PellaLor.MailGateway.Platform
{
  internal sealed class MailGatewayProductHostTypeResolverSingleton : ProductHostTypeResolver
  {
    private readonly ProductHostTypeEnum _productHostType;

    internal MailGatewayProductHostTypeResolverSingleton()
    {
      _productHostType = ProductHostTypeEnum.MailGateway;
    }

    public override ProductHostTypeEnum ProductHostType
    {
      get { return _productHostType; }
    }

    /// <summary>
    /// The resolver holds nothing to release.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Do Nothing
    }
  }
}
