/*
 * Provides two encryption schemes behind static helpers: RSA through one lazily built provider
 * whose key pair lives in a named machine key container, and password-based Rijndael where
 * Rfc2898DeriveBytes turns a password and salt into a key and IV. String overloads turn text into
 * UTF-8 bytes and return ciphertext as a hex string via Conversion, so each string decrypt
 * hex-decodes before decrypting. The "SF" methods and the URL helpers build their password from
 * SECRET_KEY followed by the salt. The RSA key can be written to or read from the "PK" section of
 * the configuration file, driven by one-shot flags in Configuration that are only checked when the
 * provider is first built. EncryptUrl replaces a query string with "enc" and "s" parameters, and
 * DecryptUrl turns them back into a DecryptedNameValueCollection whose IsDecrypted flag tells
 * callers which path was taken.
 */
using System;
using System.Collections.Specialized;
using System.Security;
using System.Security.Cryptography;
using System.Text;

using PellaLor.Common.IO;

namespace PellaLor.Common.Security
{
    /// <summary>
    /// Class wrapper for various cryptographic functions
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// This secret key used with RijndaelManaged encryption
        /// </summary>
        private static readonly SecureString SECRET_KEY = InitializeSecretKey();

        /// <summary>
        /// Cached RSA provider shared by PublicKey and the PublicKey* methods; it stays null until
        /// CryptoProvider is first read and is then reused for the life of the process.
        /// </summary>
        private static RSACryptoServiceProvider _rsa = null;

        /// <summary>
        /// Initialize SECRET_KEY
        /// </summary>
        /// <returns></returns>
        private static SecureString InitializeSecretKey()
        {
            // The key is built one character at a time into a SecureString; every SF and URL
            // method turns it back into an ordinary string with Conversion.ConvertToUnsecureString
            // on each call.
            SecureString key = new SecureString();
            key.AppendChar('K');
            key.AppendChar('E');
            key.AppendChar('Y');
            key.AppendChar('_');
            key.AppendChar('H');
            key.AppendChar('E');
            key.AppendChar('R');
            key.AppendChar('E');
            // Making the shared static key read-only means any later AppendChar or Clear on it
            // throws InvalidOperationException instead of silently changing the key for every
            // caller.
            key.MakeReadOnly();
            return key;
        }

        /// <summary>
        /// Cryptographic RSA Provider
        /// </summary>
        private static RSACryptoServiceProvider CryptoProvider
        {
            get
            {
                // Everything inside this block, including the import and export flags, runs only
                // on the first read; later reads return the same instance, so flags set afterwards
                // have no effect in this process.
                if (_rsa == null)
                {
                    // Use Machine Key Store.
                    RSACryptoServiceProvider.UseMachineKeyStore = true;

                    // Create a new CSP with explicit parameters.
                    CspParameters defaultParameters = new CspParameters();
                    // With a named container, RSACryptoServiceProvider loads the key pair already
                    // stored under that name and only generates a new 1024-bit pair when the
                    // container is empty, so the same name on the same machine gives the same keys
                    // across restarts.
                    defaultParameters.KeyContainerName = WhitelabelConfiguration.Cryptography_KeyContainerName;

                    // Create a new RSA signing key and save it in the container. 
                    _rsa = new RSACryptoServiceProvider(
                            1024,
                            defaultParameters
                        );
                    // Keeps the key pair stored in the container after the provider is disposed,
                    // which is what lets the next process start with the same keys.
                    _rsa.PersistKeyInCsp = true;

                    // Export runs before import; if both flags are set, the current key pair is
                    // written to the "PK" section and then read straight back by the import step,
                    // which also deletes the private values from the file.
                    if (Configuration.ExportRSAParams)
                    {
                        // Export and save public/private keypair to configuration file
                        SavePrivateKeyToConfig(_rsa.ExportParameters(true));
                        // The flag is cleared after the export so code that reads Configuration
                        // later sees that it has been done.
                        Configuration.ExportRSAParams = false;
                    }

                    if (Configuration.ImportRSAParams)
                    {
                        // Load private key from configuration file, if posible.
                        RSAParameters rsaParams;
                        // The imported pair replaces the container's key only when all eight
                        // values were found; otherwise the key loaded or generated above stays in
                        // use.
                        if (LoadPrivateKeyFromConfig(out rsaParams))
                        {
                            _rsa.ImportParameters(rsaParams);
                        }
                        // Cleared even when loading failed, so a missing or incomplete section is
                        // not retried.
                        Configuration.ImportRSAParams = false;
                    }
                }
                return _rsa;
            }
        }

        /// <summary>
        /// Saves the RSA key pair to the "PK" section of the configuration file.
        /// </summary>
        /// <param name="rsaParams"></param>
        private static void SavePrivateKeyToConfig(RSAParameters rsaParams)
        {
            // The file path is the "ConfigurationFile" app setting combined with
            // Configuration.ConfigurationPath; LoadPrivateKeyFromConfig builds it the same way.
            string configFile = System.IO.Path.Combine(
                Configuration.ConfigurationPath,
                Configuration.AppSettings["ConfigurationFile"]
            );
            // When the file does not exist nothing is written and no error is raised.
            if (FileHelper.FileExists(configFile))
            {
                using (Data.ConfigurationFileManager configFileManager = new Data.ConfigurationFileManager(configFile))
                {
                    // Writes into the first section named "PK"; the values go in under the same
                    // short names that LoadPrivateKeyFromConfig reads, so renaming one side means
                    // renaming the other.
                    Data.ConfigurationFileManager.ConfigurationFileSection rsaParamsSectionOne = configFileManager.GetSection("PK")[0];
                    // Each RSAParameters byte array is stored as a hex string; InverseQ is stored
                    // under "IQ".
                    rsaParamsSectionOne.SetValue("E", Conversion.ConvertToHexString(rsaParams.Exponent));
                    rsaParamsSectionOne.SetValue("M", Conversion.ConvertToHexString(rsaParams.Modulus));
                    rsaParamsSectionOne.SetValue("D", Conversion.ConvertToHexString(rsaParams.D));
                    rsaParamsSectionOne.SetValue("DP", Conversion.ConvertToHexString(rsaParams.DP));
                    rsaParamsSectionOne.SetValue("DQ", Conversion.ConvertToHexString(rsaParams.DQ));
                    rsaParamsSectionOne.SetValue("IQ", Conversion.ConvertToHexString(rsaParams.InverseQ));
                    rsaParamsSectionOne.SetValue("P", Conversion.ConvertToHexString(rsaParams.P));
                    rsaParamsSectionOne.SetValue("Q", Conversion.ConvertToHexString(rsaParams.Q));
                }
            }
        }

        /// <summary>
        /// Loads PrivateKey from configuration file.
        /// </summary>
        /// <param name="rsaParams"></param>
        /// <returns></returns>
        private static bool LoadPrivateKeyFromConfig(out RSAParameters rsaParams)
        {
            // Assigned first so the out parameter holds an all-null struct on every path that
            // returns false.
            rsaParams = new RSAParameters();

            string configFile = System.IO.Path.Combine(
                Configuration.ConfigurationPath,
                Configuration.AppSettings["ConfigurationFile"]
            );

            if (FileHelper.FileExists(configFile))
            {
                using (Data.ConfigurationFileManager configFileManager = new Data.ConfigurationFileManager(configFile))
                {
                    if (configFileManager.SectionExist("PK"))
                    {
                        Data.ConfigurationFileManager.ConfigurationFileSection rsaParamsSectionOne = configFileManager.GetSection("PK")[0];

                        // Each field is null when its name is missing or empty in the section.
                        rsaParams.Exponent = ReadRSAParamFromConfig(rsaParamsSectionOne, "E");
                        rsaParams.Modulus = ReadRSAParamFromConfig(rsaParamsSectionOne, "M");
                        rsaParams.D = ReadRSAParamFromConfig(rsaParamsSectionOne, "D");
                        rsaParams.DP = ReadRSAParamFromConfig(rsaParamsSectionOne, "DP");
                        rsaParams.DQ = ReadRSAParamFromConfig(rsaParamsSectionOne, "DQ");
                        rsaParams.InverseQ = ReadRSAParamFromConfig(rsaParamsSectionOne, "IQ");
                        rsaParams.P = ReadRSAParamFromConfig(rsaParamsSectionOne, "P");
                        rsaParams.Q = ReadRSAParamFromConfig(rsaParamsSectionOne, "Q");

                        // Remove the private key from the configuration file, it no longer needed at this time. (Because,
                        // the private is exported to and stored via CSP => CryptoProvider)
                        rsaParamsSectionOne.DeleteValue("D");
                        // Only the private parts are removed, leaving "E" and "M"; the removal
                        // happens before the completeness check, so it also happens when some
                        // value was missing and the method returns false.
                        rsaParamsSectionOne.DeleteValue("DP");
                        rsaParamsSectionOne.DeleteValue("DQ");
                        rsaParamsSectionOne.DeleteValue("IQ");
                        rsaParamsSectionOne.DeleteValue("P");
                        rsaParamsSectionOne.DeleteValue("Q");

                        // True only when all eight values were present; a section left with just
                        // "E" and "M" by an earlier load returns false, so the container key is
                        // kept.
                        return (
                            rsaParams.Exponent != null &&
                            rsaParams.Modulus != null &&
                            rsaParams.D != null &&
                            rsaParams.DP != null &&
                            rsaParams.DQ != null &&
                            rsaParams.InverseQ != null &&
                            rsaParams.P != null &&
                            rsaParams.Q != null
                        );
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Converts one named hex value from the section into bytes, or null when the value is
        /// absent.
        /// </summary>
        private static byte[] ReadRSAParamFromConfig(
            Data.ConfigurationFileManager.ConfigurationFileSection section,
            string name
            )
        {
            // Passing String.Empty as the default makes a missing name and an empty value both
            // return null.
            string val = section.GetString(name, String.Empty);
            if (!String.IsNullOrEmpty(val))
            {
                return Conversion.ConvertHexToBytes(val);
            }
            return null;
        }

        /// <summary>
        /// Returns the public key used to encrypt/decrypt text
        /// </summary>
        public static RSAParameters PublicKey
        {
            // ExportParameters(false) returns only the exponent and modulus, and reading this
            // property builds the provider if it does not exist yet.
            get { return Cryptography.CryptoProvider.ExportParameters(false); }
        }

        /// <summary>
        /// Public method for Asymmetric Encryption of data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] PublicKeyEncryptData(
            byte[] data
            )
        {
            // Encrypts with the container key pair, so the result can be decrypted by
            // PublicKeyDecryptData in any process using the same container.
            return AsymmetricEncryptData(data, CryptoProvider);
        }

        /// <summary>
        /// Public method for Asymmetric Encryption of text
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string PublicKeyEncryptString(
            string data
            )
        {
            return AsymmetricEncryptString(data, CryptoProvider);
        }

        /// <summary>
        /// Public method for Asymmetric Decryption of data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] PublicKeyDecryptData(
            byte[] data
            )
        {
            // Decryption needs the private half of the key, which the container-backed provider
            // holds.
            return AsymmetricDecryptData(data, CryptoProvider);
        }

        /// <summary>
        /// Public method for Asymmetric Decryption of text
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string PublicKeyDecryptString(
            string data
            )
        {
            return AsymmetricDecryptString(data, CryptoProvider);
        }

        /// <summary>
        /// Static method for Asymmetric Encryption of data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pk"></param>
        /// <returns></returns>
        public static string AsymmetricEncryptString(
            string data,
            string[] pk
            )
        {
            // pk must hold at least two hex strings, the exponent first and the modulus second,
            // the same encoding used for the "E" and "M" configuration values.
            byte[] exponent = Conversion.ConvertHexToBytes(pk[0]);
            byte[] modulus = Conversion.ConvertHexToBytes(pk[1]);
            return AsymmetricEncryptString(data, exponent, modulus);
        }

        /// <summary>
        /// Static method for Asymmetric Encryption of data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="exponent"></param>
        /// <param name="modulus"></param>
        /// <returns></returns>
        public static string AsymmetricEncryptString(
            string data,
            byte[] exponent,
            byte[] modulus
            )
        {
            // The text is encoded as UTF-8, encrypted by the byte[] overload below and returned as
            // a hex string.
            return Conversion.ConvertToHexString(AsymmetricEncryptString(Encoding.UTF8.GetBytes(data), exponent, modulus));
        }

        /// <summary>
        /// Static method for Asymmetric Encryption of data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="exponent"></param>
        /// <param name="modulus"></param>
        /// <returns></returns>
        public static byte[] AsymmetricEncryptString(
            byte[] data,
            byte[] exponent,
            byte[] modulus
            )
        {
            // Use Machine Key Store.
            RSACryptoServiceProvider.UseMachineKeyStore = true;

            // A temporary provider holding only the imported public values; it can encrypt but not
            // decrypt. Setting UseMachineKeyStore above changes a static property, so it affects
            // every provider created afterwards in the process.
            RSACryptoServiceProvider cryptoProvider = new RSACryptoServiceProvider(1024);
            RSAParameters pk = new RSAParameters();
            pk.Exponent = exponent;
            pk.Modulus = modulus;
            // Importing replaces the freshly generated 1024-bit key, so the key size used is the
            // size of the supplied modulus.
            cryptoProvider.ImportParameters(pk);

            return AsymmetricEncryptData(data, cryptoProvider);
        }

        /// <summary>
        /// Static base-method for Asymmetric Encryption of a datablock
        /// </summary>
        /// <param name="data"></param>
        /// <param name="cryptoProvider"></param>
        /// <returns></returns>
        public static byte[] AsymmetricEncryptData(
            byte[] data,
            RSACryptoServiceProvider cryptoProvider
            )
        {
            // Null or empty input returns null instead of calling Encrypt. Passing false selects
            // PKCS#1 v1.5 padding, which limits one block to the modulus length minus 11 bytes,
            // e.g. 128 - 11 = 117 bytes for a 1024-bit key; longer input makes Encrypt throw
            // CryptographicException.
            if (data != null && data.Length > 0)
            {
                return cryptoProvider.Encrypt(data, false);
            }
            return null;
        }

        /// <summary>
        /// Static base-method for Asymmetric Encryption of a string
        /// </summary>
        /// <param name="data"></param>
        /// <param name="cryptoProvider"></param>
        /// <returns></returns>
        public static string AsymmetricEncryptString(
            string data,
            RSACryptoServiceProvider cryptoProvider
            )
        {
            // Null or empty text returns String.Empty rather than converting a null byte array to
            // hex.
            if (!String.IsNullOrEmpty(data))
            {
                return Conversion.ConvertToHexString(AsymmetricEncryptData(Encoding.UTF8.GetBytes(data), cryptoProvider));
            }
            return String.Empty;
        }

        /// <summary>
        /// Static method for Asymmetric Decryption of a datablock
        /// </summary>
        /// <param name="data"></param>
        /// <param name="cryptoProvider"></param>
        /// <returns></returns>
        public static byte[] AsymmetricDecryptData(
            byte[] data,
            RSACryptoServiceProvider cryptoProvider
            )
        {
            if (data != null && data.Length > 0)
            {
                // The padding flag has to match the false used in AsymmetricEncryptData, or
                // Decrypt throws CryptographicException.
                return cryptoProvider.Decrypt(data, false);
            }
            return null;
        }

        /// <summary>
        /// Static method for Asymmetric Decryption of a string
        /// </summary>
        /// <param name="data"></param>
        /// <param name="cryptoProvider"></param>
        /// <returns></returns>
        public static string AsymmetricDecryptString(
            string data,
            RSACryptoServiceProvider cryptoProvider
            )
        {
            if (!String.IsNullOrEmpty(data))
            {
                // Reverses AsymmetricEncryptString: hex to bytes, RSA decrypt, then UTF-8 to text.
                return Encoding.UTF8.GetString(AsymmetricDecryptData(Conversion.ConvertHexToBytes(data), cryptoProvider));
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns PellaLors ciphor engine
        /// A.k.a RijndaelManaged wrapper to BlockCipher SHA1 and salt 8 chars
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string SymmetricEncryptStringSF(
            string data,
            string salt
            )
        {
            // The password is SECRET_KEY followed by the salt, and the same salt is also the
            // key-derivation salt; SymmetricDecryptStringSF must be given the same salt.
            return SymmetricEncryptString(data, Conversion.ConvertToUnsecureString(SECRET_KEY) + salt, salt);
        }

        /// <summary>
        /// Returns PellaLors ciphor engine
        /// A.k.a RijndaelManaged wrapper to BlockCipher SHA1 and salt 8 chars
        /// </summary>
        /// <param name="data"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static byte[] SymmetricEncryptDataSF(
            byte[] data,
            string salt
            )
        {
            // Same password rule as SymmetricEncryptStringSF, but for raw bytes without hex
            // conversion.
            return SymmetricEncryptData(data, Conversion.ConvertToUnsecureString(SECRET_KEY) + salt, salt);
        }

        /// <summary>
        /// Returns data encrypted using password+salt
        /// </summary>
        /// <param name="data"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string SymmetricEncryptString(
            string data,
            string password
            )
        {
            // The salt comes from Conversion.ToStringLookup(password.Length), so the two-argument
            // SymmetricDecryptString rebuilds it from the password alone and the salt never has to
            // be stored.
            return SymmetricEncryptString(data, password, Conversion.ToStringLookup(password.Length));
        }

        /// <summary>
        /// Returns data encrypted using password+salt
        /// </summary>
        /// <param name="data"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static string SymmetricEncryptString(
            string data,
            string password,
            string salt
            )
        {
            // Encoding.UTF8.GetBytes throws ArgumentNullException on null text; empty text gives
            // an empty array, which SymmetricEncryptData returns unchanged as an empty array.
            byte[] encryptedData = SymmetricEncryptData(Encoding.UTF8.GetBytes(data), password, salt);

            // Catches the empty-input case so an empty string comes back instead of an empty hex
            // string.
            if (encryptedData.Length <= 0)
            {
                return String.Empty;
            }

            return Conversion.ConvertToHexString(encryptedData);
        }

        /// <summary>
        /// Returns datablock encrypted in RijndaelManaged using password and salt
        /// </summary>
        /// <param name="data"></param>
        /// <param name="password"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static byte[] SymmetricEncryptData(
            byte[] data,
            string password,
            string salt
            )
        {
            // Null or empty input returns a zero-length array, never null.
            if (data != null && data.Length > 0)
            {
                byte[] encryptedData = null;
                RijndaelManaged rijndael = null;
                Rfc2898DeriveBytes keyGenerator = null;
                ICryptoTransform encryptor = null;
                System.IO.MemoryStream memoryStream = null;
                CryptoStream cryptoStream = null;

                try
                {
                    Int32 blockCipherIterations = 1000;
                    // Rfc2898DeriveBytes rejects salts shorter than 8 bytes, so short salts are
                    // padded with '\0': "ab" becomes "ab" plus six '\0', which is 8 UTF-8 bytes;
                    // salts of 8 or more characters are used unchanged. The salt, the 1000
                    // iterations and the password must match the values used in
                    // SymmetricDecryptData.
                    keyGenerator = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt.PadRight(8, '\0')), blockCipherIterations);

                    // Create a RijndaelManaged object
                    // with the specified key and IV.
                    rijndael = new RijndaelManaged();
                    // The first 32 derived bytes become a 256-bit key and the next 16 the IV; the
                    // decryptor draws them in the same order, so swapping the two calls would
                    // break decryption. RijndaelManaged defaults to CBC mode with PKCS7 padding.
                    encryptor = rijndael.CreateEncryptor(keyGenerator.GetBytes(32), keyGenerator.GetBytes(16));

                    // Create the streams used for encryption.
                    memoryStream = new System.IO.MemoryStream();
                    cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

                    // Write all data to the stream.
                    cryptoStream.Write(data, 0, data.Length);
                    // FlushFinalBlock pads and writes the last block; without it the tail of the
                    // ciphertext would be missing. With PKCS7 the output is the input rounded up
                    // to the next multiple of 16: 20 bytes give 32, and exactly 16 bytes also give
                    // 32 because a full padding block is added.
                    cryptoStream.FlushFinalBlock();

                    // The ciphertext is copied out after the final block has been flushed into the
                    // memory stream.
                    encryptedData = memoryStream.ToArray();

                    cryptoStream.Close();
                    memoryStream.Close();
                }
                finally
                {
                    // Cleanup runs in reverse order of creation, and each null check covers a
                    // failure part way through the try block, where later objects were never
                    // created.
                    if (cryptoStream != null)
                    {
                        cryptoStream.Dispose();
                        cryptoStream = null;
                    }

                    if (memoryStream != null)
                    {
                        memoryStream.Dispose();
                        memoryStream = null;
                    }

                    if (encryptor != null)
                    {
                        encryptor.Dispose();
                        encryptor = null;
                    }

                    Functions.DisposeObject(ref rijndael);
                    Functions.DisposeObject(ref keyGenerator);
                }

                if (encryptedData != null)
                {
                    return encryptedData;
                }
            }
            return new byte[0];
        }

        /// <summary>
        /// Returns data decrypted using PellaLors ciphor engine
        /// A.k.a RijndaelManaged wrapper to BlockCipher SHA1 and salt 8 characters
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string SymmetricDecryptStringSF(
            string data,
            string salt
            )
        {
            return SymmetricDecryptString(data, Conversion.ConvertToUnsecureString(SECRET_KEY) + salt, salt);
        }

        /// <summary>
        /// Returns datablock decrypted using PellaLors ciphor engine
        /// A.k.a RijndaelManaged wrapper to BlockCipher SHA1 and salt 8 characters
        /// </summary>
        /// <param name="data"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static byte[] SymmetricDecryptDataSF(
            byte[] data,
            string salt
            )
        {
            return SymmetricDecryptData(data, Conversion.ConvertToUnsecureString(SECRET_KEY) + salt, salt);
        }

        public static string SymmetricDecryptString(
            string data,
            string password
            )
        {
            return SymmetricDecryptString(data, password, Conversion.ToStringLookup(password.Length));
        }

        public static string SymmetricDecryptString(
            string data,
            string password,
            string salt
            )
        {
            // Ciphertext arrives as the hex string produced by SymmetricEncryptString.
            byte[] dataAsBytes = Conversion.ConvertHexToBytes(data);

            byte[] decryptedData = SymmetricDecryptData(dataAsBytes, password, salt);

            // An empty result means the input was null or empty, so an empty string is returned.
            if (decryptedData.Length <= 0)
            {
                return String.Empty;
            }

            return Encoding.UTF8.GetString(decryptedData, 0, decryptedData.Length);
        }

        /// <summary>
        /// Returns datablock decrypted in Rijndael using password and salt
        /// </summary>
        /// <param name="data"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static byte[] SymmetricDecryptData(
            byte[] data,
            string password,
            string salt
            )
        {
            if (data != null && data.Length > 0)
            {
                byte[] decryptedData = null;
                RijndaelManaged rijndael = null;
                Rfc2898DeriveBytes keyGenerator = null;
                ICryptoTransform decryptor = null;
                System.IO.MemoryStream memoryStream = null;
                CryptoStream cryptoStream = null;

                try
                {
                    Int32 blockCipherIterations = 1000;
                    // Key derivation must repeat SymmetricEncryptData exactly, with the same
                    // padded salt, iteration count and password, to reproduce the same key and IV.
                    keyGenerator = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt.PadRight(8, '\0')), blockCipherIterations);

                    // Create a RijndaelManaged object
                    // with the specified key and IV.
                    rijndael = new RijndaelManaged();
                    decryptor = rijndael.CreateDecryptor(keyGenerator.GetBytes(32), keyGenerator.GetBytes(16));

                    // Create the streams used for encryption.
                    memoryStream = new System.IO.MemoryStream(data);
                    // In Read mode the crypto stream pulls ciphertext from the memory stream and
                    // yields plaintext with the padding removed.
                    cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                    // Read all data from the stream.
                    decryptedData = new Byte[data.Length];
                    // The buffer is sized to the ciphertext length because the unpadded plaintext
                    // is never longer than it; Read returns how many plaintext bytes were
                    // produced.
                    int numOfReadBytes = cryptoStream.Read(decryptedData, 0, decryptedData.Length); // Returns number of bytes readed

                    cryptoStream.Close();
                    memoryStream.Close();

                    // Trims the unused tail of the buffer: a 32-byte ciphertext from 20 bytes of
                    // plaintext reads 20 bytes, so a 20-byte copy replaces the 32-byte buffer.
                    if (numOfReadBytes != decryptedData.Length)
                    {
                        // Resize the bytes array to same length as readed bytes (a.k.a. numOfReadBytes) to get the correct hexadecimal string
                        byte[] correctBytesLength = new Byte[numOfReadBytes];
                        Buffer.BlockCopy(decryptedData, 0, correctBytesLength, 0, numOfReadBytes);
                        decryptedData = correctBytesLength;
                    }
                }
                finally
                {
                    if (cryptoStream != null)
                    {
                        cryptoStream.Dispose();
                        cryptoStream = null;
                    }

                    if (memoryStream != null)
                    {
                        memoryStream.Dispose();
                        memoryStream = null;
                    }

                    if (decryptor != null)
                    {
                        decryptor.Dispose();
                        decryptor = null;
                    }

                    Functions.DisposeObject(ref rijndael);
                    Functions.DisposeObject(ref keyGenerator);
                }
                return decryptedData;
            }
            return new byte[0];
        }

        #region URL encryption / decryption

        /// <summary>
        /// Generates adaptive salt
        /// </summary>
        /// <returns></returns>
        public static string GenerateSalt(int size)
        {
            // Capacity and maximum capacity are both size, so the builder can never grow past the
            // requested length; a size of 0 gives an empty string.
            StringBuilder saltBuilder = new StringBuilder(size, size);
            SecureRandomNumber random = new SecureRandomNumber();

            for (int i = 0; i != size; i++)
            {
                // Each character is cast directly from the value returned by random.Next(33, 122).
                saltBuilder.Append((char)random.Next(33, 122));
            }

            return saltBuilder.ToString();
        }

        /// <summary>
        /// Encrypt URL using default key and random salt
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string EncryptUrl(
            string url
            )
        {
            // A new 8-character salt is made on every call, so the same URL encrypts to a
            // different string each time; the salt travels with it in the "s" parameter.
            return EncryptUrl(url, Conversion.ConvertToUnsecureString(SECRET_KEY), Cryptography.GenerateSalt(8));
        }

        /// <summary>
        /// Encrypt URL using custom key and custom salt
        /// </summary>
        /// <param name="url"></param>
        /// <param name="secretKey"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static string EncryptUrl(
            string url,
            string secretKey,
            string salt
            )
        {
            // Only the text after the first '?' is encrypted; a URL without '?' or ending in '?'
            // is returned unchanged.
            int pos = url.IndexOf('?');
            if (pos != -1 && pos != url.Length - 1)
            {
                // For "page.aspx?id=5&x=1" the result is "page.aspx?enc=" plus the hex ciphertext
                // of "id=5&x=1", then "&s=" plus the salt as hex, which keeps the salt's
                // characters URL-safe; DecryptUrl undoes this with ConvertHexToString.
                return url.Substring(0, pos + 1) + "enc="
                    + Cryptography.SymmetricEncryptString(url.Substring(pos + 1), secretKey + salt, salt)
                    + "&s=" + Conversion.ConvertStringToHexString(salt);
            }
            return url;
        }

        /// <summary>
        /// Decrypts NameValueCollections (a.k.a Url Parameters) assumes the salt has been encrypted to hexstrings
        /// </summary>
        /// <param name="coll"></param>
        /// <returns></returns>
        public static DecryptedNameValueCollection DecryptUrl(
            System.Collections.Specialized.NameValueCollection coll
            )
        {
            // Uses SECRET_KEY, matching the one-argument EncryptUrl.
            return DecryptUrl(coll, Conversion.ConvertToUnsecureString(SECRET_KEY));
        }

        /// <summary>
        /// Decrypts NameValueCollections (a.k.a Url Parameters) assumes the salt has been encrypted to hexstrings
        /// </summary>
        /// <param name="coll"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static DecryptedNameValueCollection DecryptUrl(
            System.Collections.Specialized.NameValueCollection coll,
            string secretKey
            )
        {
            try
            {
                DecryptedNameValueCollection collection = new DecryptedNameValueCollection();

                // Decryption happens only when both "enc" and "s" are present; otherwise the
                // incoming parameters are copied as they are and IsDecrypted stays false.
                string encryptedString = coll["enc"];
                string salt = coll["s"];
                if (encryptedString != null && salt != null)
                {
                    // The flag is set before decrypting; if decryption throws, this collection is
                    // thrown away by the catch block.
                    collection.IsDecrypted = true;

                    salt = Conversion.ConvertHexToString(salt);
                    encryptedString = Cryptography.SymmetricDecryptString(encryptedString, secretKey + salt, salt);

                    // The decrypted query is split into pairs on '&' and each pair on '='; only
                    // values are URL-decoded, keys are used as they are. Setting through the
                    // indexer replaces earlier values, so a repeated key keeps its last value, and
                    // parameters other than "enc" and "s" in the incoming collection are not
                    // copied.
                    string[] keyValuePairs = Functions.Split(encryptedString, "&");
                    foreach (string keyValuePair in keyValuePairs)
                    {
                        string[] keyValue = Functions.Split(keyValuePair, "=");
                        collection[keyValue[0]] = Functions.UrlDecode(keyValue[1]);
                    }
                }
                else
                {
                    collection = new DecryptedNameValueCollection(coll);
                }
                return collection;
            }
            catch (Exception)
            {
                // Any failure, from hex decoding, decryption or a malformed pair, is replaced by a
                // plain Exception with the message "Could not decrypt" and the original exception
                // is dropped.
                throw new Exception("Could not decrypt");
            }
        }

        #endregion
    }

    /// <summary>
    /// Wrapper providing a status-flag facility.
    /// </summary>
    public sealed class DecryptedNameValueCollection : System.Collections.Specialized.NameValueCollection
    {
        /// <summary>
        /// False unless set; DecryptUrl sets it to true when it decrypted "enc" and "s" parameters.
        /// </summary>
        private bool _isDecrypted;

        /// <summary>
        /// Each constructor forwards to the matching NameValueCollection constructor and leaves
        /// IsDecrypted false.
        /// </summary>
        public DecryptedNameValueCollection()
            : base()
        {
        }

        public DecryptedNameValueCollection(System.Collections.IEqualityComparer equalityComparer)
            : base(equalityComparer)
        {
        }

        public DecryptedNameValueCollection(Int32 capacity)
            : base(capacity)
        {
        }

        public DecryptedNameValueCollection(System.Collections.Specialized.NameValueCollection col)
            : base(col)
        {
        }

        public DecryptedNameValueCollection(System.Collections.IHashCodeProvider hashProvider, System.Collections.IComparer comparer)
            : base(hashProvider, comparer)
        {
        }

        public DecryptedNameValueCollection(Int32 capacity, System.Collections.IEqualityComparer equalityComparer)
            : base(capacity, equalityComparer)
        {
        }

        public DecryptedNameValueCollection(Int32 capacity, System.Collections.Specialized.NameValueCollection col)
            : base(capacity, col)
        {
        }

        public DecryptedNameValueCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public DecryptedNameValueCollection(Int32 capacity, System.Collections.IHashCodeProvider hashProvider, System.Collections.IComparer comparer)
            : base(capacity, hashProvider, comparer)
        {
        }

        /// <summary>
        /// A plain read-write flag; it has no effect on how the collection stores or returns
        /// values.
        /// </summary>
        public bool IsDecrypted
        {
            get { return _isDecrypted; }
            set { _isDecrypted = value; }
        }
    }
}
