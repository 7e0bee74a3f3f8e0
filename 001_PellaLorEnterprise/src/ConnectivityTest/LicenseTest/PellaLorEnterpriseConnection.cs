namespace PellaLor.Enterprise.ConnectivityTest.LicenseTest {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <summary>
    /// The client of the licence server's connection service (Licencing.asmx) that the connectivity test signs in to with
    /// the test account (RunLicenseTest).
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PellaLorEnterpriseConnectionSoap", Namespace="http://www.pellalor.com/enterprise")]
    public class PellaLorEnterpriseConnection : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public PellaLorEnterpriseConnection() {
            this.Url = "http://licensing.vendor.example/Enterprise/Connect/Licencing.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/LoginTest2", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Logon_Result LoginTest2(string userName, int version) {
            object[] results = this.Invoke("LoginTest2", new object[] {
                        userName,
                        version});
            return ((Logon_Result)(results[0]));
        }
    }
}
