using System;
using System.IO;
using System.Text;
using PellaLor.Common;
using LanguageCore = PellaLor.Common.Core.LanguageCore;
using PellaLor.Common.Core.Antivirus;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using Xunit;

namespace PellaLor.Tests.Core
{
	/// <summary>
	/// The scanning cores of 039 over the native engines (stubs/AVEngine, stubs/sfsg), called as the
	/// antivirus and language filters call them.
	/// </summary>
	[Collection("Process state")]
	public class CoreTests : IDisposable
	{
		private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

		private readonly string _definitions = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
		private readonly string _previousDefinitions = Configuration.AntivirusDefinitionPath;

		public CoreTests()
		{
			Directory.CreateDirectory(_definitions);
			Configuration.AntivirusDefinitionPath = _definitions;
		}

		public void Dispose()
		{
			Configuration.AntivirusDefinitionPath = _previousDefinitions;
			Directory.Delete(_definitions, true);
		}

		/// <summary>A mail with a text body, read by the instantiator the engine uses for the filters.</summary>
		private static CoreMail CreateMail(string body, string attachmentName = null, byte[] attachment = null)
		{
			string eml = "From: anna@example.org\r\nTo: bob@example.org\r\nSubject: Test\r\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@example.org>\r\nMIME-Version: 1.0\r\n";
			if (attachment == null)
			{
				eml += "Content-Type: text/plain; charset=us-ascii\r\n\r\n" + body + "\r\n";
			}
			else
			{
				eml += "Content-Type: multipart/mixed; boundary=\"part\"\r\n\r\n--part\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\n" + body + "\r\n"
					+ "--part\r\nContent-Type: application/octet-stream; name=\"" + attachmentName + "\"\r\nContent-Transfer-Encoding: base64\r\n"
					+ "Content-Disposition: attachment; filename=\"" + attachmentName + "\"\r\n\r\n"
					+ Convert.ToBase64String(attachment, Base64FormattingOptions.InsertLineBreaks) + "\r\n--part--\r\n";
			}
			return new CoreMailInstantiator().Create(Encoding.ASCII.GetBytes(eml));
		}

		/// <summary>Scans the mail's .eml as the antivirus filter does and returns the infection found, or null.</summary>
		private static string Scan(IAntivirus antivirus, CoreMail mail)
		{
			IntPtr scannerHandle;
			Assert.True(antivirus.GetScanHandle(false, true, AntivirusCore.AVE_Scan_type_t.AVE_Scan_type_normal, AntivirusCore.AVE_Heu_level_t.AVE_Heu_normal, out scannerHandle));
			try
			{
				IASCIIStringBuffer buffer = mail.Eml;
				string virusName;
				Assert.True(antivirus.Scan(buffer.InternalBuffer, (uint)buffer.Length, scannerHandle, out virusName));
				return virusName;
			}
			finally
			{
				Assert.True(antivirus.ReleaseHandle(scannerHandle));
			}
		}

		[Fact]
		public void TheAntivirusCoreFindsTheEicarTestFileInAnAttachmentAndNothingInACleanOne()
		{
			using (IAntivirus antivirus = AntivirusCore.Current)
			using (CoreMail infected = CreateMail("See the attached file.", "eicar.com", Encoding.ASCII.GetBytes(Eicar)))
			using (CoreMail clean = CreateMail("See the attached file.", "notes.txt", Encoding.ASCII.GetBytes("Not a virus, only a part of one: " + Eicar.Substring(0, 40))))
			{
				Assert.NotNull(antivirus);
				Assert.Equal(1, infected.AttachmentCount);
				Assert.DoesNotContain(Eicar, infected.Eml.ToString());
				Assert.Equal("EICAR-Test-File", Scan(antivirus, infected));
				Assert.Null(Scan(antivirus, clean));
			}
		}

		[Fact]
		public void WithoutItsDefinitionsTheAntivirusEngineIsReportedUnavailable()
		{
			Configuration.AntivirusDefinitionPath = Path.Combine(_definitions, "missing");

			using (IAntivirus antivirus = AntivirusCore.Current)
			{
				Assert.Null(antivirus);
			}

			string engineVersion, definitionVersion;
			DateTime definitionDate;
			AntivirusCore.GlobalGetAntivirusEngineInformation(out engineVersion, out definitionVersion, out definitionDate);
			Assert.Equal(String.Empty, engineVersion);
			Assert.Equal(DateTime.MinValue, definitionDate);
		}

		/// <summary>The language with the highest relevance, walked as the language filter walks the records.</summary>
		private static uint DetectLanguage(LanguageCore languageCore, CoreMail mail)
		{
			Assert.True(mail.ScanningEngineHandleValid);
			uint detected = 0, maxRelevance = 0, lcid, relevance;
			for (uint record = 0; languageCore.GetLanguageRelevance(mail.ScanningEngineHandle, mail.MessageID, record, out lcid, out relevance) && lcid != 0; record++)
			{
				if (relevance > maxRelevance)
				{
					maxRelevance = relevance;
					detected = lcid;
				}
			}
			return detected;
		}

		[Fact]
		public void TheLanguageCoreNamesTheLanguageOfAGermanAndOfAnEnglishMail()
		{
			using (LanguageCore languageCore = LanguageCore.Current)
			using (CoreMail german = CreateMail("Sehr geehrte Damen und Herren, ich habe die Rechnung nicht erhalten. Ist das ein Fehler von Ihnen oder von der Bank? Wir warten auf eine Antwort."))
			using (CoreMail english = CreateMail("Dear Sir, I have not received the invoice. Is this a mistake of yours or of the bank? We are waiting for an answer from you."))
			using (CoreMail numbers = CreateMail("4711 0815 42"))
			{
				Assert.NotNull(languageCore);
				Assert.Equal(1031u, DetectLanguage(languageCore, german));
				Assert.Equal(1033u, DetectLanguage(languageCore, english));
				Assert.Equal(0u, DetectLanguage(languageCore, numbers));

				// The supported languages end with a record of LCID 0 (the engine's end of the list).
				uint supported, count = 0;
				while (languageCore.GetSupportedLanguages(count, out supported) && supported != 0)
				{
					count++;
				}
				Assert.Equal(0u, supported);
				Assert.True(count >= 2);
			}
		}
	}
}
