/*
 * Holds a system account's domain, user name and password, loaded from a configuration file rather
 * than through the serialization overrides. LoadFromStore reads a hex value, three
 * domain-name-type settings and an authentication setting from one section, and hands the
 * converted bytes to LoadFromStoreDecryptData, which decrypts them and rebuilds the three strings
 * from an offset table. A successful load then grants the account full control over the work and
 * log directories. The password SecureString is owned here and disposed on reload and on Dispose.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.Sqlite;
using PellaLor.Common.Environment;
using PellaLor.Common.Environment.Logging;
using PellaLor.Common.Globalization;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Security;
using System.Security;
using System.IO;
using System.IO.IsolatedStorage;

namespace PellaLor.Exchange.Security
{
    [Serializable]
    [ComVisible(false)]
    public sealed class SystemUserAccount : FastSerializableObject, IDisposable
    {
        private string _domain = null;
        private string _username = null;
        private SecureString _password = null;

        /// <summary>
        /// The three domain-name-type fields default to DnsDomainName and keep that value when the
        /// section lacks the matching key.
        /// </summary>
        private SystemUserAccountDomainNameTypeEnum _powerShellDomainNameType =
            SystemUserAccountDomainNameTypeEnum.DnsDomainName;

        private SystemUserAccountDomainNameTypeEnum _ewsDomainNameType =
            SystemUserAccountDomainNameTypeEnum.DnsDomainName;

        private SystemUserAccountDomainNameTypeEnum _smtpDomainNameType =
            SystemUserAccountDomainNameTypeEnum.DnsDomainName;

        /// <summary>
        /// Int32.MinValue is the starting value and stays in place when the configuration has no
        /// matching key.
        /// </summary>
        private int _powerShellAuthenticationType = Int32.MinValue;

        #region Constructors and destructors

        public SystemUserAccount()
        {
        }

        private SystemUserAccount(
            global::System.Runtime.Serialization.SerializationInfo info,
            global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Overridden methods

        public override void SerializeObjectData(SerializationWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region Properties

        public string Domain
        {
            get { return _domain; }
        }

        public string Username
        {
            get { return _username; }
        }

        public SecureString Password
        {
            get { return _password; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when the file exists, the section is found and the credential value is
        /// non-empty; otherwise the credential fields are left as they were and false is returned.
        /// </summary>
        internal bool LoadFromStore(string configurationFilePath)
        {
            byte[] buffer = null;
            bool isLoaded = false;
            if (FileHelper.FileExists(configurationFilePath))
            {
                using (
                    ConfigurationFileManager configurationFile =
                        new ConfigurationFileManager(configurationFilePath))
                {
                    // One StringBuilder is reused for the section name and each key, cleared with
                    // Length = 0 before each new name is built.
                    StringBuilder sb = new StringBuilder();
                    sb.Append('U').Append('s').Append('e').Append('r').Append('D').Append('i').Append('r').Append('e').
                        Append('c').Append('t').Append('o').Append('r').Append('y');
                    ConfigurationFileManager.ConfigurationFileSection configurationFileSection;
                    if (configurationFile.TryGetFirstSection(sb.ToString(), out configurationFileSection))
                    {
                        sb.Length = 0;
                        sb.Append('U').Append('S').Append('A').Append('D');
                        // The empty default makes a missing key behave like an empty value,
                        // leaving isLoaded false.
                        string value = configurationFileSection.GetString(sb.ToString(), String.Empty);
                        if (!String.IsNullOrEmpty(value))
                        {
                            // The hex text becomes raw bytes, which the helper then transforms in
                            // place across the whole buffer before decryption.
                            buffer = Conversion.ConvertHexToBytes(value);
                            Obfuscator.DeObfuscate(buffer, 0, buffer.Length);
                            isLoaded = true;
                        }

                        // The settings below are read whenever the section exists, even when the
                        // credential value was empty, each falling back to the field's current
                        // value.
                        sb.Length = 0;
                        sb.Append('P').Append('D').Append('T');
                        _powerShellDomainNameType =
                            (SystemUserAccountDomainNameTypeEnum)
                            configurationFileSection.GetInt32(sb.ToString(), (int) _powerShellDomainNameType);

                        sb.Length = 0;
                        sb.Append('E').Append('D').Append('T');
                        _ewsDomainNameType =
                            (SystemUserAccountDomainNameTypeEnum)
                            configurationFileSection.GetInt32(sb.ToString(), (int) _ewsDomainNameType);

                        sb.Length = 0;
                        sb.Append('S').Append('D').Append('T');
                        _smtpDomainNameType =
                            (SystemUserAccountDomainNameTypeEnum)
                            configurationFileSection.GetInt32(sb.ToString(), (int) _smtpDomainNameType);

                        sb.Length = 0;
                        sb.Append('P').Append('A').Append('T');
                        _powerShellAuthenticationType = configurationFileSection.GetInt32(sb.ToString(), _powerShellAuthenticationType);
                    }
                }
            }

            if (isLoaded)
            {
                // The old password is disposed before the out parameter replaces it, so a reload
                // does not leave the previous SecureString undisposed.
                if (_password != null)
                {
                    _password.Dispose();
                    _password = null;
                }

                LoadFromStoreDecryptData(buffer, out _username, out _password, out _domain);

                // Any failure while reading or writing either directory's access rules is ignored,
                // so the method still returns true once credentials are loaded; a failure on the
                // work directory also skips the log directory.
                try
                {
                    DirectoryInfo workspacePath = new DirectoryInfo(PellaLor.Common.Configuration.WorkPath);
                    System.Security.AccessControl.DirectorySecurity workspaceSecurity = workspacePath.GetAccessControl();
                    // The rule applies to the folder itself and is inherited by its child folders
                    // and files.
                    workspaceSecurity.AddAccessRule(
                        new System.Security.AccessControl.FileSystemAccessRule(
                            String.Concat(_domain, '\\', _username),
                            System.Security.AccessControl.FileSystemRights.FullControl,
                            System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                            System.Security.AccessControl.PropagationFlags.None,
                            System.Security.AccessControl.AccessControlType.Allow));
                    workspacePath.SetAccessControl(workspaceSecurity);

                    workspacePath = new DirectoryInfo(PellaLor.Common.Configuration.LogPath);
                    workspaceSecurity = workspacePath.GetAccessControl();
                    workspaceSecurity.AddAccessRule(
                          new System.Security.AccessControl.FileSystemAccessRule(
                              String.Concat(_domain, '\\', _username),
                              System.Security.AccessControl.FileSystemRights.FullControl,
                              System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                              System.Security.AccessControl.PropagationFlags.None,
                              System.Security.AccessControl.AccessControlType.Allow));
                    workspacePath.SetAccessControl(workspaceSecurity);
                }
                catch (Exception)
                {
                    // bypass
                }
            }
            return isLoaded;
        }

        /// <summary>
        /// Expects at least 64 bytes: the first 64 are decoded as UTF-8 text and used as the
        /// decryption password, and the rest is the ciphertext; a shorter buffer makes the first
        /// BlockCopy throw.
        /// </summary>
        private static void LoadFromStoreDecryptData(
            byte[] buffer,
            out string username,
            out SecureString password,
            out string domain)
        {
            byte[] tempBytes = new byte[64];
            Buffer.BlockCopy(buffer, 0, tempBytes, 0, tempBytes.Length);
            byte[] decryptData = buffer;
            // The parameter is reassigned to hold just the ciphertext, while decryptData keeps the
            // full input.
            buffer = new byte[decryptData.Length - 64];
            Buffer.BlockCopy(decryptData, 64, buffer, 0, buffer.Length);
            buffer = Cryptography.SymmetricDecryptDataSF(buffer, Encoding.UTF8.GetString(tempBytes));
            // The decrypted layout is three 4-byte lengths, then one 4-byte offset per character
            // of all three fields in order, then the data those offsets point into.
            int bufferIndex = 0;
            // Each stored length has its own constant subtracted to give the array size; a result
            // below zero makes the allocation throw.
            byte[] encryptionString = new byte[BitConverter.ToInt32(buffer, bufferIndex) - 65279];
            bufferIndex += 4;
            byte[] encryptionPassword = new byte[BitConverter.ToInt32(buffer, bufferIndex) - 720639];
            bufferIndex += 4;
            byte[] encryptionDomain = new byte[BitConverter.ToInt32(buffer, bufferIndex) - 130815];
            bufferIndex += 4;
            int length = (encryptionString.Length + encryptionPassword.Length +
                          encryptionDomain.Length);
            // Offsets are relative to the total length times five plus the 12 header bytes; for
            // lengths 3, 2 and 1 the total is 6, the offset table spans bytes 12 to 35, and the
            // base is 6 + 24 + 12 = 42.
            int offsetDataIndex = length + length * 4 + 12;
            int sizeDataIndex = encryptionString.Length;
            // bufferIndex runs on through the offset table without resetting, so the user name,
            // password and domain loops must run in this order.
            for (int i = 0, l = sizeDataIndex; i != l; ++i)
            {
                // Each character is one byte fetched at its stored offset plus the base, so the
                // data bytes need not sit in order.
                int offsetData = BitConverter.ToInt32(buffer, bufferIndex) + offsetDataIndex;
                encryptionString[i] =
                    buffer[offsetData];
                bufferIndex += 4;
            }

            sizeDataIndex = encryptionPassword.Length;
            for (int i = 0, l = sizeDataIndex; i != l; ++i)
            {
                int offsetData = BitConverter.ToInt32(buffer, bufferIndex) + offsetDataIndex;
                encryptionPassword[i] =
                    buffer[offsetData];
                bufferIndex += 4;
            }

            sizeDataIndex = encryptionDomain.Length;
            for (int i = 0, l = sizeDataIndex; i != l; ++i)
            {
                int offsetData = BitConverter.ToInt32(buffer, bufferIndex) + offsetDataIndex;
                encryptionDomain[i] =
                    buffer[offsetData];
                bufferIndex += 4;
            }

            // All three byte arrays are decoded as UTF-8; the password is decoded to a string
            // first and then converted to a SecureString.
            username = Encoding.UTF8.GetString(encryptionString);
            password = Conversion.ConvertToSecureString(Encoding.UTF8.GetString(encryptionPassword));
            domain = Encoding.UTF8.GetString(encryptionDomain);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes and clears the password; a second call finds the field null and skips it.
        /// </summary>
        public void Dispose()
        {
            if (_password != null)
            {
                _password.Dispose();
                _password = null;
            }

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
