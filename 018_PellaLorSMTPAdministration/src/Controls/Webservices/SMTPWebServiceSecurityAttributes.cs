/*
 * Decides per web service whether the inherited SOAP security check applies. The service's
 * settings are looked up by its lower-cased name. An unknown service is rejected, a SOAP-flagged
 * service defers to the base check, and any other service passes.
 */
using PellaLor.Common.Web.Controls.WebServices;
using SecurityType = PellaLor.Common.Web.Controls.WebServices.WebServiceSecurityTypeEnum;

namespace PellaLor.SMTP.Administration.Controls.Webservices
{
    public class SMTPWebServiceSecurityAttributes : WebServiceSecurityAttributes
    {
        private readonly string _serviceName;

        private SMTPWebServiceSecurityAttributes()
        {
        }

        protected SMTPWebServiceSecurityAttributes(string serviceName)
        {
            _serviceName = serviceName;
        }

        public override bool ValidateSecurity()
        {
            var list = CacheManager.GetWebServiceSecuritySettingsList(true);
            // The key is lower-cased, so service names that differ only in case resolve to the
            // same settings entry.
            var service = list[_serviceName.ToLower()];
            if (service == null)
            {
                // A missing entry means the service has no settings, and it is refused rather than
                // allowed.
                return false;
            }

            // if soap secured
            if ((service.SecurityType & SecurityType.Soap) == SecurityType.Soap)
            {
                return base.ValidateSecurity();
            }
            
            // not soap secured
            return true;
        }
    }
}
