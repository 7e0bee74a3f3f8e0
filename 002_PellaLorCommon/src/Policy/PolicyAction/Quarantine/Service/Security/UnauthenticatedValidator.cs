/*
 * Issues and checks tokens by hashing the given data together with a secret made once per type
 * initialization from eight random 32-bit values in hex. A token is valid only while the same
 * secret is in memory, so tokens cannot be checked after the process restarts.
 */
using System;
using System.Text;

using PellaLor.Common.Security;



namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Security
{
	internal static class UnauthenticatedValidator
	{
		private static readonly String _secureString;

		static UnauthenticatedValidator()
		{
			SecureRandomNumber random = new SecureRandomNumber();

			StringBuilder builder = new StringBuilder(128);

			for (Int32 loop = 0; loop != 32 / 4; loop++) // 32 byte, 4 bytes per UInt32
			{
				builder.Append(Conversion.ConvertToHexString(random.NextUInt32()));
			}

			_secureString = builder.ToString();
		}



		internal static String CreateToken(String tokenData)
		{
			return Hashing.SHA256Hash(tokenData + _secureString);
		}

		internal static Boolean ValidateToken(String str, String tokenData)
		{
			// Recomputes the hash and compares it to the given string ignoring case.
			return Functions.StringCompareIgnoreCase(str, CreateToken(tokenData));
		}
	}
}
