/*
 * Runs the shared enterprise port test for Exchange, first pointing application settings at the
 * executable's own .config file (its assembly location plus ".config") before passing the
 * arguments to the base console routine.
 */
using System.Reflection;
using PellaLor.Common;
using PellaLor.Enterprise.Windows.Applications.EnterprisePortTest;

namespace PellaLor.Exchange.Windows.Applications.EnterprisePortTest
{
    public sealed class ExchangePortTestApplication : EnterprisePortTestApplication
    {
        public ExchangePortTestApplication()
            : base()
        {
        }

        protected override int ExecuteConsoleApplication(string[] args)
        {
            Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
            return base.ExecuteConsoleApplication(args);
        }
    }
}
