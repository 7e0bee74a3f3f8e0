namespace PellaLor.MailGateway.Windows.Applications.SolutionAdministratorLogin
{
    using System.Windows.Forms;

    using PellaLor.Common;
    using PellaLor.Common.Windows.Controls;

    /// <summary>
    /// Class SolutionAdministratorLoginApplication.
    /// </summary>
    public sealed class SolutionAdministratorLoginApplication : PellaLor.Enterprise.Windows.Applications.SolutionAdministratorLogin.SolutionAdministratorLoginApplication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionAdministratorLoginApplication" /> class.
        /// </summary>
        public SolutionAdministratorLoginApplication()
        {
        }        
    }
}
