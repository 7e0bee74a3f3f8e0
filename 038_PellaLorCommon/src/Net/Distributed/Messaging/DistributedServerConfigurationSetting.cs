using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Net.Distributed.Messaging
{
	/// <summary>
	/// The settings of the distributed manager: the configuration of the servers of a grid, which
	/// the administration reads and writes through GetClusterConfiguration/SetClusterConfiguration
	/// and caches (EnterpriseCacheManager), with the server configuration it carries
	/// (DistributedServerConfigurationEx). The grid's server sends them to a joining member, so they
	/// serialize with their configuration.
	/// </summary>
	[Serializable]
	public sealed class DistributedServerConfigurationSetting : Settings, IAutomateSerialization
	{
		public DistributedServerConfigurationSetting()
		{
		}

		private DistributedServerConfigurationSetting(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public PellaLor.Common.Data.Schemas.DistributedServerConfigurationEx ServerConfiguration { get; set; }
	}
}
