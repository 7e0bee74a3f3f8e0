using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace DalveNia.com.pellalor.licensing.sem
{
    /// <summary>
    /// The client of the licensing web service ("SEM Connection 2.5"): the call the migration
    /// makes to fetch the v3 licence keys.
    /// </summary>
    [WebServiceBinding(Name = "SEM Connection 2.5Soap", Namespace = "http://www.pellalor.com/enterprise")]
    public class SEMConnection25 : SoapHttpClientProtocol
    {
        /// <summary>
        /// The app setting LicenseServerUrl names the server.
        /// </summary>
        public SEMConnection25()
        {
            this.Url = ConfigurationManager.AppSettings["LicenseServerUrl"];
        }

        /// <summary>
        /// Signs the installation in and returns its product keys.
        /// </summary>
        [SoapDocumentMethod("http://www.pellalor.com/enterprise/SignIn", RequestNamespace = "http://www.pellalor.com/enterprise", ResponseNamespace = "http://www.pellalor.com/enterprise", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public SignInResultInfo SignIn(InstallationInfo installation)
        {
            object[] results = this.Invoke("SignIn", new object[] { installation });
            return (SignInResultInfo)results[0];
        }
    }
}
