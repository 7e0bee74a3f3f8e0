using PellaLor.Common;
using Xunit;

namespace PellaLor.Tests.License
{
	[Collection("Process state")]
	public class SourceCodeLicenseIndexTests
	{
		[Fact]
		public void TheLicenceTextsOfOutsideCodeAreCollectedFromTheProgramFolder()
		{
			// EventPoolExternalLicense in PellaLor.Common.dll, found by the AssemblyInspector in its own AppDomain
			Assert.Contains(SourceCodeLicenseIndex.LicenseText, text => text.Contains("EventPool"));
		}
	}
}
