using System;
using System.Security.Cryptography;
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
	}
}
