using PellaLor.Common.Data;

namespace PellaLor.Common.Net.Distributed.Messaging
{
	/// <summary>
	/// The settings of the distributed manager: the configuration of the servers of a grid, which
	/// the administration reads and writes through GetClusterConfiguration/SetClusterConfiguration
	/// and caches (EnterpriseCacheManager), with the server configuration it carries
	/// (DistributedServerConfigurationEx).
	/// </summary>
	public sealed class DistributedServerConfigurationSetting : Settings
	{
		public PellaLor.Common.Data.Schemas.DistributedServerConfigurationEx ServerConfiguration { get; set; }
	}
}
