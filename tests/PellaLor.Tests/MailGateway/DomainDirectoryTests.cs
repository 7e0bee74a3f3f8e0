using System;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.UserDirectory;
using Xunit;

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// The gateway's domains as its bootstrapper joins them: the MailGatewayDataManager, whose
	/// provider is the SQLite provider it finds in bin/Data (PellaLor.MailGateway.Data.dll), and the
	/// domain directory that saves and loads through it.
	/// </summary>
	[Collection("Process state")]
	public class DomainDirectoryTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;
		private MailGatewayDataManager _dataManager;

		public DomainDirectoryTests()
		{
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
			_dataManager = new MailGatewayDataManager();
		}

		public void Dispose()
		{
			CloseDataManager();
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Directory.Delete(_folder, true);
		}

		private void CloseDataManager()
		{
			// the data manager registered itself as a singleton: a later one would dispose it again
			ObjectContainer.RemoveSingleton<MailGatewayDataManager>();
			_dataManager.Dispose();
		}

		[Fact]
		public void ADomainAddedToTheDirectoryIsReadBackFromTheDatabaseByANewDataManager()
		{
			Guid catchAll = Guid.NewGuid();
			Guid usergroup = Guid.NewGuid();
			DateTime expiry = new DateTime(2030, 5, 1, 12, 0, 0, DateTimeKind.Utc);
			Domain domain = new Domain(Guid.NewGuid(), "example.test", DomainTypeEnum.UseCatchAllMailbox, catchAll, expiry, true, false, true, usergroup);
			new DomainDirectory().AddDomain(domain);

			CloseDataManager();
			_dataManager = new MailGatewayDataManager();
			IDomain read = new DomainDirectory().GetDomain(domain.UniqueID);

			Assert.NotNull(read);
			Assert.Equal("example.test", read.DomainName);
			Assert.Equal(DomainTypeEnum.UseCatchAllMailbox, read.DomainType);
			Assert.Equal(catchAll, read.CatchAllMailboxID);
			Assert.Equal(usergroup, read.UsergroupID);
			Assert.Equal(expiry, read.AutoDetectMailboxesExpirationDateTime.ToUniversalTime());
			Assert.True(read.HoneypotEnabled);
			Assert.False(read.GuardAgainstDictionaryAttacks);
			Assert.True(read.GreylistingEnabled);
		}

		[Fact]
		public void TheCatchAllOfADeletedUserIsClearedInTheDatabase()
		{
			Guid catchAll = Guid.NewGuid();
			Domain domain = new Domain(Guid.NewGuid(), "example.test", DomainTypeEnum.UseCatchAllMailbox, catchAll, DateTime.MinValue, false, false, false, Guid.NewGuid());
			new DomainDirectory().AddDomain(domain);

			// the user directory's notice of the deleted users
			SolutionEventPool.Current.FireEvent("USERDIRECTORYDELETEUSERS", new ObjectEventArgs(new Guid[] { catchAll }));

			CloseDataManager();
			_dataManager = new MailGatewayDataManager();
			IDomain read = new DomainDirectory().GetDomain(domain.UniqueID);

			Assert.NotNull(read);
			Assert.Equal(Guid.Empty, read.CatchAllMailboxID);
		}

		[Fact]
		public void ANameFindsItsOwnDomainOrTheWildcardDomainThatCoversIt()
		{
			DomainDirectory directory = new DomainDirectory();
			Domain wildcard = new Domain(Guid.NewGuid(), "*.example.test", DomainTypeEnum.PassThrough, Guid.Empty, DateTime.MinValue, false, false, false, Guid.Empty);
			Domain exact = new Domain(Guid.NewGuid(), "example.org", DomainTypeEnum.RejectUnknownRecipients, Guid.Empty, DateTime.MinValue, false, false, false, Guid.Empty);
			directory.AddDomain(wildcard);
			directory.AddDomain(exact);

			Assert.Same(exact, directory.GetDomain("EXAMPLE.org"));
			Assert.Same(wildcard, directory.GetDomain("mail.example.test"));
			Assert.Null(directory.GetDomain("mail.example.test", false));
			Assert.False(directory.DomainExists("example.net"));
		}
	}
}
