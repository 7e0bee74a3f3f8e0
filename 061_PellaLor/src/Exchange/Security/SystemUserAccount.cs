/*
 * Loads a system account's domain, user name and password, plus three domain-name-type settings
 * and an authentication type, from a section of a configuration file. LoadFromStore reads a hex
 * string from that section, turns it into bytes and transforms them in place.
 * LoadFromStoreDecryptData then decrypts those bytes with a key carried in their first 64 bytes
 * and rebuilds the three strings from scattered bytes. On success the account is granted full
 * control of the work and log directories. The password is kept as a SecureString that Dispose and
 * each successful reload release.
 */
namespace PellaLor.Exchange.Security {
	#region Using Directives

	using System;
	using System.IO;
	using System.Security;
	using System.Security.AccessControl;
	using System.Security.Principal;
	using System.Text;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;

	using PellaLor.Common;
	using PellaLor.Common.Collections;
	using PellaLor.Common.Data;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Common.IO;
	using PellaLor.Common.IO.Serialization;
	using PellaLor.Common.Licensing;
	using PellaLor.Common.Messages;
	using PellaLor.Common.Security;

	using PellaLor.Exchange.Diagnostics;
	using PellaLor.Exchange.Messages;
	using PellaLor.Exchange.Rules;
	using PellaLor.Exchange.WindowsSecurity;

	using XPMessage = PellaLor.Exchange.Messages;

	#endregion

	[Serializable]
	[ComVisible (false)]
	public sealed class SystemUserAccount : FastSerializableObject, IDisposable {
		#region Private member variables

		private string _domain = null;
		private string _username = null;
		/// <summary>
		/// Owned by this instance: released by Dispose and replaced on each successful
		/// LoadFromStore.
		/// </summary>
		private SecureString _password = null;

		/// <summary>
		/// These three start at DnsDomainName and are passed as the fallback when their keys are
		/// read.
		/// </summary>
		private SystemUserAccountDomainNameTypeEnum _powerShellDomainNameType = SystemUserAccountDomainNameTypeEnum.DnsDomainName;
		private SystemUserAccountDomainNameTypeEnum _ewsDomainNameType = SystemUserAccountDomainNameTypeEnum.DnsDomainName;
		private SystemUserAccountDomainNameTypeEnum _smtpDomainNameType = SystemUserAccountDomainNameTypeEnum.DnsDomainName;

		/// <summary>
		/// Starts at Int32.MinValue and is passed as the fallback to GetInt32 when the section is
		/// read.
		/// </summary>
		private Int32 _powerShellAuthenticationType = Int32.MinValue;

		#endregion

		public SystemUserAccount() {
		}

		private SystemUserAccount(
			SerializationInfo info,
			StreamingContext context) : base(info, context) {
		}

		#region FastSerializableObject Members

		public override void SerializeObjectData(SerializationWriter writer) {
			throw new Exception ("The method or operation is not implemented.");
		}

		public override void DeserializeObjectData(
			SerializationReader reader) {
			throw new Exception ("The method or operation is not implemented.");
		}

		#endregion

		/// <summary>
		/// Gets the domain.
		/// </summary>
		/// <value>The domain.</value>
		public string Domain {
			get { return _domain; }
		}

		/// <summary>
		/// Gets the username.
		/// </summary>
		/// <value>The username.</value>
		public string Username {
			get { return _username; }
		}

		public SecureString Password {
			get { return _password; }
		}

		/// <summary>
		/// Loads data from the store.
		/// </summary>
		internal bool LoadFromStore(string configurationFilePath) {
			byte[] data = null;
			bool sectionFound = false;

			if (FileHelper.FileExists (configurationFilePath)) {
				using (ConfigurationFileManager configurationFile =
					new ConfigurationFileManager(configurationFilePath)) {
					// Section and key names are built one character at a time in one reused
					// builder; setting Length to 0 clears it between keys.
					StringBuilder name = new StringBuilder();

					// Try to read 'UserDirectory' section from the file.
					name.Append('U').Append('s').Append('e').Append('r').Append('D')
						.Append('i').Append('r').Append('e').Append('c').Append('t').
						Append('o').Append('r').Append('y');
					ConfigurationFileManager.ConfigurationFileSection section;

					if (configurationFile.TryGetFirstSection (name.ToString (),
						out section)) {
						// Get account data.
						name.Length = 0;
						name.Append('U').Append('S').Append('A').Append('D');
						string data2 = section.GetString (name.ToString (),
							string.Empty);

						if (!string.IsNullOrEmpty (data2)) {
							data = Conversion.ConvertHexToBytes (data2);
							Obfuscator.DeObfuscate (data, 0, data.Length);

							sectionFound = true;
						}

						name.Length = 0;
						name.Append('P').Append('D').Append('T');
						_powerShellDomainNameType = (SystemUserAccountDomainNameTypeEnum)
							section.GetInt32 (name.ToString (),
							(Int32)_powerShellDomainNameType);

						name.Length = 0;
						name.Append('E').Append('D').Append('T');
						_ewsDomainNameType = (SystemUserAccountDomainNameTypeEnum)
							section.GetInt32 (name.ToString (),
							(Int32)_ewsDomainNameType);

						name.Length = 0;
						name.Append('S').Append('D').Append('T');
						_smtpDomainNameType = (SystemUserAccountDomainNameTypeEnum)
							section.GetInt32 (name.ToString (),
							(Int32)_smtpDomainNameType);

						name.Length = 0;
						name.Append('P').Append('A').Append('T');
						_powerShellAuthenticationType = section.GetInt32 (name.ToString (),
							_powerShellAuthenticationType);
					}
				}
			}

			if (sectionFound) {
				// The previous SecureString is released before the out parameter overwrites the
				// field. If decryption then throws, the exception leaves this method with the
				// password already null.
				if(_password != null) {
					_password.Dispose ();
					_password = null;
				}

				LoadFromStoreDecryptData (data, out _username, out _password, out _domain);

				// Grant this user full control of the work directory
				try {
					var directoryInfo = new DirectoryInfo (Configuration.WorkPath);
					var directorySecurity = directoryInfo.GetAccessControl ();

					// The rule applies to the directory itself and is inherited by child
					// folders and files.
					directorySecurity.AddAccessRule (new FileSystemAccessRule (_domain + '\\' + _username,
						FileSystemRights.FullControl, InheritanceFlags.ContainerInherit |
						InheritanceFlags.ObjectInherit, PropagationFlags.None,
						AccessControlType.Allow));

					directoryInfo.SetAccessControl (directorySecurity);

					// Grant this user full control of the logs directory
					directoryInfo = new DirectoryInfo (Configuration.LogPath);
					directorySecurity = directoryInfo.GetAccessControl ();

					directorySecurity.AddAccessRule (new FileSystemAccessRule (_domain + '\\' + _username,
						FileSystemRights.FullControl, InheritanceFlags.ContainerInherit |
						InheritanceFlags.ObjectInherit, PropagationFlags.None,
						AccessControlType.Allow));

					directoryInfo.SetAccessControl (directorySecurity);
				}
				catch (Exception) {
				}
			}

			return sectionFound;
		}

		/// <summary>
		/// Expects a 64-byte key followed by ciphertext. The key bytes are read as UTF-8 text and
		/// passed, with the remaining bytes, to Cryptography.SymmetricDecryptDataSF. A buffer
		/// shorter than 64 bytes makes the first BlockCopy throw.
		/// </summary>
		private static void LoadFromStoreDecryptData(byte[] buffer, out string username, out SecureString password,
			out string domain) {
			// Get key (first 64 bytes).
			byte[] key = new byte[64];
			Buffer.BlockCopy(buffer, 0, key, 0, key.Length);

			// Skip key
			byte[] eBuffer = buffer;
			buffer = new byte[eBuffer.Length - 64];
			Buffer.BlockCopy(eBuffer, 64, buffer, 0, buffer.Length);

			buffer = Cryptography.SymmetricDecryptDataSF(buffer, Encoding.UTF8.GetString(key));

			int position = 0;

			// The plaintext begins with three Int32 values. Each value minus its own fixed
			// constant gives the byte length of the user name, password and domain respectively.
			byte[] username2 = new byte[BitConverter.ToInt32(buffer, position) -
				65279];
			position += 4;
			byte[] password2 = new byte[BitConverter.ToInt32(buffer, position) -
				720639];
			position += 4;
			byte[] domain2 = new byte[BitConverter.ToInt32(buffer, position) -
				130815];
			position += 4;

			// Skip the lengths position.
			int totalLength = username2.Length + password2.Length + domain2.Length;
			// Each stored index is added to offset = total + 4·total + 12. For example, lengths 5,
			// 8 and 6 give a total of 19 and an offset of 19 + 76 + 12 = 107, so a stored index of
			// 3 reads buffer[110].
			int offset = totalLength + (totalLength * 4) + 12;

			// Username.
			for (int cx = 0, cxLen = username2.Length; cx < cxLen; cx++) {
				int index2 = BitConverter.ToInt32(buffer, position) + offset;
				username2[cx] = buffer[index2];
				position += 4;
			}

			// Password.
			for(int cx = 0, cxLen = password2.Length; cx < cxLen; cx++) {
				int index2 = BitConverter.ToInt32(buffer, position) + offset;
				password2[cx] = buffer[index2];
				position += 4;
			}

			// Domain.
			for(int cx = 0, cxLen = domain2.Length; cx < cxLen; cx++) {
				int index2 = BitConverter.ToInt32(buffer, position) + offset;
				domain2[cx] = buffer[index2];
				position += 4;
			}

			username = Encoding.UTF8.GetString(username2);
			password = Conversion.ConvertToSecureString(Encoding.UTF8.GetString(password2));
			domain = Encoding.UTF8.GetString(domain2);
		}

		#region IDisposable Members

		/// <summary>
		/// A second call finds the password already null and only repeats SuppressFinalize.
		/// </summary>
		public void Dispose() {
			if (_password != null) {
				_password.Dispose ();
				_password = null;
			}
			GC.SuppressFinalize (this);
		}

		#endregion
	}
}
