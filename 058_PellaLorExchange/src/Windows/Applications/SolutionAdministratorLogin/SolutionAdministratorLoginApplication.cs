/*
 * Exchange variant of the enterprise solution administrator login application. It adds nothing
 * beyond the inherited behaviour.
 */
using System.Windows.Forms;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Windows.Applications.SolutionAdministratorLogin;

namespace PellaLor.Exchange.Windows.Applications.SolutionAdministratorLogin
{
    public sealed class SolutionAdministratorLoginApplication : PellaLor.Enterprise.Windows.Applications.SolutionAdministratorLogin.SolutionAdministratorLoginApplication
    {
        public SolutionAdministratorLoginApplication() : base()
        {
        }
    }
}
