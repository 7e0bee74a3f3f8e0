using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PellaLor.Common;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Distributed.Messaging.Transport;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.Net.Distributed.Messaging;
using Xunit;

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// The gateway's cluster (017 MailGatewayDistributedManager) as its engine starts it, over the grid's transport on a
	/// loopback port: a gateway whose configuration makes it the grid's server runs the server and its own member.
	/// </summary>
	[Collection("Process state")]
	public class ClusterTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;
		private readonly MailGatewayDataManager _dataManager;
		private readonly MailGatewayDistributedManager _manager;

		public ClusterTests()
		{
			Configuration.InstallationPath = _root;
			Directory.CreateDirectory(Configuration.ConfigurationPath);
			Configuration.DefaultDatabasePath = Path.Combine(_root, "db");
			_dataManager = new MailGatewayDataManager();
			_manager = new MailGatewayDistributedManager();
			_manager.Initialize();
		}

		public void Dispose()
		{
			_manager.Stop();
			ObjectContainer.RemoveSingleton<MailGatewayDataManager>();
			_dataManager.Dispose();
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Configuration.InstallationPath = null;
			Directory.Delete(_root, true);
		}

		[Fact]
		public void AGatewayJoinsTheGridOfAServerThatAnswersItsRequestWithTheGridsConfiguration()
		{
			int port = TestEnvironment.FreePort();
			DistributedServerConfigurationEx configuration = new DistributedServerConfigurationEx();
			configuration.Server.AddServerRow(_manager.DistributedClientID, "127.0.0.1", port, typeof(BinaryCommandTransportHandler).ToString(), false, true, "hub");
			configuration.Client.AddClientRow(_manager.DistributedClientID, true, "hub");
			_manager.SetSettings(new DistributedServerConfigurationSetting { ServerConfiguration = configuration });
			_manager.Start();

			Assert.Equal(TriState.True, _manager.IsServer);
			Assert.NotNull(DistributedEventPool.Current.DistributedClient);
			Assert.True(_manager.AddCurrentInstanceAsClient("127.0.0.1", port));
			DistributedServerConfigurationEx joined = ((DistributedServerConfigurationSetting)_manager.GetSettings()).ServerConfiguration;
			Assert.Equal(port, ((DistributedServerConfiguration.ServerRow)joined.Server.Rows[0]).port);
			Assert.Equal(1, joined.Client.Rows.Count);
		}

		[Fact]
		public void AnInstanceEvictedFromTheGridLeavesItsConfigurationAndTheOtherInstancesStay()
		{
			int port = TestEnvironment.FreePort();
			Guid member = Guid.NewGuid();
			DistributedServerConfigurationEx configuration = new DistributedServerConfigurationEx();
			configuration.Server.AddServerRow(_manager.DistributedClientID, "127.0.0.1", port, typeof(BinaryCommandTransportHandler).ToString(), false, true, "hub");
			configuration.Client.AddClientRow(_manager.DistributedClientID, true, "hub");
			configuration.Client.AddClientRow(member, true, "member");
			_manager.SetSettings(new DistributedServerConfigurationSetting { ServerConfiguration = configuration });
			_manager.Start();

			Assert.True(_manager.EvictInstanceFromGrid(member));
			// the server writes the changed configuration ten seconds after it answers
			List<Guid> clients = new List<Guid>();
			for (DateTime end = DateTime.Now.AddSeconds(30); DateTime.Now < end; System.Threading.Thread.Sleep(500))
			{
				clients.Clear();
				foreach (DistributedServerConfiguration.ClientRow row in ((DistributedServerConfigurationSetting)_manager.GetSettings()).ServerConfiguration.Client.Rows)
					clients.Add(row.clientID);
				if (clients.Count != 2)
					break;
			}
			Assert.Equal(new List<Guid> { _manager.DistributedClientID }, clients);
		}

		[Fact]
		public void TheGridsHistoricalStatisticsCountAFiltersMailsAndKeepThoseOfADeletedMailboxUnderNoUser()
		{
			Guid mailbox = Guid.NewGuid(), filter = Guid.NewGuid(), policy = Guid.NewGuid(), usergroup = Guid.NewGuid();
			DateTime hour = DateTime.Today.AddHours(9);
			List<IPair<Guid, MailFilterResponseEnum>> passed = new List<IPair<Guid, MailFilterResponseEnum>> { new Pair<Guid, MailFilterResponseEnum>(filter, MailFilterResponseEnum.Pass) };
			List<IPair<Guid, MailFilterResponseEnum>> caught = new List<IPair<Guid, MailFilterResponseEnum>> { new Pair<Guid, MailFilterResponseEnum>(filter, MailFilterResponseEnum.Reject) };

			_dataManager.IncrementHistoricalStatistics(new IStatisticsContainer[]
			{
				new StatisticsContainer(mailbox, passed, MailDirectionEnum.Inbound, policy, usergroup, _manager.DistributedClientID, hour),
				new StatisticsContainer(mailbox, caught, MailDirectionEnum.Inbound, policy, usergroup, _manager.DistributedClientID, hour)
			});
			_dataManager.DeleteUser(new ClusterAwareData<Guid>(mailbox, "test"));

			PeriodStatisticsList all = _dataManager.GetHistoricalPeriodStatistics(DateTime.Today, DateTime.Today.AddHours(23), usergroup, Guid.Empty, Guid.Empty, MailDirectionEnum.Inbound);
			PellaLor.Enterprise.Data.Statistics.PeriodStatistics row = Assert.Single(all);
			Assert.Equal(hour, row.TimeStamp.ToLocalTime());
			Assert.Equal(filter, row.FilterGUID);
			Assert.Equal(1, row.Processed);
			Assert.Equal(1, row.Blocked);
			Assert.Empty(_dataManager.GetHistoricalPeriodStatistics(DateTime.Today, DateTime.Today.AddHours(23), usergroup, Guid.Empty, mailbox, MailDirectionEnum.Inbound));
		}
	}
}
