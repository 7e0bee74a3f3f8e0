using System.Xml.Serialization;

namespace DalveNia.com.pellalor.licensing.sem
{
    /// <summary>
    /// A product key with its data ('|'-separated; the seventh part is the expiry, yyyyMMddHHmm).
    /// </summary>
    [XmlType(Namespace = "http://www.pellalor.com/enterprise")]
    public class ProductKeyInfo
    {
        public string ProductKey;

        public string ProductKeyData;
    }
}
