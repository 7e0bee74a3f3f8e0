/*
 * Provides the shared cryptographic helpers for message processing: RSA key transport with PKCS#1
 * or OAEP padding, RSA signing, signature checks for RSA, DSA, ECDSA and RSA-PSS, recipient
 * filling, HMAC calculation and digesting with several hashes at once. Key transport goes through
 * EncryptKey and DecryptKey. EncryptKey picks the RSA variant from the certificate algorithm plus
 * FUseOAEP, and DecryptKey picks it from the recipient's key-encryption OID. FillRecipient writes
 * the matching OID and the encrypted key into a recipient record. Most crypto objects are created
 * on the shared FCryptoProviderManager and freed in finally blocks. Content comes from a memory
 * buffer, an ASN.1 data source or the content parts of signed or authenticated data, read in
 * fixed-size chunks, and each step is reported through DoProgress so that a handler can cancel,
 * which surfaces as EElMessageUserCancelledError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCustomCertStorage;
using SBRSA;
using SBDSA;
using SBECDSA;
using SBASN1Tree;
using SBCMSConstants;
using SBCMSCommon;
using SBCTLCommon;
using SBCMS;
using SBCMSUtils;
using SBPublicKeyCrypto;
using SBX509;
using SBPKCS7;
using SBTimestamp;
using SBTSPCommon;
using SBConstants;
using SBSymmetricCrypto;
using SBSPKAC;
using SBAlgorithmIdentifier;
using SBCrypto;
using SBHashFunction;
using SBBlockCipher;
using SBCMPCommon;
using SBCAdES;

namespace SBMessages
{
	/// <summary>
	/// Base class holding the progress event, the last error text, the crypto provider manager and
	/// the OAEP switch that the helper methods below share. It has no public operations of its own
	/// beyond ErrorInfo, CryptoProviderManager and OnProgress.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.ComponentModel.ToolboxItem(false)]
    public class TElMessageProcessor : TSBControlBase
    {
        /// <summary>
        /// Public-key algorithm codes. They are compared with Certificate.PublicKeyAlgorithm and
        /// with the result of GetPKAlgorithmByOID, so they must match the codes those calls return.
        /// </summary>
        private const int PKAlgorithmRSA = 0;
        private const int PKAlgorithmRSAOAEP = 12;
        /// <summary>
        /// DER tag bytes for SEQUENCE (0x30) and OCTET STRING (0x04), used when DecryptRSAForSigner
        /// checks the decrypted DigestInfo structure.
        /// </summary>
        private const int ASN1TagSequence = 0x30;
        private const int ASN1TagOctetString = 0x04;

        protected internal bool FDisposed;
        protected internal TSBProgressEvent FOnProgress;
        /// <summary>
        /// Holds the message of the last exception caught by CalculateDigest. It is exposed
        /// read-only through ErrorInfo and is not cleared on success.
        /// </summary>
        protected internal string FErrorInfo;
        /// <summary>
        /// Passed to every RSA, DSA, ECDSA, hash and factory object created below, so the provider
        /// chosen here decides which implementation performs each operation.
        /// </summary>
        protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

        /// <summary>
        /// Whether to use OAEP or PKCS#1 padding when encrypting symmetric key
        /// using RSA algorithm.
        /// </summary>
        protected bool FUseOAEP;

        /// <summary>
        /// Returns true to continue and false when a handler asked to stop. Cancel starts false, so
        /// with no handler attached the operation always continues.
        /// </summary>
        protected internal bool DoProgress(long Total, long Current)
        {
            bool Cancel = false;
            if (FOnProgress != null)
            {
                FOnProgress(this, Total, Current, ref Cancel);
            }
            return !Cancel;
        }

        /// <summary>
        /// Generate cancelled by user error
        /// </summary>
        protected internal void RaiseCancelledByUserError()
        {
            // Callers throw this instead of returning false, so cancellation escapes the boolean
            // helpers. CalculateDigest rethrows it explicitly rather than recording it in
            // FErrorInfo.
            throw new EElMessageUserCancelledError("Cancelled by user");
        }

        /// <summary>
        /// Encrypts buffer using RSA algorithm.
        /// </summary>
        protected bool EncryptRSA(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
        {
            // Wraps the certificate's public key with PKCS#1 v1.5 padding. The result is false on
            // any exception, including a certificate whose key material cannot be assigned to an
            // RSA key.
            TElRSAPublicKeyCrypto EncFunc;
            TElRSAKeyMaterial RSAKey;
            bool Result = false;
            try
            {
                EncFunc = new TElRSAPublicKeyCrypto(this.FCryptoProviderManager);
                try
                {
                    RSAKey = new TElRSAKeyMaterial(this.FCryptoProviderManager);
                    try
                    {
                        // The key material is copied into a separate RSA key object rather than
                        // assigned directly, so freeing RSAKey in the finally block leaves the
                        // certificate's own key material in place.
                        RSAKey.Assign(Certificate.KeyMaterial);
                        EncFunc.KeyMaterial = RSAKey;
                        EncFunc.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
                        // Two-pass sizing: the first Encrypt call runs with szSize 0 to learn the
                        // required output length, the buffer is resized to it, the second call
                        // fills it, and the final SetLength trims to the length actually written.
                        int szSize = 0;
                        EncFunc.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref EncryptedKey, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref EncryptedKey, szSize);
                        EncFunc.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref EncryptedKey, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref EncryptedKey, szSize);
                    }
                    finally
                    {
                        // FreeAndNil takes an object by reference, so the typed variable is copied
                        // into an Object local, freed and nulled there, and then cast back.
                        Object RSAKey_ = RSAKey; SBUtils.__Global.FreeAndNil(ref RSAKey_); RSAKey = RSAKey_ as TElRSAKeyMaterial;
                    }
                }
                finally
                {
                    Object EncFunc_ = EncFunc; SBUtils.__Global.FreeAndNil(ref EncFunc_); EncFunc = EncFunc_ as TElRSAPublicKeyCrypto;
                }
                // Reached only when the encryption and both cleanups completed without throwing;
                // any exception skips it and leaves Result false.
                Result = true;
            }
            catch
            {
            }
            return Result;
        }

        /// <summary>
        /// Same flow as EncryptRSA, but with OAEP padding. EncryptKey selects it for RSA-OAEP
        /// certificates, or for plain RSA certificates when FUseOAEP is set.
        /// </summary>
        protected bool EncryptRSAOAEP(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
        {
            TElRSAPublicKeyCrypto EncFunc;
            TElRSAKeyMaterial RSAKey;
            bool Result = false;
            try
            {
                EncFunc = new TElRSAPublicKeyCrypto(this.FCryptoProviderManager);
                try
                {
                    RSAKey = new TElRSAKeyMaterial(this.FCryptoProviderManager);
                    try
                    {
                        RSAKey.Assign(Certificate.KeyMaterial);
                        EncFunc.KeyMaterial = RSAKey;
                        EncFunc.CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
                        int szSize = 0;
                        EncFunc.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref EncryptedKey, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref EncryptedKey, szSize);
                        EncFunc.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref EncryptedKey, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref EncryptedKey, szSize);
                    }
                    finally
                    {
                        Object RSAKey_ = RSAKey; SBUtils.__Global.FreeAndNil(ref RSAKey_); RSAKey = RSAKey_ as TElRSAKeyMaterial;
                    }
                }
                finally
                {
                    Object EncFunc_ = EncFunc; SBUtils.__Global.FreeAndNil(ref EncFunc_); EncFunc = EncFunc_ as TElRSAPublicKeyCrypto;
                }
                Result = true;
            }
            catch
            {
            }
            return Result;
        }

        /// <summary>
        /// Signs buffer using RSA algorithm.
        /// </summary>
        protected bool SignRSA(TElX509Certificate Certificate, byte[] Digest, byte[] OID, ref byte[] EncryptedDigest)
        {
            bool Result = true;
            try
            {
                int szSize = 0;
                TElRSAPublicKeyCrypto SignFunc = new TElRSAPublicKeyCrypto(this.FCryptoProviderManager);
                try
                {
                    TElRSAKeyMaterial RSAKey = new TElRSAKeyMaterial(this.FCryptoProviderManager);
                    try
                    {
                        RSAKey.Assign(Certificate.KeyMaterial);
                        SignFunc.KeyMaterial = RSAKey;
                        // With UseAlgorithmPrefix on and the hash OID set, the signer is asked to
                        // add the hash-algorithm prefix in front of the digest. InputIsHash tells
                        // it that Digest is already a hash and must not be hashed again.
                        SignFunc.UseAlgorithmPrefix = true;
                        SignFunc.HashFuncOID = OID;
                        // The hash algorithm is resolved from the same OID. GetAlgorithmByOID's
                        // second argument is passed as false here and in VerifyECDSA.
                        SignFunc.HashAlgorithm = SBUtils.__Global.GetAlgorithmByOID(OID, false);
                        SignFunc.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
                        SignFunc.InputIsHash = true;
                        // Same two-pass sizing as in EncryptRSA: the first SignDetached call
                        // learns the signature length and the second produces the signature into
                        // the resized buffer.
                        szSize = 0;
                        SignFunc.SignDetached(Digest, 0, Digest != null ? Digest.Length : 0, ref EncryptedDigest, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref EncryptedDigest, szSize);
                        SignFunc.SignDetached(Digest, 0, Digest != null ? Digest.Length : 0, ref EncryptedDigest, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref EncryptedDigest, szSize);
                    }
                    finally
                    {
                        Object RSAKey_ = RSAKey; SBUtils.__Global.FreeAndNil(ref RSAKey_); RSAKey = RSAKey_ as TElRSAKeyMaterial;
                    }
                }
                finally
                {
                    Object SignFunc_ = SignFunc; SBUtils.__Global.FreeAndNil(ref SignFunc_); SignFunc = SignFunc_ as TElRSAPublicKeyCrypto;
                }
            }
            catch
            {
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Decrypts buffer using RSA algorithm.
        /// </summary>
        protected bool DecryptRSA(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
        {
            TElRSAPublicKeyCrypto DecFunc;
            TElRSAKeyMaterial RSAKey;
            int szSize;
            byte[] Buf;
            bool Result = false;
            try
            {
                DecFunc = new TElRSAPublicKeyCrypto(this.FCryptoProviderManager);
                try
                {
                    RSAKey = new TElRSAKeyMaterial(this.FCryptoProviderManager);
                    try
                    {
                        RSAKey.Assign(Certificate.KeyMaterial);
                        DecFunc.KeyMaterial = RSAKey;
                        Buf = Recipient.EncryptedKey;
                        szSize = 0;
                        // Two-pass sizing again: the first Decrypt call reports the output length
                        // in szSize, and the second writes the key into the resized buffer.
                        DecFunc.Decrypt(Buf, 0, Buf != null ? Buf.Length : 0, ref Key, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref Key, szSize);
                        DecFunc.Decrypt(Buf, 0, Buf != null ? Buf.Length : 0, ref Key, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref Key, szSize);
                        Result = true;
                    }
                    finally
                    {
                        Object RSAKey_ = RSAKey; SBUtils.__Global.FreeAndNil(ref RSAKey_); RSAKey = RSAKey_ as TElRSAKeyMaterial;
                    }
                }
                finally
                {
                    Object DecFunc_ = DecFunc; SBUtils.__Global.FreeAndNil(ref DecFunc_); DecFunc = DecFunc_ as TElRSAPublicKeyCrypto;
                }
            }
            catch
            {
            }
            return Result;
        }

        /// <summary>
        /// OAEP counterpart of DecryptRSA. DecryptKey chooses it when the recipient's
        /// key-encryption OID maps to the RSA-OAEP code.
        /// </summary>
        protected bool DecryptRSAOAEP(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
        {
            TElRSAPublicKeyCrypto DecFunc;
            TElRSAKeyMaterial RSAKey;
            int szSize;
            byte[] Buf;
            bool Result;
            try
            {
                DecFunc = new TElRSAPublicKeyCrypto(this.FCryptoProviderManager);
                try
                {
                    RSAKey = new TElRSAKeyMaterial(this.FCryptoProviderManager);
                    try
                    {
                        RSAKey.Assign(Certificate.KeyMaterial);
                        DecFunc.KeyMaterial = RSAKey;
                        DecFunc.CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
                        Buf = Recipient.EncryptedKey;
                        szSize = 0;
                        DecFunc.Decrypt(Buf, 0, Buf != null ? Buf.Length : 0, ref Key, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref Key, szSize);
                        DecFunc.Decrypt(Buf, 0, Buf != null ? Buf.Length : 0, ref Key, 0, ref szSize);
                        SBUtils.__Global.SetLength(ref Key, szSize);
                        Result = true;
                    }
                    finally
                    {
                        Object RSAKey_ = RSAKey; SBUtils.__Global.FreeAndNil(ref RSAKey_); RSAKey = RSAKey_ as TElRSAKeyMaterial;
                    }
                }
                finally
                {
                    Object DecFunc_ = DecFunc; SBUtils.__Global.FreeAndNil(ref DecFunc_); DecFunc = DecFunc_ as TElRSAPublicKeyCrypto;
                }
            }
            catch
            {
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Decrypts encrypted digest using RSA algorithm.
        /// </summary>
        protected bool DecryptRSAForSigner(TElX509Certificate Certificate, TElPKCS7Signer Signer, ref byte[] Digest)
        {
            byte[] Modulus = SBUtils.__Global.EmptyBuffer;
            byte[] Exponent = SBUtils.__Global.EmptyBuffer;
            int ModulusSize = 0,
                ExponentSize = 0;
            byte[] RawBuffer = null;
            int RawBufferSize;

            // The first GetRSAParams call is made with empty buffers to learn the exponent and
            // modulus lengths. A non-positive length means the certificate carries no usable RSA
            // key, and the method returns false.
            Certificate.GetRSAParams(ref Exponent, ref ExponentSize, ref Modulus, ref ModulusSize);

            if (ModulusSize <= 0 || ExponentSize <= 0)
                return false;

            SBUtils.__Global.SetLength(ref Modulus, ModulusSize);
            SBUtils.__Global.SetLength(ref Exponent, ExponentSize);

            // The second call fills the buffers that are now sized from the first call's results.
            if (!Certificate.GetRSAParams(ref Exponent, ref ExponentSize, ref Modulus, ref ModulusSize))
                return false;
            // The raw output of an RSA operation is no longer than the modulus, so a modulus-sized
            // buffer is enough. Decrypt then updates RawBufferSize to the length produced, which
            // the following SetLength uses.
            RawBufferSize = ModulusSize;
            SBUtils.__Global.SetLength(ref RawBuffer, RawBufferSize);
            if (!SBRSA.__Global.Decrypt(Signer.EncryptedDigest, Exponent, Modulus, ref RawBuffer, ref RawBufferSize))
                return false;
            SBUtils.__Global.SetLength(ref RawBuffer, RawBufferSize);

            TElASN1ConstrainedTag RawASN = new TElASN1ConstrainedTag();
            if (RawASN.LoadFromBuffer(RawBuffer))
            {
                // The first loaded element must itself be constructed. An empty result or a
                // primitive first element is treated as a failure rather than as a raw digest.
                if (RawASN.Count <= 0 || !RawASN.GetField(0).IsConstrained)
                    return false;
                TElASN1ConstrainedTag DigestInfo = RawASN.GetField(0) as TElASN1ConstrainedTag;
                // Example: a SHA-256 DigestInfo decodes to SEQUENCE { AlgorithmIdentifier, OCTET
                // STRING of 32 bytes }, so Count is 2 and the 32 bytes become Digest.
                if (DigestInfo.TagId != ASN1TagSequence || (DigestInfo.Count != 2))
                    return false;
                if (DigestInfo.GetField(1).IsConstrained || (DigestInfo.GetField(1).TagId != ASN1TagOctetString))
                    return false;
                Digest = ((TElASN1SimpleTag)DigestInfo.GetField(1)).Content;
            }
            else
            {
                // Output that is not ASN.1 at all, for example a bare hash, is passed back
                // unchanged, so the caller compares it directly with its own digest.
                Digest = RawBuffer;
            }
            return true;
        }

        /// <summary>
        /// Verifies signature using DSA algorithm.
        /// </summary>


        protected bool VerifyDSA(TElX509Certificate Certificate, TElPKCS7Signer Signer, byte[] Digest)
        {
            try
            {
                bool Result;
                TElDSAPublicKeyCrypto VerMgr = new TElDSAPublicKeyCrypto(this.FCryptoProviderManager);
                try
                {
                    TElDSAKeyMaterial DSAKey = new TElDSAKeyMaterial(this.FCryptoProviderManager);
                    try
                    {
                        DSAKey.Assign(Certificate.KeyMaterial);
                        // InputIsHash makes the verifier treat Digest as the already computed
                        // message hash rather than hashing it again.
                        VerMgr.InputIsHash = true;
                        VerMgr.KeyMaterial = DSAKey;
                        Result = VerMgr.VerifyDetached(Digest, 0, Digest != null ? Digest.Length : 0, Signer.EncryptedDigest, 0, Signer.EncryptedDigest != null ? Signer.EncryptedDigest.Length : 0) ==
                            TSBPublicKeyVerificationResult.pkvrSuccess;
                    }
                    finally
                    {
                        Object DSAKey_ = DSAKey; SBUtils.__Global.FreeAndNil(ref DSAKey_); DSAKey = DSAKey_ as TElDSAKeyMaterial;
                    }
                }
                finally
                {
                    Object VerMgr_ = VerMgr; SBUtils.__Global.FreeAndNil(ref VerMgr_); VerMgr = VerMgr_ as TElDSAPublicKeyCrypto;
                }
                return Result;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Verifies signature using ECDSA algorithm.
        /// </summary>
        protected bool VerifyECDSA(TElX509Certificate Certificate, TElPKCS7Signer Signer, byte[] Digest)
        {
            try
            {
                bool Result;
                TElECDSAPublicKeyCrypto VerMgr = new TElECDSAPublicKeyCrypto(this.FCryptoProviderManager);
                try
                {
                    TElECKeyMaterial ECKey = new TElECKeyMaterial(this.FCryptoProviderManager);
                    try
                    {
                        ECKey.Assign(Certificate.KeyMaterial);
                        VerMgr.InputIsHash = true;
                        VerMgr.KeyMaterial = ECKey;
                        VerMgr.HashAlgorithm = SBUtils.__Global.GetAlgorithmByOID(Signer.DigestAlgorithm, false);
                        Result = VerMgr.VerifyDetached(Digest, 0, Digest != null ? Digest.Length : 0,
                            Signer.EncryptedDigest, 0, Signer.EncryptedDigest != null ? Signer.EncryptedDigest.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess;
                    }
                    finally
                    {
                        Object ECKey_ = ECKey; SBUtils.__Global.FreeAndNil(ref ECKey_); ECKey = ECKey_ as TElECKeyMaterial;
                    }
                }
                finally
                {
                    Object VerMgr_ = VerMgr; SBUtils.__Global.FreeAndNil(ref VerMgr_); VerMgr = VerMgr_ as TElECDSAPublicKeyCrypto;
                }
                return Result;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Checks an RSA-PSS signature over a precomputed digest, using the caller-supplied hash
        /// algorithm and salt size. Unlike the other RSA helpers, it assigns the certificate's key
        /// material directly instead of copying it into a new key object.
        /// </summary>
        protected bool VerifyRSAPSS(TElX509Certificate Certificate, TElPKCS7Signer Signer, byte[] Digest, int HashAlgorithm, int SaltSize)
        {
            bool result = false;
            try
            {
                TElRSAPublicKeyCrypto verApi = new TElRSAPublicKeyCrypto(FCryptoProviderManager);
                try
                {
                    verApi.KeyMaterial = Certificate.KeyMaterial;
                    verApi.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPSS;
                    verApi.HashAlgorithm = HashAlgorithm;
                    // SaltSize must match the salt length used when signing, and HashAlgorithm
                    // must match the hash that produced Digest, or verification fails.
                    verApi.SaltSize = SaltSize;
                    verApi.InputIsHash = true;
                    result = verApi.VerifyDetached(Digest, 0, Digest != null ? Digest.Length : 0,
                        Signer.EncryptedDigest, 0, Signer.EncryptedDigest != null ? Signer.EncryptedDigest.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess;
                }
                finally
                {
                    Object verApi_ = verApi; SBUtils.__Global.FreeAndNil(ref verApi_); verApi = verApi_ as TElRSAPublicKeyCrypto;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Encrypts buffer using algorithm defined by the certificate.
        /// </summary>
        protected bool EncryptKey(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
        {
            // && binds tighter than ||, so the condition reads: algorithm is RSA-OAEP, or
            // algorithm is plain RSA and FUseOAEP is set. Any other algorithm returns false
            // without trying to encrypt.
            bool Result;
            if ((Certificate.PublicKeyAlgorithm == PKAlgorithmRSAOAEP) ||
                 (Certificate.PublicKeyAlgorithm == PKAlgorithmRSA) && FUseOAEP)
            {
                Result = EncryptRSAOAEP(Key, Certificate, ref EncryptedKey);
            }
            else if (Certificate.PublicKeyAlgorithm == PKAlgorithmRSA)
            {
                Result = EncryptRSA(Key, Certificate, ref EncryptedKey);
            }
            else
            {
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Decrypts recipient's key using algorithm defined by recipient
        /// settings.
        /// </summary>
        protected bool DecryptKey(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
        {
            bool Result;
            int Alg = SBUtils.__Global.GetPKAlgorithmByOID(Recipient.KeyEncryptionAlgorithm);
            if (Alg == PKAlgorithmRSA)
            {
                Result = DecryptRSA(Certificate, Recipient, ref Key);
            }
            else if (Alg == PKAlgorithmRSAOAEP)
            {
                Result = DecryptRSAOAEP(Certificate, Recipient, ref Key);
            }
            else
            {
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Imports exported envelope key for the given recipient.
        /// </summary>
        protected bool ImportEncryptedSymmetricKey(TElX509Certificate Certificate, TElPKCS7Recipient Recipient,
            TElPKCS7Message Msg, ref TElSymmetricKeyMaterial Key)
        {
            TElPublicKeyCrypto DecFunc;
            TElPublicKeyCryptoFactory Factory;
            byte[] Buf;
            SBCustomCrypto.TElKeyMaterial matKey;
            bool Result;

            try
            {
                Factory = new TElPublicKeyCryptoFactory(this.FCryptoProviderManager);
                try
                {
                    // The factory is only needed to build the crypto object, so it is freed
                    // immediately afterwards while DecFunc stays alive for the decryption.
                    DecFunc = Factory.CreateInstance(Recipient.KeyEncryptionAlgorithm);
                }
                finally
                {
                    Object Factory_ = Factory; SBUtils.__Global.FreeAndNil(ref Factory_); Factory = Factory_ as TElPublicKeyCryptoFactory;
                }

                try
                {
                    DecFunc.KeyMaterial = Certificate.KeyMaterial;
                    Buf = Recipient.EncryptedKey;
                    // The content-encryption algorithm and its parameters are taken from the
                    // message's enveloped data, so Msg must already hold parsed EnvelopedData with
                    // EncryptedContent.
                    matKey = DecFunc.DecryptKey(Buf, 0, Buf != null ? Buf.Length : 0, Msg.EnvelopedData.EncryptedContent.ContentEncryptionAlgorithm, Msg.EnvelopedData.EncryptedContent.ContentEncryptionAlgorithmParams);
                    if (!(matKey is TElSymmetricKeyMaterial))
                    {
                        // A result of another key type is turned into an exception so that the
                        // catch below resets Key and returns false.
                        throw new ESecureBlackboxError("");
                    }
                    Key = matKey as TElSymmetricKeyMaterial;
                    Result = true;
                }
                finally
                {
                    Object DecFunc_ = DecFunc; SBUtils.__Global.FreeAndNil(ref DecFunc_); DecFunc = DecFunc_ as TElPublicKeyCrypto;
                }
            }
            catch
            {
                Key = null;
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Fills recipient info with information from the given certificate.
        /// </summary>
        protected bool FillRecipient(TElPKCS7Recipient Recipient, TElX509Certificate Certificate, byte[] Key)
        {
            TElAlgorithmIdentifier AlgID;
            byte[] Buf = null, OriginalSerial;
            int i;

            Recipient.Version = 0;
            // The serial number is taken in its original encoded form, so the recipient identifies
            // the certificate exactly as the certificate itself encodes it.
            OriginalSerial = SBX509.__Global.GetOriginalSerialNumber(Certificate);
            Recipient.Issuer.SerialNumber = OriginalSerial;
            // Count is set first so that indices 0 to Count-1 exist before the loop writes into
            // them.
            Recipient.Issuer.Issuer.Count = Certificate.IssuerRDN.Count;
            int stop = Certificate.IssuerRDN.Count - 1;
            i = 0;
            // Loop idiom used throughout: stop becomes Count, and the do-while runs i from 0 to
            // Count-1. Example: 3 entries give stop 2, then 3, and the body runs for i = 0, 1 and
            // 2. It is skipped entirely when Count is 0.
            if (i <= stop)
            {
                stop++;
                do
                {
                    // OIDs and values are cloned so that the recipient does not share buffers with
                    // the certificate. Tags and groups are copied as plain values.
                    Recipient.Issuer.Issuer.set_OIDs(i, SBUtils.__Global.CloneBuffer(Certificate.IssuerRDN.get_OIDs(i)));
                    Recipient.Issuer.Issuer[i] = SBUtils.__Global.CloneBuffer(Certificate.IssuerRDN[i]);
                    Recipient.Issuer.Issuer.set_Tags(i, Certificate.IssuerRDN.get_Tags(i));
                    Recipient.Issuer.Issuer.set_Groups(i, Certificate.IssuerRDN.get_Groups(i));
                    i++;
                }
                while (i != stop);
            }
            // Same condition as in EncryptKey, so the OAEP OID written here matches the padding
            // EncryptKey will choose.
            if ((Certificate.PublicKeyAlgorithm == PKAlgorithmRSAOAEP) || (Certificate.PublicKeyAlgorithm == PKAlgorithmRSA) && FUseOAEP)
            {
                AlgID = new TElRSAOAEPAlgorithmIdentifier();
                try
                {
                    // The OAEP identifier is filled from the certificate's public-key algorithm
                    // identifier, and its parameters are serialized into the recipient before the
                    // identifier object is freed.
                    AlgID.Assign(Certificate.PublicKeyAlgorithmIdentifier);
                    Recipient.KeyEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAOAEP;
                    Recipient.KeyEncryptionAlgorithmParams = AlgID.WriteParameters();
                }
                finally
                {
                    Object AlgID_ = AlgID; SBUtils.__Global.FreeAndNil(ref AlgID_); AlgID = AlgID_ as TElAlgorithmIdentifier;
                }
                if (!EncryptKey(Key, Certificate, ref Buf))
                {
                    return false;
                }
                Recipient.EncryptedKey = Buf;
            }
            else if (Certificate.PublicKeyAlgorithm == PKAlgorithmRSA)
            {
                // Plain RSA recipients carry the RSA OID with empty parameters.
                Recipient.KeyEncryptionAlgorithm = SBUtils.__Global.GetOIDByPKAlgorithm(PKAlgorithmRSA);
                Recipient.KeyEncryptionAlgorithmParams = SBUtils.__Global.EmptyBuffer;
                if (!EncryptKey(Key, Certificate, ref Buf))
                {
                    return false;
                }
                Recipient.EncryptedKey = Buf;
            }
            return true;
        }

        /// <summary>
        /// Calculates MAC value for the given buffer.
        /// </summary>
        protected bool CalculateMAC(byte[] Buffer, int StartIndex, int Size, byte[] Key, ref byte[] Mac, int MacAlg, object PKCS7Data = null,
            TElASN1DataSource DataSource = null, bool FireOnProgress = false)
        {
            byte[] Buf = null;
            int ReadBytes;
            long cur, total, cnt;
            int i;
            bool Result;
            // The HMAC key material is created with no crypto provider, while the hash function
            // itself uses FCryptoProviderManager.
            TElHMACKeyMaterial Key_ = new TElHMACKeyMaterial((TElCustomCryptoProvider)null);
            Key_.Key = Key;
            TElHashFunction HashObj;
            try
            {
                HashObj = new TElHashFunction(MacAlg, Key_, this.FCryptoProviderManager);
            }
            catch
            {
                Result = false;
                Object Key__ = Key_; SBUtils.__Global.FreeAndNil(ref Key__);
                Key_ = Key__ as TElHMACKeyMaterial;
                return Result;
            }
            try
            {
                Result = false;
                if (Buffer != null)
                {
                    if (FireOnProgress && !this.DoProgress(Size, 0))
                    {
                        this.RaiseCancelledByUserError();
                    }
                    HashObj.Update(Buffer, StartIndex, Size);
                    // Finish's output is cloned, so Mac owns its bytes independently of HashObj,
                    // which is freed in the finally block.
                    Mac = SBUtils.__Global.CloneBuffer(HashObj.Finish());
                    if (FireOnProgress && !this.DoProgress(Size, Size))
                    {
                        this.RaiseCancelledByUserError();
                    }
                    Result = true;
                }
                else if (DataSource != null)
                {
                    if (FireOnProgress && !this.DoProgress(DataSource.Size, 0))
                    {
                        this.RaiseCancelledByUserError();
                    }
                    // DataSource is read in 64 KiB chunks, with cnt serving as the read offset.
                    // Example: Size 150000 reads 65536, 65536 and 18928 bytes, reporting progress
                    // at 65536, 131072 and 150000.
                    SBUtils.__Global.SetLength(ref Buf, 65536);
                    cnt = 0;
                    while (cnt < DataSource.Size)
                    {
                        ReadBytes = DataSource.Read(Buf, 0, Buf != null ? Buf.Length : 0, cnt);
                        cnt += ReadBytes;
                        HashObj.Update(Buf, 0, ReadBytes);
                        if (FireOnProgress && !this.DoProgress(DataSource.Size, cnt))
                        {
                            this.RaiseCancelledByUserError();
                        }
                    }
                    Mac = SBUtils.__Global.CloneBuffer(HashObj.Finish());
                    Result = true;
                }
                else if (PKCS7Data is TElPKCS7AuthenticatedData)
                {
                    TElPKCS7AuthenticatedData AuthData = PKCS7Data as TElPKCS7AuthenticatedData;
                    // The first pass sums every part's size so that progress reports one total for
                    // the whole content; cur then counts bytes across all parts.
                    total = 0;
                    cur = 0;
                    int stop = AuthData.ContentPartCount - 1;
                    i = 0;
                    if (i <= stop)
                    {
                        stop++;
                        do
                        {
                            total += AuthData.get_ContentParts(i).Size;
                            i++;
                        }
                        while (i != stop);
                    }
                    if (FireOnProgress && !this.DoProgress(total, 0))
                    {
                        this.RaiseCancelledByUserError();
                    }
                    SBUtils.__Global.SetLength(ref Buf, 65536);
                    int stop_ = AuthData.ContentPartCount - 1;
                    i = 0;
                    if (i <= stop_)
                    {
                        stop_++;
                        do
                        {
                            cnt = 0;
                            // Each part is read from its own offset cnt, starting at 0, while all
                            // parts feed the same HMAC in part order.
                            while (cnt < AuthData.get_ContentParts(i).Size)
                            {
                                ReadBytes = AuthData.get_ContentParts(i).Read(Buf, 0, Buf != null ? Buf.Length : 0, cnt);
                                cnt += ReadBytes;
                                cur += ReadBytes;
                                HashObj.Update(Buf, 0, ReadBytes);
                                if (FireOnProgress && !this.DoProgress(total, cur))
                                {
                                    this.RaiseCancelledByUserError();
                                }
                            }
                            i++;
                        }
                        while (i != stop_);
                    }
                    Mac = SBUtils.__Global.CloneBuffer(HashObj.Finish());
                    Result = true;
                }
            }
            finally
            {
                Object HashObj_ = HashObj; SBUtils.__Global.FreeAndNil(ref HashObj_); HashObj = HashObj_ as TElHashFunction;
                Object Key__ = Key_; SBUtils.__Global.FreeAndNil(ref Key__); Key_ = Key__ as TElHMACKeyMaterial;
            }
            return Result;
        }

        /// <summary>
        /// Updates all given hash functions with the given chunk.
        /// </summary>
        private void UpdateHashFunctions(byte[] Chunk, int ChunkStartIndex, int ChunkSize, ArrayList HashFunctions)
        {
            int i;
            int stop = HashFunctions.Count - 1;
            i = 0;
            if (i <= stop)
            {
                stop++;
                do
                {
                    ((TElHashFunction)HashFunctions[i]).Update(Chunk, ChunkStartIndex, ChunkSize);
                    i++;
                }
                while (i != stop);
            }
        }

        /// <summary>
        /// Calculates digests of the given set of buffers.
        /// </summary>
        protected void CalculateDigests(byte[] Buffer, int StartIndex, int Size, ArrayList HashFunctions, ArrayList Digests, object PKCS7Data = null,
            TElASN1DataSource DataSource = null, bool FireOnProgress = false)
        {
            int i, ReadBytes;
            long cur, total, cnt;
            TElPKCS7SignedData SignedData;
            // One 32 KiB chunk is reused for every read, which is why each update passes ReadBytes
            // rather than the chunk length.
            byte[] chunk_ = new byte[32768];
            // The buffer branch is chosen by Size rather than by Buffer being non-null, so a
            // zero-size buffer falls through to the other sources.
            if (Size > 0)
            {
                if (FireOnProgress && !this.DoProgress(Size, 0))
                {
                    this.RaiseCancelledByUserError();
                }
                UpdateHashFunctions(Buffer, StartIndex, Size, HashFunctions);
                if (FireOnProgress && !this.DoProgress(Size, Size))
                {
                    this.RaiseCancelledByUserError();
                }
            }
            else if (DataSource != null)
            {
                if (FireOnProgress && !this.DoProgress(DataSource.Size, 0))
                {
                    this.RaiseCancelledByUserError();
                }
                cnt = 0;
                while (cnt < DataSource.Size)
                {
                    ReadBytes = DataSource.Read(chunk_, 0, chunk_ != null ? chunk_.Length : 0, cnt);
                    cnt += ReadBytes;
                    UpdateHashFunctions(chunk_, 0, ReadBytes, HashFunctions);
                    if (FireOnProgress && !this.DoProgress(DataSource.Size, cnt))
                    {
                        this.RaiseCancelledByUserError();
                    }
                }
            }
            else if (PKCS7Data is TElPKCS7SignedData)
            {
                SignedData = PKCS7Data as TElPKCS7SignedData;
                // Example: parts of 40000 and 10000 bytes give a total of 50000. The reads are
                // 32768 and 7232 from the first part and 10000 from the second, with progress at
                // 32768, 40000 and 50000.
                total = 0;
                cur = 0;
                int stop = SignedData.ContentPartCount - 1;
                i = 0;
                if (i <= stop)
                {
                    stop++;
                    do
                    {
                        total += SignedData.get_ContentParts(i).Size;
                        i++;
                    }
                    while (i != stop);
                }
                if (FireOnProgress && !this.DoProgress(total, 0))
                {
                    this.RaiseCancelledByUserError();
                }
                int stop_ = SignedData.ContentPartCount - 1;
                i = 0;
                if (i <= stop_)
                {
                    stop_++;
                    do
                    {
                        cnt = 0;
                        while (cnt < SignedData.get_ContentParts(i).Size)
                        {
                            ReadBytes = SignedData.get_ContentParts(i).Read(chunk_, 0, chunk_ != null ? chunk_.Length : 0, cnt);
                            cnt += ReadBytes;
                            cur += ReadBytes;
                            UpdateHashFunctions(chunk_, 0, ReadBytes, HashFunctions);
                            if (FireOnProgress && !this.DoProgress(total, cur))
                            {
                                this.RaiseCancelledByUserError();
                            }
                        }
                        i++;
                    }
                    while (i != stop_);
                }
            }
            else if (PKCS7Data is TElPKCS7AuthenticatedData)
            {
                TElPKCS7AuthenticatedData AuthenticatedData = PKCS7Data as TElPKCS7AuthenticatedData;
                total = 0;
                cur = 0;
                int stop__ = AuthenticatedData.ContentPartCount - 1;
                i = 0;
                if (i <= stop__)
                {
                    stop__++;
                    do
                    {
                        total += AuthenticatedData.get_ContentParts(i).Size;
                        i++;
                    }
                    while (i != stop__);
                }
                if (FireOnProgress && !this.DoProgress(total, 0))
                {
                    this.RaiseCancelledByUserError();
                }
                int stop___ = AuthenticatedData.ContentPartCount - 1;
                i = 0;
                if (i <= stop___)
                {
                    stop___++;
                    do
                    {
                        cnt = 0;
                        while (cnt < AuthenticatedData.get_ContentParts(i).Size)
                        {
                            ReadBytes = AuthenticatedData.get_ContentParts(i).Read(chunk_, 0, chunk_ != null ? chunk_.Length : 0, cnt);
                            cnt += ReadBytes;
                            cur += ReadBytes;
                            UpdateHashFunctions(chunk_, 0, ReadBytes, HashFunctions);
                            if (FireOnProgress && !this.DoProgress(total, cur))
                            {
                                this.RaiseCancelledByUserError();
                            }
                        }
                        i++;
                    }
                    while (i != stop___);
                }
            }
            // Each hash is finished exactly once, after all input has been fed.
            Digests.Clear();
            int stop____ = HashFunctions.Count - 1;
            i = 0;
            if (i <= stop____)
            {
                stop____++;
                do
                {
                    Digests.Add((object)(((TElHashFunction)HashFunctions[i]).Finish()));
                    i++;
                }
                while (i != stop____);
            }
        }

        /// <summary>
        /// Calculates digest of the given buffer
        /// </summary>
        protected byte[] CalculateDigest(byte[] Buffer, int StartIndex, int Size, int Alg, object PKCS7Data = null,
            TElASN1DataSource DataSource = null, bool FireOnProgress = false)
        {
            try
            {
                ArrayList Functions = new ArrayList();
                ArrayList Digests = new ArrayList();
                try
                {
                    // The hash is created without parameters, so this path gives a plain digest
                    // rather than an HMAC.
                    TElHashFunction HashFunc = new TElHashFunction(Alg, (TElCPParameters)null, this.FCryptoProviderManager);
                    try
                    {
                        Functions.Add(HashFunc);
                        CalculateDigests(Buffer, StartIndex, Size, Functions, Digests, PKCS7Data, DataSource, FireOnProgress);
                        // Digests holds one entry per hash function, so with a single function its
                        // first entry is the result.
                        if (Digests.Count > 0)
                        {
                            return Digests[0] as byte[];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    finally
                    {
                        Object HashFunc_ = HashFunc; SBUtils.__Global.FreeAndNil(ref HashFunc_); HashFunc = HashFunc_ as TElHashFunction;
                    }
                }
                finally
                {
                    Object Functions_ = Functions; SBUtils.__Global.FreeAndNil(ref Functions_); Functions = Functions_ as ArrayList;
                    Object Digests_ = Digests; SBUtils.__Global.FreeAndNil(ref Digests_); Digests = Digests_ as ArrayList;
                }
            }
            catch (EElMessageUserCancelledError)
            {
                throw;
            }
            catch (System.Exception E)
            {
                // The message is kept for the caller, who sees only the empty buffer returned
                // below and must read ErrorInfo to learn why.
                FErrorInfo = E.Message;
            }
            return SBUtils.__Global.EmptyBuffer;
        }

        /// <summary>
        /// Handles progress events from storage
        /// </summary>
        protected void HandleProgress(object Sender, long Total, long Current, ref bool Cancel)
        {
            Cancel = !this.DoProgress(Total, Current);
        }

        /// <summary>
        /// Sets crypto provider manager
        /// </summary>
        protected void SetCryptoProviderManager(SBCryptoProv.TElCustomCryptoProviderManager Value)
        {
            // Only replaces the reference; crypto objects already created keep the manager they
            // were built with.
            FCryptoProviderManager = Value;
        }

        /// <summary>
        /// Error information.
        /// </summary>
        public string ErrorInfo { get { return FErrorInfo; } }

        #region TElMessageProcessor_CreateDestroy
        /// <summary>
        /// The constructor sets nothing, so FUseOAEP starts false, and the manager and handler
        /// start null until assigned.
        /// </summary>
        public TElMessageProcessor()
        {
        }
        #endregion

        #region TElMessageProcessor_TElCustomCryptoProviderManager
        /// <summary>
        /// Use this property to specify the crypto provider manager (TElCustomCryptoProviderManager descendant).
        /// </summary>
        public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager { get { return FCryptoProviderManager; } set { SetCryptoProviderManager(value); } }
        #endregion

        #region TElMessageProcessor_OnProgress
        /// <summary>
        /// Occurs when a long-running operation proceeds.
        /// </summary>
        public event TSBProgressEvent OnProgress
        {
            add
            {
                // Handlers are chained with Delegate.Combine, so several subscribers may attach.
                // All of them share the single Cancel flag passed by reference in DoProgress.
                FOnProgress = System.Delegate.Combine(FOnProgress, value) as TSBProgressEvent;
            }
            remove
            {
                // Removing a handler that was never added leaves the chain unchanged.
                FOnProgress = System.Delegate.Remove(FOnProgress, value) as TSBProgressEvent;
            }
        }
        #endregion
    }
}
