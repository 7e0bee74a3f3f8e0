/*
 * Declares public and private key access, asymmetric and password-based string encryption, and
 * reading of stored account credentials, whose three out values are assigned on each normal
 * return.
 */
using System.Security.Cryptography;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Summary for ISecurity.
	/// </summary>
	public interface ISecurity
	{
		RSAParameters PublicKey{get;}
		RSAParameters PrivateKey{get;}
		string AsymmetricEncryptString(string data);
		string AsymmetricDecryptString(string data);
		string SymmetricEncryptString(string data, string pwd);
		string SymmetricDecryptString(string data, string pwd);
		void GetUserAccountCredentials(out string username, out string password, out string domain);
	}
}
