using System;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Fenvonix;
using PellaLor.Common.Policy.Filter.Fenvonix.Antivirus;
using PellaLor.Common.Policy.Filter.Language;
using PellaLor.Tests.Engine;
using Xunit;

using AntivirusFilter = PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Inbound.AntivirusFilter;
using LanguageFilter = PellaLor.Common.Policy.Filter.Language.Inbound.LanguageFilter;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The filters over the native engines of 039 (their stand-ins in stubs/): the antivirus filter
	/// and the language filter, on mails the tests write, through the engine's processing of a mail (<see cref="FilterEngine"/>).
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

		[Fact]
		public void AMailCarryingTheEicarTestFileIsCaughtByTheAntivirusFilter()
		{
			// a mail with a virus is deleted: the engine ends the processing at a virus verdict
			AntivirusFilterSettings settings = new AntivirusFilterSettings();
			settings.CleanTypeInbound = FenvonixFilterSettings.CleanTypeEnum.DeleteEmail;
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.ESKD))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(AntivirusFilter.MODULE_GUID, settings));

				EngineHarness.Result infected = engine.Process(FilterEngine.MailWithAttachment("eicar.com", "application/octet-stream", Encoding.ASCII.GetBytes(Eicar)));
				Assert.Equal(MailFilterResponseEnum.IsVirus, infected.Response);
				Assert.False(infected.Forward);

				EngineHarness.Result clean = engine.Process(FilterEngine.MailWithAttachment("notes.txt", "application/octet-stream", Encoding.ASCII.GetBytes("Meeting notes, nothing else.")));
				Assert.Equal(MailFilterResponseEnum.IsFalsePositive, clean.Response);
				Assert.True(clean.Forward);
			}
		}

		[Fact]
		public void AnInfectedMailToBeCleanedCarriesTheAntivirusResultToTheCleaning()
		{
			// the inbound default: the mail's content is replaced (a result that does not decide,
			// whose cleaning the engine applies after the filters)
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.ESKD))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(AntivirusFilter.MODULE_GUID, new AntivirusFilterSettings()));

				EngineHarness.Result infected = engine.Process(FilterEngine.MailWithAttachment("eicar.com", "application/octet-stream", Encoding.ASCII.GetBytes(Eicar)));
				Assert.Equal("Mail infected with malware (EICAR-Test-File)", infected.Reason);
			}
		}

		[Fact]
		public void AMailInABlockedLanguageIsCaughtByTheLanguageFilter()
		{
			LanguageFilterSettings settings = new LanguageFilterSettings();
			settings.FilterState = 1; // don't receive mails in the listed languages
			settings.LanguageIDs = new uint[] { 1031 };
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.ESKD))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(LanguageFilter.MODULE_GUID, settings));

				EngineHarness.Result german = engine.Process(FilterEngine.TextMail("Rechnung", "Sehr geehrte Damen und Herren, ich habe die Rechnung nicht erhalten. Ist das ein Fehler von Ihnen oder von der Bank? Wir warten auf eine Antwort."));
				Assert.Equal(MailFilterResponseEnum.CriticalBlock, german.Response);
				Assert.Equal(LanguageFilter.MODULE_GUID, german.ReasonFilterGuid);
				Assert.Equal("Language Not Accepted (1031): GlobalConfiguration", german.Reason);

				EngineHarness.Result english = engine.Process(FilterEngine.TextMail("Invoice", "Dear Sir, I have not received the invoice. Is this a mistake of yours or of the bank? We are waiting for an answer from you."));
				Assert.Equal(MailFilterResponseEnum.Allow, english.Response);
				Assert.True(english.Forward);
			}
		}
	}
}
