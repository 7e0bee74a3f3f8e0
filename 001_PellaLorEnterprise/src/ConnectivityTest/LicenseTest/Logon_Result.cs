namespace PellaLor.Enterprise.ConnectivityTest.LicenseTest {
    using System.Xml.Serialization;
    
    
    /// <summary>The licence server's answer to a sign-in of the connectivity test (its caller only tests that one came).</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class Logon_Result {
        
        /// <remarks/>
        public int ResultCode;
        
        /// <remarks/>
        public string Message;
    }
}
