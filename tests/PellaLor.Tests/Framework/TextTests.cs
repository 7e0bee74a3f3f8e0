using PellaLor.Common.Resources.Text;
using Xunit;

namespace PellaLor.Tests.Framework
{
	public class TextTests
	{
		static TextTests()
		{
			// TextResource is global: the languages are set before the first lookup, as a program's bootstrapper does.
			TextResource.Initialize(TestEnvironment.BinPath, new[] { 2057, 1031, 1036, 1033 }, null)
				.AddResourcePath("App\\Resources\\Common\\Text", TextResource.TextResourceItem.TextResourceTypeEnum.Base);
		}

		[Fact]
		public void APhraseIsReadFromTheFileOfItsLanguageWithTheCodesFallback()
		{
			Assert.Equal("Abbrechen", CommonPhrases.GetText(1031, CommonPhrases.Cancel));
			// not in the German file, no French file, and the default language reads no file: the code's own text
			Assert.Equal("Running", CommonPhrases.GetText(1031, 18));
			Assert.Equal("Cancel", CommonPhrases.GetText(1036, CommonPhrases.Cancel));
			Assert.Equal("Cancel", CommonPhrases.GetText(2057, CommonPhrases.Cancel));
		}

		[Fact]
		public void PhrasesOfAFileArePreparedAndSplit()
		{
			Assert.Equal("{0} of {1}", CommonPhrases.GetText(1033, CommonPhrases.PAGE));
			Assert.Equal(new[] { "Inbound", "Outbound", "Internal" }, CommonPhrases.GetMultipleEntryText(1031, CommonPhrases.MAILDIRECTIONENUM_MULTIPLE));
		}
	}
}
