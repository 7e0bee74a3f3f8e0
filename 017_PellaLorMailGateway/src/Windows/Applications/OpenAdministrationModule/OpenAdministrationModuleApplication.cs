namespace PellaLor.MailGateway.Windows.Applications.OpenAdministrationModule
{
    using System.Security.Principal;
    using System.Windows.Forms;

    using PellaLor.Common;
    using PellaLor.Common.Windows.Controls;
    using PellaLor.MailGateway.Windows.Applications.SolutionAdministratorLogin;

    /// <summary>
    /// Class OpenAdministrationModuleApplication.
    /// </summary>
    public sealed class OpenAdministrationModuleApplication : 
        PellaLor.Enterprise.Windows.Applications.OpenAdministrationModule.OpenAdministrationModuleApplication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenAdministrationModuleApplication" /> class.
        /// </summary>
        public OpenAdministrationModuleApplication()
        {
        }        
    }
}
