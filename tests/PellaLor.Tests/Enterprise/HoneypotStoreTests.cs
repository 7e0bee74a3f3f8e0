using System;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.UserDirectory;
using Xunit;

namespace PellaLor.Tests.Enterprise
{
	/// <summary>The provider interface an edition names for its honeypot store (as 017's IMailGatewayHoneypotDataProvider).</summary>
	public interface ITestHoneypotDataProvider : IExtendedSMTPFilteringDataProvider<IEnterpriseUser, byte[], EventSinkExtendedSMTPFilteringReportEmailData>
	{
	}

	/// <summary>An edition's honeypot data manager (as 017's MailGatewayHoneypotDataManager).</summary>
	public sealed class TestHoneypotDataManager : ExtendedSMTPFilteringDataManager<IEnterpriseUser, byte[], EventSinkExtendedSMTPFilteringReportEmailData, TestHoneypotDataManager, ITestHoneypotDataProvider>
	{
	}

	/// <summary>An edition's SQLite honeypot provider (as 017's MailGatewayHoneypotManagerDataProvider).</summary>
	internal sealed class TestHoneypotDataProvider : ExtendedSMTPFilteringDataProvider<IEnterpriseUser, byte[], EventSinkExtendedSMTPFilteringReportEmailData, TestHoneypotDataManager, ITestHoneypotDataProvider>, ITestHoneypotDataProvider
	{
	}

	[Collection("Process state")]
	public class HoneypotStoreTests
	{
		private static EventSinkExtendedSMTPFilteringReportEmailData Candidate(string text, params string[] recipients)
		{
			EventSinkExtendedSMTPFilteringReportEmailData data = new EventSinkExtendedSMTPFilteringReportEmailData(recipients.Length, recipients.Length);
			data.MailDataAsBytes = Encoding.ASCII.GetBytes(text);
			data.HoneypotOriginalRecipientAddresses.AddRange(recipients);
			return data;
		}

		[Fact]
		public void CandidatesAreReportedOnceAfterTheirTimeoutAndRevokedMailsNever()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			Configuration.DefaultDatabasePath = folder;
			try
			{
				// the manager finds the edition's provider among the assemblies of the program folder
				TestHoneypotDataManager manager = TestHoneypotDataManager.Current;
				using (manager)
				{
					const string spam = "Subject: offer\r\n\r\nbuy now\r\n";
					const string revoked = "Subject: resent\r\n\r\nhello\r\n";
					DateTime due = DateTime.UtcNow.AddMinutes(10);
					manager.LogHoneypotCandidateEmail(Candidate(spam, "a@example.org", "b@example.org"), due);
					// the same mail again only adds its new recipients
					manager.LogHoneypotCandidateEmail(Candidate(spam, "b@example.org", "c@example.org"), due);
					manager.LogHoneypotCandidateEmail(Candidate(revoked, "d@example.org"), due);
					manager.RevokeEmail(Encoding.ASCII.GetBytes(revoked));

					Assert.Null(manager.GetReportCandidates(DateTime.UtcNow));

					EventSinkExtendedSMTPFilteringReportEmailData report = manager.GetReportCandidates(due.AddMinutes(1));
					Assert.NotNull(report);
					Assert.Equal(spam, Encoding.ASCII.GetString(report.MailDataAsBytes));
					Assert.Equal(new[] { "a@example.org", "b@example.org", "c@example.org" }, report.HoneypotOriginalRecipientAddresses.ToArray());
					// handed out once; the revoked mail is not there either
					Assert.Null(manager.GetReportCandidates(due.AddMinutes(1)));
				}
				Assert.True(File.Exists(Path.Combine(folder, "esmtp.dat")));
			}
			finally
			{
				Configuration.DefaultDatabasePath = originalDatabasePath;
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}
	}
}
