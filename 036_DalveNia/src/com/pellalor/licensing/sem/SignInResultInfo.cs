using System.Xml.Serialization;

namespace DalveNia.com.pellalor.licensing.sem
{
    /// <summary>
    /// The answer of SignIn: the installation's product keys and the server's verification.
    /// </summary>
    [XmlType(Namespace = "http://www.pellalor.com/enterprise")]
    public class SignInResultInfo
    {
        [XmlArrayItem(IsNullable = false)]
        public ProductKeyInfo[] ProductKeys;

        public CommunicationResultInfo Results;
    }
}
