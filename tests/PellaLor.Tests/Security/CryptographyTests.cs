using System;
using System.Security.Cryptography;
using System.Web;
using PellaLor.Common.Security;
using Xunit;

namespace PellaLor.Tests.Security
{
	[Collection("Process state")]
	public class CryptographyTests
	{
		[Fact]
		public void TextEncryptedWithThePublicKeyIsDecryptedWithTheMachineKey()
		{
			RSAParameters publicKey = Cryptography.PublicKey;
			string encrypted = Cryptography.AsymmetricEncryptString("password: s3cret", publicKey.Exponent, publicKey.Modulus);

			Assert.NotEqual("password: s3cret", encrypted);
			Assert.Equal("password: s3cret", Cryptography.PublicKeyDecryptString(encrypted));
			Assert.Equal("other", Cryptography.PublicKeyDecryptString(Cryptography.PublicKeyEncryptString("other")));
		}

		[Fact]
		public void TextEncryptedWithAPasswordAndSaltIsDecryptedOnlyWithTheSame()
		{
			string encrypted = Cryptography.SymmetricEncryptString("user@example.com", "password", "saltsalt");

			Assert.Matches("^[0-9A-Fa-f]+$", encrypted);
			Assert.Equal("user@example.com", Cryptography.SymmetricDecryptString(encrypted, "password", "saltsalt"));
			Assert.NotEqual(encrypted, Cryptography.SymmetricEncryptString("user@example.com", "password", "peppered"));
			Assert.ThrowsAny<CryptographicException>(() => Cryptography.SymmetricDecryptString(encrypted, "other password", "saltsalt"));
		}

		[Fact]
		public void AnEncryptedAddressIsReadBackEqual()
		{
			string encrypted = Cryptography.EncryptUrl("/Mailboxes.aspx?user=a%40b.example&id=7");

			Assert.StartsWith("/Mailboxes.aspx?enc=", encrypted);
			Assert.DoesNotContain("user=", encrypted);
			DecryptedNameValueCollection query = Cryptography.DecryptUrl(HttpUtility.ParseQueryString(encrypted.Substring(encrypted.IndexOf('?') + 1)));
			Assert.True(query.IsDecrypted);
			Assert.Equal("a@b.example", query["user"]);
			Assert.Equal("7", query["id"]);
			Assert.Equal("/Mailboxes.aspx", Cryptography.EncryptUrl("/Mailboxes.aspx"));
		}
	}
}
