using PellaLor.Common.Datatypes;
using Xunit;

namespace PellaLor.Tests.UserDirectory
{
	public class WildcardListTests
	{
		[Fact]
		public void TopDomainsMatchByWildcardButAnExactLookupFindsOnlyTheNameItself()
		{
			WildcardList topDomains = new WildcardList { "*.example.com", "Example.org" };

			Assert.True(topDomains.Contains("mail.EXAMPLE.com"));
			Assert.True(topDomains.Contains("example.ORG", false));
			Assert.False(topDomains.Contains("mail.example.com", false));
			Assert.False(topDomains.Contains("example.net"));
		}
	}
}
