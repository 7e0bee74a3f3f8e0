using System;
using System.Data;
using System.Security.Cryptography;
using PellaLor.Enterprise.Tools.Security;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// The engine's security manager (EngineBase.Security): the installation's RSA key pair, kept in the key container
	/// "PellaLor.Enterprise" so that what one process encrypted (the service account's credentials in the database) another
	/// decrypts, symmetric encryption with a password, and the service account's credentials as the data manager stores
	/// them (user name, password and domain, each encrypted with the public key).
	/// </summary>
	public class Security : MarshalByRefObject, ISecurity
	{
		private const string KEY_CONTAINER_NAME = "PellaLor.Enterprise";

		private readonly RSACryptoServiceProvider _provider;

		public Security()
		{
			CspParameters parameters = new CspParameters();
			parameters.KeyContainerName = KEY_CONTAINER_NAME;
			_provider = new RSACryptoServiceProvider(1024, parameters);
		}

		public RSAParameters PublicKey
		{
			get { return _provider.ExportParameters(false); }
		}

		public RSAParameters PrivateKey
		{
			get { return _provider.ExportParameters(true); }
		}

		public string AsymmetricEncryptString(string data)
		{
			return Cryptography.AsymmetricEncryptString(data, _provider);
		}

		public string AsymmetricDecryptString(string data)
		{
			return Cryptography.AsymmetricDecryptString(data, _provider);
		}

		public string SymmetricEncryptString(string data, string pwd)
		{
			return Cryptography.SymmetricEncryptString(data, pwd, pwd);
		}

		public string SymmetricDecryptString(string data, string pwd)
		{
			return Cryptography.SymmetricDecryptString(data, pwd, pwd);
		}

		/// <summary>
		/// The service account's credentials from the data manager (its first row: user name, password and domain); empty
		/// when none are stored.
		/// </summary>
		public void GetUserAccountCredentials(out string username, out string password, out string domain)
		{
			username = password = domain = String.Empty;
			DataSet credentials = IDataManager.Current == null ? null : IDataManager.Current.GetUserAccountCredentials();
			if (credentials != null && credentials.Tables.Count > 0 && credentials.Tables[0].Rows.Count > 0)
			{
				DataRow row = credentials.Tables[0].Rows[0];
				username = AsymmetricDecryptString(Convert.ToString(row[0]));
				password = AsymmetricDecryptString(Convert.ToString(row[1]));
				domain = AsymmetricDecryptString(Convert.ToString(row[2]));
			}
		}
	}
}
