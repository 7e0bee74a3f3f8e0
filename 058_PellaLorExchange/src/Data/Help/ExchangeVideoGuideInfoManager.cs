/*
 * Adds Exchange-specific video guide entries to the root list while the guide document is read.
 * Entries under the path for the detected Exchange server version are added first, then entries
 * under the general Exchange path, all appended to the same rootList.
 */
namespace PellaLor.Exchange.Data.Help
{  
    using System.Xml;
    using System.IO.Compression;

    using PellaLor.Enterprise.Data.Help;
    using PellaLor.Exchange.Platform.Exchange.Server;

    public sealed class ExchangeVideoGuideInfoManager : EnterpriseVideoGuideInfoManager
    {
        public ExchangeVideoGuideInfoManager()
        {}

        protected override void ReadCustomEntries(XmlDocument doc, EnterpriseVideoGuideList rootList)
        {
            string exchangeServerXmlPath = ExchangeGlobalMasterServiceSettingsExchangeServerPathProvider.GetExchangeServerXmlPath();
            // A null path means the server version was not recognised, so only the general
            // Exchange entries are added.
            if (exchangeServerXmlPath != null)
            {
                AddRange(
                    rootList, 
                    ReadVideoGuideList(exchangeServerXmlPath + "/PartnerSpecific/PartnerInfo", doc));
            }
            AddRange(
                rootList,
                ReadVideoGuideList("/GlobalMasterServiceSettings/Exchange/PartnerSpecific/PartnerInfo", doc));
        }
    }
}
