using System;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Policy.PolicyAction.Quarantine;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Data;
using Xunit;

namespace PellaLor.Tests.PolicyAction
{
	[Collection("Process state")]
	public class QuarantineStoreTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;

		public QuarantineStoreTests()
		{
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
		}

		public void Dispose()
		{
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Directory.Delete(_folder, true);
		}

		private static QuarantinedEmail Mail(Guid user, Guid mailID, string text, DateTime createtime)
		{
			using (ASCIIStringBuffer buffer = new ASCIIStringBuffer(text))
			{
				return new QuarantinedEmail(user, mailID, buffer, "Subject", "Extract", "from@example.org", "to@example.org", createtime, CompressionTypeEnum.None, text.Length);
			}
		}

		[Fact]
		public void RetentionDeletesTheMailsOlderThanTheRetentionDaysOfTheUser()
		{
			// the store the quarantine service uses: the SQLite provider of the plug-in folder
			IQuarantineServerDataProvider store = DataProviderInfo.GetDatabaseProvider<IQuarantineServerDataProvider>(
				Path.Combine(TestEnvironment.BinPath, "Plugins"), false);
			Assert.NotNull(store);
			using (store)
			{
				Guid user = Guid.NewGuid(), otherUser = Guid.NewGuid();
				Guid oldMail = Guid.NewGuid(), newMail = Guid.NewGuid(), otherUsersOldMail = Guid.NewGuid();
				store.QuarantineEmail(new[]
				{
					Mail(user, oldMail, "old", DateTime.UtcNow.AddDays(-40)),
					Mail(user, newMail, "new", DateTime.UtcNow.AddDays(-2)),
					Mail(otherUser, otherUsersOldMail, "other", DateTime.UtcNow.AddDays(-40))
				});
				Assert.Equal(2u, store.GetQuarantineEmailCount(user));

				store.DeleteQuarantineEmailList(user, 30);

				Assert.Equal(new[] { newMail }, store.GetQuarantinedEmailIdList(user).ToArray());
				Assert.Equal(1u, store.GetQuarantineEmailCount(otherUser));
				Guid owner;
				byte[] data;
				CompressionTypeEnum compressionType;
				int originalLength;
				store.GetQuarantinedEmail(oldMail, out owner, out data, out compressionType, out originalLength);
				Assert.Null(data);
				store.GetQuarantinedEmail(newMail, out owner, out data, out compressionType, out originalLength);
				Assert.Equal(user, owner);
				Assert.Equal("new", System.Text.Encoding.ASCII.GetString(data));
			}
		}
	}
}
