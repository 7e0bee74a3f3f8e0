// Stands in for the obfuscator's runtime helper that 032's anti-tamper checks call (EmbeddedAssemblyResolver,
// DataBlocks, ObfuscationSettingsAttribute): the protector put it into the shipped assembly, and it is in no file.
// It hashes for real (no answer is built in), so the checks stay in force: an assembly that has not the original
// strong-name key never matches, and a static constructor that runs such a check never returns.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace eViSJiNx9KChZRRPBD
{
	/// <summary>
	/// The two members the checks call.
	/// </summary>
	public static class eqXmHMg8VVPy3nYeAo
	{
		/// <summary>
		/// A keyed hash of the token: base64 of HMAC-SHA-256 over the token, keyed with the salt (32 bytes, as the
		/// values the checks compare with).
		/// </summary>
		public static string eHiMp4DL8(string token, string salt)
		{
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(salt)))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(token)));
			}
		}

		/// <summary>
		/// One turn of the endless loop that a failed check runs: it waits.
		/// </summary>
		public static void ce4DmfsmSrOT856tDgfrkMb()
		{
			Thread.Sleep(1000);
		}
	}
}
