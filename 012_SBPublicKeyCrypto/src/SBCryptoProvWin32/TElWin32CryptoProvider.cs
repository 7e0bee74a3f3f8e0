/*
 * Routes symmetric encryption, hashing, HMAC, and RSA/DSA sign, verify and decrypt requests to
 * Windows CryptoAPI cryptographic service providers. Init builds an ordered list of provider-info
 * objects from the option flags. Capability queries and most Init calls scan that list and take
 * the first provider that reports the algorithm. Keys and contexts created here are registered in
 * FKeys and FContexts under FLock, and only registered objects are freed by ReleaseKey and
 * ReleaseCryptoContext. Calls follow an Init, Update, Final order: public-key Update calls only
 * collect input in the context, and the CryptoAPI work happens in the Final call, which can first
 * be asked for the needed output size. OAEP decryption and PSS signing export the key and run in
 * another provider taken from the provider manager.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using SBUtils;
using SBConstants;
using SBCryptoProv;
using SBHashFunction;
using SBMAC;
using SBRSA;
using SBCustomCertStorage;
using SBCAPICertStorage;
using SBX509;
using SBASN1Tree;

using SBWinCrypt;

using SBPKCS7;
using SBCMS;
using SBDSA;
using SBDH;
using SBNonAPIClasses;
using SBKeyStorage;
using SBSharedResource;

namespace SBCryptoProvWin32
{
    /// <summary>
    /// Provider object that owns CryptoAPI provider contexts through its provider-info list. It
    /// also tracks every key and context it hands out, so it must be set up by Init and torn down
    /// by Deinit.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElWin32CryptoProvider : SBCryptoProv.TElExternalCryptoProvider
    {
        /// <summary>
        /// The constructor leaves every field unset. FKeys, FContexts, FLock and FProviderInfos
        /// exist only after Init has run, so no other member may be used before Init.
        /// </summary>
        public TElWin32CryptoProvider()
        {
        }

        /// <summary>
        /// Keys created or cloned by this provider. ReleaseKey frees a key only if it is found
        /// here, and every access goes through FLock.
        /// </summary>
        protected internal ArrayList FKeys;
        /// <summary>
        /// Contexts returned by the Init methods. ReleaseCryptoContext removes and frees only
        /// contexts found in this list, and access is guarded by FLock.
        /// </summary>
        protected internal ArrayList FContexts;
        /// <summary>
        /// Reader/writer lock for FKeys and FContexts. Each WaitToWrite or WaitToRead is paired
        /// with Done in a finally block, so an exception inside the guarded section cannot leave
        /// the lock held.
        /// </summary>
        protected internal SBSharedResource.TElSharedResource FLock;
        /// <summary>
        /// Read by DecryptPKI. When decryption through the base RSA provider named in the
        /// certificate fails, the same container is tried once more through the enhanced provider.
        /// Init turns this on.
        /// </summary>
        protected internal bool FTryEnhancedCryptoProvider;
        /// <summary>
        /// Chooses how SignHashWithKeySpec sizes a signature. When true, CryptoAPI is asked for the
        /// exact length. When false, a fixed 16 KB ceiling is used, so callers must offer at least
        /// that much output space.
        /// </summary>
        protected internal bool FNativeSizeCalculation;
        /// <summary>
        /// Returned as an integer buffer by GetProviderProp for the window-handle property. Init
        /// sets it to zero.
        /// </summary>
        protected internal uint FWindowHandle;
        /// <summary>
        /// Ordered list of TElWin32ProviderInfo objects. The order set in RefreshProviderInfos
        /// decides which provider wins when several support an algorithm, because every scan stops
        /// at the first match.
        /// </summary>
        protected internal ArrayList FProviderInfos;
        /// <summary>
        /// Text of the last signing failure. SignPKI and SignHashWithKeySpec fill it, and SignFinal
        /// appends it to the exception it throws.
        /// </summary>
        protected internal string FLastSigningError;

        // CryptoAPI provider types
        private const uint PROV_RSA_FULL = 1;
        private const uint PROV_RSA_SIG = 2;
        private const uint PROV_DSS = 3;
        private const uint PROV_RSA_SCHANNEL = 12;
        private const uint PROV_DSS_DH = 13;
        private const uint PROV_EC_ECDSA_SIG = 14;
        private const uint PROV_EC_ECNRA_SIG = 15;
        private const uint PROV_EC_ECDSA_FULL = 16;
        private const uint PROV_EC_ECNRA_FULL = 17;
        private const uint PROV_DH_SCHANNEL = 18;
        private const uint PROV_RSA_AES = 24;
        private const uint PROV_GOST_94_DH = 71;
        private const uint PROV_GOST_2001_DH = 75;

        // CryptoAPI constants
        private const uint CERT_KEY_PROV_INFO_PROP_ID = 2;
        /// <summary>
        /// The two key slots of a CryptoAPI key container. Sign, verify and public-key encrypt code
        /// tries one slot and falls back to the other, because a certificate's key may live in
        /// either.
        /// </summary>
        private const uint AT_KEYEXCHANGE = 1;
        private const uint AT_SIGNATURE = 2;
        private const uint CALG_MD2 = 0x8001;
        private const uint CALG_MD5 = 0x8003;
        private const uint CALG_SHA1 = 0x8004;
        private const uint CALG_SSL3_SHAMD5 = 0x8008;
        private const uint CALG_HMAC = 0x8009;
        private const uint CALG_SHA_256 = 0x800C;
        private const uint CALG_SHA_384 = 0x800D;
        private const uint CALG_SHA_512 = 0x800E;
        /// <summary>
        /// Used in both directions: SignPKI and VerifyPKI write a precomputed digest into a hash
        /// object with it, and HashFinal reads the finished digest with it.
        /// </summary>
        private const uint HP_HASHVAL = 2;
        /// <summary>
        /// HashFinal reads this parameter into a 4-byte buffer and assembles the digest length from
        /// it little-endian.
        /// </summary>
        private const uint HP_HASHSIZE = 4;
        private const uint HP_HMAC_INFO = 5;
        /// <summary>
        /// First byte of the key blob HashInit builds when it imports an HMAC key.
        /// </summary>
        private const byte PLAINTEXTKEYBLOB = 8;
        /// <summary>
        /// Import flag passed to CryptImportKey for the HMAC key blob in HashInit.
        /// </summary>
        private const uint CRYPT_IPSEC_HMAC_KEY = 0x100;
        /// <summary>
        /// The error VerifyPKI turns into SB_VR_INVALID_SIGNATURE. Every other verification error
        /// is thrown as an exception instead.
        /// </summary>
        private const int NTE_BAD_SIGNATURE = -2146893818;

        // Algorithm identifiers
        private const int SB_ALGORITHM_CNT_RC4 = 28673;
        private const int SB_ALGORITHM_CNT_DES = 28674;
        private const int SB_ALGORITHM_CNT_3DES = 28675;
        private const int SB_ALGORITHM_CNT_RC2 = 28676;
        private const int SB_ALGORITHM_CNT_AES128 = 28677;
        private const int SB_ALGORITHM_CNT_AES192 = 28678;
        private const int SB_ALGORITHM_CNT_AES256 = 28679;
        /// <summary>
        /// Generic symmetric constant. IsAlgorithmSupported treats it as matching any symmetric
        /// algorithm of any enabled provider.
        /// </summary>
        private const int SB_ALGORITHM_CNT_SYMMETRIC = 28706;
        private const int SB_ALGORITHM_DGST_SHA1 = 28929;
        private const int SB_ALGORITHM_DGST_MD5 = 28930;
        private const int SB_ALGORITHM_DGST_MD2 = 28931;
        private const int SB_ALGORITHM_DGST_SHA256 = 28932;
        private const int SB_ALGORITHM_DGST_SHA384 = 28933;
        private const int SB_ALGORITHM_DGST_SHA512 = 28934;
        private const int SB_ALGORITHM_DGST_SSL3 = 28939;
        private const int SB_ALGORITHM_MAC_HMAC = 29448;
        private const int SB_ALGORITHM_PKA_RSA = 29697;
        private const int SB_ALGORITHM_PKA_DSA = 29698;
        /// <summary>
        /// Sentinel from the OID lookups. TryDecodeASN1EncodedHash keeps the caller's hash
        /// algorithm when it sees this value, and HashInit(OID) throws on it.
        /// </summary>
        private const int SB_ALGORITHM_UNKNOWN = 32767;

        // Symmetric modes and padding
        private const int SB_SYMENC_MODE_DEFAULT = 0;
        private const int SB_SYMENC_MODE_BLOCK = 1;
        private const int SB_SYMENC_MODE_CBC = 2;
        /// <summary>
        /// With this padding, DecryptUpdate holds back the last decrypted block in FSpool so
        /// DecryptFinal can strip the padding from it.
        /// </summary>
        private const int SB_SYMENC_PADDING_PKCS5 = 1;

        // Operation types
        private const int SB_OPTYPE_ENCRYPT = 1;
        private const int SB_OPTYPE_DECRYPT = 2;
        /// <summary>
        /// The only signing operation type this provider accepts; SignInit throws unless Detached
        /// is true.
        /// </summary>
        private const int SB_OPTYPE_SIGN_DETACHED = 4;
        private const int SB_OPTYPE_VERIFY = 5;
        private const int SB_OPTYPE_VERIFY_DETACHED = 6;
        private const int SB_OPTYPE_HASH = 7;
        /// <summary>
        /// For this operation IsOperationSupported checks the algorithm with operation 0 and
        /// returns on the first provider that has it.
        /// </summary>
        private const int SB_OPTYPE_KEY_CREATE = 11;

        // Algorithm class and verification results
        private const int SB_ALGCLASS_PUBLICKEY = 3;
        /// <summary>
        /// Verification results returned by VerifyPKI and cached by VerifyFinal in
        /// FOperationResult.
        /// </summary>
        private const int SB_VR_SUCCESS = 0;
        private const int SB_VR_INVALID_SIGNATURE = 1;
        private const int SB_VR_FAILURE = 3;

        // ASN.1 tags
        private const int SB_ASN1_OCTETSTRING = 4;
        private const int SB_ASN1_SEQUENCE = 48;

        /// <summary>
        /// Enables the one retry through the enhanced provider in DecryptPKI; takes effect on the
        /// next decryption.
        /// </summary>
        public bool TryEnhancedCryptoProvider
        {
            get
            {
                return FTryEnhancedCryptoProvider;
            }
            set
            {
                FTryEnhancedCryptoProvider = value;
            }
        }

        /// <summary>
        /// Switches SignHashWithKeySpec between an exact size query and the fixed 16 KB buffer;
        /// takes effect on the next signing call.
        /// </summary>
        public bool NativeSizeCalculation
        {
            get
            {
                return FNativeSizeCalculation;
            }
            set
            {
                FNativeSizeCalculation = value;
            }
        }

        /// <summary>
        /// Treats a null array as empty. This lets spools and optional buffers that were never
        /// allocated be measured without null checks. For example, an unset FSpool gives 0.
        /// </summary>
        private static int BufferLength(byte[] Buffer)
        {
            if (Buffer != null)
                return Buffer.Length;
            else
                return 0;
        }

        /// <summary>
        /// Rebuilds the provider list from the option flags. It disposes the old entries first, so
        /// calling it twice does not duplicate providers. Only providers whose
        /// TElWin32ProviderInfo.Init succeeds are kept, and the order of these checks is the search
        /// order every later scan uses.
        /// </summary>
        protected internal void RefreshProviderInfos()
        {
            ClearProviderInfos();
            // The cast relies on CreateOptions producing TElWin32CryptoProviderOptions. Options of
            // any other type would make LOptions null and the next line throw.
            TElWin32CryptoProviderOptions LOptions = Options as TElWin32CryptoProviderOptions;
            if (LOptions.FUseBaseCSP)
                this.AddProviderInfo(PROV_RSA_FULL, "Microsoft Base Cryptographic Provider v1.0");
            if (LOptions.FUseStrongCSP)
                this.AddProviderInfo(PROV_RSA_FULL, "Microsoft Strong Cryptographic Provider");
            if (LOptions.FUseEnhancedCSP)
                this.AddProviderInfo(PROV_RSA_FULL, "Microsoft Enhanced Cryptographic Provider v1.0", true);
            // The AES-capable provider is tried under its first name, and the second name is tried
            // only if the first fails to initialise, so at most one AES entry is added.
            if (LOptions.FUseAESCSP)
                if (!this.AddProviderInfo(PROV_RSA_AES, "Microsoft Enhanced RSA and AES Cryptographic Provider", true))
                    this.AddProviderInfo(PROV_RSA_AES, "Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype)", true);
            if (LOptions.FUseDSSCSP)
                this.AddProviderInfo(PROV_DSS, "Microsoft Base DSS Cryptographic Provider");
            if (LOptions.FUseBaseDSSDHCSP)
                this.AddProviderInfo(PROV_DSS_DH, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider");
            if (LOptions.FUseEnhancedDSSDHCSP)
                this.AddProviderInfo(PROV_DSS_DH, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true);
            if (LOptions.FUseRSASchannelCSP)
                this.AddProviderInfo(PROV_RSA_SCHANNEL, "Microsoft RSA SChannel Cryptographic Provider");
            if (LOptions.FUseRSASignatureCSP)
                this.AddProviderInfo(PROV_RSA_SIG, "Microsoft RSA Signature Cryptographic Provider");
            if (LOptions.FUseECDSASigCSP)
                this.AddProviderInfo(PROV_EC_ECDSA_SIG, "");
            if (LOptions.FUseECNRASigCSP)
                this.AddProviderInfo(PROV_EC_ECNRA_SIG, "");
            if (LOptions.FUseECDSAFullCSP)
                this.AddProviderInfo(PROV_EC_ECDSA_FULL, "");
            if (LOptions.FUseECNRAFullCSP)
                this.AddProviderInfo(PROV_EC_ECNRA_FULL, "");
            if (LOptions.FUseDHSchannelCSP)
                this.AddProviderInfo(PROV_DH_SCHANNEL, "Microsoft DH SChannel Cryptographic Provider");
            if (LOptions.FUseCPGOST)
            {
                this.AddProviderInfo(PROV_GOST_94_DH, "Crypto-Pro GOST R 34.10-94 Cryptographic Service Provider");
                this.AddProviderInfo(PROV_GOST_2001_DH, "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider");
            }
        }

        /// <summary>
        /// Disposes every provider-info object before clearing the list, so their CryptoAPI handles
        /// are released and not just dropped. Runs without FLock, and an empty list skips the loop.
        /// </summary>
        protected internal void ClearProviderInfos()
        {
            int i;
            int stop;
            stop = FProviderInfos.Count - 1;
            i = 0;
            if (i <= stop)
            {
                do
                {
                    (FProviderInfos[i] as TElWin32ProviderInfo).Dispose();
                    i++;
                }
                while (i != stop + 1);
            };
            FProviderInfos.Clear();
        }

        /// <summary>
        /// Drops every key reference under the write lock. The keys themselves are not freed here,
        /// so anything still holding one keeps a usable object.
        /// </summary>
        protected internal void ClearKeys()
        {
            FLock.WaitToWrite();
            try
            {
                FKeys.Clear();
            }
            finally
            {
                FLock.Done();
            }
        }

        /// <summary>
        /// Drops every context reference under the write lock; like ClearKeys it does not free the
        /// context objects.
        /// </summary>
        protected internal void ClearContexts()
        {
            FLock.WaitToWrite();
            try
            {
                FContexts.Clear();
            }
            finally
            {
                FLock.Done();
            }
        }

        /// <summary>
        /// Creates and registers a key for an OID without asking IsAlgorithmSupported, unlike the
        /// public CreateKey overloads. AlgParams and Params are not used; only the algorithm
        /// constant from the OID is stored.
        /// </summary>
        protected internal SBCryptoProv.TElCustomCryptoKey InternalCreateKey(byte[] AlgOID, byte[] AlgParams, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params)
        {
            SBCryptoProv.TElCustomCryptoKey result;
            result = new TElWin32CryptoKey(this);
            (result as TElWin32CryptoKey).FAlgorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
            FLock.WaitToWrite();
            try
            {
                FKeys.Add(result);
            }
            finally
            {
                FLock.Done();
            }
            return result;
        }

        /// <summary>
        /// Decrypts an RSA block with a private key held by CryptoAPI. It returns false and sets
        /// OutSize to the needed size when OutSize is too small, which DecryptFinal uses as a size
        /// probe. The key is reached in one of three ways: a provider context cached on the key,
        /// the key-provider property of the key's certificate, or the key's own handle.
        /// </summary>
        protected internal bool DecryptPKI(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            int i;
            byte[] temps = null;
            IntPtr providerHandle;
            IntPtr HashContext;
            SBWinCrypt._CRYPT_KEY_PROV_INFO KeyInfo;
            string cntrName;
            string provName;
            uint hProv;
            uint hKey = 0;
            uint dcSize = 0;
            IntPtr pData;
            TElWin32CryptoContext winCtx;
            bool xoaep;
            bool useCachedCert;
            bool result;
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            winCtx = Context as TElWin32CryptoContext;
            // OAEP is handled outside CryptoAPI; the result and OutSize come entirely from
            // DecryptPKIOAEP.
            if (winCtx.FUseOAEP)
            {
                xoaep = DecryptPKIOAEP(Context, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize);
                result = xoaep;
                return result;
            }
            result = false;
            // Needed size is the modulus length in whole bytes, ((Bits - 1) >> 3) + 1. For
            // example, Bits 2048 gives 255 + 1 = 256 and Bits 1023 gives 127 + 1 = 128.
            // DecryptFinal passes OutSize 0 first, so it always lands here on its probe call.
            if (OutSize < ((winCtx.FKey.Bits - 1) >> 3) + 1)
            {
                OutSize = ((winCtx.FKey.Bits - 1) >> 3) + 1;
                return result;
            }
            // CryptDecrypt takes the ciphertext in little-endian order, so the input is copied in
            // reverse into temps; for example, bytes 01 02 03 become 03 02 01. Size 0 skips the
            // loop and leaves temps empty.
            SBUtils.__Global.SetLength(ref temps, Size);
            int stop;
            stop = Size - 1;
            i = 0;
            if (i <= stop)
            {
                do
                {
                    temps[i] = Buffer[Size - i - 1];
                    i++;
                }
                while (i != stop + 1);
            };
            providerHandle = (IntPtr)0;
            // A key bound to a certificate context is decrypted through the container named in
            // that certificate. Otherwise the key's own CryptoAPI key handle is used directly.
            if ((IntPtr)(winCtx.FKey as TElWin32CryptoKey).FCertContext != (IntPtr)(0))
            {
                providerHandle = (winCtx.FKey as TElWin32CryptoKey).FCertContext;
                useCachedCert = true;
            }
            else
            {
                useCachedCert = false;
            };
            if (useCachedCert)
            {
                // Reuses the provider context and key slot an earlier call stored on the key, but
                // only when caching is enabled and a context was actually stored. This skips the
                // certificate property lookup and CryptAcquireContext.
                if (((FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts) && ((winCtx.FKey as TElWin32CryptoKey).FCachedProv != (uint)0))
                {
                    // A private-key handle is fetched from the cached context for this call only
                    // and destroyed right after decrypting; the cached context itself stays open
                    // on the key.
                    if (SBWinCrypt.__Global.CryptGetUserKey((winCtx.FKey as TElWin32CryptoKey).FCachedProv, (winCtx.FKey as TElWin32CryptoKey).FCachedKeySpec, ref hKey) != 0)
                    {
                        uint loc1;
                        if (temps != null)
                            loc1 = (uint)temps.Length;
                        else
                            loc1 = 0;
                        dcSize = loc1;
                        // CryptDecrypt works in place, so the reversed ciphertext is copied to
                        // unmanaged memory. dcSize goes in as the ciphertext length and comes back
                        // as the plaintext length, which becomes OutSize.
                        pData = Marshal.AllocCoTaskMem((int)dcSize);
                        Marshal.Copy(temps, 0, pData, (int)dcSize);
                        if (SBWinCrypt.__Global.CryptDecrypt(hKey, (uint)0, 1, 0, pData, ref dcSize) != 0)
                        {
                            Marshal.Copy(pData, OutBuffer, OutStartIndex, (int)dcSize);
                            OutSize = (int)dcSize;
                            result = true;
                        };
                        Marshal.FreeCoTaskMem(pData);
                        SBWinCrypt.__Global.CryptDestroyKey(hKey);
                    };
                }
                else
                {
                    // Two-call pattern: the first call with a null buffer only fills dcSize with
                    // the property size, and the second call reads the property into memory of
                    // that size.
                    SBWinCrypt.__Global.CertGetCertificateContextProperty(providerHandle, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref dcSize);
                    HashContext = Marshal.AllocCoTaskMem((int)dcSize);
                    if (SBWinCrypt.__Global.CertGetCertificateContextProperty(providerHandle, CERT_KEY_PROV_INFO_PROP_ID, HashContext, ref dcSize) != 0)
                    {
                        hProv = 0;
                        KeyInfo = new SBWinCrypt._CRYPT_KEY_PROV_INFO();
                        // The property holds a CRYPT_KEY_PROV_INFO whose container name, provider
                        // name, provider type, flags and key slot are used to reopen the private
                        // key.
                        Marshal.PtrToStructure(HashContext, KeyInfo);
                        cntrName = Marshal.PtrToStringUni(KeyInfo.pwszContainerName);
                        provName = Marshal.PtrToStringUni(KeyInfo.pwszProvName);
                        // Opens the certificate's key container in the provider named by the
                        // certificate; if this fails, result stays false and only the
                        // enhanced-provider retry below can still succeed.
                        if (SBWinCrypt.__Global.CryptAcquireContext(ref hProv, cntrName, provName, KeyInfo.dwProvType, KeyInfo.dwFlags) != 0)
                        {
                            if (SBWinCrypt.__Global.CryptGetUserKey(hProv, KeyInfo.dwKeySpec, ref hKey) != 0)
                            {
                                uint loc2;
                                if (temps != null)
                                    loc2 = (uint)temps.Length;
                                else
                                    loc2 = 0;
                                dcSize = loc2;
                                pData = Marshal.AllocCoTaskMem((int)dcSize);
                                Marshal.Copy(temps, 0, pData, (int)dcSize);
                                if (SBWinCrypt.__Global.CryptDecrypt(hKey, (uint)0, 1, 0, pData, ref dcSize) != 0)
                                {
                                    Marshal.Copy(pData, OutBuffer, OutStartIndex, (int)dcSize);
                                    OutSize = (int)dcSize;
                                    result = true;
                                };
                                Marshal.FreeCoTaskMem(pData);
                                SBWinCrypt.__Global.CryptDestroyKey(hKey);
                            };
                            // With caching on, ownership of hProv passes to the key, which keeps
                            // it for later calls together with the key slot. Otherwise the context
                            // is released here so no handle outlives the call.
                            if ((FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts)
                            {
                                (winCtx.FKey as TElWin32CryptoKey).FCachedProv = hProv;
                                (winCtx.FKey as TElWin32CryptoKey).FCachedKeySpec = KeyInfo.dwKeySpec;
                            }
                            else
                            {
                                if (hProv != 0)
                                    SBWinCrypt.__Global.CryptReleaseContext(hProv, (uint)0);
                            };
                        }; // if CryptAcquireContext(hProv, cntrName, provName, KeyInfo^.dwProvType, KeyInfo^.dwFlags)  <> 0 
                        // Second attempt through the enhanced provider for the same container,
                        // only after a failed attempt whose certificate named the base RSA
                        // provider and only when TryEnhancedCryptoProvider is set. The caching or
                        // release rules are the same as above.
                        if ((!result) && (FTryEnhancedCryptoProvider) && (provName == "Microsoft Base Cryptographic Provider v1.0"))
                        {
                            if (SBWinCrypt.__Global.CryptAcquireContext(ref hProv, cntrName, "Microsoft Enhanced Cryptographic Provider v1.0", KeyInfo.dwProvType, KeyInfo.dwFlags) != 0)
                            {
                                if (SBWinCrypt.__Global.CryptGetUserKey(hProv, KeyInfo.dwKeySpec, ref hKey) != 0)
                                {
                                    uint loc3;
                                    if (temps != null)
                                        loc3 = (uint)temps.Length;
                                    else
                                        loc3 = 0;
                                    dcSize = loc3;
                                    pData = Marshal.AllocCoTaskMem((int)dcSize);
                                    Marshal.Copy(temps, 0, pData, (int)dcSize);
                                    if (SBWinCrypt.__Global.CryptDecrypt(hKey, (uint)0, 1, 0, pData, ref dcSize) != 0)
                                    {
                                        Marshal.Copy(pData, OutBuffer, OutStartIndex, (int)dcSize);
                                        OutSize = (int)dcSize;
                                        result = true;
                                    };
                                    Marshal.FreeCoTaskMem(pData);
                                    SBWinCrypt.__Global.CryptDestroyKey(hKey);
                                };
                                if ((FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts)
                                {
                                    (winCtx.FKey as TElWin32CryptoKey).FCachedProv = hProv;
                                    (winCtx.FKey as TElWin32CryptoKey).FCachedKeySpec = KeyInfo.dwKeySpec;
                                }
                                else
                                {
                                    if (hProv != 0)
                                        SBWinCrypt.__Global.CryptReleaseContext(hProv, (uint)0);
                                };
                            }; // if CryptAcquireContext(hProv, cntrName, "Microsoft Enhanced Cryptographic Provider v1.0", KeyInfo^.dwProvType, KeyInfo^.dwFlags)  <> 0 
                        }; // if (!Result) and (FTryEnhancedCryptoProvider) and (provName == "Microsoft Base Cryptographic Provider v1.0") 
                    }; // if CertGetCertificateContextProperty(providerHandle, CERT_KEY_PROV_INFO_PROP_ID, HashContext, dcSize)  <> 0 
                    // Frees the property buffer on every path through the certificate branch,
                    // whether or not any context was opened.
                    Marshal.FreeCoTaskMem(HashContext);
                }; // if (FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts && (winCtx.FKey as TElWin32CryptoKey).FCachedProv <> 0  
            }
            else
            {
                // Key without a certificate: the key's own handle decrypts directly and is not
                // destroyed, because the key owns it.
                uint loc4;
                if (temps != null)
                    loc4 = (uint)temps.Length;
                else
                    loc4 = 0;
                dcSize = loc4;
                pData = Marshal.AllocCoTaskMem((int)dcSize);
                Marshal.Copy(temps, 0, pData, (int)dcSize);
                if (SBWinCrypt.__Global.CryptDecrypt((winCtx.FKey as TElWin32CryptoKey).FHandle, (uint)0, 1, 0, pData, ref dcSize) != 0)
                {
                    Marshal.Copy(pData, OutBuffer, OutStartIndex, (int)dcSize);
                    OutSize = (int)dcSize;
                    result = true;
                };
                Marshal.FreeCoTaskMem(pData);
            }; // if useCachedCert 
            return result;
        }

        /// <summary>
        /// Performs OAEP decryption in another provider: exports the private key, imports it into a
        /// key of a provider the manager picks for RSA decryption with OAEP parameters, and
        /// decrypts there. The needed size is (Bits &gt;&gt; 3) + 1; for example, 2048 bits gives
        /// 257. A non-exportable key throws instead of returning false.
        /// </summary>
        protected internal bool DecryptPKIOAEP(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            SBCryptoProv.TElCustomCryptoKey k;
            SBCryptoProv.TElCustomCryptoProvider p;
            int keySize;
            byte[] temps = null;
            SBCryptoProv.TElCPParameters pars;
            TElWin32CryptoContext winCtx;
            int es;
            bool result = false;
            es = ((Context as TElWin32CryptoContext).FKey.Bits >> 3) + 1;
            if (OutSize < es)
            {
                OutSize = es;
                return result;
            };
            winCtx = Context as TElWin32CryptoContext;
            if (!winCtx.FKey.IsExportable)
                throw new EElWin32CryptoProviderError("Failed to export secret key");
            pars = new SBCryptoProv.TElCPParameters();
            try
            {
                this.FillOAEPParams(pars, winCtx);
                // The manager chooses any registered provider that can decrypt RSA with these
                // parameters; the key and all data go to that provider from here on.
                p = GetCryptoProviderManager().GetSuitableProvider(SB_OPTYPE_DECRYPT, SB_ALGORITHM_PKA_RSA, 0, winCtx.FKey, pars);
                k = p.CreateKey(SB_ALGORITHM_PKA_RSA, 0, null);
                try
                {
                    keySize = 0;
                    // First export call with an empty buffer only reports keySize; the buffer is
                    // then sized and the second call writes the key material.
                    winCtx.FKey.ExportSecret(ref temps, 0, ref keySize, null);
                    SBUtils.__Global.SetLength(ref temps, keySize);
                    winCtx.FKey.ExportSecret(ref temps, 0, ref keySize, null);
                    k.ImportSecret(temps, 0, keySize, null);
                    p.Decrypt(SB_ALGORITHM_PKA_RSA, 0, k, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize, pars, null, null);
                    result = true;
                }
                finally
                {
                    // The imported key is released through the provider that created it, even when
                    // decryption throws.
                    p.ReleaseKey(ref k);
                }; // try 
            }
            finally
            {
                // The parameter object is freed on every exit, including exceptions from provider
                // selection or decryption.
                object LocalObject = pars;
                SBUtils.__Global.FreeAndNil(ref LocalObject);
                pars = LocalObject as SBCryptoProv.TElCPParameters;
            }; // try 
            return result;
        }

        /// <summary>
        /// Signs a digest with a private key held by CryptoAPI. It maps the hash algorithm to a
        /// CryptoAPI identifier and opens or reuses a provider context for the key. It loads the
        /// digest into a hash object and signs it with one key slot, then the other. A too-small
        /// OutSize returns false with OutSize set to the needed length. Any other failure returns
        /// false with the reason in FLastSigningError.
        /// </summary>
        protected internal bool SignPKI(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            uint algid;
            uint hHash = 0;
            uint keySpec = 0;
            uint altKeySpec;
            IntPtr providerHandle;
            IntPtr AttrPointer;
            uint providerHandle2;
            uint hAESCSP;
            GCHandle OutBufPin = default(GCHandle);
            bool signAES;
            bool useCachedCert;
            bool hashCreated;
            SBWinCrypt._CRYPT_KEY_PROV_INFO attributes;
            string cntrName;
            string provName;
            int Result;
            GCHandle BufPin;
            byte[] hash;
            uint dcSize = 0;
            bool done2;
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
            // PSS signatures are produced outside CryptoAPI by SignPKIPSS, which also handles
            // sizing.
            if (winCtx.FUsePSS)
            {
                bool result = SignPKIPSS(Context, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize);
                return result;
            }
            bool rv = false;
            // Cleared first so the message SignFinal reports always belongs to this attempt.
            FLastSigningError = "";
            // Without the algorithm prefix option the input may be a DER DigestInfo. The raw
            // digest is then pulled out, and the context's hash algorithm is updated from the OID
            // it carries. With the prefix option the bytes are used unchanged.
            if (!winCtx.FUseAlgorithmPrefix)
                hash = TryDecodeASN1EncodedHash(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref winCtx.FHashAlgorithm);
            else
                hash = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
            keySpec = 0;
            altKeySpec = 0;
            done2 = false;
            providerHandle = (IntPtr)0;
            if ((IntPtr)(winCtx.FKey as TElWin32CryptoKey).FCertContext != (IntPtr)(0))
            {
                providerHandle = (winCtx.FKey as TElWin32CryptoKey).FCertContext;
                useCachedCert = true;
            }
            else
            {
                useCachedCert = false;
            };
            // Maps the library hash constant to the CryptoAPI algorithm id. An unsupported hash
            // throws here, before any provider context has been opened.
            switch (winCtx.FHashAlgorithm)
            {
                case SB_ALGORITHM_DGST_SHA1:
                    algid = CALG_SHA1;
                    break;

                case SB_ALGORITHM_DGST_MD5:
                    algid = CALG_MD5;
                    break;

                case SB_ALGORITHM_DGST_MD2:
                    algid = CALG_MD2;
                    break;

                case SB_ALGORITHM_DGST_SHA256:
                    algid = CALG_SHA_256;
                    break;

                case SB_ALGORITHM_DGST_SHA384:
                    algid = CALG_SHA_384;
                    break;

                case SB_ALGORITHM_DGST_SHA512:
                    algid = CALG_SHA_512;
                    break;

                case SB_ALGORITHM_DGST_SSL3:
                    algid = CALG_SSL3_SHAMD5;
                    break;

                default:
                    throw new EElWin32CryptoProviderError(String.Format("Unsupported hash algorithm ({0})", winCtx.FHashAlgorithm));
            }; // case 
            // SHA-256, SHA-384 and SHA-512 hash objects may not be available in the key's own
            // provider. For these, an extra context of the AES provider type is kept as a second
            // place to create the hash.
            signAES = (winCtx.FHashAlgorithm == SB_ALGORITHM_DGST_SHA256) || (winCtx.FHashAlgorithm == SB_ALGORITHM_DGST_SHA384) || (winCtx.FHashAlgorithm == SB_ALGORITHM_DGST_SHA512);
            hAESCSP = 0;
            providerHandle2 = 0;
            if (useCachedCert)
            {
                // Cached path: the context, key slot and AES context stored on the key by an
                // earlier call are reused. done2 stays false, so the finally block does not
                // release a context this call did not open.
                if (((FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts) && ((winCtx.FKey as TElWin32CryptoKey).FCachedProv != (uint)0))
                {
                    providerHandle2 = (winCtx.FKey as TElWin32CryptoKey).FCachedProv;
                    if (signAES)
                    {
                        hAESCSP = (winCtx.FKey as TElWin32CryptoKey).FCachedAESProv;
                        // The AES context is opened on demand from the key's certificate and
                        // stored on the key only when the acquisition succeeds.
                        if ((hAESCSP == (uint)0) && (winCtx.FKey as TElWin32CryptoKey).AcquireCertificateContextAES(ref hAESCSP))
                            (winCtx.FKey as TElWin32CryptoKey).FCachedAESProv = hAESCSP;
                    }; // if signAES 
                    keySpec = (winCtx.FKey as TElWin32CryptoKey).FCachedKeySpec;
                    // The alternative slot is always the other of the two, so a certificate whose
                    // key lives in the other slot can still sign.
                    if (keySpec == AT_SIGNATURE)
                    {
                        altKeySpec = AT_KEYEXCHANGE;
                    }
                    else
                    {
                        altKeySpec = AT_SIGNATURE;
                    }; // if keySpec = AT_SIGNATURE 
                    done2 = false;
                }
                else
                {
                    // Same two-call property read as in DecryptPKI: the first call gives the size
                    // and the second fills the buffer, which is freed in the finally block below.
                    SBWinCrypt.__Global.CertGetCertificateContextProperty(providerHandle, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref dcSize);
                    AttrPointer = Marshal.AllocCoTaskMem((int)dcSize);
                    try
                    {
                        if (SBWinCrypt.__Global.CertGetCertificateContextProperty(providerHandle, CERT_KEY_PROV_INFO_PROP_ID, AttrPointer, ref dcSize) != 0)
                        {
                            attributes = new SBWinCrypt._CRYPT_KEY_PROV_INFO();
                            Marshal.PtrToStructure(AttrPointer, attributes);
                            cntrName = Marshal.PtrToStringUni(attributes.pwszContainerName);
                            provName = Marshal.PtrToStringUni(attributes.pwszProvName);
                            // done2 records that this call opened providerHandle2 itself, which
                            // decides in the final block whether it is cached on the key or
                            // released.
                            if (SBWinCrypt.__Global.CryptAcquireContext(ref providerHandle2, cntrName, provName, attributes.dwProvType, attributes.dwFlags) != 0)
                                done2 = true;
                            if (signAES)
                                SBWinCrypt.__Global.CryptAcquireContext(ref hAESCSP, cntrName, "", PROV_RSA_AES, attributes.dwFlags);
                            keySpec = attributes.dwKeySpec;
                            if (keySpec == AT_SIGNATURE)
                            {
                                altKeySpec = AT_KEYEXCHANGE;
                            }
                            else
                            {
                                altKeySpec = AT_SIGNATURE;
                            } // if keySpec = AT_SIGNATURE
                        }; // if CertGetCertificateContextProperty(providerHandle, CERT_KEY_PROV_INFO_PROP_ID, AttrPointer, dcSize) <> 0 
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(AttrPointer);
                    }; // try 
                }; // if (FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts && (winCtx.FKey as TElWin32CryptoKey).FCachedProv <> 0 
            }
            else
            {
                // Key without a certificate: the key's own provider context is used, trying the
                // key-exchange slot first and the signature slot second.
                providerHandle2 = (winCtx.FKey as TElWin32CryptoKey).FProv;
                keySpec = AT_KEYEXCHANGE;
                altKeySpec = AT_SIGNATURE;
            }; // if useCachedCert 
            // No usable context means nothing can be signed. Any AES context opened above is
            // released, and false is returned with the reason stored.
            if (providerHandle2 == (uint)0)
            {
                if (hAESCSP != (uint)0)
                    SBWinCrypt.__Global.CryptReleaseContext(hAESCSP, (uint)0);
                FLastSigningError = "Failed to acquire key context";
                return rv;
            }; // if providerHandle2 = 0 
            try
            {
                // The hash object is created in the key's provider first. For SHA-2 digests the
                // AES context is tried when that fails, and the key slots are still looked up in
                // providerHandle2.
                hashCreated = SBWinCrypt.__Global.CryptCreateHash(providerHandle2, algid, (uint)0, 0, ref hHash) != 0;
                if ((!hashCreated) && (signAES) && (hAESCSP != (uint)0))
                    hashCreated = SBWinCrypt.__Global.CryptCreateHash(hAESCSP, algid, (uint)0, 0, ref hHash) != 0;
                if (hashCreated)
                {
                    BufPin = GCHandle.Alloc(hash, GCHandleType.Pinned);
                    try
                    {
                        // HP_HASHVAL installs the already computed digest as the hash value, so no
                        // data is hashed here; the digest length must match the chosen algorithm
                        // or CryptoAPI rejects it.
                        if (SBWinCrypt.__Global.CryptSetHashParam(hHash, HP_HASHVAL, Marshal.UnsafeAddrOfPinnedArrayElement(hash, 0), 0) != 0)
                        {
                            // Keeps the caller's capacity. SignHashWithKeySpec sets OutSize to 0
                            // only when signing itself failed. In that case the other key slot is
                            // tried with the original capacity. A too-small buffer leaves OutSize
                            // at the needed length and skips the retry.
                            Result = OutSize;
                            rv = this.SignHashWithKeySpec(hHash, keySpec, ref OutBuffer, OutStartIndex, ref OutSize, Context, ref OutBufPin);
                            if ((!rv) && (OutSize == 0))
                            {
                                OutSize = Result;
                                rv = this.SignHashWithKeySpec(hHash, altKeySpec, ref OutBuffer, OutStartIndex, ref OutSize, Context, ref OutBufPin);
                            };
                        }; // if CryptSetHashParam(hHash, HP_HASHVAL, Marshal.UnsafeAddrOfPinnedArrayElement(hash, 0), 0) <> 0 
                    }
                    finally
                    {
                        BufPin.Free();
                    }; // try 
                    SBWinCrypt.__Global.CryptDestroyHash(hHash);
                }
                else
                {
                    this.FLastSigningError = String.Format("Win32 error: {0}", Marshal.GetLastWin32Error());
                }; // if hashCreated 
            }
            finally
            {
                // Stores the contexts on the key only when caching is on, nothing is cached yet,
                // and this call opened the context itself. Otherwise a context opened here is
                // released, and the AES context is either kept on the key or released according to
                // the caching option.
                if (((FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts) && ((winCtx.FKey as TElWin32CryptoKey).FCachedProv == (uint)0) && done2)
                {
                    (winCtx.FKey as TElWin32CryptoKey).FCachedProv = providerHandle2;
                    (winCtx.FKey as TElWin32CryptoKey).FCachedKeySpec = keySpec;
                    (winCtx.FKey as TElWin32CryptoKey).FCachedAESProv = hAESCSP;
                }
                else
                {
                    if (done2)
                        SBWinCrypt.__Global.CryptReleaseContext(providerHandle2, (uint)0);
                    if ((FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts)
                    {
                        (winCtx.FKey as TElWin32CryptoKey).FCachedAESProv = hAESCSP;
                    }
                    else
                    {
                        SBWinCrypt.__Global.CryptReleaseContext(hAESCSP, (uint)0);
                    }; // if (FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts 
                }; // if (FOptions as TElWin32CryptoProviderOptions).FCacheKeyContexts && FCachedProv = 0 && done2 
            };
            return rv;
        }

        /// <summary>
        /// Produces an RSA-PSS signature in another provider: exports the private key, imports it
        /// into a key of a provider the manager picks for detached RSA signing with PSS parameters,
        /// and signs there. The needed size is (Bits &gt;&gt; 3) + 1, for example 257 for a
        /// 2048-bit key, and a non-exportable key throws.
        /// </summary>
        protected internal bool SignPKIPSS(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            SBCryptoProv.TElCustomCryptoKey k;
            SBCryptoProv.TElCustomCryptoProvider p;
            int keySize;
            byte[] temps = null;
            SBCryptoProv.TElCPParameters pars;
            TElWin32CryptoContext winCtx;
            int es;
            bool result = false;
            es = ((Context as TElWin32CryptoContext).FKey.Bits >> 3) + 1;
            if (OutSize < es)
            {
                OutSize = es;
                return result;
            };
            winCtx = Context as TElWin32CryptoContext;
            if (!winCtx.FKey.IsExportable)
                throw new EElWin32CryptoProviderError("Failed to export secret key");
            pars = new TElCPParameters();
            try
            {
                this.FillPSSParams(pars, winCtx);
                p = GetCryptoProviderManager().GetSuitableProvider(SB_OPTYPE_SIGN_DETACHED, SB_ALGORITHM_PKA_RSA, 0, winCtx.FKey, pars);
                k = p.CreateKey(SB_ALGORITHM_PKA_RSA, 0, null);
                try
                {
                    keySize = 0;
                    // Export size query first, then the export into a buffer of that size, as in
                    // DecryptPKIOAEP.
                    winCtx.FKey.ExportSecret(ref temps, 0, ref keySize, null);
                    SBUtils.__Global.SetLength(ref temps, keySize);
                    winCtx.FKey.ExportSecret(ref temps, 0, ref keySize, null);
                    k.ImportSecret(temps, 0, keySize, null);
                    p.Sign(SB_ALGORITHM_PKA_RSA, k, true, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize, pars, null, null);
                    result = true;
                }
                finally
                {
                    // The imported key is released through the signing provider even when Sign
                    // throws.
                    p.ReleaseKey(ref k);
                }; // try 
            }
            finally
            {
                object LocalObject = pars;
                SBUtils.__Global.FreeAndNil(ref LocalObject);
                pars = LocalObject as SBCryptoProv.TElCPParameters;
            }; // try 
            return result;
        }

        /// <summary>
        /// Verifies a signature against a digest with CryptoAPI and returns SB_VR_SUCCESS,
        /// SB_VR_INVALID_SIGNATURE or SB_VR_FAILURE. The signature is first converted to the
        /// little-endian layout CryptoAPI expects. Errors other than a bad signature are thrown,
        /// but only after every handle opened here has been closed.
        /// </summary>
        protected internal int VerifyPKI(SBCryptoProv.TElCustomCryptoContext Context, byte[] HashBuffer, byte[] SigBuffer)
        {
            byte[] magic = null;
            int SigSize;
            uint hash_alg;
            byte[] r = null, s = null;
            int Result = SB_VR_FAILURE;
            int errorCode;
            uint rv;
            int LastError;
            uint hHash = 0;
            uint hKey;
            GCHandle BufPin;
            bool useCachedCert;
            bool keyAcquired;
            uint pubKeySpec;
            uint providerHandle2;
            uint alternativeSpec;
            byte[] hash = null;
            int ix, rs, ri;
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
            SigSize = BufferLength(SigBuffer);
            // DSA signatures arrive DER-encoded and are rebuilt into a fixed 40-byte block: the
            // first decoded integer, byte-reversed, fills bytes 0-19, and the second fills bytes
            // 20-39, with zeros above each value. Each trimmed value must fit in 20 bytes.
            if (Context.Algorithm == SB_ALGORITHM_PKA_DSA)
            {
            ri = 0;
            rs = 0;
            // First decode call with empty arrays only reports the two lengths; the arrays are
            // sized and the second call fills them and throws on a malformed encoding.
            SBDSA.__Global.DecodeSignature(SigBuffer, ref s, ref ri, ref r, ref rs);
            SBUtils.__Global.SetLength(ref s, ri);
            SBUtils.__Global.SetLength(ref r, rs);
            if (!SBDSA.__Global.DecodeSignature(SigBuffer, ref s, ref ri, ref r, ref rs))
            {
                throw new EElWin32CryptoProviderError("Bad signature formatting");
            };
            s = __Global.TrimParam(s);
            r = __Global.TrimParam(r);
            SBUtils.__Global.SetLength(ref magic, 40);
            SBUtils.__Global.FillChar(magic, magic.Length, Convert.ToByte(0), 0);
            // Example: a first integer of 0A 0B gives magic[0] = 0B, magic[1] = 0A, and bytes 2-19
            // stay zero.
            ix = BufferLength(s); for (int i = 0; i < ix - 1 + 1; i++)
            {
                magic[i] = s[ix - i - 1];
            }; // for 
            ix = BufferLength(r); for (int i = 0; i < ix - 1 + 1; i++)
            {
                magic[20 + i] = r[ix - i - 1];
            }; // for 
            // The DSA path uses the given bytes as the digest without trying to unwrap a
            // DigestInfo.
            hash = SBUtils.__Global.CloneBuffer(HashBuffer, 0, BufferLength(HashBuffer));
            }
            else
            {
                // RSA signatures are reversed into little-endian order for CryptoAPI; a 256-byte
                // signature becomes a 256-byte block with its last byte first. An empty signature
                // skips the loop.
                SBUtils.__Global.SetLength(ref magic, SigSize);
                int stop;
                stop = SigSize - 1;
                ix = 0;
                if (ix <= stop)
                {
                    do
                    {
                        magic[ix] = SigBuffer[SigSize - ix - 1];
                        ix++;
                    }
                    while (ix != stop + 1);
                };
                // Same prefix rule as SignPKI: without the algorithm prefix option a DigestInfo is
                // unwrapped and may change the context's hash algorithm.
                if (!winCtx.FUseAlgorithmPrefix)
                {
                    hash = TryDecodeASN1EncodedHash(HashBuffer, ref winCtx.FHashAlgorithm);
                }
                else
                hash = SBUtils.__Global.CloneBuffer(HashBuffer, 0, BufferLength(HashBuffer));
            }; // if Context.Algorithm = SB_ALGORITHM_PKA_DSA
            // Unsupported hash algorithms throw before any CryptoAPI handle is opened, so nothing
            // needs releasing on this path.
            switch (winCtx.FHashAlgorithm)
            {
                case SB_ALGORITHM_DGST_SHA1: hash_alg = CALG_SHA1;
                break;
                case SB_ALGORITHM_DGST_MD5: hash_alg = CALG_MD5;
                break;
                case SB_ALGORITHM_DGST_MD2: hash_alg = CALG_MD2;
                break;
                case SB_ALGORITHM_DGST_SHA256: hash_alg = CALG_SHA_256;
                break;
                case SB_ALGORITHM_DGST_SHA384: hash_alg = CALG_SHA_384;
                break;
                case SB_ALGORITHM_DGST_SHA512: hash_alg = CALG_SHA_512;
                break;
                case SB_ALGORITHM_DGST_SSL3: hash_alg = CALG_SSL3_SHAMD5;
                break;
                default: throw new EElWin32CryptoProviderError(String.Format("Unsupported hash algorithm ({0})", winCtx.FHashAlgorithm));
            }; // case
            errorCode = 0;
            // A key with its own provider context uses it together with its cached key slot,
            // falling back to the signature slot when no valid slot is cached. Otherwise a
            // public-key context is opened from the certificate and released in the outer finally.
            providerHandle2 = (winCtx.FKey as TElWin32CryptoKey).FProv;
            if (providerHandle2 != (uint)0)
            {
                useCachedCert = false;
                pubKeySpec = (winCtx.FKey as TElWin32CryptoKey).FCachedKeySpec;
                if (!((pubKeySpec == AT_KEYEXCHANGE) || (pubKeySpec == AT_SIGNATURE)))
                {
                    pubKeySpec = AT_SIGNATURE;
                };
            }
            else
            {
                (winCtx.FKey as TElWin32CryptoKey).AcquireCertificateContextPub(ref providerHandle2);
                pubKeySpec = (winCtx.FKey as TElWin32CryptoKey).FLastPubKeySpec;
                useCachedCert = true;
            }; // if (winCtx.FKey as TElWin32CryptoKey).FProv <> 0 
            if (pubKeySpec == AT_SIGNATURE)
            {
                alternativeSpec = AT_KEYEXCHANGE;
            }
            else
            {
                alternativeSpec = AT_SIGNATURE;
            }; // if pubKeySpec = AT_SIGNATURE
            try
            {
                // The digest is installed into a fresh hash object with HP_HASHVAL, exactly as in
                // SignPKI, so the same digest bytes are compared on both sides.
                if (SBWinCrypt.__Global.CryptCreateHash(providerHandle2, hash_alg, (uint)0, 0, ref hHash) != 0)
                {
                    try
                    {
                        BufPin = GCHandle.Alloc(hash, GCHandleType.Pinned);
                        try
                        {
                            rv = SBWinCrypt.__Global.CryptSetHashParam(hHash, HP_HASHVAL, Marshal.UnsafeAddrOfPinnedArrayElement(hash, 0), 0);
                        }
                        finally
                        {
                            BufPin.Free();
                        }; // try 
                        if (rv != 0)
                        {
                            // A key handle already held by the key object is used and left open.
                            // Otherwise the key is fetched from either slot and destroyed after
                            // verifying, as tracked by keyAcquired.
                            hKey = (winCtx.FKey as TElWin32CryptoKey).FHandle;
                            if (hKey != (uint)0)
                            {
                                keyAcquired = false;
                            }
                            else
                            {
                                hKey = 0;
                                // Tries the preferred slot and, only if it fails, the alternative
                                // one. When both fail, hKey is 0 and CryptVerifySignature fails
                                // with an error that is thrown below.
                                if ((SBWinCrypt.__Global.CryptGetUserKey(providerHandle2, pubKeySpec, ref hKey) == 0) && (SBWinCrypt.__Global.CryptGetUserKey(providerHandle2, alternativeSpec, ref hKey) == 0))
                                {
                                    hKey = 0;
                                }; // if CryptGetUserKey(providerHandle, pubKeySpec, hKey) = 0 and CryptGetUserKey(providerHandle, alternativeSpec, hKey) = 0 
                                keyAcquired = hKey != (uint)0;
                            }; // if (winCtx.FKey as TElWin32CryptoKey).FHandle <> 0 
                            try
                            {
                                BufPin = GCHandle.Alloc(magic, GCHandleType.Pinned);
                                try
                                {
                                    rv = SBWinCrypt.__Global.CryptVerifySignature(hHash, Marshal.UnsafeAddrOfPinnedArrayElement(magic, 0), (uint)BufferLength(magic), hKey, IntPtr.Zero, 0);
                                }
                                finally
                                {
                                    BufPin.Free();
                                }; // try 
                                // A bad signature is an expected outcome and becomes
                                // SB_VR_INVALID_SIGNATURE; any other error code is kept in
                                // errorCode so it can be thrown after cleanup.
                                if (rv != 0)
                                {
                                    Result = SB_VR_SUCCESS;
                                }
                                else
                                {
                                    LastError = Marshal.GetLastWin32Error();
                                    if (LastError == NTE_BAD_SIGNATURE)
                                    {
                                        Result = SB_VR_INVALID_SIGNATURE;
                                    }
                                    else
                                    {
                                        errorCode = LastError;
                                    }; // if LastError = NTE_BAD_SIGNATURE
                                }; // if rv <> 0 
                            }
                            finally
                            {
                                if (keyAcquired)
                                    SBWinCrypt.__Global.CryptDestroyKey(hKey);
                            }; // try 
                        }
                        else
                        {
                            errorCode = Marshal.GetLastWin32Error();
                        }; // if rv <> 0 
                    }
                    finally
                    {
                        SBWinCrypt.__Global.CryptDestroyHash(hHash);
                    }; // try 
                }
                else
                {
                    errorCode = Marshal.GetLastWin32Error();
                }; // if CryptCreateHash(providerHandle, hash_alg, 0, 0, hHash) <> 0 
            }
            finally
            {
                if (useCachedCert)
                    SBWinCrypt.__Global.CryptReleaseContext(providerHandle2, (uint)0);
            }; // try 
            // Thrown only here, after every finally block above has destroyed the key and hash and
            // released any certificate context.
            if (errorCode != 0)
            {
                throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", errorCode));
            };
            return Result;
        }

        /// <summary>
        /// Unwraps a DER DigestInfo, SEQUENCE { AlgorithmIdentifier, OCTET STRING digest }, into
        /// the raw digest. When the OID maps to a known hash or signature algorithm, it sets
        /// DefHashAlgorithm to the hash it implies. Any input that does not match exactly comes
        /// back as an unchanged copy with DefHashAlgorithm untouched, so plain digests pass through
        /// safely.
        /// </summary>
        protected internal byte[] TryDecodeASN1EncodedHash(byte[] HashBuffer, ref int DefHashAlgorithm)
        {
            byte[] result;
            byte[] params_ = null;
            byte[] OID = null;
            SBASN1Tree.TElASN1ConstrainedTag sq;
            SBASN1Tree.TElASN1ConstrainedTag sq1;
            int alg;
            result = SBUtils.__Global.CloneBuffer(HashBuffer, 0, BufferLength(HashBuffer));
            sq = new SBASN1Tree.TElASN1ConstrainedTag();
            try
            {
                // The buffer must parse as exactly one top-level SEQUENCE; a raw 20-byte digest
                // fails here and is returned as is.
                if (!sq.LoadFromBuffer(HashBuffer) || (sq.Count != 1) || !sq.GetField(0).CheckType(SB_ASN1_SEQUENCE, true))
                    return result;
                sq1 = sq.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                // The inner SEQUENCE must hold exactly two items: an algorithm SEQUENCE followed
                // by an OCTET STRING.
                if ((sq1.Count != 2) || !sq1.GetField(0).CheckType(SB_ASN1_SEQUENCE, true) || !sq1.GetField(1).CheckType(SB_ASN1_OCTETSTRING, false))
                    return result;
                if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(sq1.GetField(0), ref OID, ref params_, false) != 0)
                    return result;
                // A signature-algorithm OID is turned into its hash algorithm. An OID that maps to
                // nothing leaves the caller's algorithm unchanged but still returns the extracted
                // digest.
                alg = SBUtils.__Global.GetAlgorithmByOID(OID, true);
                if (!SBUtils.__Global.IsHashAlgorithm(alg))
                    alg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(alg);
                if (alg != SB_ALGORITHM_UNKNOWN)
                    DefHashAlgorithm = alg;
                result = (sq1.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
            }
            finally
            {
                Object tempObject = sq;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                sq = tempObject as SBASN1Tree.TElASN1ConstrainedTag;
            }; // try 
            return result;
        }

        /// <summary>
        /// Uses the manager assigned to this provider when there is one, otherwise the library's
        /// default manager. OAEP, PSS and unsupported-property lookups all go through it.
        /// </summary>
        protected internal SBCryptoProv.TElCustomCryptoProviderManager GetCryptoProviderManager()
        {
            SBCryptoProv.TElCustomCryptoProviderManager result;
            if (FCryptoProviderManager != null)
                result = FCryptoProviderManager;
            else
                result = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            return result;
        }

        /// <summary>
        /// Supplies the options type that every other member casts Options and FOptions to.
        /// </summary>
        protected override SBCryptoProv.TElCustomCryptoProviderOptions CreateOptions()
        {
            return new TElWin32CryptoProviderOptions();
        }

        /// <summary>
        /// Creates the collections and the lock before RefreshProviderInfos, which reads the
        /// options and fills FProviderInfos. TryEnhancedCryptoProvider starts on and
        /// NativeSizeCalculation starts off.
        /// </summary>
        public override void Init()
        {
            FKeys = new ArrayList();
            FContexts = new ArrayList();
            FLock = new SBSharedResource.TElSharedResource();
            FTryEnhancedCryptoProvider = true;
            FNativeSizeCalculation = false;
            FWindowHandle = 0;
            FProviderInfos = new ArrayList();
            FLastSigningError = "";
            this.RefreshProviderInfos();
        }

        /// <summary>
        /// Clears keys and contexts while FLock still exists, since both clear methods take it. The
        /// lists and the lock are freed only afterwards. Provider infos are disposed before their
        /// list is freed.
        /// </summary>
        public override void Deinit()
        {
            ClearKeys();
            ClearContexts();
            ClearProviderInfos();
            Object tempObject = FKeys;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FKeys = tempObject as ArrayList;
            tempObject = FContexts;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FContexts = tempObject as ArrayList;
            tempObject = FLock;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FLock = tempObject as SBSharedResource.TElSharedResource;
            tempObject = FProviderInfos;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FProviderInfos = tempObject as ArrayList;
        }

        /// <summary>
        /// Reports whether any enabled provider lists the algorithm in a usable mode. The category
        /// switches in the options can disable this provider for whole groups. In FIPS mode,
        /// non-compliant providers and algorithm entries are skipped. MAC algorithms are checked
        /// through their underlying hash plus the provider's HMAC support.
        /// </summary>
        public override bool IsAlgorithmSupported(int Algorithm, int Mode)
        {
            bool result;
            bool isMAC;
            bool isHMAC;
            bool specialCase;
            int alg;
            int i;
            int stop;
            TElWin32CryptoProviderOptions LOptions;
            TElWin32ProviderInfo LInfo;
            bool am;
            // Normalised first, so every later category test and comparison sees the canonical
            // constant.
            Algorithm = SBUtils.__Global.NormalizeAlgorithmConstant(Algorithm);
            LOptions = FOptions as TElWin32CryptoProviderOptions;
            // Each algorithm category can be turned off in the options; for example, with
            // public-key use disabled any RSA query returns false here without scanning providers.
            am = (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm) && (!LOptions.FUseForSymmetricKeyOperations)) || ((SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm)) && (!LOptions.FUseForHashingOperations)) || (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm) && (!LOptions.FUseForPublicKeyOperations));
            if (am)
            {
                result = false;
                return result;
            };
            result = false;
            // An HMAC-with-hash constant is replaced by its hash, so the scan below looks for the
            // hash. isHMAC marks the generic HMAC constant, which only needs a provider with HMAC
            // support.
            if (SBUtils.__Global.IsMACAlgorithm(Algorithm))
            {
                isMAC = true;
                isHMAC = (Algorithm == SB_ALGORITHM_MAC_HMAC);
                Algorithm = SBUtils.__Global.GetHashAlgorithmByHMACAlgorithm(Algorithm);
            }
            else
            {
                isMAC = false;
                isHMAC = false;
            }; // if SBUtils.isMACAlgorithm(Algorithm) 
            // Symmetric algorithms are accepted only in default, block or CBC mode; any other mode
            // returns false before the scan.
            if ((SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm)) && (Mode != SB_SYMENC_MODE_DEFAULT) && (Mode != SB_SYMENC_MODE_BLOCK) && (Mode != SB_SYMENC_MODE_CBC))
                return result;
            specialCase = Algorithm == SB_ALGORITHM_CNT_SYMMETRIC;
            stop = FProviderInfos.Count - 1;
            i = 0;
            if (i <= stop)
            {
                do
                {
                    LInfo = FProviderInfos[i] as TElWin32ProviderInfo;
                    // In FIPS mode providers not marked FIPS compliant are passed over entirely.
                    if (!((LOptions.FFIPSMode) && (!LInfo.FFIPSCompliant)))
                    {
                        if (isMAC && isHMAC)
                        {
                            if (LInfo.IsAlgorithmSupported(SB_ALGORITHM_MAC_HMAC, 0, 0, LOptions.FFIPSMode))
                            {
                                result = true;
                                break;
                            }; // if IsAlgorithmSupported(SB_ALGORITHM_MAC_HMAC, 0, 0, LOptions.FFIPSMode) 
                        };
                        alg = 0;
                        while (true)
                        {
                            if (alg > LInfo.FSupportedAlgorithms.Count - 1)
                                break;
                            // A listed entry matches when its algorithm equals the requested one.
                            // MAC requests also need HMAC support in the same provider, and FIPS
                            // mode also needs the entry to be compliant. For example, HMAC-SHA256
                            // needs a provider that lists SHA-256 and supports HMAC.
                            if ((((FProviderInfos[i] as TElWin32ProviderInfo).FSupportedAlgorithms[alg] as TElWin32AlgorithmInfo).FAlgorithm == Algorithm) && ((!isMAC) || LInfo.IsAlgorithmSupported(SB_ALGORITHM_MAC_HMAC, 0, 0, LOptions.FFIPSMode)) && ((LOptions.FFIPSMode) ? (LInfo.FSupportedAlgorithms[alg] as TElWin32AlgorithmInfo).FFIPSCompliant : true))
                            {
                                result = true;
                                break;
                            };
                            // For the generic symmetric constant, any symmetric entry of a
                            // provider counts as a match.
                            if (specialCase && SBUtils.__Global.IsSymmetricKeyAlgorithm((LInfo.FSupportedAlgorithms[alg] as TElWin32AlgorithmInfo).FAlgorithm))
                            {
                                result = true;
                                break;
                            }; // if specialCase and SBUtils.isSymmetricKeyAlgorithm(...) 
                            alg++;
                        };
                        if (result)
                            break;
                    };
                    i++;
                }
                while (i != stop + 1);
            };
            return result;
        }

        /// <summary>
        /// AlgParams does not affect the answer; only the algorithm resolved from the OID and the
        /// mode are checked.
        /// </summary>
        public override bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
        {
            return IsAlgorithmSupported(SBUtils.__Global.GetAlgorithmByOID(AlgOID, true), Mode);
        }

        /// <summary>
        /// Reports whether a specific operation can run here. It applies the same category switches
        /// as IsAlgorithmSupported and blocks public-key operations that need no private key unless
        /// allowed. It then asks the providers in order and rejects keys not created by this
        /// provider.
        /// </summary>
        public override bool IsOperationSupported(int Operation, int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params)
        {
            bool result;
            int prov;
            TElWin32CryptoProviderOptions LOptions;
            bool am;
            bool cm;
            bool km;
            LOptions = FOptions as TElWin32CryptoProviderOptions;
            // Same category switches as IsAlgorithmSupported, applied to the algorithm as passed,
            // without normalising it.
            am = (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm) && (!LOptions.FUseForSymmetricKeyOperations)) || ((SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm)) && (!LOptions.FUseForHashingOperations)) || (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm) && (!LOptions.FUseForPublicKeyOperations));
            if (am)
            {
                cm = true;
            }
            else
            {
                // Encrypting and verifying with a public key need no private key. These operations
                // stay with other providers unless FUseForNonPrivateOperations is set.
                cm = (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm)) && ((Operation == SB_OPTYPE_ENCRYPT) || (Operation == SB_OPTYPE_VERIFY) || (Operation == SB_OPTYPE_VERIFY_DETACHED)) && (!LOptions.FUseForNonPrivateOperations);
            }; // if am 
            if (cm)
            {
                result = false;
                return result;
            };
            result = false;
            int stop;
            stop = FProviderInfos.Count - 1;
            prov = 0;
            if (prov <= stop)
            {
                do
                {
                    if (!((LOptions.FFIPSMode) && (!(FProviderInfos[prov] as TElWin32ProviderInfo).FFIPSCompliant)))
                    {
                        // Key creation only needs some enabled provider to know the algorithm and
                        // mode, so the operation type is passed as 0 and the first match returns
                        // at once.
                        if (Operation == SB_OPTYPE_KEY_CREATE)
                        {
                            if ((FProviderInfos[prov] as TElWin32ProviderInfo).IsAlgorithmSupported(Algorithm, Mode, 0, LOptions.FFIPSMode))
                            {
                                result = true;
                                return result;
                            }; // if (FProviderInfos[prov] as TElWin32ProviderInfo).IsAlgorithmSupported(Algorithm, Mode, 0, LOptions.FFIPSMode) 
                        }
                        else
                        {
                            if ((FProviderInfos[prov] as TElWin32ProviderInfo).IsAlgorithmSupported(Algorithm, Mode, Operation, LOptions.FFIPSMode))
                            {
                                result = true;
                                break;
                            }; // if IsAlgorithmSupported(Algorithm, Mode, Operation, LOptions.FFIPSMode) 
                        }; // if Operation = SB_OPTYPE_KEY_CREATE 
                    };
                    prov++;
                }
                while (prov != stop + 1);
            };
            // A key from another provider cannot be used here, except for MAC algorithms, whose
            // key is only raw bytes imported in HashInit. For example, a foreign RSA key gives
            // false even when RSA is supported, and a null key is accepted.
            Object tempObject = Key;
            km = ((tempObject as TElCustomCryptoKey) != null) && (!(tempObject is TElWin32CryptoKey)) && (!SBUtils.__Global.IsMACAlgorithm(Algorithm));
            return result && (!(km));
        }

        /// <summary>
        /// Resolves the OID to an algorithm constant and delegates to the integer overload.
        /// </summary>
        public override bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCPParameters Params)
        {
            return IsOperationSupported(Operation, SBUtils.__Global.GetAlgorithmByOID(AlgOID, true), 0, Key, Params);
        }

        /// <summary>
        /// For a supported algorithm, answers the default key size, block size and digest size from
        /// the first provider that has an entry for it. Any other property ID gives an empty
        /// buffer. Unsupported algorithms are answered by the provider manager instead.
        /// </summary>
        public override byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
        {
            int lc1;
            TElWin32AlgorithmInfo info;
            byte[] result;
            if (IsAlgorithmSupported(Algorithm, Mode))
            {
                result = SBUtils.__Global.EmptyBuffer;
                if (((SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE)) || (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))) || (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE)))
                {
                    int stop;
                    stop = FProviderInfos.Count - 1;
                    lc1 = 0;
                    if (lc1 <= stop)
                    {
                        do
                        {
                            // Looked up with operation 0 and FIPS filtering off, so the property
                            // comes from the first provider listing the algorithm in this mode.
                            info = (FProviderInfos[lc1] as TElWin32ProviderInfo).GetAlgorithmInfo(Algorithm, Mode, 0, false, 0);
                            if (info != null)
                            {
                                if (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE))
                                    result = SBCryptoProvUtils.__Global.GetBufferFromInteger(info.FDefaultKeySize);
                                if (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))
                                    result = SBCryptoProvUtils.__Global.GetBufferFromInteger(info.FDefaultBlockSize);
                                if (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE))
                                    result = SBCryptoProvUtils.__Global.GetBufferFromInteger(info.FBits);
                                break;
                            };
                            lc1++;
                        }
                        while (lc1 != stop + 1);
                    };
                };
            }
            else
            {
                result = GetCryptoProviderManager().GetAlgorithmProperty(Algorithm, Mode, PropID);
            }; // if IsAlgorithmSupported(Algorithm, Mode) then 
            return result;
        }

        /// <summary>
        /// OID form of the property lookup. It answers only default key size and block size; any
        /// other property of a supported algorithm gives an empty buffer.
        /// </summary>
        public override byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
        {
            int lc1, lc2;
            TElWin32AlgorithmInfo info;
            byte[] result;
            if (IsAlgorithmSupported(AlgOID, AlgParams, Mode))
            {
                result = SBUtils.__Global.EmptyBuffer;
                if ((SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE)) || (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE)))
                {
                    lc2 = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
                    int stop;
                    stop = FProviderInfos.Count - 1;
                    lc1 = 0;
                    if (lc1 <= stop)
                    {
                        do
                        {
                            info = (FProviderInfos[lc1] as TElWin32ProviderInfo).GetAlgorithmInfo(lc2, Mode, 0, false, 0);
                            if (info != null)
                            {
                                if (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE))
                                    result = SBCryptoProvUtils.__Global.GetBufferFromInteger(info.FDefaultKeySize);
                                if (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))
                                    result = SBCryptoProvUtils.__Global.GetBufferFromInteger(info.FDefaultBlockSize);
                                break;
                            };
                            lc1++;
                        }
                        while (lc1 != stop + 1);
                    };
                };
            }
            else
            {
                result = GetCryptoProviderManager().GetAlgorithmProperty(AlgOID, AlgParams, Mode, PropID);
            }; // if IsAlgorithmSupported(AlgOID, AlgParams, Mode) then 
            return result;
        }

        /// <summary>
        /// Every algorithm this provider supports, hashes and ciphers included, is reported as
        /// public-key class. Anything else is classified by the provider manager.
        /// </summary>
        public override int GetAlgorithmClass(int Algorithm)
        {
            int result;
            if (IsAlgorithmSupported(Algorithm, 0))
            {
                result = SB_ALGCLASS_PUBLICKEY;
            }
            else
            {
                result = GetCryptoProviderManager().GetAlgorithmClass(Algorithm);
            }; // if IsAlgorithmSupported(Algorithm, 0) then 
            return result;
        }

        /// <summary>
        /// OID form of GetAlgorithmClass with the same rule: supported means the public-key class,
        /// otherwise the manager decides.
        /// </summary>
        public override int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
        {
            int result;
            if (IsAlgorithmSupported(AlgOID, AlgParams, 0))
            {
                result = SB_ALGCLASS_PUBLICKEY;
            }
            else
            {
                result = GetCryptoProviderManager().GetAlgorithmClass(AlgOID, AlgParams);
            }; // if IsAlgorithmSupported(AlgOID, AlgParams, 0) 
            return result;
        }

        /// <summary>
        /// Creates the shared instance on first use, stores it in __Global.Win32CryptoProv and
        /// registers it as a global object. Later calls return the same object.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoProvider GetDefaultInstance()
        {
            if (__Global.Win32CryptoProv == null)
            {
                __Global.Win32CryptoProv = new TElWin32CryptoProvider();
                SBUtils.__Global.RegisterGlobalObject(__Global.Win32CryptoProv);
            };
            return __Global.Win32CryptoProv;
        }

        /// <summary>
        /// Creates an empty key object that carries only the algorithm constant and registers it in
        /// FKeys. Key material and the provider handle are attached later, such as by
        /// AcquireKeyObject in EncryptInit and DecryptInit. Unsupported algorithms throw, and
        /// Params is not used.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoKey CreateKey(int Algorithm, int Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params)
        {
            SBCryptoProv.TElCustomCryptoKey result;
            if (IsAlgorithmSupported(Algorithm, Mode))
            {
                result = new TElWin32CryptoKey(this);
                (result as TElWin32CryptoKey).FAlgorithm = Algorithm;
                FLock.WaitToWrite();
                try
                {
                    FKeys.Add(result);
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError(String.Format("Unsupported algorithm ({0})", Algorithm));
            }; // if IsAlgorithmSupported(Algorithm, Mode) then 
            return result;
        }

        /// <summary>
        /// OID form of CreateKey; the support check uses mode 0 and the stored algorithm comes from
        /// the OID lookup.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params)
        {
            SBCryptoProv.TElCustomCryptoKey result;
            if (IsAlgorithmSupported(AlgOID, AlgParams, 0))
            {
                result = new TElWin32CryptoKey(this);
                (result as TElWin32CryptoKey).FAlgorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
                FLock.WaitToWrite();
                try
                {
                    FKeys.Add(result);
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
            }; // if IsAlgorithmSupported(AlgOID, AlgParams, 0) then 
            return result;
        }

        /// <summary>
        /// Clones only keys registered here, checked under a read lock. The clone is made outside
        /// the lock and added under a write lock unless it is already listed, so ReleaseKey can
        /// later free it.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoKey CloneKey(SBCryptoProv.TElCustomCryptoKey Key)
        {
            SBCryptoProv.TElCustomCryptoKey result;
            int idx;
            FLock.WaitToRead();
            try
            {
                idx = FKeys.IndexOf(Key);
            }
            finally
            {
                FLock.Done();
            }; // try 
            if (idx < 0)
                throw new EElWin32CryptoProviderError("Invalid key material");
            result = Key.Clone(null);
            FLock.WaitToWrite();
            try
            {
                if (FKeys.IndexOf(result) < 0)
                    FKeys.Add(result);
            }
            finally
            {
                FLock.Done();
            }; // try 
            return result;
        }

        /// <summary>
        /// Frees a key only if this provider registered it; FreeAndNil then sets the caller's
        /// reference to null. An unknown or null key is left alone and the reference is unchanged.
        /// </summary>
        public override void ReleaseKey(ref SBCryptoProv.TElCustomCryptoKey Key)
        {
            int index;
            FLock.WaitToWrite();
            try
            {
                index = FKeys.IndexOf(Key);
                if (index >= 0)
                {
                    FKeys.RemoveAt(index);
                    Object tempObject = Key;
                    SBUtils.__Global.FreeAndNil(ref tempObject);
                    Key = tempObject as SBCryptoProv.TElCustomCryptoKey;
                }; // if index >= 0 
            }
            finally
            {
                FLock.Done();
            }; // try 
        }

        /// <summary>
        /// Deleting persistent keys is not offered; every call throws.
        /// </summary>
        public override void DeleteKey(ref SBCryptoProv.TElCustomCryptoKey Key)
        {
            throw new EElWin32CryptoProviderError("Feature not available");
        }

        /// <summary>
        /// Finds the first enabled provider with an encryption entry for the algorithm, mode and,
        /// for symmetric ciphers, the key's bit length. It binds the key to that provider with
        /// AcquireKeyObject and returns a registered encrypt context. Keys from other providers
        /// throw, as do algorithms no provider lists.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            uint providerHandle;
            TElWin32AlgorithmInfo info;
            int stop;
            int i;
            int keySize;
            SBCryptoProv.TElCustomCryptoContext result;
            if (IsOperationSupported(SB_OPTYPE_ENCRYPT, Algorithm, Mode, Key, Params))
            {
                if (!(Key is TElWin32CryptoKey))
                    throw new EElWin32CryptoProviderError("Unsupported key material");
                providerHandle = 0;
                info = null;
                // Public-key algorithms pass size 0 to the provider lookup; symmetric ones pass
                // the key's bit length so a provider that cannot handle that key length is passed
                // over.
                if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
                {
                    keySize = Key.Bits;
                }
                else
                {
                    keySize = 0;
                }; // if IsSymmetricKeyAlgorithm(Algorithm) 
                stop = FProviderInfos.Count - 1;
                i = 0;
                if (i <= stop)
                {
                    do
                    {
                        info = (FProviderInfos[i] as TElWin32ProviderInfo).GetAlgorithmInfo(Algorithm, Mode, SB_OPTYPE_ENCRYPT, (FOptions as TElWin32CryptoProviderOptions).FFIPSMode, keySize);
                        if (info != null)
                        {
                            providerHandle = (FProviderInfos[i] as TElWin32ProviderInfo).FProvHandle;
                            break;
                        }; // if info <> nil 
                        i++;
                    }
                    while (i != stop + 1);
                };
                // A zero handle means no provider entry matched, so the operation is refused
                // before the key is bound to any provider.
                if (providerHandle == (uint)0)
                {
                    throw new EElWin32CryptoProviderError("Unsupported operation");
                }; // if providerHandle = 0 
                (Key as TElWin32CryptoKey).AcquireKeyObject(info, Mode, providerHandle);
                result = new TElWin32CryptoContext(Algorithm, Mode, Key, TSBWin32CryptoContextOperation.ccoEncrypt, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Unsupported operation");
            }; // if IsOperationSupported(SB_OPTYPE_ENCRYPT, Algorithm, Mode, Key, Params) 
            return result;
        }

        /// <summary>
        /// Resolves the OID and delegates to the integer overload; AlgParams is not used.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            return EncryptInit(SBUtils.__Global.GetAlgorithmByOID(AlgOID, true), Mode, Key, Params, ProgressFunc, ProgressData);
        }

        /// <summary>
        /// Decrypt counterpart of EncryptInit: it checks the operation and picks the first provider
        /// with a matching entry for the algorithm, mode and symmetric key length, searched the
        /// same way EncryptInit searches. It binds the key there and registers a decrypt context.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            uint providerHandle;
            TElWin32AlgorithmInfo info;
            int stop;
            int i;
            int keySize;
            SBCryptoProv.TElCustomCryptoContext result;
            if (IsOperationSupported(SB_OPTYPE_DECRYPT, Algorithm, Mode, Key, Params))
            {
                if (!(Key is TElWin32CryptoKey))
                    throw new EElWin32CryptoProviderError("Unsupported key material");
                providerHandle = (uint)0;
                info = null;
                if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
                {
                    keySize = Key.Bits;
                }
                else
                {
                    keySize = 0;
                }; // if  
                stop = FProviderInfos.Count - 1;
                i = 0;
                if (i <= stop)
                {
                    do
                    {
                        info = (FProviderInfos[i] as TElWin32ProviderInfo).GetAlgorithmInfo(Algorithm, Mode, SB_OPTYPE_ENCRYPT, (FOptions as TElWin32CryptoProviderOptions).FFIPSMode, keySize);
                        if (info != null)
                        {
                            providerHandle = (FProviderInfos[i] as TElWin32ProviderInfo).FProvHandle;
                            break;
                        }; // if  
                        i++;
                    }
                    while (i != stop + 1);
                };
                if (providerHandle == (uint)0)
                {
                    throw new EElWin32CryptoProviderError("Unsupported operation");
                }; // if providerHandle = 0 
                (Key as TElWin32CryptoKey).AcquireKeyObject(info, Mode, providerHandle);
                result = new TElWin32CryptoContext(Algorithm, Mode, Key, TSBWin32CryptoContextOperation.ccoDecrypt, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Unsupported operation");
            }; // if IsOperationSupported(SB_OPTYPE_DECRYPT, Algorithm, Mode, Key, Params) 
            return result;
        }

        /// <summary>
        /// OID form of DecryptInit. It uses the OID-resolved algorithm for the provider search, and
        /// the context itself is built from the OID and its parameters.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            uint providerHandle;
            TElWin32AlgorithmInfo info;
            int stop;
            int i;
            int keySize, alg;
            SBCryptoProv.TElCustomCryptoContext result;
            if (IsOperationSupported(SB_OPTYPE_DECRYPT, AlgOID, AlgParams, Mode, Key, Params))
            {
                if (!(Key is TElWin32CryptoKey))
                    throw new EElWin32CryptoProviderError("Unsupported key material");
                providerHandle = 0;
                info = null;
                alg = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
                if (SBUtils.__Global.IsSymmetricKeyAlgorithm(alg))
                {
                    keySize = Key.Bits;
                }
                else
                {
                    keySize = 0;
                }; // if IsSymmetricKeyAlgorithm(alg) 
                stop = FProviderInfos.Count - 1;
                i = 0;
                if (i <= stop)
                {
                    do
                    {
                        info = (FProviderInfos[i] as TElWin32ProviderInfo).GetAlgorithmInfo(alg, Mode, SB_OPTYPE_ENCRYPT, (FOptions as TElWin32CryptoProviderOptions).FFIPSMode, keySize);
                        if (info != null)
                        {
                            providerHandle = (FProviderInfos[i] as TElWin32ProviderInfo).FProvHandle;
                            break;
                        }; // if info <> nil 
                        i++;
                    }
                    while (i != stop + 1);
                };
                if (providerHandle == (uint)0)
                {
                    throw new EElWin32CryptoProviderError("Unsupported operation");
                }; // if providerHandle = 0 
                (Key as TElWin32CryptoKey).AcquireKeyObject(info, Mode, providerHandle);
                result = new TElWin32CryptoContext(AlgOID, AlgParams, Mode, Key, TSBWin32CryptoContextOperation.ccoDecrypt, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Unsupported operation");
            }; // if IsOperationSupported(SB_OPTYPE_DECRYPT, AlgOID, AlgParams, Mode, Key, Params) 
            return result;
        }

        /// <summary>
        /// Creates and registers a detached-signature context without choosing a provider. The
        /// CryptoAPI context is opened later by SignPKI during SignFinal. Non-detached signing
        /// throws.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext SignInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key, bool Detached, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            SBCryptoProv.TElCustomCryptoContext result;
            if (IsOperationSupported(SB_OPTYPE_SIGN_DETACHED, Algorithm, 0, Key, Params))
            {
                if (!(Detached))
                    throw new EElWin32CryptoProviderError("Feature not available");
                result = new TElWin32CryptoContext(Algorithm, 0, Key, TSBWin32CryptoContextOperation.ccoSignDetached, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Unsupported operation");
            }; // if IsOperationSupported(SB_OPTYPE_SIGN_DETACHED, Algorithm, 0, Key, Params) 
            return result;
        }

        /// <summary>
        /// OID form of SignInit; the context is built from the OID and its parameters.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key, bool Detached, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            SBCryptoProv.TElCustomCryptoContext result;
            if (IsOperationSupported(SB_OPTYPE_SIGN_DETACHED, AlgOID, AlgParams, 0, Key, Params))
            {
                if (!(Detached))
                    throw new EElWin32CryptoProviderError("Feature not available");
                result = new TElWin32CryptoContext(AlgOID, AlgParams, 0, Key, TSBWin32CryptoContextOperation.ccoSignDetached, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Unsupported operation");
            }; // if IsOperationSupported(SB_OPTYPE_SIGN_DETACHED, AlgOID, AlgParams, 0, Key, Params) 
            return result;
        }

        /// <summary>
        /// Checks that some provider can verify the algorithm, then creates a registered context. A
        /// copy of the signature is stored on the context, because VerifyFinal compares against it
        /// after all data has arrived.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext VerifyInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            uint providerHandle;
            TElWin32AlgorithmInfo info;
            int stop;
            int i;
            SBCryptoProv.TElCustomCryptoContext result;
            if (IsOperationSupported(SB_OPTYPE_VERIFY_DETACHED, Algorithm, 0, Key, Params))
            {
                if (!(Key is TElWin32CryptoKey))
                    throw new EElWin32CryptoProviderError("Unsupported key material");
                providerHandle = (uint)0;
                stop = FProviderInfos.Count - 1;
                i = 0;
                if (i <= stop)
                {
                    do
                    {
                        info = (FProviderInfos[i] as TElWin32ProviderInfo).GetAlgorithmInfo(Algorithm, 0, SB_OPTYPE_VERIFY_DETACHED, (FOptions as TElWin32CryptoProviderOptions).FFIPSMode, 0);
                        if (info != null)
                        {
                            providerHandle = (FProviderInfos[i] as TElWin32ProviderInfo).FProvHandle;
                            break;
                        }; // if info <> nil 
                        i++;
                    }
                    while (i != stop + 1);
                };
                if (providerHandle == (uint)0)
                {
                    throw new EElWin32CryptoProviderError("Unsupported operation");
                }; // if providerHandle = 0 
                // The signature is copied, so later changes to the caller's array do not affect
                // verification.
                result = new TElWin32CryptoContext(Algorithm, 0, Key, TSBWin32CryptoContextOperation.ccoVerifyDetached, this, Params);
                (result as TElWin32CryptoContext).FSignature = SBUtils.__Global.CloneBuffer(SigBuffer, SigStartIndex, SigSize);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Unsupported operation");
            }; // if IsOperationSupported(SB_OPTYPE_VERIFY_DETACHED, Algorithm, 0, Key, Params) 
            return result;
        }

        /// <summary>
        /// Resolves the OID and delegates to the integer overload.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            return VerifyInit(SBUtils.__Global.GetAlgorithmByOID(AlgOID, true), Key, SigBuffer, SigStartIndex, SigSize, Params, ProgressFunc, ProgressData);
        }

        /// <summary>
        /// Symmetric contexts encrypt only whole blocks and spool the remainder in FSpool for
        /// EncryptFinal; stream RC4 encrypts everything at once. Public-key contexts only append
        /// input to FSpool. Passing a null OutBuffer or OutSize 0 turns the call into a size query.
        /// </summary>
        public override void EncryptUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            if (Context is TElWin32CryptoContext)
            {
                TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
                uint tmpLen;
                int oldLen, t;
                if (winCtx.FContextType == TSBWin32CryptoContextType.cctSymCrypto)
                {
                    tmpLen = (uint)InSize;
                    // Size query: with a null data pointer CryptEncrypt writes the needed output
                    // length into tmpLen without encrypting anything.
                    SBWinCrypt.__Global.CryptEncrypt(winCtx.FKeyHandle, (uint)0, 0, 0, IntPtr.Zero, ref tmpLen, (uint)0);
                    // Size-query mode returns the larger of CryptoAPI's answer and InSize plus the
                    // spooled bytes, so the buffer the caller allocates passes the check below.
                    if ((OutBuffer == null) || (OutSize == 0))
                    {
                        OutSize = (int)tmpLen;
                        if (OutSize < InSize + BufferLength(winCtx.FSpool))
                            OutSize = InSize + BufferLength(winCtx.FSpool);
                        return;
                    };
                    // Block cipher path. Example with BlockSize 16, 5 spooled bytes and InSize 30:
                    // tmpLen = 35 / 16 * 16 = 32. The 5 spooled bytes and the first 27 input bytes
                    // are encrypted, and the last 3 input bytes become the new spool.
                    if (winCtx.FAlgorithm != SB_ALGORITHM_CNT_RC4)
                    {
                        oldLen = BufferLength(winCtx.FSpool);
                        // The capacity check asks for InSize plus the spooled length, 35 in the
                        // example, even though only 32 bytes are produced.
                        if (OutSize < InSize + oldLen)
                            throw new EElWin32CryptoProviderError("Buffer too small");
                        // Fewer bytes than a block: everything is appended to the spool and
                        // nothing is produced; for example, 5 spooled plus 10 new bytes give a
                        // 15-byte spool and OutSize 0.
                        if (InSize + oldLen < winCtx.BlockSize)
                        {
                            SBUtils.__Global.SetLength(ref winCtx.FSpool, InSize + oldLen);
                            SBUtils.__Global.Move(InBuffer, InStartIndex, winCtx.FSpool, oldLen, InSize);
                            OutSize = 0;
                        }
                        else
                        {
                            tmpLen = (uint)((oldLen + InSize) / winCtx.BlockSize * winCtx.BlockSize);
                            if (oldLen > 0)
                                SBUtils.__Global.Move(winCtx.FSpool, 0, OutBuffer, OutStartIndex, oldLen);
                            SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, (int)(OutStartIndex + oldLen), (int)(tmpLen - oldLen));
                            SBUtils.__Global.SetLength(ref winCtx.FSpool, (int)(InSize + oldLen - tmpLen));
                            // The tail starts tmpLen - oldLen bytes into the input, because the
                            // first oldLen of the tmpLen encrypted bytes came from the old spool.
                            SBUtils.__Global.Move(InBuffer, InStartIndex + (int)tmpLen - oldLen, winCtx.FSpool, 0, BufferLength(winCtx.FSpool));
                            GCHandle BufPin = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
                            try
                            {
                                // Encrypts in place inside OutBuffer with Final false, so no
                                // padding is added and the key's chaining state carries over to
                                // the next call. OutSize is passed as the buffer capacity.
                                if (SBWinCrypt.__Global.CryptEncrypt(winCtx.FKeyHandle, (uint)0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, OutStartIndex), ref tmpLen, (uint)OutSize) != 0)
                                {
                                    OutSize = (int)tmpLen;
                                }
                                else
                                {
                                    t = Marshal.GetLastWin32Error();
                                    throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                                }; // if CryptEncrypt(winCtx.FKeyHandle, 0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, OutStartIndex), tmpLen, OutSize) <> 0 
                            }
                            finally
                            {
                                BufPin.Free();
                            }; // try 
                        }; // if InSize + oldLen < winCtx.BlockSize 
                    }
                    else
                    {
                        // RC4 keeps no spool: the input is copied to the output and encrypted in
                        // place, so OutSize equals InSize on success.
                        SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, OutStartIndex, InSize);
                        tmpLen = (uint)InSize;
                        GCHandle BufPin = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
                        try
                        {
                            if (SBWinCrypt.__Global.CryptEncrypt(winCtx.FKeyHandle, (uint)0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, OutStartIndex), ref tmpLen, (uint)OutSize) != 0)
                            {
                                OutSize = (int)tmpLen;
                            }
                            else
                            {
                                t = Marshal.GetLastWin32Error();
                                throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                            }; // if CryptEncrypt(winCtx.FKeyHandle, 0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, OutStartIndex), tmpLen, OutSize) <> 0 
                        }
                        finally
                        {
                            BufPin.Free();
                        }; // try 
                    }
                }
                else
                {
                    // Public-key input is only collected here; EncryptFinal encrypts the whole
                    // spool at once. A null OutBuffer is answered with OutSize 1 so the caller
                    // supplies a buffer on the next call.
                    if (winCtx.FContextType == TSBWin32CryptoContextType.cctPKICrypto)
                    {
                        if (OutBuffer != null)
                        {
                            int len = BufferLength(winCtx.FSpool);
                            SBUtils.__Global.SetLength(ref winCtx.FSpool, len + InSize);
                            SBUtils.__Global.Move(InBuffer, InStartIndex, winCtx.FSpool, len, InSize);
                            OutSize = 0;
                        }
                        else
                        {
                            OutSize = 1;
                        }; // if (OutBuffer) <> nil 
                    };
                }; // if winCtx.FContextType = TSBWin32CryptoContextType.cctSymCrypto 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Invalid context");
            }; // if Context is TElWin32CryptoContext then 
        }

        /// <summary>
        /// Decrypts symmetric data in whole blocks and keeps a partial ciphertext block in
        /// FOtherSpool. With PKCS5 padding, the last decrypted block stays in FSpool until the next
        /// call or DecryptFinal, so its padding can be removed at the end. Public-key contexts only
        /// spool input for DecryptFinal.
        /// </summary>
        public override void DecryptUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            int abspos = 0;
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
            GCHandle BufPin;
            GCHandle SpoolPin;
            uint tmpLen, oldLen, fsize;
            int t;
            // Public-key ciphertext is collected in FSpool and decrypted as one block by
            // DecryptFinal; a null OutBuffer gets OutSize 1 as the size answer.
            if ((Context as TElWin32CryptoContext).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
            {
                if (OutBuffer != null)
                {
                    oldLen = (uint)BufferLength(winCtx.FSpool);
                    SBUtils.__Global.SetLength(ref winCtx.FSpool, (int)(oldLen + InSize));
                    SBUtils.__Global.Move(InBuffer, InStartIndex, winCtx.FSpool, (int)oldLen, InSize);
                    OutSize = 0;
                }
                else
                {
                    OutSize = 1;
                }; // if OutBuffer <> nil then 
                return;
            };
            // Symmetric decryption needs a key already bound to a CryptoAPI key handle by
            // DecryptInit; anything else is refused.
            if ((winCtx.FKey as TElWin32CryptoKey) != null && (winCtx.FKey as TElWin32CryptoKey).FHandle != (uint)0)
            {
                tmpLen = (uint)InSize;
                if ((OutBuffer == null) || (OutSize == 0))
                {
                    if (winCtx.FAlgorithm != SB_ALGORITHM_CNT_RC4)
                    {
                        // Size query. Example: 4 held ciphertext bytes plus InSize 40 with
                        // BlockSize 16 gives 44 / 16 * 16 = 32; RC4 reports InSize unchanged.
                        OutSize = (BufferLength(winCtx.FOtherSpool) + InSize) / winCtx.BlockSize * winCtx.BlockSize;
                    }
                    else
                    {
                        OutSize = InSize;
                    }; // if Context.Algorithm <> SB_ALGORITHM_CNT_RC4 
                    return;
                }; // if ((OutBuffer = nil) or (OutSize = 0)) then 

                if (winCtx.FAlgorithm != SB_ALGORITHM_CNT_RC4)
                {
                    oldLen = (uint)BufferLength(winCtx.FOtherSpool);
                    // Capacity must cover the whole blocks formed from held and new ciphertext;
                    // the held-back plaintext block copied in front is not counted.
                    if (OutSize < (InSize + (int)oldLen) / winCtx.BlockSize * winCtx.BlockSize)
                        throw new EElWin32CryptoProviderError("Buffer too small");
                    // Less than one block in total: all input is appended to FOtherSpool and
                    // nothing is produced.
                    if (InSize + (int)oldLen < winCtx.BlockSize)
                    {
                        SBUtils.__Global.SetLength(ref winCtx.FOtherSpool, InSize + (int)oldLen);
                        SBUtils.__Global.Move(InBuffer, InStartIndex, winCtx.FOtherSpool, (int)(oldLen), InSize);
                        OutSize = 0;
                    }
                    else
                    {
                        fsize = (uint)(((int)oldLen + InSize) / winCtx.BlockSize * winCtx.BlockSize);
                        // PKCS5 path. Example with BlockSize 16, nothing held and InSize 48: fsize
                        // = 48. The first 32 bytes are decrypted into the output and OutSize is
                        // 32, then the block at input offset 32 is decrypted into FSpool. On the
                        // next call those 16 plaintext bytes are copied out first, and abspos is
                        // 16.
                        if (winCtx.Padding == SB_SYMENC_PADDING_PKCS5)
                        {
                            abspos = BufferLength(winCtx.FSpool);
                            SBUtils.__Global.Move(winCtx.FSpool, (int)(0), OutBuffer, OutStartIndex, abspos);
                            SBUtils.__Global.Move(winCtx.FOtherSpool, (int)(0), OutBuffer, (int)(OutStartIndex + abspos), (int)(oldLen));
                            // Copies all whole-block ciphertext except the final block, placed
                            // after the held-back plaintext and the held ciphertext.
                            SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, (int)(OutStartIndex + abspos + oldLen), (int)(fsize - oldLen) - winCtx.BlockSize);
                            tmpLen = (uint)((int)fsize - winCtx.BlockSize);
                        }
                        else
                        {
                            abspos = 0;
                            SBUtils.__Global.Move(winCtx.FOtherSpool, (int)(0), OutBuffer, (int)(OutStartIndex + abspos), (int)(oldLen));
                            SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, (int)(OutStartIndex + abspos + oldLen), (int)(fsize - oldLen));
                            tmpLen = fsize;
                        }; // if Context.Padding = SB_SYMENC_PADDING_PKCS5 
                        BufPin = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
                        try
                        {
                            // Decrypts at OutStartIndex + abspos, so the held-back plaintext in
                            // front is left as it is. OutSize counts both parts: decrypted bytes
                            // plus abspos.
                            if (SBWinCrypt.__Global.CryptDecrypt(winCtx.FKeyHandle, (uint)0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, (int)(OutStartIndex + abspos)), ref tmpLen) != 0)
                            {
                                OutSize = (int)tmpLen + abspos;
                                if (winCtx.Padding == SB_SYMENC_PADDING_PKCS5)
                                {
                                    // The last ciphertext block is decrypted separately into
                                    // FSpool. It must come right after the blocks before it,
                                    // because the key handle carries the chaining state from one
                                    // CryptDecrypt call to the next.
                                    SBUtils.__Global.SetLength(ref winCtx.FSpool, winCtx.BlockSize);
                                    SBUtils.__Global.Move(InBuffer, (int)(InStartIndex + ((int)fsize - (int)oldLen - winCtx.BlockSize)), winCtx.FSpool, 0, (int)(winCtx.BlockSize));
                                    tmpLen = (uint)(winCtx.BlockSize);
                                    SpoolPin = GCHandle.Alloc(winCtx.FSpool, GCHandleType.Pinned);
                                    try
                                    {
                                        if (SBWinCrypt.__Global.CryptDecrypt(winCtx.FKeyHandle, (uint)0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(winCtx.FSpool, 0), ref tmpLen) == 0)
                                        {
                                            t = Marshal.GetLastWin32Error();
                                            throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                                        }; // if CryptDecrypt(winCtx.FKeyHandle, 0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(winCtx.FSpool, 0), tmpLen) = 0 
                                    }
                                    finally
                                    {
                                        SpoolPin.Free();
                                    }; // try 
                                }; // if Context.Padding = SB_SYMENC_PADDING_PKCS5 
                                // Input bytes beyond the last whole block, InSize - fsize + oldLen
                                // of them, are kept as ciphertext in FOtherSpool for the next
                                // call; otherwise FOtherSpool is emptied.
                                if (InSize - (int)(fsize) + (int)(oldLen) > 0)
                                {
                                    SBUtils.__Global.SetLength(ref winCtx.FOtherSpool, InSize - (int)(fsize) + (int)(oldLen));
                                    SBUtils.__Global.Move(InBuffer, InStartIndex + (int)(fsize - oldLen), winCtx.FOtherSpool, 0, InSize - (int)(fsize) + (int)(oldLen));
                                }
                                else
                                {
                                    SBUtils.__Global.SetLength(ref winCtx.FOtherSpool, 0);
                                }; // if InSize - fsize + oldLen > 0 
                            }
                            else
                            {
                                t = Marshal.GetLastWin32Error();
                                throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                            }; // if CryptDecrypt(winCtx.FKeyHandle, 0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, OutStartIndex + abspos), tmpLen) <> 0 
                        }
                        finally
                        {
                            BufPin.Free();
                        }; // try 
                    }; // if InSize + oldLen < winCtx.BlockSize 
                }
                else
                {
                    // RC4 decrypts the input in place in the output buffer, and the output is the
                    // same length as the input.
                    SBUtils.__Global.Move(InBuffer, InStartIndex, OutBuffer, OutStartIndex, InSize);
                    fsize = (uint)(InSize);
                    BufPin = GCHandle.Alloc(OutBuffer, GCHandleType.Pinned);
                    try
                    {
                        if (SBWinCrypt.__Global.CryptDecrypt(winCtx.FKeyHandle, (uint)0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, OutStartIndex), ref fsize) != 0)
                        {
                            OutSize = InSize;
                        }
                        else
                        {
                            t = Marshal.GetLastWin32Error();
                            throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                        }; // if CryptDecrypt(winCtx.FKeyHandle, 0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, OutStartIndex), fsize) <> 0 
                    }
                    finally
                    {
                        BufPin.Free();
                    }; // try 
                };// if winCtx.Algorithm <> SB_ALGORITHM_CNT_RC4 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Unsupported operation");
            }; // if (winCtx.FKey as TElWin32CryptoKey).FHandle <> 0 
        }

        /// <summary>
        /// For public-key contexts, collects data to sign: digests are appended to FSpool, while
        /// message data is fed to the context's hash context. A null OutBuffer is answered with
        /// OutSize 1. Other context types are ignored.
        /// </summary>
        public override void SignUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            int oldLen;
            if ((Context as TElWin32CryptoContext).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
            {
                if (OutBuffer != null)
                {
                    TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
                    if (winCtx.FInputIsHash)
                    {
                        oldLen = BufferLength(winCtx.FSpool);
                        SBUtils.__Global.SetLength(ref winCtx.FSpool, oldLen + InSize);
                        SBUtils.__Global.Move(InBuffer, InStartIndex, winCtx.FSpool, oldLen, InSize);
                        OutSize = 0;
                    }
                    else
                    {
                        winCtx.FHashContext.CryptoProvider.HashUpdate(winCtx.FHashContext, InBuffer, InStartIndex, InSize, Params, null, null);
                        OutSize = 0;
                    }; // if (Context as TElWin32CryptoContext).FInputIsHash then 
                }
                else
                {
                    OutSize = 1;
                }; // if OutBuffer <> nil then 
            }; // if (Context as TElWin32CryptoContext).FContextType = TSBWin32CryptoContextType.cctPKICrypto then 
        }

        /// <summary>
        /// Same collection rule as SignUpdate for verification: spooled digest bytes or an updated
        /// hash context, finished in VerifyFinal.
        /// </summary>
        public override void VerifyUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            int oldLen;
            if ((Context as TElWin32CryptoContext).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
            {
                if (OutBuffer != null)
                {
                    TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
                    if (winCtx.FInputIsHash)
                    {
                        oldLen = BufferLength(winCtx.FSpool);
                        SBUtils.__Global.SetLength(ref winCtx.FSpool, oldLen + InSize);
                        SBUtils.__Global.Move(InBuffer, InStartIndex, winCtx.FSpool, oldLen, InSize);
                        OutSize = 0;
                    }
                    else
                    {
                        winCtx.FHashContext.CryptoProvider.HashUpdate(winCtx.FHashContext, InBuffer, InStartIndex, InSize, Params, null, null);
                        OutSize = 0;
                    }; // if (Context as TElWin32CryptoContext).FInputIsHash then 
                }
                else
                {
                    OutSize = 1;
                }; // if OutBuffer <> nil then 
            };
        }

        /// <summary>
        /// Finishes encryption. Symmetric block ciphers encrypt the spooled tail with Final true,
        /// which pads it, and RC4 has nothing left. Public-key contexts encrypt the whole spool
        /// with the public key and reverse the result to big-endian order. A null Buffer or Size 0
        /// only reports the needed size, at least 1.
        /// </summary>
        public override void EncryptFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            TElWin32CryptoContext winCtx;
            uint oldLen = 0;
            uint tmpLen;
            int t;
            GCHandle BufPin;
            byte Zn;
            uint ks = 0;
            uint providerHandle;
            uint keySpec;
            if (Context is TElWin32CryptoContext)
            {
                winCtx = Context as TElWin32CryptoContext;
                if (winCtx.FContextType == TSBWin32CryptoContextType.cctSymCrypto)
                {
                    if (winCtx.FAlgorithm != SB_ALGORITHM_CNT_RC4)
                    {
                        oldLen = (uint)BufferLength(winCtx.FSpool);
                        tmpLen = oldLen;
                        // Asks CryptoAPI for the padded length of the spooled tail; for a 16-byte
                        // block cipher a 5-byte tail needs 16 bytes.
                        SBWinCrypt.__Global.CryptEncrypt(winCtx.FKeyHandle, (uint)0, 1, 0, IntPtr.Zero, ref tmpLen, (uint)0);
                    }
                    else
                    {
                        tmpLen = 0;
                    }; // if Context.Algorithm <> SB_ALGORITHM_CNT_RC4 
                    // Size-query mode. A zero answer is reported as 1, so a caller that allocates
                    // the reported size never gets an empty buffer and loop back into the query.
                    if ((Buffer == null) || (Size == 0))
                    {
                        if (tmpLen != 0)
                        {
                            Size = (int)tmpLen;
                        }
                        else
                        {
                            Size = 1;
                        };
                        return;
                    }; // if ((Buffer == null) || (Size == 0))
                    if (winCtx.FAlgorithm != SB_ALGORITHM_CNT_RC4)
                    {
                        if (oldLen > 0)
                            SBUtils.__Global.Move(winCtx.FSpool, 0, Buffer, StartIndex, (int)oldLen);
                        BufPin = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
                        try
                        {
                            // Final true adds the padding and ends the chain; on success the spool
                            // is emptied so the context holds no stale plaintext.
                            if (SBWinCrypt.__Global.CryptEncrypt(winCtx.FKeyHandle, (uint)0, 1, 0, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), ref oldLen, (uint)Size) != 0)
                            {
                                Size = (int)oldLen;
                                SBUtils.__Global.SetLength(ref winCtx.FSpool, 0);
                            }
                            else
                            {
                                t = Marshal.GetLastWin32Error();
                                throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                            }; // if CryptEncrypt(winCtx.FKeyHandle, 0, 1, 0, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), oldLen, Size) <> 0 
                        }
                        finally
                        {
                            BufPin.Free();
                        }; // try 
                    }
                    else
                    {
                        Size = 0;
                    }; // if winCtx.FAlgorithm <> SB_ALGORITHM_CNT_RC4 
                }
                else
                {
                    // Public-key encryption of the spooled plaintext. A key without its own key
                    // handle gets one from its certificate context, trying the recorded key slot
                    // and then the other one. Handles opened here are closed in the finally block.
                    if (winCtx.FContextType == TSBWin32CryptoContextType.cctPKICrypto)
                    {
                        oldLen = (uint)BufferLength(winCtx.FSpool);
                        tmpLen = oldLen;
                        providerHandle = (winCtx.FKey as TElWin32CryptoKey).FHandle;
                        bool useCachedCert;
                        if (providerHandle == (uint)0)
                        {
                            (winCtx.FKey as TElWin32CryptoKey).AcquireCertificateContextPub(ref ks);
                            if (ks != (uint)0)
                            {
                                keySpec = (winCtx.FKey as TElWin32CryptoKey).FLastPubKeySpec;
                                uint altKeySpec;
                                if (keySpec == AT_SIGNATURE)
                                {
                                    altKeySpec = AT_KEYEXCHANGE;
                                }
                                else
                                {
                                    altKeySpec = AT_SIGNATURE;
                                }; // if keySpec = AT_SIGNATURE 
                                if (0 == SBWinCrypt.__Global.CryptGetUserKey(ks, keySpec, ref providerHandle) && 0 == SBWinCrypt.__Global.CryptGetUserKey(ks, altKeySpec, ref providerHandle))
                                {
                                    providerHandle = 0;
                                };
                            }; // if ks <> 0 
                            useCachedCert = true;
                        }
                        else
                        {
                            useCachedCert = false;
                        };
                        try
                        {
                            // Size query for the public-key result; an early return for a size
                            // query still runs the finally block, so any certificate handles are
                            // opened again on the next call.
                            SBWinCrypt.__Global.CryptEncrypt(providerHandle, (uint)0, 1, 0, IntPtr.Zero, ref tmpLen, (uint)Size);
                            if ((Buffer == null) || (Size == 0))
                            {
                                if (tmpLen != 0)
                                {
                                    Size = (int)tmpLen;
                                }
                                else
                                {
                                    Size = 1;
                                }; // if tmpLen <> 0 
                                return;
                            }; // if (Buffer == null) || (Size == 0) then 
                            if (oldLen > 0)
                                SBUtils.__Global.Move(winCtx.FSpool, 0, Buffer, StartIndex, (int)oldLen);
                            BufPin = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
                            try
                            {
                                // Encrypts the spool in place in Buffer with Final true; oldLen
                                // goes in as the plaintext length and comes back as the ciphertext
                                // length.
                                if (SBWinCrypt.__Global.CryptEncrypt(providerHandle, 0, 1, 0, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), ref oldLen, (uint)Size) != 0)
                                {
                                    Size = (int)oldLen;
                                    SBUtils.__Global.SetLength(ref winCtx.FSpool, 0);
                                    {
                                        // CryptoAPI writes the ciphertext little-endian, so it is
                                        // reversed in place. For example, 01 02 03 04 becomes 04
                                        // 03 02 01; with an odd length the middle byte stays.
                                        var stop = (Size / 2) - 1;
                                        for (int i = 0; i <= stop; i++)
                                        {
                                            Zn = Buffer[StartIndex + i];
                                            Buffer[StartIndex + i] = Buffer[StartIndex + Size - i - 1];
                                            Buffer[StartIndex + Size - i - 1] = Zn;
                                        }
                                    }; // for 
                                }
                                else
                                {
                                    t = Marshal.GetLastWin32Error();
                                    throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                                }; // if CryptEncrypt(providerHandle, 0, 1, 0, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), oldLen, Size) <> 0 
                            }
                            finally
                            {
                                BufPin.Free();
                            }; // try 
                        }
                        finally
                        {
                            // Only handles opened in this call are closed: the key handle from
                            // CryptGetUserKey and the certificate context held in ks.
                            if (useCachedCert)
                            {
                                if (providerHandle != 0)
                                    SBWinCrypt.__Global.CryptDestroyKey(providerHandle);
                                if (ks != 0)
                                    SBWinCrypt.__Global.CryptReleaseContext(ks, (uint)0);
                            };
                        }; // try 
                    };
                }; // if winCtx.FContextType = TSBWin32CryptoContextType.cctSymCrypto 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Invalid context");
            }; // if Context is TElWin32CryptoContext 
        }

        /// <summary>
        /// Finishes decryption. Public-key contexts decrypt the whole spool through DecryptPKI,
        /// asking for the size first. Symmetric contexts strip PKCS padding from the last block
        /// held back by DecryptUpdate and copy out the rest.
        /// </summary>
        public override void DecryptFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
            int trail, pads, pad;
            byte[] nil = null;
            if (winCtx.FContextType == TSBWin32CryptoContextType.cctPKICrypto)
            {
                trail = 0;
                // Probe call with no buffer and trail 0, so DecryptPKI only reports the needed
                // size: the modulus byte length, or one more for OAEP.
                DecryptPKI(winCtx, winCtx.FSpool, 0, BufferLength(winCtx.FSpool), ref nil, 0, ref trail);
                // A null Buffer only reports the size, and a zero size is reported as 1 so the
                // caller still allocates a buffer.
                if (Buffer == null)
                {
                    Size = trail;
                    if (Size == 0)
                    {
                        Size = 1;
                    }; // if Size = 0 
                    return;
                }; // if Buffer == null then 
                if (Size < trail)
                    throw new EElWin32CryptoProviderError("Buffer too small");
                // The real decryption writes into the caller's buffer; a false result here means
                // CryptoAPI or the OAEP provider failed, not a sizing problem, so it is thrown.
                bool rv = DecryptPKI(winCtx, winCtx.FSpool, 0, BufferLength(winCtx.FSpool), ref Buffer, StartIndex, ref Size);
                if (!rv)
                {
                    throw new EElWin32CryptoProviderError("Decryption failed");
                }; // if not Result then 
            }
            else
            {
                if ((winCtx.FKey as TElWin32CryptoKey) != null && (winCtx.FKey as TElWin32CryptoKey).FHandle != (uint)0)
                {
                    // Size 0 is a size query answering the held-back block length; without PKCS5
                    // padding DecryptUpdate never fills FSpool, so the answer and the output are
                    // both 0.
                    if (Size == 0)
                    {
                        Size = BufferLength(winCtx.FSpool);
                    }
                    else
                    {
                        if (BufferLength(winCtx.FSpool) > 0)
                        {
                            // The last byte gives the padding count, and each of the last pads
                            // bytes must equal it. Example: a 16-byte block ending in 04 04 04 04
                            // yields Size 12 and copies those 12 bytes; a count larger than the
                            // block throws.
                            pads = winCtx.FSpool[winCtx.FSpool.Length - 1];
                            trail = winCtx.FSpool.Length;
                            if (pads > trail)
                            {
                                throw new EElWin32CryptoProviderError("Invalid symmetric cipher padding");
                            }; // if pads > trail then 
                            int stop;
                            stop = pads - 1;
                            pad = 0;
                            if (pad <= stop)
                            {
                                do
                                {
                                    if (winCtx.FSpool[trail - pad - 1] != pads)
                                    {
                                        throw new EElWin32CryptoProviderError("Invalid symmetric cipher padding");
                                    }; // if Context.Spool[trail - pad - 1] <> pads 
                                    pad++;
                                }
                                while (pad != stop + 1);
                            };
                            Size = trail - pads;
                            SBUtils.__Global.Move(winCtx.FSpool, (0), Buffer, (StartIndex), Size);
                        }
                        else
                        {
                            Size = 0;
                        }; // if Length(Context.FSpool) > 0 then 
                    }; // if Size = 0 
                }
                else
                {
                    Size = 0;
                }; // if (winCtx.FKey as TElWin32CryptoKey).FHandle <> 0 then 
            }; // if winCtx.FContextType = TSBWin32CryptoContextType.cctPKICrypto 
        }

        /// <summary>
        /// Finishes a detached signature for public-key contexts. It settles the data to sign once
        /// in FSignSource, then calls SignPKI twice: once to learn the size and once to sign into
        /// the caller's buffer. Failures throw with FLastSigningError. Other context types produce
        /// nothing.
        /// </summary>
        public override void SignFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            TElWin32CryptoContext winCtx;
            int trail;
            byte[] sig = null;
            if ((Context as TElWin32CryptoContext).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
            {
                winCtx = Context as TElWin32CryptoContext;
                // FSignSource is settled only on the first call. The probe call and the real call
                // then sign the same bytes, and the hash context is finished and released only
                // once.
                if (BufferLength(winCtx.FSignSource) == 0)
                {
                    if (winCtx.FInputIsHash)
                    {
                        winCtx.FSignSource = winCtx.FSpool;
                    }
                    else
                    {
                        if (winCtx.FHashContext != null)
                        {
                            // Message input is finished through the provider that owns the hash
                            // context, and that context is released so it is not finished twice.
                            sig = winCtx.FHashContext.CryptoProvider.HashFinal(winCtx.FHashContext, null, null, null);
                            if (winCtx.FHashContext.CryptoProvider != null)
                                winCtx.FHashContext.CryptoProvider.ReleaseCryptoContext(ref winCtx.FHashContext);
                        }
                        else
                        {
                            sig = SBUtils.__Global.EmptyBuffer;
                        }; // if Context.FHashContext <> nil 
                        winCtx.FSignSource = sig;
                    }; // if Context.FInputIsHash
                }; // if Length(Context.FSignSource) = 0 
                trail = 0;
                // Probe with trail 0: SignPKI reports the needed length in trail and returns
                // false. With NativeSizeCalculation off, the length reported is the fixed 16 KB,
                // plus 16 for DSA.
                SignPKI((winCtx), winCtx.FSignSource, 0, BufferLength(winCtx.FSignSource), ref sig, 0, ref trail);
                // A null Buffer only reports the size, with 0 reported as 1 so the caller still
                // allocates.
                if (Buffer == null)
                {
                    Size = trail;
                    if (Size == 0)
                    {
                        Size = 1;
                    }; // if Size = 0 
                    return;
                }; // if Buffer == null then 
                if (Size < trail)
                    throw new EElWin32CryptoProviderError("Buffer too small");
                bool rv = SignPKI((winCtx), winCtx.FSignSource, 0, BufferLength(winCtx.FSignSource), ref Buffer, StartIndex, ref Size);
                if (!rv)
                {
                    throw new EElWin32CryptoProviderError(String.Format("Signing failed: {0}", this.FLastSigningError));
                }; // if not Result then 
            };
        }

        /// <summary>
        /// Verifies a detached signature once and caches the result on the context, so later calls
        /// return the same result without touching CryptoAPI again. Buffer and Size are not used,
        /// and non-public-key contexts report SB_VR_FAILURE.
        /// </summary>
        public override int VerifyFinal(SBCryptoProv.TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            TElWin32CryptoContext winCtx;
            byte[] sig;
            int result;
            if ((Context as TElWin32CryptoContext).FContextType == TSBWin32CryptoContextType.cctPKICrypto)
            {
                winCtx = Context as TElWin32CryptoContext;
                if (winCtx.FOperationDone)
                {
                    result = winCtx.FOperationResult;
                }
                else
                {
                    // Settles the digest exactly as SignFinal does: spooled digest bytes, or the
                    // finished and released hash context.
                    if (BufferLength(winCtx.FSignSource) == 0)
                    {
                        if (winCtx.FInputIsHash)
                        {
                            winCtx.FSignSource = winCtx.FSpool;
                        }
                        else
                        {
                            if (winCtx.FHashContext != null)
                            {
                                sig = winCtx.FHashContext.CryptoProvider.HashFinal(winCtx.FHashContext, null, null, null);
                                if (winCtx.FHashContext.CryptoProvider != null)
                                    winCtx.FHashContext.CryptoProvider.ReleaseCryptoContext(ref winCtx.FHashContext);
                            }
                            else
                            {
                                sig = SBUtils.__Global.EmptyBuffer;
                            }; // if Context.FHashContext <> nil 
                            winCtx.FSignSource = sig;
                        }; // if Context.FInputIsHash 
                    }; // if Length(Context.FSignSource) = 0 
                    // VerifyPKI may throw on CryptoAPI errors other than a bad signature. In that
                    // case nothing is cached, and a later call tries again.
                    result = VerifyPKI(winCtx, winCtx.FSignSource, winCtx.FSignature);
                    winCtx.FOperationResult = result;
                    winCtx.FOperationDone = true;
                };
            }
            else
            {
                result = SB_VR_FAILURE;
            }; // if (Context as TElWin32CryptoContext).FContextType == TSBWin32CryptoContextType.cctPKICrypto 
            return result;
        }

        /// <summary>
        /// Opens a CryptoAPI hash on the first provider that supports the algorithm and returns a
        /// registered hash context carrying the handles. SSL3 gets two hashes, MD5 and SHA-1, fed
        /// in parallel. MAC algorithms import the key's raw bytes and set up a CryptoAPI HMAC.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext HashInit(int Algorithm, SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            int i, j;
            uint providerHandle;
            uint hHash = 0;
            uint hKeyHandle = 0;
            byte[] keyBlob = null;
            TElWin32AlgorithmInfo info;
            int stop;
            int l2;
            SBCryptoProv.TElCustomCryptoContext result;
            if (IsOperationSupported(SB_OPTYPE_HASH, Algorithm, 0, Key, Params))
            {
                providerHandle = (uint)0;
                info = null;
                stop = FProviderInfos.Count - 1;
                i = 0;
                if (i <= stop)
                {
                    do
                    {
                        info = (FProviderInfos[i] as TElWin32ProviderInfo).GetAlgorithmInfo(Algorithm, 0, SB_OPTYPE_HASH, (FOptions as TElWin32CryptoProviderOptions).FFIPSMode, 0);
                        if (info != null)
                        {
                            providerHandle = (FProviderInfos[i] as TElWin32ProviderInfo).FProvHandle;
                            break;
                        }; // if info <> nil 
                        i++;
                    }
                    while (i != stop + 1);
                };
                // No provider entry for the hash means the operation is refused before any context
                // is created.
                if (providerHandle == (uint)0)
                {
                    throw new EElWin32CryptoProviderError("Unsupported operation");
                }; // if providerHandle = 0 
                // Context registration and all CryptoAPI setup below run while the write lock is
                // held.
                result = new TElWin32CryptoContext(Algorithm, 0, Key, TSBWin32CryptoContextOperation.ccoHash, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(result);
                    if (!(SBUtils.__Global.IsMACAlgorithm(Algorithm)))
                    {
                        if (info.FAlgorithm != SB_ALGORITHM_DGST_SSL3)
                        {
                            hHash = 0;
                            // If CryptCreateHash fails here, no exception is raised and the
                            // context is returned without a hash handle.
                            if (SBWinCrypt.__Global.CryptCreateHash(providerHandle, (uint)info.FWin32Algorithm, 0, 0, ref hHash) != 0)
                            {
                                (result as TElWin32CryptoContext).FProvHandle = providerHandle;
                                (result as TElWin32CryptoContext).FHashHandle = hHash;
                            }; // if CryptCreateHash(providerHandle, info.FWin32Algorithm, 0, 0, hHash) <> 0 
                        }
                        else
                        {
                            // SSL3 output is MD5 followed by SHA-1. The MD5 handle is the main one
                            // and SHA-1 goes in FExtraHashHandle, which HashUpdate and HashFinal
                            // also serve, giving 16 + 20 = 36 bytes.
                            hHash = 0;
                            if (SBWinCrypt.__Global.CryptCreateHash(providerHandle, CALG_MD5, (uint)0, 0, ref hHash) != 0)
                            {
                                (result as TElWin32CryptoContext).FProvHandle = providerHandle;
                                (result as TElWin32CryptoContext).FHashHandle = hHash;
                            }; // if CryptCreateHash(providerHandle, CALG_MD5, 0, 0, hHash) <> 0 
                            hHash = 0;
                            if (SBWinCrypt.__Global.CryptCreateHash(providerHandle, CALG_SHA1, (uint)0, 0, ref hHash) != 0)
                            {
                                (result as TElWin32CryptoContext).FExtraHashHandle = hHash;
                            }; // if CryptCreateHash(providerHandle, CALG_SHA1, 0, 0, hHash) <> 0 
                        }; // if info.FAlgorithm <> SB_ALGORITHM_DGST_SSL3 
                    }
                    else
                    {
                        // Blob layout: an 8-byte prefix starting with PLAINTEXTKEYBLOB, then the
                        // key length as 4 little-endian bytes, then the key. Example: a 20-byte
                        // key gives bytes 8-11 = 14 00 00 00 and a 32-byte blob.
                        l2 = BufferLength(Key.Value);
                        SBUtils.__Global.SetLength(ref keyBlob, 12 + l2);
                        keyBlob[0] = PLAINTEXTKEYBLOB;
                        keyBlob[1] = 2;
                        keyBlob[2] = 0;
                        keyBlob[3] = 0;
                        keyBlob[4] = 2;
                        keyBlob[5] = 0x66;
                        keyBlob[6] = 0;
                        keyBlob[7] = 0;
                        keyBlob[8] = (byte)(l2 & 0xFF);
                        keyBlob[9] = (byte)((l2 >> 8) & 0xFF);
                        keyBlob[10] = (byte)((l2 >> 16) & 0xFF);
                        keyBlob[11] = (byte)((l2 >> 24) & 0xFF);
                        SBUtils.__Global.Move(Key.Value, (0), keyBlob, (int)(12), l2);
                        GCHandle BufPin = GCHandle.Alloc(keyBlob, GCHandleType.Pinned);
                        uint rv;
                        try
                        {
                            // The blob is pinned only for the import; CryptImportKey copies what
                            // it needs into the new key handle.
                            rv = SBWinCrypt.__Global.CryptImportKey(providerHandle, Marshal.UnsafeAddrOfPinnedArrayElement(keyBlob, 0), (uint)BufferLength(keyBlob), 0, CRYPT_IPSEC_HMAC_KEY, ref hKeyHandle);
                        }
                        finally
                        {
                            BufPin.Free();
                        }; // try 
                        if (rv != 0)
                        {
                            // The HMAC hash object is tied to the imported key; HP_HMAC_INFO then
                            // names the inner hash algorithm from the provider entry, with no
                            // custom inner or outer strings.
                            if (SBWinCrypt.__Global.CryptCreateHash(providerHandle, CALG_HMAC, hKeyHandle, 0, ref hHash) != 0)
                            {
                                HMAC_INFO HInfo;
                                HInfo = new HMAC_INFO();
                                HInfo.HashAlgid = (uint)info.FWin32Algorithm;
                                HInfo.pbInnerString = IntPtr.Zero;
                                HInfo.cbInnerString = 0;
                                HInfo.pbOuterString = IntPtr.Zero;
                                HInfo.cbOuterString = 0;
                                BufPin = GCHandle.Alloc(HInfo, GCHandleType.Pinned);
                                try
                                {
                                    SBWinCrypt.__Global.CryptSetHashParam(hHash, HP_HMAC_INFO, BufPin.AddrOfPinnedObject(), 0);
                                }
                                finally
                                {
                                    BufPin.Free();
                                }; // try 
                                (result as TElWin32CryptoContext).FProvHandle = providerHandle;
                                (result as TElWin32CryptoContext).FHashHandle = hHash;
                                (result as TElWin32CryptoContext).FKeyHandle = hKeyHandle;
                            }
                            else
                            {
                                j = Marshal.GetLastWin32Error();
                                throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", j));
                            }; // if CryptCreateHash(providerHandle, CALG_HMAC, hKeyHandle, 0, hHash) <> 0 
                        }
                        else
                        {
                            j = Marshal.GetLastWin32Error();
                            throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", j));
                        }; // if rv <> 0 
                    }; // if SBUtils.isMACAlgorithm(Algorithm) then 
                }
                finally
                {
                    FLock.Done();
                }; // try 
            }
            else
            {
                throw new EElWin32CryptoProviderError("Unsupported operation");
            }; // if IsOperationSupported(SB_OPTYPE_HASH, Algorithm, 0, Key, Params) 
            return result;
        }

        /// <summary>
        /// Accepts only OIDs that resolve to a hash algorithm and throws for anything else before
        /// delegating.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            int a = SBUtils.__Global.GetHashAlgorithmByOID(AlgOID);
            if (a == SB_ALGORITHM_UNKNOWN)
            {
                throw new EElWin32CryptoProviderError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
            }; // if a = SB_ALGORITHM_UNKNOWN then 
            return HashInit(a, Key, Params, ProgressFunc, ProgressData);
        }

        /// <summary>
        /// Feeds the bytes to the main hash and, for SSL3 contexts, the same bytes to the extra
        /// SHA-1 hash. The buffer is pinned only around each CryptHashData call, and any failure is
        /// thrown with the Win32 error code.
        /// </summary>
        public override void HashUpdate(SBCryptoProv.TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            int t;
            TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
            GCHandle BufPin = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            uint rv;
            try
            {
                rv = SBWinCrypt.__Global.CryptHashData(winCtx.FHashHandle, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), (uint)Size, (uint)0);
            }
            finally
            {
                BufPin.Free();
            }; // try 
            if (rv == (uint)0)
            {
                t = Marshal.GetLastWin32Error();
                throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
            }; // if CryptHashData(winCtx.FHashHandle, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), Size, 0) = 0 
            if (winCtx.FExtraHashHandle != (uint)0)
            {
                BufPin = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
                try
                {
                    rv = SBWinCrypt.__Global.CryptHashData(winCtx.FExtraHashHandle, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), (uint)Size, (uint)0);
                }
                finally
                {
                    BufPin.Free();
                }; // try 
                if (rv == (uint)0)
                {
                    t = Marshal.GetLastWin32Error();
                    throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                }; // if CryptHashData(winCtx.FExtraHashHandle, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, StartIndex), Size, 0) = 0 
            };
        }

        /// <summary>
        /// Reads each digest in two steps: HP_HASHSIZE gives the length as 4 little-endian bytes,
        /// then HP_HASHVAL fills a buffer of that length. For SSL3 the SHA-1 digest is appended
        /// after MD5, 16 + 20 = 36 bytes. Reading HP_HASHVAL completes a CryptoAPI hash, so no
        /// further HashUpdate can follow on this context.
        /// </summary>
        public override byte[] HashFinal(SBCryptoProv.TElCustomCryptoContext Context, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
        {
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            int t;
            TElWin32CryptoContext winCtx = Context as TElWin32CryptoContext;
            uint len, lenLen = 4;
            uint oldLen;
            GCHandle BufPin;
            uint rv;
            byte[] sizeBuf = null;
            byte[] result = null;
            SBUtils.__Global.SetLength(ref sizeBuf, 4);
            SBUtils.__Global.FillChar(sizeBuf, (4), Convert.ToByte(0), 0);
            BufPin = GCHandle.Alloc(sizeBuf, GCHandleType.Pinned);
            try
            {
                SBWinCrypt.__Global.CryptGetHashParam(winCtx.FHashHandle, HP_HASHSIZE, Marshal.UnsafeAddrOfPinnedArrayElement(sizeBuf, 0), ref lenLen, 0);
            }
            finally
            {
                BufPin.Free();
            }; // try 
            // Assembles the length little-endian; for example, bytes 14 00 00 00 give 20.
            len = (uint)sizeBuf[0] | ((uint)sizeBuf[1] << 8) | ((uint)sizeBuf[2] << 16) | ((uint)sizeBuf[3] << 24);
            SBUtils.__Global.SetLength(ref result, (int)(len));
            lenLen = len;
            BufPin = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                rv = SBWinCrypt.__Global.CryptGetHashParam(winCtx.FHashHandle, HP_HASHVAL, Marshal.UnsafeAddrOfPinnedArrayElement(result, 0), ref lenLen, 0);
            }
            finally
            {
                BufPin.Free();
            }; // try 
            if (rv == 0)
            {
                t = Marshal.GetLastWin32Error();
                throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
            }; // if CryptGetHashParam(winCtx.FHashHandle, HP_HASHVAL, Marshal.UnsafeAddrOfPinnedArrayElement(result, 0), @lenLen, 0) = 0 
            if (winCtx.FExtraHashHandle != (uint)0)
            {
                lenLen = 4;
                SBUtils.__Global.SetLength(ref sizeBuf, 4);
                SBUtils.__Global.FillChar(sizeBuf, (4), Convert.ToByte(0), 0);
                BufPin = GCHandle.Alloc(sizeBuf, GCHandleType.Pinned);
                try
                {
                    SBWinCrypt.__Global.CryptGetHashParam(winCtx.FExtraHashHandle, HP_HASHSIZE, Marshal.UnsafeAddrOfPinnedArrayElement(sizeBuf, 0), ref lenLen, 0);
                }
                finally
                {
                    BufPin.Free();
                }; // try 
                len = (uint)sizeBuf[0] | ((uint)sizeBuf[1] << 8) | ((uint)sizeBuf[2] << 16) | ((uint)sizeBuf[3] << 24);
                oldLen = (uint)BufferLength(result);
                // The result is grown and the second digest is written starting at the old length,
                // so the MD5 bytes stay first.
                SBUtils.__Global.SetLength(ref result, (int)(oldLen + len));
                lenLen = len;
                BufPin = GCHandle.Alloc(result, GCHandleType.Pinned);
                try
                {
                    rv = SBWinCrypt.__Global.CryptGetHashParam(winCtx.FExtraHashHandle, HP_HASHVAL, Marshal.UnsafeAddrOfPinnedArrayElement(result, (int)oldLen), ref lenLen, 0);
                }
                finally
                {
                    BufPin.Free();
                }; // try 
                if (rv == 0)
                {
                    t = Marshal.GetLastWin32Error();
                    throw new EElWin32CryptoProviderError(String.Format("Win32 error: {0}", t));
                }; // if CryptGetHashParam(winCtx.FExtraHashHandle, HP_HASHVAL, Marshal.UnsafeAddrOfPinnedArrayElement(result, oldLen), lenLen, 0) = 0 
            };
            return result;
        }

        /// <summary>
        /// Frees only contexts this provider registered, and FreeAndNil sets the caller's reference
        /// to null; an unregistered context of this type is left alone.
        /// </summary>
        public override void ReleaseCryptoContext(ref SBCryptoProv.TElCustomCryptoContext Context)
        {
            if (!(Context is TElWin32CryptoContext))
                throw new EElWin32CryptoProviderError("Invalid context");
            FLock.WaitToWrite();
            try
            {
                int index = FContexts.IndexOf(Context);
                if (index >= 0)
                {
                    FContexts.RemoveAt(index);
                    Object tempObject = Context;
                    SBUtils.__Global.FreeAndNil(ref tempObject);
                    Context = tempObject as SBCryptoProv.TElCustomCryptoContext;
                }; // if index >= 0 
            }
            finally
            {
                FLock.Done();
            }; // try 
        }

        /// <summary>
        /// Key storages are not offered by this provider; creating, releasing and deleting them all
        /// throw.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoKeyStorage CreateKeyStorage(bool Persistent, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params)
        {
            throw new EElWin32CryptoProviderError("Feature not available");
        }

        public override void ReleaseKeyStorage(ref SBCryptoProv.TElCustomCryptoKeyStorage KeyStorage)
        {
            throw new EElWin32CryptoProviderError("Feature not available");
        }


        public override void DeleteKeyStorage(ref SBCryptoProv.TElCustomCryptoKeyStorage KeyStorage)
        {
            throw new EElWin32CryptoProviderError("Feature not available");
        }

        /// <summary>
        /// Random number generation is not offered here; all four random methods throw, so callers
        /// need another provider for randomness.
        /// </summary>
        public override void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize, [DefaultParameterValue(null)] SBCryptoProv.TElCPParameters Params)
        {
            throw new EElWin32CryptoProviderError("Unsupported operation");
        }

        public override void RandomSeed(byte[] Data, int DataStartIndex, int DataSize)
        {
            throw new EElWin32CryptoProviderError("Unsupported operation");
        }

        public override void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size)
        {
            throw new EElWin32CryptoProviderError("Unsupported operation");
        }

        public override int RandomGenerate(int MaxValue)
        {
            throw new EElWin32CryptoProviderError("Unsupported operation");
        }

        /// <summary>
        /// The window-handle property comes from FWindowHandle as an integer buffer; every other
        /// property is answered by the base class.
        /// </summary>
        public override byte[] GetProviderProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default)
        {
            byte[] result;
            if (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_PROVPROP_WINDOW_HANDLE))
            {
                result = SBCryptoProvUtils.__Global.GetBufferFromInteger((int)FWindowHandle);
            }
            else
            {
                result = base.GetProviderProp(PropID, Default);
            }; // if SBUtils.CompareContent(PropID, SB_PROVPROP_WINDOW_HANDLE) then 
            return result;
        }

        /// <summary>
        /// Properties other than the window handle are passed to the base class.
        /// </summary>
        public override void SetProviderProp(byte[] PropID, byte[] Value)
        {
            if (SBUtils.__Global.CompareContent(PropID, (byte[])SBCryptoProv.__Global.SB_PROVPROP_WINDOW_HANDLE))
            {
            }
            else
            {
                base.SetProviderProp(PropID, Value);
            }; // if SBUtils.CompareContent(PropID, SB_PROVPROP_WINDOW_HANDLE) then 
        }

        /// <summary>
        /// Maps an algorithm OID to the CryptoAPI algorithm id bytes held in __Global for RSA key
        /// exchange and the listed symmetric ciphers. Any other algorithm throws with the OID in
        /// text form.
        /// </summary>
        private byte[] GetWin32AlgorithmID(byte[] OID)
        {
            int a;
            byte[] result;
            a = SBUtils.__Global.GetAlgorithmByOID(OID, true);
            switch (a)
            {
                case SB_ALGORITHM_PKA_RSA:
                    result = (byte[])__Global.CALG_RSA_KEYX_ID;
                    break;
                case SB_ALGORITHM_CNT_DES:
                    result = (byte[])__Global.CALG_DES_ID;
                    break;
                case SB_ALGORITHM_CNT_3DES:
                    result = (byte[])__Global.CALG_3DES_ID;
                    break;
                case SB_ALGORITHM_CNT_RC2:
                    result = (byte[])__Global.CALG_RC2_ID;
                    break;
                case SB_ALGORITHM_CNT_RC4:
                    result = (byte[])__Global.CALG_RC4_ID;
                    break;
                case SB_ALGORITHM_CNT_AES128:
                    result = (byte[])__Global.CALG_AES_128_ID;
                    break;
                case SB_ALGORITHM_CNT_AES192:
                    result = (byte[])__Global.CALG_AES_192_ID;
                    break;
                case SB_ALGORITHM_CNT_AES256:
                    result = (byte[])__Global.CALG_AES_256_ID;
                    break;
                default:
                    throw new EElWin32CryptoProviderError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)));
            }; // case
            return result;
        }

        /// <summary>
        /// Builds the parameter set under which the helper provider runs OAEP decryption in
        /// DecryptPKIOAEP: algorithm-prefix use, hash algorithm OID, hash function OID from the
        /// context, and the OAEP scheme.
        /// </summary>
        private void FillOAEPParams(SBCryptoProv.TElCPParameters Pars, TElWin32CryptoContext WinCtx)
        {
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(true), (byte)0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(WinCtx.FHashAlgorithm), (byte)0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(WinCtx.FInputIsHash), (byte)0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, (WinCtx.FHashFuncOID), (byte)0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, (byte[])__Global.SB_ALGSCHEME_OAEP, (byte)0);
        }

        /// <summary>
        /// Signs a prepared hash object with one key slot and writes the result to OutBuf. A
        /// too-small buffer returns false with OutBufSize set to the needed size. A signing failure
        /// returns false with OutBufSize 0, which is the signal SignPKI uses to retry with the
        /// other slot. RSA output is reversed to big-endian, and 40-byte DSA output is DER-encoded.
        /// </summary>
        private bool SignHashWithKeySpec(uint Hash, uint KeySpec, ref byte[] OutBuf, int OutBufStartIndex, ref int OutBufSize, SBCryptoProv.TElCustomCryptoContext Context, ref GCHandle BufPin)
        {
            uint len = 0;
            byte[] temp = null;
            int ol;
            int j;
            byte te;
            byte[] r, s;
            bool result;
            // Native sizing asks CryptSignHash for the length with a null buffer; a failure there
            // returns false with OutBufSize 0. Otherwise 16384 bytes are assumed, so a 256-byte
            // buffer gets back OutBufSize 16384 and false.
            if (FNativeSizeCalculation)
            {
                result = (0 != (SBWinCrypt.__Global.CryptSignHash(Hash, KeySpec, null, 0, IntPtr.Zero, ref len)));
            }
            else
            {
                len = (uint)(16 * 1024);
                result = true;
            }; // if FNativeSizeCalculation then 
            if (result)
            {
                if (Context.Algorithm == SB_ALGORITHM_PKA_DSA)
                {
                    // DSA gets 16 extra bytes of room, because the DER encoding written later is
                    // longer than the raw 40-byte signature.
                    len = len + 16;
                }; // if Context.Algorithm = SB_ALGORITHM_PKA_DSA then 
                if (OutBufSize < (int)len)
                {
                    OutBufSize = (int)(len);
                    result = false;
                }
                else
                {
                    SBUtils.__Global.SetLength(ref temp, (int)(len));
                    BufPin = GCHandle.Alloc(temp, GCHandleType.Pinned);
                    try
                    {
                        result = (0 != (SBWinCrypt.__Global.CryptSignHash(Hash, KeySpec, null, 0, Marshal.UnsafeAddrOfPinnedArrayElement(temp, 0), ref len)));
                    }
                    finally
                    {
                        BufPin.Free();
                    }; // try 
                    // OutBufSize 0 marks a signing failure rather than a sizing answer, so SignPKI
                    // retries with the alternative key slot.
                    if (!result)
                    {
                        FLastSigningError = String.Format("Win32 error: {0}", Marshal.GetLastWin32Error());
                        OutBufSize = 0;
                        return result;
                    }; // if Result = False then 
                    // RSA signatures come back little-endian from CryptoAPI and are written
                    // reversed. For example, a 256-byte signature fills OutBuf[0..255], with its
                    // last byte first.
                    if (Context.Algorithm != SB_ALGORITHM_PKA_DSA)
                    {
                        var stop = (int)(len - 1);
                        j = 0;
                        if (j <= stop)
                        {
                            do
                            {
                                OutBuf[j + OutBufStartIndex] = temp[(int)(len) - j - 1];
                                j++;
                            }
                            while (j != stop + 1);
                        }; // for j := 0 to len - 1 do 
                        OutBufSize = (int)(len);
                    }
                    else
                    {
                        // A 40-byte DSA signature is reversed as a whole. Bytes 20-39 are then
                        // taken as r and bytes 0-19 as s, and they are DER-encoded with a size
                        // call followed by an encode call.
                        if (len == 40)
                        {
                            {
                                var stop = (int)((len / 2) - 1);
                                for (j = 0; j <= stop; j++)
                                {
                                    te = temp[(int)(len) - j - 1];
                                    temp[(int)(len) - j - 1] = temp[j];
                                    temp[j] = te;
                                }
                            }; // for j := 0 to len div 2 - 1 do 
                            ol = 0;
                            r = SBUtils.__Global.CloneBuffer(temp, 20, 20);
                            s = SBUtils.__Global.CloneBuffer(temp, 0, 20);
                            SBDSA.__Global.EncodeSignature(r, s, ref temp, ref ol);
                            SBUtils.__Global.SetLength(ref temp, ol);
                            SBDSA.__Global.EncodeSignature(r, s, ref temp, ref ol);
                            // The encoded length is checked against the caller's capacity again,
                            // because it can differ from the length checked above.
                            if (ol <= OutBufSize)
                            {
                                SBUtils.__Global.Move(temp, (0), OutBuf, OutBufStartIndex, ol);
                                OutBufSize = ol;
                            }
                            else
                            {
                                OutBufSize = ol;
                                result = false;
                            }; // if ol <= OutBufSize then 
                        }
                        else
                        {
                            // DSA output of any other length is copied unchanged when it fits, or
                            // reported as the needed size with false.
                            if ((int)(len) <= OutBufSize)
                            {
                                OutBufSize = (int)len;
                                SBUtils.__Global.Move(temp, (0), OutBuf, OutBufStartIndex, OutBufSize);
                            }
                            else
                            {
                                OutBufSize = (int)len;
                                result = false;
                            }; // if len <= OutBufSize then 
                        }; // if len = 40 then 
                    }; // if Context.Algorithm <> SB_ALGORITHM_PKA_DSA then 
                }; // if OutBufSize < len then 
            }
            else
            {
                OutBufSize = 0;
            }; // if (SBWinCrypt.CryptSignHash(Hash, KeySpec, nil, 0, nil, len) <> 0) then 
            return result;
        }

        /// <summary>
        /// Builds the parameter set for PSS signing in SignPKIPSS: algorithm prefix on, hash
        /// algorithm OID, input already hashed, hash function OID from the context, and the PSS
        /// scheme.
        /// </summary>
        private void FillPSSParams(SBCryptoProv.TElCPParameters Pars, TElWin32CryptoContext WinCtx)
        {
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(true), (byte)0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(WinCtx.FHashAlgorithm), (byte)0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH, SBCryptoProvUtils.__Global.GetBufferFromBool(true), (byte)0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, (WinCtx.FHashFuncOID), (byte)0);
            Pars.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, (byte[])__Global.SB_ALGSCHEME_PSS, (byte)0);
        }

        /// <summary>
        /// Adds a provider entry only if its Init succeeds for this provider type and name; a
        /// failed entry is freed at once. The return value lets RefreshProviderInfos try a second
        /// name for the AES provider.
        /// </summary>
        private bool AddProviderInfo(uint Handle, string Name, bool FIPSCompliant = false)
        {
            bool result;
            TElWin32ProviderInfo info = new TElWin32ProviderInfo();
            result = info.Init((int)Handle, Name, true, FIPSCompliant);
            if (result)
            {
                FProviderInfos.Add(info);
            }
            else
            {
                Object tempObject = info;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                info = tempObject as TElWin32ProviderInfo;
            }; // if info.Init(Handle, Name, true, FIPSCompliant) then 
            return result;
        }

        /// <summary>
        /// Class reference for this provider type: it names the actual type, creates new instances
        /// and makes this type the default through the base class.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : SBCryptoProv.TElExternalCryptoProvider.MetaClass
        {
            protected internal MetaClass()
            {
            }

            /// <summary>
            /// The single metaclass object shared by GetMetaClass and the static SetAsDefault.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();
            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElWin32CryptoProvider);
                }
            }

            /// <summary>
            /// Registers this metaclass as the default through the base class's DoSetAsDefault.
            /// </summary>
            public override void SetAsDefault()
            {
                DoSetAsDefault(instance);
            }

            /// <summary>
            /// Creates a provider with the parameterless constructor; Init still has to run before
            /// the instance is used.
            /// </summary>
            public override Object @new()
            {
                return new TElWin32CryptoProvider();
            }
        }

        /// <summary>
        /// Returns the shared metaclass instance, the same object for every provider of this type.
        /// </summary>
        public override SBCryptoProv.TElCustomCryptoProvider.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        /// <summary>
        /// Hides the base static method so that calling it through this class registers this
        /// provider type as the default.
        /// </summary>
        new public static void SetAsDefault()
        {
            MetaClass.instance.SetAsDefault();
        }
    }
}
