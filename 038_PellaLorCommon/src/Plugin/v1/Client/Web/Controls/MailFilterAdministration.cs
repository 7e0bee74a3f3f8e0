using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;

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
        /// The full name of the filter of the module GUID the page gave the panel, as the plug-in
        /// manager names it in the panel's language.
        /// </summary>
        public override string ModuleFullName
        {
            get { return PluginManager.Current.GetPluginName(ModuleGUID, LanguageID); }
        }

        /// <summary>
        /// The short name of a filter whose panel gives it no short name of its own: its full name.
        /// </summary>
        protected string DefaultModuleShortName
        {
            get { return ModuleFullName; }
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
