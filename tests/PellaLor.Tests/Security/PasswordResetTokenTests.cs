using System;
using PellaLor.Common;
using PellaLor.Common.Security;
using PellaLor.MailGateway.Security;
using Xunit;

namespace PellaLor.Tests.Security
{
	[Collection("Process state")]
	public class PasswordResetTokenTests
	{
		[Fact]
		public void AResetLinkTokenGivesBackTheUserAndTheChecksumOfNameAndPassword()
		{
			// the token as GetResetPasswordUrl builds it: version, language, encrypted user ID and checksum, salt
			Guid userID = Guid.NewGuid();
			string salt = Cryptography.GenerateSalt(8);
			string checksum = Checksum.GenerateChecksum("alice" + Password.HashPassword("s3cret"));
			string token = String.Format("{0:X2}{1:X4}{2}", 1, 1031, Cryptography.SymmetricEncryptStringSF(Conversion.ConvertToHexString(userID.ToByteArray()) + checksum, salt) + Conversion.ConvertStringToHexString(salt));

			int languageID;
			Guid readUserID;
			string readChecksum;
			Assert.True(MailGatewayResetPasswordAssistant.SplitCheckString(token, out languageID, out readUserID, out readChecksum));
			Assert.Equal(1031, languageID);
			Assert.Equal(userID, readUserID);
			Assert.Equal(checksum, readChecksum);
			Assert.NotEqual(Checksum.GenerateChecksum("alice" + Password.HashPassword("other")), readChecksum);

			Assert.False(MailGatewayResetPasswordAssistant.SplitCheckString(token.Substring(0, 100), out languageID, out readUserID, out readChecksum));
		}
	}
}
