/*
 * Provides one shared RSA key pair for a web application: it hands out the public half and
 * encrypts and decrypts UTF-8 strings as hex text. Most operations go through GetRSAParameters.
 * When the cache entry is missing, that method opens or creates the key in a named machine-level
 * key container. It then stores every private key part in the ASP.NET cache as tilde-joined hex.
 * While the entry exists, the provider kept in the singleton's field is reused, or rebuilt from
 * the cached hex if the field is empty.
 */
#region

using System;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using PellaLor.Common.Resources;

#endregion

namespace PellaLor.Common.Web.WebMethods.Security
{
	public sealed class EncryptionProvider
	{
		// ReSharper disable InconsistentNaming
		private const string CACHEKEY_ENCRYPTION_RSAPARAMETERS = "ENCRYPTION_RSAPARAMETERS";
		// ReSharper restore InconsistentNaming

		private RSACryptoServiceProvider _rsa;
		/// <summary>
		/// This is the only instance, built by the static constructor and reached through Current,
		/// since the constructor is private.
		/// </summary>
		private static readonly EncryptionProvider _instance;

		static EncryptionProvider()
		{
			_instance = new EncryptionProvider();
		}

		/// <summary>
		/// Gets the instance via a singleton factory.
		/// </summary>
		/// <value>The encryption provider instance.</value>
		public static EncryptionProvider Current
		{
			get { return (_instance); }
		}

		private EncryptionProvider()
		{
		}

		public RSACryptoServiceProvider GetRSAParameters()
		{
			RSAParameters rsaPars = new RSAParameters();
			// A missing or empty cache value means the key must be loaded from the key container
			// again.
			string machineKeyStoreExists = HttpContext.Current.Cache.Get(CACHEKEY_ENCRYPTION_RSAPARAMETERS) as string;

			if(string.IsNullOrEmpty(machineKeyStoreExists))
			{
				RSACryptoServiceProvider.UseMachineKeyStore = true;

				CspParameters csp = new CspParameters {KeyContainerName = WhitelabelConfiguration.Administration_Cryptography_KeyContainerName};

				_rsa = new RSACryptoServiceProvider(2048, csp) {PersistKeyInCsp = true};

				// Passing true includes the private parts, so a later call can rebuild the full
				// key from the cache alone.
				rsaPars = _rsa.ExportParameters(true);

				// The parts are joined in the fixed order D, DP, DQ, Exponent, InverseQ, Modulus,
				// P, Q, and the else branch reads them back by these positions 0 to 7.
				var cacheValue = new StringBuilder(2048);
				cacheValue.Append(Conversion.ConvertToHexString(rsaPars.D));
				cacheValue.Append('~');
				cacheValue.Append(Conversion.ConvertToHexString(rsaPars.DP));
				cacheValue.Append('~');
				cacheValue.Append(Conversion.ConvertToHexString(rsaPars.DQ));
				cacheValue.Append('~');
				cacheValue.Append(Conversion.ConvertToHexString(rsaPars.Exponent));
				cacheValue.Append('~');
				cacheValue.Append(Conversion.ConvertToHexString(rsaPars.InverseQ));
				cacheValue.Append('~');
				cacheValue.Append(Conversion.ConvertToHexString(rsaPars.Modulus));
				cacheValue.Append('~');
				cacheValue.Append(Conversion.ConvertToHexString(rsaPars.P));
				cacheValue.Append('~');
				cacheValue.Append(Conversion.ConvertToHexString(rsaPars.Q));

				HttpRuntime.Cache.Remove(CACHEKEY_ENCRYPTION_RSAPARAMETERS);
				// The one-day sliding expiration restarts with each access, so the container is
				// reopened only after a day without reads.
				HttpRuntime.Cache.Add(CACHEKEY_ENCRYPTION_RSAPARAMETERS, cacheValue.ToString(),
					null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0),
					System.Web.Caching.CacheItemPriority.Normal, null);
			}
			else if(_rsa == null)
			{
				// The key generated here is replaced by ImportParameters below.
				_rsa = new RSACryptoServiceProvider(1024);

				string[] values = machineKeyStoreExists.Split('~');
				rsaPars.D = Conversion.ConvertHexToBytes(values[0]);
				rsaPars.DP = Conversion.ConvertHexToBytes(values[1]);
				rsaPars.DQ = Conversion.ConvertHexToBytes(values[2]);
				rsaPars.Exponent = Conversion.ConvertHexToBytes(values[3]);
				rsaPars.InverseQ = Conversion.ConvertHexToBytes(values[4]);
				rsaPars.Modulus = Conversion.ConvertHexToBytes(values[5]);
				rsaPars.P = Conversion.ConvertHexToBytes(values[6]);
				rsaPars.Q = Conversion.ConvertHexToBytes(values[7]);

				_rsa.ImportParameters(rsaPars);
			}

			return(_rsa);
		}

		public string[] GetPublicKey()
		{
			// Passing false exports only the public exponent and modulus, which are returned as
			// hex in that order.
			RSAParameters rsaPars = GetRSAParameters().ExportParameters(false);

			return(new string[] {
				Conversion.ConvertToHexString(rsaPars.Exponent),
				Conversion.ConvertToHexString(rsaPars.Modulus),
			});
		}

		public byte[][] GetPublicKeyRaw()
		{
			// These are the same two public parts as raw bytes, exponent first.
			RSAParameters rsaPars = GetRSAParameters().ExportParameters(false);

			return(new byte[][] {
				rsaPars.Exponent,
				rsaPars.Modulus,
			});
		}

		public string AsymmetricEncryptString(string data, RSACryptoServiceProvider rsa)
		{
			// Empty input returns an empty string without calling RSA. Passing false selects
			// PKCS#1 v1.5 padding rather than OAEP.
			if(data.Length == 0)
				return(string.Empty);

			return(Conversion.ConvertToHexString(rsa.Encrypt(Encoding.UTF8.GetBytes(data), false)));
		}

		public string AsymmetricEncryptString(string data)
		{
			return (AsymmetricEncryptString(data, GetRSAParameters()));
		}

		public string AsymmetricEncryptString(string data, byte[] exponent, byte[] modulus)
		{
			string retVal = string.Empty;

			// If either part is null, nothing is encrypted and an empty string is returned.
			if((exponent != null) && (modulus != null))
			{
				RSACryptoServiceProvider.UseMachineKeyStore = true;
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
				RSAParameters rsaPars = new RSAParameters
				{
					Exponent = exponent,
					Modulus = modulus,
				};

				rsa.ImportParameters(rsaPars);

				retVal = AsymmetricEncryptString(data, rsa);
			}

			return(retVal);
		}

		public string AsymmetricDecryptString(string data)
		{
			if(data.Length == 0)
				return(string.Empty);

			// This reverses the encrypt path: hex to bytes, private-key decryption with PKCS#1
			// v1.5 padding, then UTF-8 decoding.
			return(Encoding.UTF8.GetString(GetRSAParameters().Decrypt(Conversion.ConvertHexToBytes(data), false)));
		}
	}
}
