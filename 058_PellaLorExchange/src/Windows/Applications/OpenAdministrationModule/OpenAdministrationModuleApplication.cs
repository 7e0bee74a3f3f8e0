/*
 * Exchange variant of the enterprise application that opens the administration module; all
 * behaviour comes from the base class.
 */
using PellaLor.Common;
using PellaLor.Enterprise.Windows.Applications.OpenAdministrationModule;

namespace PellaLor.Exchange.Windows.Applications.OpenAdministrationModule
{
    public sealed class OpenAdministrationModuleApplication : PellaLor.Enterprise.Windows.Applications.OpenAdministrationModule.OpenAdministrationModuleApplication
    {
        public OpenAdministrationModuleApplication() : base()
        {
        }
    }
}
