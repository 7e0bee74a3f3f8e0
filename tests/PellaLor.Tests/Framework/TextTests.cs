using System;
using PellaLor.Common.Resources.Text;
using Xunit;

namespace PellaLor.Tests.Framework
{
	public class TextTests
	{
		/// <summary>
		/// TextResource is global to its application domain, and the engine's and the web server's tests of this process set
		/// it up with their own installations and languages: the phrases are looked up in a domain of their own, whose
		/// languages are set before its first lookup, as a program's bootstrapper does.
		/// </summary>
		public sealed class Phrases : MarshalByRefObject
		{
			public Phrases()
			{
				TextResource.Initialize(TestEnvironment.BinPath, new[] { 2057, 1031, 1036, 1033 }, null)
					.AddResourcePath("App\\Resources\\Common\\Text", TextResource.TextResourceItem.TextResourceTypeEnum.Base);
			}

			public string GetText(int languageID, int textID)
			{
				return CommonPhrases.GetText(languageID, textID);
			}

			public string[] GetMultipleEntryText(int languageID, int textID)
			{
				return CommonPhrases.GetMultipleEntryText(languageID, textID);
			}

			public override object InitializeLifetimeService()
			{
				return null;
			}
		}

		private static readonly Phrases _phrases = (Phrases)AppDomain.CreateDomain("TextTests", null, AppDomain.CurrentDomain.SetupInformation)
			.CreateInstanceAndUnwrap(typeof(Phrases).Assembly.FullName, typeof(Phrases).FullName);

		[Fact]
		public void APhraseIsReadFromTheFileOfItsLanguageWithTheCodesFallback()
		{
			Assert.Equal("Abbrechen", _phrases.GetText(1031, CommonPhrases.Cancel));
			// not in the German file, no French file, and the default language reads no file: the code's own text
			Assert.Equal("Running", _phrases.GetText(1031, 18));
			Assert.Equal("Cancel", _phrases.GetText(1036, CommonPhrases.Cancel));
			Assert.Equal("Cancel", _phrases.GetText(2057, CommonPhrases.Cancel));
		}

		[Fact]
		public void PhrasesOfAFileArePreparedAndSplit()
		{
			Assert.Equal("{0} of {1}", _phrases.GetText(1033, CommonPhrases.PAGE));
			Assert.Equal(new[] { "Inbound", "Outbound", "Internal" }, _phrases.GetMultipleEntryText(1031, CommonPhrases.MAILDIRECTIONENUM_MULTIPLE));
		}
	}
}
