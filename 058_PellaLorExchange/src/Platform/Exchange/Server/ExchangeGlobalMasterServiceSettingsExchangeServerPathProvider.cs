/*
 * Maps the detected Exchange server version to the settings path of the node for that version.
 * Known versions each return a fixed path; any other value returns null, which callers must check
 * before they append sub-paths to the result.
 */
namespace PellaLor.Exchange.Platform.Exchange.Server
{
    public static class ExchangeGlobalMasterServiceSettingsExchangeServerPathProvider
    {
        public static string GetExchangeServerXmlPath()
        {
            // A new SimpleServerDirectory is created for each call, so the version check runs
            // again each time and no result is cached between calls.
            ExchangeServerVersionEnum exchangeServerVersion = (new SimpleServerDirectory()).GetExchangeServerVersionUsingSimpleCheck();
            switch (exchangeServerVersion)
            {
                case ExchangeServerVersionEnum.Exchange2000:
                    {
                        return "/GlobalMasterServiceSettings/Exchange/Exchange2000";
                    }
                case ExchangeServerVersionEnum.Exchange2003:
                    {
                        return "/GlobalMasterServiceSettings/Exchange/Exchange2003";
                    }
                case ExchangeServerVersionEnum.Exchange2007: 
                    {
                        return "/GlobalMasterServiceSettings/Exchange/Exchange2007";
                    }
                case ExchangeServerVersionEnum.Exchange2010:
                    {
                        return "/GlobalMasterServiceSettings/Exchange/Exchange2010";
                    }
                // For example, Exchange2013 yields
                // "/GlobalMasterServiceSettings/Exchange/Exchange2013", to which
                // ExchangeVideoGuideInfoManager appends "/PartnerSpecific/PartnerInfo".
                case ExchangeServerVersionEnum.Exchange2013:
                    {
                        return "/GlobalMasterServiceSettings/Exchange/Exchange2013";
                    }
                case ExchangeServerVersionEnum.Exchange2016:
                    {
                        return "/GlobalMasterServiceSettings/Exchange/Exchange2016";
                    }
                case ExchangeServerVersionEnum.Exchange2019:
                    {
                        return "/GlobalMasterServiceSettings/Exchange/Exchange2019";
                    }
            }

            // Reached for any enum value without a case above, including versions added to
            // ExchangeServerVersionEnum later; a new version needs its own case here to get a
            // path.
            return null;
        }
    }
}
