using System.Collections.Specialized;
using System.Net;
using PellaLor.Common;
using PellaLor.Common.Algorithms.SenderPolicyFramework;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Filter;
using Xunit;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The sender policy rules, evaluated against the records of a DNS server on 127.0.0.1.
	/// </summary>
	[Collection("Process state")]
	public class SenderPolicyFrameworkTests
	{
		private static SenderPolicyFrameworkRecordParser.QualifierResultEnum Check(TestDnsServer dns, string domain, string ip)
		{
			Configuration.AppSettings = new NameValueCollection { { "DnsServers", dns.Address } };
			try
			{
				SenderPolicyFrameworkRecordParser parser = new SenderPolicyFrameworkRecordParser();
				string record;
				Assert.Equal(TriState.True, parser.RetrieveDomainRecord(domain, out record));
				return parser.ParseSpfRecord(domain, record, new MailFilterSenderData(IPAddress.Parse(ip), "mail." + domain, "anna@" + domain));
			}
			finally
			{
				Configuration.AppSettings = null;
			}
		}

		[Fact]
		public void MechanismsThatNameOtherHostsAreLookedUpInDns()
		{
			using (TestDnsServer dns = new TestDnsServer())
			{
				dns.AddTxt("example.org", "v=spf1 a mx include:_spf.example.net redirect=example.com");
				dns.AddA("example.org", "192.0.2.1");
				dns.AddMx("example.org", 10, "mx.example.org");
				dns.AddA("mx.example.org", "192.0.2.2");
				dns.AddTxt("_spf.example.net", "v=spf1 ip4:203.0.113.0/24 -all");
				dns.AddTxt("example.com", "v=spf1 exists:%{ir}.allowed.example.com -all");
				dns.AddA("9.100.51.198.allowed.example.com", "127.0.0.2");

				Assert.Equal(SenderPolicyFrameworkRecordParser.QualifierResultEnum.Pass, Check(dns, "example.org", "192.0.2.1"));
				Assert.Equal(SenderPolicyFrameworkRecordParser.QualifierResultEnum.Pass, Check(dns, "example.org", "192.0.2.2"));
				Assert.Equal(SenderPolicyFrameworkRecordParser.QualifierResultEnum.Pass, Check(dns, "example.org", "203.0.113.5"));
				// No mechanism of example.org matches: the redirect hands on to example.com, whose
				// exists term asks for the reversed address.
				Assert.Equal(SenderPolicyFrameworkRecordParser.QualifierResultEnum.Pass, Check(dns, "example.org", "198.51.100.9"));
				Assert.Equal(SenderPolicyFrameworkRecordParser.QualifierResultEnum.Fail, Check(dns, "example.org", "198.51.100.10"));
			}
		}

		[Fact]
		public void ADomainWithoutPolicyAndAnUnreachableServerAreToldApart()
		{
			SenderPolicyFrameworkRecordParser parser = new SenderPolicyFrameworkRecordParser();
			string record;
			using (TestDnsServer dns = new TestDnsServer())
			{
				dns.AddTxt("example.org", "v=spf10 not a policy");
				Configuration.AppSettings = new NameValueCollection { { "DnsServers", dns.Address } };
				try
				{
					Assert.Equal(TriState.False, parser.RetrieveDomainRecord("example.org", out record));
					Assert.Equal(TriState.False, parser.RetrieveDomainRecord("unknown.example.org", out record));
				}
				finally
				{
					Configuration.AppSettings = null;
				}
			}

			// No DNS server answers on a port that nothing listens on any more.
			TestDnsServer closed = new TestDnsServer();
			string address = closed.Address;
			closed.Dispose();
			Configuration.AppSettings = new NameValueCollection { { "DnsServers", address } };
			try
			{
				Assert.Equal(TriState.NA, parser.RetrieveDomainRecord("example.org", out record));
			}
			finally
			{
				Configuration.AppSettings = null;
			}
		}
	}
}
