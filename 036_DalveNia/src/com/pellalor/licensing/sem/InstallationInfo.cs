using System.Xml.Serialization;

namespace DalveNia.com.pellalor.licensing.sem
{
    /// <summary>
    /// The installation that signs in; its fields go out as elements in this order.
    /// </summary>
    [XmlType(Namespace = "http://www.pellalor.com/enterprise")]
    public class InstallationInfo
    {
        public string Identity;

        public string MachineKey;

        public string ContactEmail;

        public string ContactCompany;

        public string ContactName;

        public int Clients;

        public bool AntivirusInstalled;

        public int AntivirusClients;

        public bool OWAPluginInstalled;

        public string OWAPluginVersion;

        public bool Is64Bit;

        public string FrameworkVersion;

        public string Verification;

        public bool IsHosted;
    }
}
