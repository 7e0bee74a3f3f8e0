using System;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Fenvonix.Antivirus;
using PellaLor.Common.Policy.Filter.Language;
using Xunit;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The filters over the native engines of 039 (their stand-ins in stubs/): the antivirus filter
	/// and the language filter, on mails the tests write, as the engine calls them.
	/// </summary>
	[Collection("Process state")]
	public class AntivirusAndLanguageFilterTests : IDisposable
	{
		private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

		private readonly string _definitions = Path.Combine(Path.GetTempPath(), "antivirus-" + Guid.NewGuid().ToString("N"));
		private readonly string _previousDefinitions = Configuration.AntivirusDefinitionPath;

		public AntivirusAndLanguageFilterTests()
		{
			Directory.CreateDirectory(_definitions);
			Configuration.AntivirusDefinitionPath = _definitions;
		}

		public void Dispose()
		{
			Configuration.AntivirusDefinitionPath = _previousDefinitions;
			Directory.Delete(_definitions, true);
		}

		private static FilterTransaction MailWithAttachment(string name, byte[] content)
		{
			return new FilterTransaction(
				"From: <anna@example.org>\r\nTo: <bob@example.net>\r\nSubject: Files\r\nMIME-Version: 1.0\r\n"
				+ "Content-Type: multipart/mixed; boundary=\"part\"\r\n\r\n--part\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nSee the attached file.\r\n"
				+ "--part\r\nContent-Type: application/octet-stream; name=\"" + name + "\"\r\nContent-Transfer-Encoding: base64\r\n"
				+ "Content-Disposition: attachment; filename=\"" + name + "\"\r\n\r\n"
				+ Convert.ToBase64String(content, Base64FormattingOptions.InsertLineBreaks) + "\r\n--part--\r\n",
				"192.0.2.10", "anna@example.org", 0);
		}

		[Fact]
		public void AMailCarryingTheEicarTestFileIsCaughtByTheAntivirusFilter()
		{
			using (MailFilter filter = new PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Inbound.AntivirusFilter())
			{
				Assert.True(filter.PluginAllowed);
				filter.SetSettings(new AntivirusFilterSettings());
				filter.InitializeMailFilter(Guid.NewGuid());

				using (FilterTransaction infected = MailWithAttachment("eicar.com", Encoding.ASCII.GetBytes(Eicar)))
				{
					filter.FilterMessage(infected);
					Assert.Equal(MailFilterResponseEnum.EmailManipulated, infected.FilterResult.Result);
					Assert.Equal("Mail infected with malware (EICAR-Test-File)", infected.FilterResult.Reason);
					Assert.NotNull(infected.FilterResult.EmailManipulationHandler);
				}
				using (FilterTransaction clean = MailWithAttachment("notes.txt", Encoding.ASCII.GetBytes("Meeting notes, nothing else.")))
				{
					filter.FilterMessage(clean);
					Assert.Equal(MailFilterResponseEnum.DeliverEmail, clean.FilterResult.Result);
				}
			}
		}

		[Fact]
		public void AMailInABlockedLanguageIsCaughtByTheLanguageFilter()
		{
			LanguageFilterSettings settings = new LanguageFilterSettings();
			settings.FilterState = 1; // don't receive mails in the listed languages
			settings.LanguageIDs = new uint[] { 1031 };

			using (MailFilter filter = new PellaLor.Common.Policy.Filter.Language.Inbound.LanguageFilter())
			{
				filter.SetSettings(settings);
				filter.InitializeMailFilter(Guid.NewGuid());

				using (FilterTransaction german = new FilterTransaction("Rechnung", "Sehr geehrte Damen und Herren, ich habe die Rechnung nicht erhalten. Ist das ein Fehler von Ihnen oder von der Bank? Wir warten auf eine Antwort."))
				{
					filter.FilterMessage(german);
					Assert.Equal(MailFilterResponseEnum.CriticalBlock, german.FilterResult.Result);
					Assert.Equal("Language Not Accepted (1031): GlobalConfiguration", german.FilterResult.Reason);
				}
				using (FilterTransaction english = new FilterTransaction("Invoice", "Dear Sir, I have not received the invoice. Is this a mistake of yours or of the bank? We are waiting for an answer from you."))
				{
					filter.FilterMessage(english);
					Assert.Equal(MailFilterResponseEnum.Allow, english.FilterResult.Result);
				}
			}
		}
	}
}
