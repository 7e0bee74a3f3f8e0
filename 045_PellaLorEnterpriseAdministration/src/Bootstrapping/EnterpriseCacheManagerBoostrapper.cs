using PellaLor.Common;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration.Bootstrapping
{
    /// <summary>
    /// Logical unit doing EnterpriseCacheManager specific static initializations at start of application.
    /// </summary>
    public sealed class EnterpriseCacheManagerBoostrapper : IBootstrapper
    {
        #region IBoostrapping implementation

        /// <summary>
        /// Runs a number of specific static initializations, resolving any dependency issues.
        /// </summary>
        public void RunBootstrapper()
        {
            // Static subscriptions keep cached user-group data in line with deletes and updates
            // raised by the solution event pool.
            SolutionEventPool.Current.SubscribeStatic("EVT_USERGROUP_DELETE", EnterpriseCacheManager.OnUsergroupDeleteFired, typeof(EnterpriseCacheManager));
            // Each event name has to match the name used where the event is fired, or the cache is
            // never told of the change.
            SolutionEventPool.Current.SubscribeStatic("EVT_USERGROUP_UPDATE", EnterpriseCacheManager.OnUsergroupUpdateFired, typeof(EnterpriseCacheManager));
        }
        #endregion
    }
}
