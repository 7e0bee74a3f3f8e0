namespace PellaLor.MailGateway.Windows.Applications.SolutionAdministratorLogin
{
    using System.Windows.Forms;

    using PellaLor.Common;
    using PellaLor.Common.Licensing;
    using PellaLor.Common.Windows.Controls;
    using PellaLor.Common.Windows.Messages;
    using PellaLor.MailGateway.Licensing;
    using PellaLor.MailGateway.Xml;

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
