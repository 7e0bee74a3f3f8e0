using System;
using System.Security.Cryptography;
using System.Text;

namespace PellaLor.Enterprise.Tools.Security
{
	/// <summary>
	/// The cryptographic helpers of the older Enterprise line: the hash that the licence server's answers and the product
	/// keys are checked with, RSA encryption with a public key that another party hands over, and the symmetric encryption
	/// of the credentials handed to the out-of-process engine.
	/// </summary>
	public static class Cryptography
	{
		/// <summary>
		/// The secret part of the key of the symmetric encryption, mixed with a salt; not kept in a string field.
		/// </summary>
		private static readonly char[] SECRET_KEY = { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };

		/// <summary>
		/// The MD5 hash of the text's UTF-8 bytes, in Base64.
		/// </summary>
		public static string Hasish(string key)
		{
			using (MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider())
			{
				return Convert.ToBase64String(provider.ComputeHash(Encoding.UTF8.GetBytes(key)));
			}
		}

		/// <summary>
		/// An RSA provider that holds the public key given by its exponent and modulus.
		/// </summary>
		public static RSACryptoServiceProvider GetPublicKeyServiceProvider(byte[] exponent, byte[] modulus)
		{
			RSAParameters key = new RSAParameters();
			key.Exponent = exponent;
			key.Modulus = modulus;
			RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
			provider.ImportParameters(key);
			return provider;
		}

		/// <summary>
		/// Encrypts the text's UTF-8 bytes with the public key given by its modulus and exponent; Base64.
		/// </summary>
		public static string AsymmetricEncryptString(string data, byte[] modulus, byte[] exponent)
		{
			using (RSACryptoServiceProvider provider = GetPublicKeyServiceProvider(exponent, modulus))
			{
				return AsymmetricEncryptString(data, provider);
			}
		}

		/// <summary>
		/// Encrypts the text's UTF-8 bytes with the provider's key; Base64 (an empty text gives an empty text).
		/// </summary>
		public static string AsymmetricEncryptString(string data, RSACryptoServiceProvider provider)
		{
			if (String.IsNullOrEmpty(data))
			{
				return String.Empty;
			}
			return Convert.ToBase64String(provider.Encrypt(Encoding.UTF8.GetBytes(data), false));
		}

		/// <summary>
		/// Decrypts what AsymmetricEncryptString gave with the provider's private key.
		/// </summary>
		public static string AsymmetricDecryptString(string data, RSACryptoServiceProvider provider)
		{
			if (String.IsNullOrEmpty(data))
			{
				return String.Empty;
			}
			return Encoding.UTF8.GetString(provider.Decrypt(Convert.FromBase64String(data), false));
		}

		/// <summary>
		/// A salt of printable characters.
		/// </summary>
		public static string GenerateSalt(int size)
		{
			StringBuilder salt = new StringBuilder(size);
			byte[] random = new byte[size];
			using (RNGCryptoServiceProvider generator = new RNGCryptoServiceProvider())
			{
				generator.GetBytes(random);
			}
			for (int i = 0; i != size; i++)
			{
				salt.Append((char)(33 + random[i] % 89));
			}
			return salt.ToString();
		}

		/// <summary>
		/// The URL with its query encrypted, as the system diagnostics open the administration site with credentials:
		/// "enc=" the query encrypted with the product's key and a new salt, "&amp;s=" the salt in hex. A URL without a
		/// query stays as it is.
		/// </summary>
		public static string EncryptUrl(string url)
		{
			int pos = url.IndexOf('?');
			if (pos == -1 || pos == url.Length - 1)
			{
				return url;
			}
			string salt = Guid.NewGuid().ToString("N").Substring(0, 8);
			StringBuilder hexSalt = new StringBuilder();
			foreach (char c in salt)
			{
				hexSalt.Append(((int)c).ToString("x2"));
			}
			return url.Substring(0, pos + 1) + "enc=" + System.Uri.EscapeDataString(SymmetricEncryptStringSF(url.Substring(pos + 1), salt)) + "&s=" + hexSalt;
		}

		/// <summary>
		/// Encrypts the text with the product's secret key and the salt; Base64.
		/// </summary>
		public static string SymmetricEncryptStringSF(string data, string salt)
		{
			return SymmetricEncryptString(data, new string(SECRET_KEY) + salt, salt);
		}

		/// <summary>
		/// Decrypts what SymmetricEncryptStringSF gave.
		/// </summary>
		public static string SymmetricDecryptStringSF(string data, string salt)
		{
			return SymmetricDecryptString(data, new string(SECRET_KEY) + salt, salt);
		}

		/// <summary>
		/// AES (Rijndael) with a key and IV derived from the password and salt (PBKDF2, 1000 rounds); Base64.
		/// </summary>
		public static string SymmetricEncryptString(string data, string password, string salt)
		{
			if (String.IsNullOrEmpty(data))
			{
				return String.Empty;
			}
			using (ICryptoTransform transform = CreateAlgorithm(password, salt, true))
			{
				byte[] plain = Encoding.UTF8.GetBytes(data);
				return Convert.ToBase64String(transform.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		/// <summary>
		/// Decrypts what SymmetricEncryptString gave.
		/// </summary>
		public static string SymmetricDecryptString(string data, string password, string salt)
		{
			if (String.IsNullOrEmpty(data))
			{
				return String.Empty;
			}
			using (ICryptoTransform transform = CreateAlgorithm(password, salt, false))
			{
				byte[] cipher = Convert.FromBase64String(data);
				return Encoding.UTF8.GetString(transform.TransformFinalBlock(cipher, 0, cipher.Length));
			}
		}

		private static ICryptoTransform CreateAlgorithm(string password, string salt, bool encrypt)
		{
			using (Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt.PadRight(8, '\0')), 1000))
			using (RijndaelManaged algorithm = new RijndaelManaged())
			{
				byte[] key = deriveBytes.GetBytes(32);
				byte[] iv = deriveBytes.GetBytes(16);
				return encrypt ? algorithm.CreateEncryptor(key, iv) : algorithm.CreateDecryptor(key, iv);
			}
		}
	}
}
