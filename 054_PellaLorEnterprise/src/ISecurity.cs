using System.Security.Cryptography;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Security manager interface
	/// </summary>
	public interface ISecurity
	{
		RSAParameters PublicKey
		{
			get;
		}


		RSAParameters PrivateKey
		{
			get;
		}


		/// <summary>
		/// Method for asymmetric encrypting string with pubilc key. Returns string on BASE64.
		/// </summary>
		string AsymmetricEncryptString(string data);


		/// <summary>
		/// Method for asymmetric decrypting of string with private key. Returns string on BASE64.
		/// </summary>
		string AsymmetricDecryptString(string data);


		/// <summary>
		/// Method for symmetric encrypting of string with password. Returns string on BASE64.
		/// </summary>
		string SymmetricEncryptString(string data, string pwd);


		/// <summary>
		/// Method for symmetric decrypting of string with password.
		/// </summary>
		string SymmetricDecryptString(string data, string pwd);


		/// <summary>
		/// All three values are out parameters, so each one is assigned whenever the call returns
		/// normally, even if it comes back empty.
		/// </summary>
		void GetUserAccountCredentials(out string username, out string password, out string domain);
	}
}
