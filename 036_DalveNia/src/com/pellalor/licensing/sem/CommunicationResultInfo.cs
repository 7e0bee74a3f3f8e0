using System.Xml.Serialization;

namespace DalveNia.com.pellalor.licensing.sem
{
    /// <summary>
    /// The outcome of a call: the server answers the installation's verification with its own.
    /// </summary>
    [XmlType(Namespace = "http://www.pellalor.com/enterprise")]
    public class CommunicationResultInfo
    {
        public string Verification;
    }
}
