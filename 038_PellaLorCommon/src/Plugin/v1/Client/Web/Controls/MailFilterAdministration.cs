using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// Base of the administration panels of the mail filters: the settings of one filter in one
    /// policy and mail direction. The page that loads the panel hands it the policy, the direction
    /// and whether the licence covers the filter.
    /// </summary>
    public abstract class MailFilterAdministration : PolicyPluginAdministration<ISettings>
    {
        protected MailFilterAdministration() : base() { }

        protected MailFilterAdministration(ISettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// The licence type the solution's licence must hold for the filter.
        /// </summary>
        public abstract MailFilterLicenseTypeRequiredEnum LicenseTypeRequired { get; }

        /// <summary>
        /// Whether the licence covers the filter; false until the page that loads the panel says so.
        /// </summary>
        public bool HasValidLicense
        {
            get
            {
                object hasValidLicenseObject = ViewState["HasValidLicense"];
                return hasValidLicenseObject != null && (bool)hasValidLicenseObject;
            }
            set
            {
                ViewState["HasValidLicense"] = value;
            }
        }

        /// <summary>
        /// Calls a method of the filter of the policy and mail direction in the service.
        /// </summary>
        protected object MailFilterMethodInvocation(string methodName, params object[] parameters)
        {
            return PolicyPluginMethodInvocation(methodName, parameters);
        }
    }
}
