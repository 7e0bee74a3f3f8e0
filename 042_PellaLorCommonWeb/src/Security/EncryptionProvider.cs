using System;
using System.Text;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.Configuration;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using X509 = System.Security.Cryptography.X509Certificates;

namespace PellaLor.Common.Web.Security
{
	/// <summary>
	/// Provides RSA encryption and decryption based on a machine key container.
	/// </summary>
	public class EncryptionProvider
	{
        private const string CACHEKEY_ENCRYPTION_RSAPARAMETERS = "ENCRYPTION_RSAPARAMETERS";

		private RSACryptoServiceProvider _rsa;

        private static readonly EncryptionProvider _instance;

        //*********************************************************************
        //
        // Note that the code creates the Singleton when the 
        // type is loaded for the first time. 
        //
        //*********************************************************************
        static EncryptionProvider() {
            _instance = new EncryptionProvider();
        }

        //*********************************************************************
        //
        // This property provides the ability to access the Singleton.
        //
        //*********************************************************************

        /// <summary>
        /// Represents the current instance of PellaLor.Common.Web.Security.EncryptionProvider.
        /// </summary>
        /// <value>The current instance of PellaLor.Common.Web.Security.EncryptionProvider.</value>
        public static EncryptionProvider Current {
            get {
                return _instance;
            }
        }

		//*********************************************************************
		//
		// This private constructor assures that only one instance of EncryptionProvider can be created.
		//
		//*********************************************************************
		private EncryptionProvider()
		{
		}
		
		/// <summary>
		/// Describes _rsa and ensures its correct initialization.
		/// </summary>
		/// <returns></returns>
		public RSACryptoServiceProvider GetRSAParameters()
		{
			RSAParameters parameters = new RSAParameters();

			string value = (System.Web.HttpContext.Current.Cache.Get(CACHEKEY_ENCRYPTION_RSAPARAMETERS)) as string;
			if (String.IsNullOrEmpty(value))
            {
				RSACryptoServiceProvider.UseMachineKeyStore = true;

				CspParameters cspParameters = new CspParameters();
				cspParameters.KeyContainerName = WhitelabelConfiguration.Administration_Cryptography_KeyContainerName;
				_rsa = new RSACryptoServiceProvider(2048, cspParameters);
				_rsa.PersistKeyInCsp = true;
				parameters = _rsa.ExportParameters(true);

				StringBuilder buffer = new StringBuilder(2048);
				buffer.Append(Conversion.ConvertToHexString(parameters.D));
				buffer.Append('~');
				buffer.Append(Conversion.ConvertToHexString(parameters.DP));
				buffer.Append('~');
				buffer.Append(Conversion.ConvertToHexString(parameters.DQ));
				buffer.Append('~');
				buffer.Append(Conversion.ConvertToHexString(parameters.Exponent));
				buffer.Append('~');
				buffer.Append(Conversion.ConvertToHexString(parameters.InverseQ));
				buffer.Append('~');
				buffer.Append(Conversion.ConvertToHexString(parameters.Modulus));
				buffer.Append('~');
				buffer.Append(Conversion.ConvertToHexString(parameters.P));
				buffer.Append('~');
				buffer.Append(Conversion.ConvertToHexString(parameters.Q));

				System.Web.HttpContext.Current.Cache.Remove(CACHEKEY_ENCRYPTION_RSAPARAMETERS);
                System.Web.HttpContext.Current.Cache.Add(CACHEKEY_ENCRYPTION_RSAPARAMETERS, buffer.ToString(), null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0, 0), System.Web.Caching.CacheItemPriority.Normal, null);
			}
			else
            {
				if (_rsa == null) {
					_rsa = new RSACryptoServiceProvider(1024);

					string[] str = value.Split('~');
					
					parameters.D = Conversion.ConvertHexToBytes(str[0]);
					parameters.DP = Conversion.ConvertHexToBytes(str[1]);
					parameters.DQ = Conversion.ConvertHexToBytes(str[2]);
					parameters.Exponent = Conversion.ConvertHexToBytes(str[3]);
					parameters.InverseQ = Conversion.ConvertHexToBytes(str[4]);
					parameters.Modulus = Conversion.ConvertHexToBytes(str[5]);
					parameters.P = Conversion.ConvertHexToBytes(str[6]);
					parameters.Q = Conversion.ConvertHexToBytes(str[7]);
					_rsa.ImportParameters(parameters);
				}
			}

			return _rsa;
		}
		
		/// <summary>
		/// Returns the public key for the machine in the form of Exponent, Modules.
		/// </summary>
		/// <returns></returns>
		public string[] GetPublicKey()
		{
			RSAParameters parameters = GetRSAParameters().ExportParameters(false);
			
			return new string[] {Conversion.ConvertToHexString(parameters.Exponent), Conversion.ConvertToHexString(parameters.Modulus)};
		}

		/// <summary>
		/// RSAEncrypt
		/// Asymmetric encryption method.
		/// </summary>
		/// <param name="data">Data to be encrrypted as a string.</param>
		public string AsymmetricEncryptString(string data, RSACryptoServiceProvider rsa)
		{
			if (data.Length > 0)
			{
				return Conversion.ConvertToHexString(rsa.Encrypt(Encoding.UTF8.GetBytes(data), false));
			}

			return "";
		}

		/// <summary>
		/// RSAEncrypt
		/// Asymmetric encryption method.
		/// </summary>
		/// <param name="data">Data to be encrrypted as a string.</param>
		public string AsymmetricEncryptString(string data)
		{
			return AsymmetricEncryptString(data, GetRSAParameters());
		}

		/// <summary>
		/// RSAEncrypt
		/// Asymmetric encryption method.
		/// </summary>
		/// <param name="data">Data to be encrrypted as a string.</param>
		public string AsymmetricEncryptString(string data, byte[] exponent, byte[] modulus)
		{
			if (exponent != null && modulus != null) {
				RSACryptoServiceProvider.UseMachineKeyStore = true;
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
				RSAParameters p;
				p.D = null;
				p.DP = null;
				p.DQ = null;
				p.Exponent = exponent;
				p.InverseQ = null;
				p.Modulus = modulus;
				p.P = null;
				p.Q = null;
				rsa.ImportParameters(p);

				return AsymmetricEncryptString(data, rsa);
			}
			
			return string.Empty;
		}

        /// <summary>
        /// RSADecrypt
        /// Asymmetric decryption method.
        /// </summary>
        /// <param name="data">Data to be decrrypted as a string.</param>
        public string AsymmetricDecryptString(string data)
        {
            if (data.Length > 0)
            {
                return Encoding.UTF8.GetString(GetRSAParameters().Decrypt(Conversion.ConvertHexToBytes(data), false));
            }

            return string.Empty;
        }
	}
}
