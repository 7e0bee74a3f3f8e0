/*
 * Holds a username and usergroup ID in a client cookie under a key and persistence chosen by the
 * subclass. Each write makes a new 16-character salt, encrypts both values with it, and stores the
 * length-prefixed salt and ciphertexts, Base64-encoded. Reads undo this in the same order.
 */
using System;
using System.IO;
using System.Text;
using PellaLor.Common.IO;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Controls.ClientCookieData;

namespace PellaLor.Enterprise.Administration.Controls
{
	public abstract class EnterpriseLoginAssistantDataBase : IClientCookieSerializableData
	{
		private readonly string _storageKey;
		private readonly bool _isPersistent;

		private string _username;
		private Guid _usergroupID;

		protected EnterpriseLoginAssistantDataBase(string storageKey, bool isPersistent)
		{
			_storageKey = storageKey;
			_isPersistent = isPersistent;
		}

		protected EnterpriseLoginAssistantDataBase(string username, Guid usergroupID, string storageKey, bool isPersistent) : this(storageKey, isPersistent)
		{
			_username = username;
			_usergroupID = usergroupID;
		}

		public string Username
		{
			get
			{ return _username; }
		}

		public Guid UsergroupID
		{
			get
			{ return _usergroupID; }
		}

		public void Remove(ClientCookieDataManager dataManager)
		{ dataManager.RemoveValue(_storageKey); }

		public bool TryDeserialize(ClientCookieDataManager dataManager)
		{
			string data;
			if (dataManager.TryGetString(_storageKey, out data))
			{
				// Decryption errors such as bad Base64 or truncated data are thrown, not caught;
				// false is returned only when the key is absent.
				DecryptLoginAssistantData(data, out _username, out _usergroupID);
				return true;
			}
			return false;
		}

		public void Serialize(ClientCookieDataManager dataManager)
		{ dataManager.WriteString(_storageKey, EncryptLoginAssistantData(_username, _usergroupID), _isPersistent); }

		public static void DecryptLoginAssistantData(string data, out string username, out Guid usergroupID)
		{
			using (MemoryStream s = new MemoryStream(Convert.FromBase64String(data)))
			{
				int count = StreamHelper.ReadInt32(s);
				// This count is the length prefix that the Write call with true places before the
				// salt during encryption.
				string iv = StreamHelper.ReadString(s, count, Encoding.UTF8);

				count = StreamHelper.ReadInt32(s);
				username = Encoding.UTF8.GetString(Cryptography.SymmetricDecryptDataSF(StreamHelper.ReadBytes(s, count), iv));

				count = StreamHelper.ReadInt32(s);
				// The Guid constructor needs exactly 16 decrypted bytes, matching ToByteArray at
				// encryption.
				usergroupID = new Guid(Cryptography.SymmetricDecryptDataSF(StreamHelper.ReadBytes(s, count), iv));
			}
		}

		public static string EncryptLoginAssistantData(string username, Guid usergroupID)
		{
			using (MemoryStream s = new MemoryStream())
			{
				// A fresh salt each call means the same username and usergroup produce different
				// cookie text.
				string iv = Cryptography.GenerateSalt(16);
				byte[] usernameBytes = Cryptography.SymmetricEncryptDataSF(Encoding.UTF8.GetBytes(username), iv);
				byte[] usergroupBytes = Cryptography.SymmetricEncryptDataSF(usergroupID.ToByteArray(), iv);

				StreamHelper.Write(s, iv, Encoding.UTF8, true);
				StreamHelper.Write(s, usernameBytes.Length);
				StreamHelper.Write(s, usernameBytes);
				StreamHelper.Write(s, usergroupBytes.Length);
				StreamHelper.Write(s, usergroupBytes);

				s.Position = 0;

				return Convert.ToBase64String(s.ToArray());
			}
		}
	}
}
