using PellaLor.MailGateway.Security;
using Xunit;

namespace PellaLor.Tests.Security
{
	public class CertificateSigningRequestTests
	{
		[Fact]
		public void ARequestCreatedForAConnectorReadsBackItsSubjectFromThePem()
		{
			CertificateSigningRequestInfo info = new CertificateSigningRequestInfo("DE", "Berlin", "Berlin", "Example Ltd", "Mail", "mail.example.com", "postmaster@example.com");
			info.KeyLength = 1024;

			CertificateKeyInfo keyInfo;
			Assert.True(SslCertificateManager.CreateCertificateSigningRequest(info, out keyInfo));

			Assert.StartsWith("-----BEGIN CERTIFICATE REQUEST-----", keyInfo.CertificateSigningRequest.TrimStart());
			CertificateSigningRequestInfo read = keyInfo.CertificateSigningRequestInfo;
			Assert.Equal("mail.example.com", read.CommonName);
			Assert.Equal("DE", read.Country);
			Assert.Equal(new[] { "Example Ltd" }, read.OrganizationalName);
		}

		[Fact]
		public void AnOrganisationNameWithACommaIsKeptWholeInTheRequest()
		{
			CertificateSigningRequestInfo info = new CertificateSigningRequestInfo("DE", "Berlin", "Berlin", "Example, Ltd", "Mail", "mail.example.com", "postmaster@example.com");
			info.KeyLength = 1024;

			CertificateKeyInfo keyInfo;
			Assert.True(SslCertificateManager.CreateCertificateSigningRequest(info, out keyInfo));

			CertificateSigningRequestInfo read = keyInfo.CertificateSigningRequestInfo;
			Assert.Equal(new[] { "Example, Ltd" }, read.OrganizationalName);
			Assert.Equal("mail.example.com", read.CommonName);
		}
	}
}
