using System;

using PellaLor.Common;
using PellaLor.Common.Threading;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;

namespace PellaLor.Enterprise.Administration.Controls.Bootstrapping
{
	/// <summary>
	/// The EnterpriseCacheManagerBoostrapper is a startup bootstrapper process that manages initialization of cache delegates inside the
	/// <see cref="EnterpriseCacheManager"/> class. See the <see cref="IBootstrapper"/> interface for more details.
	/// </summary>
	public sealed class EnterpriseCacheManagerBoostrapper : IBootstrapper
	{
		/// <summary>
		/// Initializes event delegates for specific cache data. See <see cref="EnterpriseCacheManager"/> for more details
		/// about the events that should be handled.
		/// </summary>
		public void RunBootstrapper()
		{
			// subscribe to the usergroup delete event
			SolutionEventPool.Current.SubscribeStatic("EVT_USERGROUP_DELETE", new EventHandler(EnterpriseCacheManager.OnUsergroupDeleteFired), typeof(EnterpriseCacheManager));

			// subscribe to the usergroup update event
			SolutionEventPool.Current.SubscribeStatic("EVT_USERGROUP_UPDATE", new EventHandler(EnterpriseCacheManager.OnUsergroupUpdateFired), typeof(EnterpriseCacheManager));
		}
	}
}
