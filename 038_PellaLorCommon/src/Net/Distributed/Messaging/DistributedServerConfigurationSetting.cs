using PellaLor.Common.Data;

namespace PellaLor.Common.Net.Distributed.Messaging
{
	/// <summary>
	/// The settings of the distributed manager: the configuration of the servers of a grid, which
	/// the administration reads and writes through GetClusterConfiguration/SetClusterConfiguration
	/// and caches (EnterpriseCacheManager). The server configuration it carries
	/// (DistributedServerConfigurationEx) comes with the typed DataSet it extends, which is defined
	/// nowhere yet.
	/// </summary>
	public sealed class DistributedServerConfigurationSetting : Settings
	{
	}
}
