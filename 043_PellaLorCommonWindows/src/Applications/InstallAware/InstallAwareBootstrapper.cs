/*
 * Registers the InstallAware logging singletons in the object container: the full file log, plus
 * activity and exception logs built by their factories. OnInstallApplication runs this first,
 * before any other work.
 */
#region Using Directives


using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Windows.Applications.InstallAware.Diagnostics;

#endregion

namespace PellaLor.Common.Windows.Applications.InstallAware
{
    internal sealed class InstallAwareBootstrapper : IBootstrapper
    {
        public void RunBootstrapper()
        {
            ObjectContainer.RegisterSingleton<InstallAwareFullLog>(new InstallAwareFullLog());
            ObjectContainer.RegisterSingleton<ActivityLog>(InstallAwareActivityLog.CreateLogger());
            ObjectContainer.RegisterSingleton<ExceptionLog>(InstallAwareExceptionLog.CreateLogger());
        }
    }
}
