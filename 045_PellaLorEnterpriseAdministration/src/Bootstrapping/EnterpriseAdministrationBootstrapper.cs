using System.Configuration;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed;
using PellaLor.Enterprise.Net.Distributed;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Administration.Bootstrapping
{
    ///<summary>
    ///Bootstrapper doing EnterpriseAdministration specific static initializations at start of application.
    ///</summary>
    public sealed class EnterpriseAdministrationBootstrapper<TTEXTRESOURCEBOOTSTRAPPER> : IBootstrapper where TTEXTRESOURCEBOOTSTRAPPER : EnterpriseTextResourceBootstrapper, new()
    {
        /// <summary>
        /// Runs a number of specific static initializations, resolving any dependency issues.
        /// </summary>
        public void RunBootstrapper()
        {
            // Runs before any other start-up step, so that file writes made by the later steps
            // inside application subfolders do not cause ASP.NET to restart the application
            // domain.
            StopMonitorFolderChange();

            // Must be registered before the bootstrappers below run, because they can resolve the
            // cluster-aware object manager from the container.
            ObjectContainer.RegisterSingleton<IClusterAwareObjectManager>(new EnterpriseClusterAwareObjectManager(true));

            // Steps are added in dependency order: solution first, then serialization, text
            // resources, cache subscriptions and plugins.
            using (Bootstrapper bootstrap = new Bootstrapper())
            {
                bootstrap.AddBoostrapper(new SolutionBootstrapper());
                bootstrap.AddBoostrapper(new SerializationBoostrapper(PellaLor.Common.Configuration.AssemblyPath));
                bootstrap.AddBoostrapper(new TTEXTRESOURCEBOOTSTRAPPER());
                bootstrap.AddBoostrapper(new EnterpriseCacheManagerBoostrapper());
                bootstrap.AddBoostrapper(new EnterprisePluginBootstrapper());
            }
        }

        /// <summary>
        /// Disables file change monitoring of subdirectories in this particular ASP.Net application.
        /// </summary>
        private static void StopMonitorFolderChange()
        {
            // Every failure here is swallowed. If the runtime internals cannot be found, start-up
            // continues with folder monitoring left on.
            try
            {
                //get FileChangesMonitor object
                PropertyInfo pi = typeof(HttpRuntime).GetProperty("FileChangesMonitor", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                // Static property, so it is read with a null target.
                object o = pi.GetValue(null, null);

                //get _dirMonSubdirs from FileChangesMonitor
                FieldInfo fi = o.GetType().GetField("_dirMonSubdirs", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
                object dirObject = fi.GetValue(o);

                //get StopMonitoring method from dirMonSubdirs
                MethodInfo miMethod = dirObject.GetType().GetMethod("StopMonitoring", BindingFlags.Instance | BindingFlags.NonPublic);

                //make the call
                miMethod.Invoke(dirObject, new object[0]);
            }
            catch
            {
                
            }
        }
    }
}
