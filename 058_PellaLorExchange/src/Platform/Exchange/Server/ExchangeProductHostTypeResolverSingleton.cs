using PellaLor.Common.Platform;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
  /// <summary>
  /// Reports the host type of the Exchange edition from the installed Exchange server: Exchange 2010 is
  /// MicrosoftExchange14, 2013 and later MicrosoftExchange15, 2000 to 2007 their own types, and no server found the
  /// stand-alone type. It holds no resources, so Dispose does nothing.
  /// </summary>
  internal sealed class ExchangeProductHostTypeResolverSingleton : ProductHostTypeResolver
  {
    private readonly ProductHostTypeEnum _productHostType;

    internal ExchangeProductHostTypeResolverSingleton()
    {
      switch (new SimpleServerDirectory().GetExchangeServerVersionUsingSimpleCheck())
      {
        case ExchangeServerVersionEnum.Exchange2000: _productHostType = ProductHostTypeEnum.InternetExchange2000; break;
        case ExchangeServerVersionEnum.Exchange2003: _productHostType = ProductHostTypeEnum.InternetExchange2003; break;
        case ExchangeServerVersionEnum.Exchange2007: _productHostType = ProductHostTypeEnum.InternetExchange2007; break;
        case ExchangeServerVersionEnum.Exchange2010: _productHostType = ProductHostTypeEnum.MicrosoftExchange14; break;
        case ExchangeServerVersionEnum.Exchange2013:
        case ExchangeServerVersionEnum.Exchange2016:
        case ExchangeServerVersionEnum.Exchange2019: _productHostType = ProductHostTypeEnum.MicrosoftExchange15; break;
        default: _productHostType = ProductHostTypeEnum.ExchangeStandAlone; break;
      }
    }

    public override ProductHostTypeEnum ProductHostType
    {
      get { return _productHostType; }
    }

    protected override void Dispose(bool disposing)
    {
      // Do Nothing
    }
  }
}
