/*
 * Wraps a Windows CryptoAPI key, either taken from a certificate context or imported into a
 * container this class creates, behind the TElCustomCryptoKey contract. Asymmetric imports decode
 * RSA or DSA data, pick a provider from the owning TElWin32CryptoProvider's list, create a
 * container, and import a converted key blob, keeping modulus/exponent or DSA parameters for
 * property queries. Certificate-backed keys reach their provider through ObtainCertificateContext,
 * which can cache a reference-counted provider handle. Symmetric keys keep raw bytes in FValue/FIV
 * and become a CryptoAPI handle only when AcquireKeyObject builds and imports a blob. Reset,
 * Dispose and DestroyPrivateKeyContainer release handles according to the FReleaseProv and
 * FReleaseContainer ownership flags.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBMSKeyBlob;
using SBCryptoProv;
using SBRSA;
using SBDSA;
using SBWinCrypt;
using SBASN1Tree;
using static SBWinCrypt.__Global;
using static SBCryptoProv.__Global;

namespace SBCryptoProvWin32
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElWin32CryptoKey : TElCustomCryptoKey
	{
		/// <summary>
		/// Set through SetKeyProp with the certificate-context property; Reset frees it with
		/// CertFreeCertificateContext, so the key takes ownership of whatever pointer it is given.
		/// </summary>
		protected internal nint FCertContext;                           // HANDLE* to the certificate context
		protected internal byte[] FPrivateKeyBlob;                      // Encoded private key
		protected internal byte[] FPublicKeyBlob;                       // Encoded public key
		protected internal bool FRawPublicKey;                          // Flag indicating whether the public key to be imported is raw
		protected internal byte[] FRSAM;                                // RSA modulus
		protected internal byte[] FRSAE;                                // RSA exponent
		protected internal byte[] FDSAP;                                // DSA P
		protected internal byte[] FDSAQ;                                // DSA Q
		protected internal byte[] FDSAG;                                // DSA G
		protected internal byte[] FDSAY;                                // DSA Y
		protected internal int FAlgorithm;                              // Algorithm (read-only)
		protected internal uint FHandle;                                // Win32 key handle (HCRYPTKEY)
		protected internal uint FProv;                                  // Win32 provider handle (HCRYPTPROV)
		/// <summary>
		/// Holds one reference of its own for as long as it is set; ObtainCertificateContext adds a
		/// further reference for each caller, and Reset, DestroyPrivateKeyContainer and the cloning
		/// code release or add references to match.
		/// </summary>
		protected internal uint FCachedProv;                            // Win32 provider handle (HCRYPTPROV)
		/// <summary>
		/// Nothing in this class acquires it, but it is released by Reset and
		/// DestroyPrivateKeyContainer and reference-counted by Clone in the same way as
		/// FCachedProv.
		/// </summary>
		protected internal uint FCachedAESProv;                         // Win32 provider handle (HCRYPTPROV)
		protected internal uint FCachedKeySpec;                         // Key spec of the cached provider
		protected internal byte[] FValue;                               // Buffer holding the symmetric key
		protected internal byte[] FIV;                                  // Initialization vector for symmetric algorithms
		/// <summary>
		/// AcquireKeyObject clears it because the provider handle there comes from the caller; the
		/// import paths set it because they created the container themselves. Clone adds a provider
		/// reference only when it is true.
		/// </summary>
		protected internal bool FReleaseProv;                           // Indicates whether the FProv must be released on done
		protected internal int FProvType;                               // Win32 provider type
		protected internal string FProvName;                            // Win32 provider name
		protected internal string FContName;                            // Win32 key container name. If NULL use the certificate
		protected internal bool FImportedPrivateKey;                    // True if any kind of private key imported securely
		/// <summary>
		/// Set by CreatePrivateKeyContainer and cleared on clones, so only the key that created a
		/// named container deletes it during Reset or a re-import.
		/// </summary>
		protected internal bool FReleaseContainer;                      // False for mapped containers
		protected internal uint FLastKeySpec;                           // Last acquired key spec
		protected internal uint FLastPubKeySpec;                        // Last acquired key spec for public key

		private const uint AT_KEYEXCHANGE = 1;
		private const uint AT_SIGNATURE = 2;
		private const uint KP_ALGID = 7;
		private const uint KP_KEYLEN = 9;
		private const uint PRIVATEKEYBLOB = 7;
		private const uint CERT_KEY_PROV_INFO_PROP_ID = 2;
		private const int PROV_RSA_FULL = 1;
		private const uint PROV_RSA_AES = 24;
		private const uint CRYPT_NEWKEYSET = 8;
		private const uint CRYPT_DELETEKEYSET = 16;
		private const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
		private const uint CRYPT_MODE_CBC = 1;
		private const uint CRYPT_MODE_ECB = 2;
		private const uint CRYPT_MODE_CFB = 4;
		private const string MS_DEF_PROV = "Microsoft Base Cryptographic Provider v1.0";
		private const string MS_ENH_PROV = "Microsoft Enhanced Cryptographic Provider v1.0";
		private const uint PASSWORD_HASH_ALGID = 32798;
		private const uint PASSWORD_CIPHER_ALGID = 26143;
		/// <summary>
		/// Algorithm codes compared against FAlgorithm and passed to the provider-support checks;
		/// ALGORITHM_UNKNOWN is the value Reset leaves behind.
		/// </summary>
		private const int ALGORITHM_RSA = 29697;
		private const int ALGORITHM_DSA = 29698;
		private const int ALGORITHM_PASSWORD_PROTECTED = 29700;
		private const int ALGORITHM_UNKNOWN = 32767;
		private const byte ASN1_INTEGER = 2;
		/// <summary>
		/// Library-side cipher mode numbers, converted by ModeToWin32Mode; MODE_BLOCK has no
		/// mapping there and is routed to ECB by AcquireKeyObject instead.
		/// </summary>
		private const int MODE_DEFAULT = 0;
		private const int MODE_BLOCK = 1;
		private const int MODE_CBC = 2;
		private const int MODE_CFB8 = 3;
		private const int MODE_ECB = 5;


		/// <summary>
		/// Obtains private key from a Win32 certificate
		/// </summary>
		/// <param name="CheckPresenseOnly">True, if only check presense</param>
		/// <returns>True, if successful</returns>
		protected internal bool LoadPrivateKeyFromWin32(bool CheckPresenseOnly = false)
		{
			// CertStore receives the certificate's store handle, but only the context itself is
			// used to decide success.
			nint CertStore = 0;
			nint CertContext = GetContextAndStore(ref CertStore);
			if (CertContext == 0)
				return false;
			return LoadPrivateKeyFromContext(CertContext, CheckPresenseOnly);
		}

		/// <summary>
		/// Returns FCertContext unchanged. When it is non-zero, the native CERT_CONTEXT is
		/// marshalled into a managed copy so its hCertStore can be handed back through CertStore.
		/// When it is zero, CertStore keeps the value it came in with.
		/// </summary>
		protected internal nint GetContextAndStore(ref nint CertStore)
		{
			CERT_CONTEXT CertCtx = default(CERT_CONTEXT);
			nint Result = FCertContext;
			if (Result != 0)
			{
				CertCtx = new SBWinCrypt.CERT_CONTEXT();
				Marshal.PtrToStructure(Result, CertCtx);
				CertStore = CertCtx.hCertStore;
			}
			return Result;
		}

		/// <summary>
		/// Works from the certificate held in FCertContext, reached through
		/// ObtainCertificateContext, rather than from Context. It opens the key under the key spec
		/// recorded in the certificate and falls back to the other spec. It returns false if no
		/// provider could be obtained or neither key could be opened.
		/// </summary>
		protected internal bool LoadPrivateKeyFromContext(nint Context, bool CheckPresenseOnly = false)
		{
			uint Prov = 0;
			uint Key = 0;
			uint KeySpec = 0;
			uint RealKeySpec = 0;
			bool Result = false;

			KeySpec = 0;
			// When caching is enabled the returned handle is an extra reference on the cached
			// provider, so the CryptReleaseContext in the finally block only drops that reference
			// and the cache stays valid.
			if (ObtainCertificateContext(ref Prov, ref KeySpec, false, IsContextCachingEnabled()))
			{
				// The fallback is the opposite spec. For example, a certificate naming
				// AT_SIGNATURE (2) is retried with AT_KEYEXCHANGE (1) if the first CryptGetUserKey
				// fails.
				if (KeySpec == AT_SIGNATURE)
					RealKeySpec = AT_KEYEXCHANGE;
				else
					RealKeySpec = AT_SIGNATURE;
				try
				{
					if (CryptGetUserKey(Prov, KeySpec, ref Key) != 0)
					{
						try
						{
							Result = LoadPrivateKeyFromKey(Prov, Key, CheckPresenseOnly);
						}
						finally
						{
							// The user key handle is destroyed whatever LoadPrivateKeyFromKey
							// returns, so only the exported bytes held in FPrivateKeyBlob outlive
							// this call.
							CryptDestroyKey(Key);
						}
					}
					else if (CryptGetUserKey(Prov, RealKeySpec, ref Key) != 0)
					{
						try
						{
							Result = LoadPrivateKeyFromKey(Prov, Key, CheckPresenseOnly);
						}
						finally
						{
							CryptDestroyKey(Key);
						}
					}
				}
				finally
				{
					CryptReleaseContext(Prov, 0);
				}
			}
			return Result;
		}

		/// <summary>
		/// Exports the key as a PRIVATEKEYBLOB, using the usual CryptoAPI two-call pattern: a null
		/// buffer first to learn the length, then a real buffer. The blob is then parsed with
		/// ParseMSKeyBlob, and the parsed bytes are stored in FPrivateKeyBlob. It returns false if
		/// either export fails or the parse returns non-zero.
		/// </summary>
		protected internal bool LoadPrivateKeyFromKey(uint Prov, uint Key, bool CheckPresenseOnly = false)
		{
			uint Len = 0;
			nint p = 0;
			byte[] Src = null, Dest = null;
			int PubKeyLen;
			int PubKeyBitLen;
			int KeyBits;
			uint CipherMode;
			uint DataLen = 0;
			byte[] Password = null;
			SBUtils.__Global.SetLength(ref Password, 0);
			uint Hash = 0;
			GCHandle GH;
			bool SetPasswordResult = true;

			Len = 0;
			DataLen = 0;

			// This branch only runs for a key whose FAlgorithm equals
			// ALGORITHM_PASSWORD_PROTECTED; it builds a hash and a four-byte little-endian
			// algorithm value before the export.
			if (FAlgorithm == ALGORITHM_PASSWORD_PROTECTED)
			{
				CryptCreateHash(Prov, PASSWORD_HASH_ALGID, 0, 0, ref Hash);
				Password = SBUtils.__Global.BytesOfString("password");
				GH = GCHandle.Alloc(Password, GCHandleType.Pinned);
				try
				{
					CryptHashData(Hash, Marshal.UnsafeAddrOfPinnedArrayElement(Password, 0), (uint)(Password?.Length ?? 0), 0);
				}
				finally
				{
					GH.Free();
				}

				CipherMode = PASSWORD_CIPHER_ALGID;
				SBUtils.__Global.SetLength(ref Src, 4);
				Src[0] = (byte)(CipherMode & 0xFF);
				Src[1] = (byte)((CipherMode >> 8) & 0xFF);
				Src[2] = (byte)((CipherMode >> 16) & 0xFF);
				Src[3] = (byte)(CipherMode >> 24);
				GH = GCHandle.Alloc(Src, GCHandleType.Pinned);
				try
				{
					CryptSetKeyParam(DataLen, KP_ALGID, Marshal.UnsafeAddrOfPinnedArrayElement(Src, 0), 0);
				}
				finally
				{
					GH.Free();
				}
			}

			// A failed size query means the provider refuses to export the private key; the method
			// returns false before any memory is allocated.
			if (CryptExportKey(Key, DataLen, PRIVATEKEYBLOB, 0, IntPtr.Zero, ref Len) == 0)
			{
				SetPasswordResult = false;
				return SetPasswordResult;
			}

			if (CheckPresenseOnly)
			{
				// In presence-only mode a zero reported length counts as no exportable key, and
				// nothing is copied or stored.
				SetPasswordResult = Len != 0;
				return SetPasswordResult;
			}

			SBUtils.__Global.SetLength(ref Dest, (int)Len);
			p = Marshal.AllocCoTaskMem((int)Len);
			try
			{
				if (CryptExportKey(Key, DataLen, PRIVATEKEYBLOB, 0, p, ref Len) != 0)
				{
					KeyBits = 0;
					SBUtils.__Global.SetLength(ref Dest, (int)Len);
					Marshal.Copy(p, Dest, 0, (int)Len);
					Src = null;
					// First pass with a null Src: ParseMSKeyBlob reports the needed output size
					// through KeyBits, which sizes Src before the second pass fills it.
					SBMSKeyBlob.__Global.ParseMSKeyBlob(Dest, ref Src, ref KeyBits, out PubKeyBitLen);
					SBUtils.__Global.SetLength(ref Src, KeyBits);
					try
					{
						PubKeyLen = SBMSKeyBlob.__Global.ParseMSKeyBlob(Dest, ref Src, ref KeyBits, out PubKeyBitLen);
						if (PubKeyLen == 0)
						{
							FPrivateKeyBlob = SBUtils.__Global.CloneBuffer(Src);
						}
						else
							SetPasswordResult = false;
					}
					finally
					{
					}
				}
				else
					SetPasswordResult = false;
			}
			finally
			{
				// The unmanaged buffer is freed on every path, including exceptions from parsing,
				// and the managed copy of the exported blob is emptied.
				SBUtils.__Global.SetLength(ref Dest, 0);
				Marshal.FreeCoTaskMem(p);
			}
			return SetPasswordResult;
		}

		/// <summary>
		/// Reads the certificate's key-provider-info property using the two-call size pattern. If
		/// the property is missing, DataLen stays 0 and the second call fails, leaving Result
		/// false. With CheckPresenseOnly true it reports success without opening the container and
		/// leaves Prov untouched. In every successful read, the key spec from the property is saved
		/// in FLastKeySpec for ObtainCertificateContext.
		/// </summary>
		protected internal bool AcquireCertificateContext(ref uint Prov, bool CheckPresenseOnly = false)
		{
			nint KeyInfo = 0;
			_CRYPT_KEY_PROV_INFO KeyInfoStruct = null;
			string ContainerName;
			string ProvName;
			uint DataLen = 0;
			bool Result = false;

			if (FCertContext == 0)
				return Result;

			DataLen = 0;
			CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref DataLen);
			KeyInfo = Marshal.AllocCoTaskMem((int)DataLen);
			try
			{
				if (CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, KeyInfo, ref DataLen) != 0)
				{
					KeyInfoStruct = new _CRYPT_KEY_PROV_INFO();
					Marshal.PtrToStructure(KeyInfo, KeyInfoStruct);
					// The container and provider names are Unicode strings that live inside the
					// KeyInfo buffer, so they must be read before the finally block frees it.
					ContainerName = Marshal.PtrToStringUni((nint)KeyInfoStruct.pwszContainerName);
					ProvName = Marshal.PtrToStringUni((nint)KeyInfoStruct.pwszProvName);
					try
					{
						if (!CheckPresenseOnly)
							Result = CryptAcquireContext(ref Prov, ContainerName, ProvName, KeyInfoStruct.dwProvType, KeyInfoStruct.dwFlags) != 0;
						else
							Result = true;
					}
					finally
					{
					}
					FLastKeySpec = KeyInfoStruct.dwKeySpec;
				}
			}
			finally
			{
				Marshal.FreeCoTaskMem(KeyInfo);
			}
			return Result;
		}

		/// <summary>
		/// Same lookup as AcquireCertificateContext, but it opens the certificate's container under
		/// PROV_RSA_AES, passing a null provider name so the default provider for that type is
		/// used.
		/// </summary>
		protected internal bool AcquireCertificateContextAES(ref uint Prov)
		{
			nint KeyInfo = 0;
			_CRYPT_KEY_PROV_INFO KeyInfoStruct = null;
			string ContainerName;
			string ProvName;
			uint DataLen = 0;
			bool Result = false;

			if (FCertContext == 0)
				return Result;

			DataLen = 0;
			CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref DataLen);
			KeyInfo = Marshal.AllocCoTaskMem((int)DataLen);
			try
			{
				if (CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, KeyInfo, ref DataLen) != 0)
				{
					KeyInfoStruct = new _CRYPT_KEY_PROV_INFO();
					Marshal.PtrToStructure(KeyInfo, KeyInfoStruct);
					ContainerName = Marshal.PtrToStringUni((nint)KeyInfoStruct.pwszContainerName);
					ProvName = Marshal.PtrToStringUni((nint)KeyInfoStruct.pwszProvName);
					try
					{
						Result = CryptAcquireContext(ref Prov, ContainerName, null, PROV_RSA_AES, KeyInfoStruct.dwFlags) != 0;
					}
					finally
					{
					}
					FLastKeySpec = KeyInfoStruct.dwKeySpec;
				}
			}
			finally
			{
				Marshal.FreeCoTaskMem(KeyInfo);
			}
			return Result;
		}

		/// <summary>
		/// Same lookup as AcquireCertificateContext, but it always opens the container, passing 0
		/// instead of the certificate's flags. It records the key spec in FLastPubKeySpec, leaving
		/// FLastKeySpec alone.
		/// </summary>
		protected internal bool AcquireCertificateContextPub(ref uint Prov)
		{
			nint KeyInfo = 0;
			_CRYPT_KEY_PROV_INFO KeyInfoStruct = null;
			string ContainerName;
			string ProvName;
			uint DataLen = 0;
			bool Result = false;

			if (FCertContext == 0)
				return Result;

			DataLen = 0;
			CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref DataLen);
			KeyInfo = Marshal.AllocCoTaskMem((int)DataLen);
			try
			{
				if (CertGetCertificateContextProperty(FCertContext, CERT_KEY_PROV_INFO_PROP_ID, KeyInfo, ref DataLen) != 0)
				{
					KeyInfoStruct = new _CRYPT_KEY_PROV_INFO();
					Marshal.PtrToStructure(KeyInfo, KeyInfoStruct);
					ContainerName = Marshal.PtrToStringUni((nint)KeyInfoStruct.pwszContainerName);
					ProvName = Marshal.PtrToStringUni((nint)KeyInfoStruct.pwszProvName);
					try
					{
						Result = CryptAcquireContext(ref Prov, ContainerName, ProvName, KeyInfoStruct.dwProvType, 0) != 0;
					}
					finally
					{
					}
					FLastPubKeySpec = KeyInfoStruct.dwKeySpec;
				}
			}
			finally
			{
				Marshal.FreeCoTaskMem(KeyInfo);
			}
			return Result;
		}

		/// <summary>
		/// Three paths. A presence check or disabled caching goes straight to
		/// AcquireCertificateContext. An existing cache returns FCachedProv with one more
		/// reference. An empty cache is filled from a fresh acquisition. On every successful path
		/// that yields a real handle, the caller owns one reference and must call
		/// CryptReleaseContext.
		/// </summary>
		protected internal bool ObtainCertificateContext(ref uint Prov, ref uint KeySpec, bool CheckPresenseOnly, bool UseCache)
		{
			bool Result;
			if ((CheckPresenseOnly) || (!UseCache))
			{
				Result = AcquireCertificateContext(ref Prov, CheckPresenseOnly);
				if (Result)
				{
					KeySpec = FLastKeySpec;
				}
			}
			else if (FCachedProv != 0)
			{
				Prov = FCachedProv;
				KeySpec = FCachedKeySpec;
				// The added reference belongs to the caller, so the caller's later release cannot
				// close the cached handle.
				CryptContextAddRef(Prov, 0, 0);
				Result = true;
			}
			else
			{
				Result = AcquireCertificateContext(ref Prov, CheckPresenseOnly);
				if (Result && (Prov != 0))
				{
					KeySpec = FLastKeySpec;
					FCachedProv = Prov;
					// After this call the handle has two references: one kept by FCachedProv until
					// Reset or DestroyPrivateKeyContainer, and one returned to the caller.
					CryptContextAddRef(Prov, 0, 0);
					FCachedKeySpec = FLastKeySpec;
				}
			}
			return Result;
		}

		/// <summary>
		/// Rebuilds the cached public parameters from FPublicKeyBlob and does nothing when the blob
		/// is empty. RSA blobs are decoded in two passes: a size probe, then a fill, with
		/// FRawPublicKey choosing the input form. DSA blobs must be an ASN.1 structure holding a
		/// single INTEGER, which becomes Y; any other shape empties FDSAY.
		/// </summary>
		protected internal void RefreshPublicKeyValues()
		{
			int i = 0, j = 0;
			byte[] RealPublicKeyBlob = null, SizeProbe = null;
			TElASN1ConstrainedTag YStruct;
			bool YStructParsed;

			if ((FPublicKeyBlob?.Length ?? 0) > 0)
			{
				if (Algorithm == ALGORITHM_RSA)
				{
					i = 0;
					j = 0;
					// SizeProbe is passed for both outputs only to learn the lengths; i and j come
					// back as the modulus and exponent sizes.
					SBRSA.__Global.DecodePublicKey(FPublicKeyBlob, ref SizeProbe, ref i, ref SizeProbe, ref j, ref RealPublicKeyBlob, FRawPublicKey);

					// A non-positive length means the blob could not be decoded, so both RSA
					// parameters are emptied rather than left stale from a previous key.
					if ((i <= 0) || (j <= 0))
					{
						SBUtils.__Global.SetLength(ref FRSAM, 0);
						SBUtils.__Global.SetLength(ref FRSAE, 0);
						return;
					}
					SBUtils.__Global.SetLength(ref FRSAM, i);
					SBUtils.__Global.SetLength(ref FRSAE, j);
					if (SBRSA.__Global.DecodePublicKey(FPublicKeyBlob, ref FRSAM, ref i, ref FRSAE, ref j, ref RealPublicKeyBlob, FRawPublicKey))
					{
						SBUtils.__Global.SetLength(ref FRSAM, i);
						SBUtils.__Global.SetLength(ref FRSAE, j);
						TrimParams();
					}
					else
					{
						SBUtils.__Global.SetLength(ref FRSAM, 0);
						SBUtils.__Global.SetLength(ref FRSAE, 0);
					}
				}
				else if (Algorithm == ALGORITHM_DSA)
				{
					YStruct = new TElASN1ConstrainedTag();
					try
					{
						YStructParsed = false;
						if (YStruct.LoadFromBuffer(FPublicKeyBlob, 0, FPublicKeyBlob?.Length ?? 0))
						{
							// Exactly one top-level field of the INTEGER type is accepted; a
							// SEQUENCE or a multi-field structure leaves YStructParsed false.
							if ((YStruct.Count == 1) && (YStruct.GetField(0).CheckType(ASN1_INTEGER, false)))
							{
								FDSAY = ((TElASN1SimpleTag)(YStruct.GetField(0))).Content;
								YStructParsed = true;
							}
						}
						if (!YStructParsed)
						{
							SBUtils.__Global.SetLength(ref FDSAY, 0);
						}
					}
					finally
					{
						// FreeAndNil takes its argument by ref as object, so the tag is routed
						// through an object local and read back.
						object tempRefParam_1 = YStruct;
						SBUtils.__Global.FreeAndNil(ref tempRefParam_1);
						YStruct = tempRefParam_1 as TElASN1ConstrainedTag;
					}
				}
			}
		}

		/// <summary>
		/// Each RSA and DSA parameter is replaced by the result of TrimParam, including ones that
		/// are empty.
		/// </summary>
		protected internal void TrimParams()
		{
			FRSAM = __Global.TrimParam(FRSAM);
			FRSAE = __Global.TrimParam(FRSAE);
			FDSAP = __Global.TrimParam(FDSAP);
			FDSAQ = __Global.TrimParam(FDSAQ);
			FDSAG = __Global.TrimParam(FDSAG);
			FDSAY = __Global.TrimParam(FDSAY);
		}

		/// <summary>
		/// Only acts for symmetric algorithms. It packs FValue into a 12-byte header plus key
		/// bytes, imports it into Prov, and sets IV and mode on the new handle. On success the
		/// handle replaces FHandle, and Prov is recorded in FProv as borrowed. A failed import
		/// throws with the Win32 error code and leaves FHandle at 0.
		/// </summary>
		protected internal void AcquireKeyObject(TElWin32AlgorithmInfo AlgInfo, int Mode, uint Prov)
		{
			byte[] blob = null;
			uint ret_val;
			int tmpRefParam;
			uint Key = 0;
			uint ModeVal = 0;
			GCHandle GH;
			byte[] ModeBuf = null;

			if (SBUtils.__Global.IsSymmetricKeyAlgorithm(AlgInfo.FAlgorithm))
			{
				if (FHandle != 0)
					CryptDestroyKey(FHandle);
				FHandle = 0;
				tmpRefParam = FValue?.Length ?? 0;
				// Header layout as written: bytes 4-7 hold FWin32Algorithm and bytes 8-11 hold the
				// key length, both little-endian. For a 16-byte key the blob is 28 bytes with
				// blob[8] = 16 and the key bytes starting at offset 12.
				SBUtils.__Global.SetLength(ref blob, 12 + tmpRefParam);
				blob[0] = 8;
				blob[1] = 2;
				blob[2] = 0;
				blob[3] = 0;
				blob[4] = (byte)(AlgInfo.FWin32Algorithm & 0xFF);
				blob[5] = (byte)((AlgInfo.FWin32Algorithm >> 8) & 0xFF);
				blob[6] = (byte)((AlgInfo.FWin32Algorithm >> 16) & 0xFF);
				blob[7] = (byte)((AlgInfo.FWin32Algorithm >> 24) & 0xFF);
				blob[8] = (byte)(tmpRefParam & 0xFF);
				blob[9] = (byte)((tmpRefParam >> 8) & 0xFF);
				blob[10] = (byte)((tmpRefParam >> 16) & 0xFF);
				blob[11] = (byte)((tmpRefParam >> 24) & 0xFF);
				SBUtils.__Global.Move(FValue, 0, blob, 12, tmpRefParam);
				Key = 0;
				GH = GCHandle.Alloc(blob, GCHandleType.Pinned);
				try
				{
					ret_val = CryptImportKey(Prov, Marshal.UnsafeAddrOfPinnedArrayElement(blob, 0), (uint)(blob?.Length ?? 0), 0, 0, ref Key);
				}
				finally
				{
					GH.Free();
				}
				if (ret_val == 0)
				{
					ret_val = (uint)Marshal.GetLastWin32Error();
					throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", (int)ret_val));
				}
				// An IV is only applied in chaining modes and only when FIV is non-empty. Block
				// and ECB modes, or a missing IV, fall to the else branch, which forces ECB.
				if ((Mode != MODE_BLOCK) && (Mode != MODE_ECB) && ((FIV?.Length ?? 0) > 0))
				{
					GH = GCHandle.Alloc(FIV, GCHandleType.Pinned);
					try
					{
						CryptSetKeyParam(Key, __Global.KP_IV, Marshal.UnsafeAddrOfPinnedArrayElement(FIV, 0), 0);
					}
					finally
					{
						GH.Free();
					}
					// A mode that ModeToWin32Mode does not map yields 0, and that 0 is still
					// written to the key as its mode.
					ModeVal = ModeToWin32Mode(Mode);
					SBUtils.__Global.SetLength(ref ModeBuf, 4);
					ModeBuf[0] = (byte)(ModeVal & 0xFF);
					ModeBuf[1] = (byte)((ModeVal >> 8) & 0xFF);
					ModeBuf[2] = (byte)((ModeVal >> 16) & 0xFF);
					ModeBuf[3] = (byte)((ModeVal >> 24) & 0xFF);
					GH = GCHandle.Alloc(ModeBuf, GCHandleType.Pinned);
					try
					{
						CryptSetKeyParam(Key, __Global.KP_MODE, Marshal.UnsafeAddrOfPinnedArrayElement(ModeBuf, 0), 0);
					}
					finally
					{
						GH.Free();
					}
				}
				else
				{
					ModeVal = CRYPT_MODE_ECB;
					SBUtils.__Global.SetLength(ref ModeBuf, 4);
					ModeBuf[0] = (byte)(ModeVal & 0xFF);
					ModeBuf[1] = (byte)((ModeVal >> 8) & 0xFF);
					ModeBuf[2] = (byte)((ModeVal >> 16) & 0xFF);
					ModeBuf[3] = (byte)((ModeVal >> 24) & 0xFF);
					GH = GCHandle.Alloc(ModeBuf, GCHandleType.Pinned);
					try
					{
						CryptSetKeyParam(Key, __Global.KP_MODE, Marshal.UnsafeAddrOfPinnedArrayElement(ModeBuf, 0), 0);
					}
					finally
					{
						GH.Free();
					}
				}
				FHandle = Key;
				FProv = Prov;
				// The provider came from the caller, so Reset and later imports must not release
				// it.
				FReleaseProv = false;
			}
		}

		/// <summary>
		/// Creates a fresh keyset named "SBB" followed by BinaryToString of 16 random bytes,
		/// releasing any provider this key owned first. For an in-memory container the
		/// verify-context flag is added and the name is emptied, so no named keyset is left behind.
		/// Acquisition failure throws. FReleaseProv is left to the caller to set.
		/// </summary>
		protected internal void CreatePrivateKeyContainer(int ProvType, string ProvName, bool InMemoryContainer = false)
		{
			uint Flags = 0;
			byte[] random_bytes = null;

			if ((FProv != 0) && (FReleaseProv))
				CryptReleaseContext(FProv, 0);

			SBUtils.__Global.SetLength(ref random_bytes, 16);
			SBUtils.__Global.SBRndGenerate(random_bytes, 0, random_bytes?.Length ?? 0);
			FContName = "SBB" + SBUtils.__Global.BinaryToString(random_bytes);

			Flags = CRYPT_NEWKEYSET;

			if (InMemoryContainer)
			{
				Flags |= CRYPT_VERIFYCONTEXT;
				FContName = "";
			}

			if (CryptAcquireContext(ref FProv, FContName, ProvName, (uint)ProvType, Flags) == 0)
			{
				throw new EElWin32CryptoProviderError(string.Format("Failed to acquire provider context. Provider type: {0}, name: {1}.", ProvType, ProvName));
			}
			FProvType = ProvType;
			FProvName = ProvName;
			// Set even for in-memory containers; DestroyPrivateKeyContainer only deletes a keyset
			// when FContName is non-empty, so nothing is deleted in that case.
			FReleaseContainer = true;
		}

		/// <summary>
		/// Releases the owned provider and both cached providers, then deletes the named keyset, if
		/// any, by reopening it with CRYPT_DELETEKEYSET into a throwaway handle. Clearing FContName
		/// and FReleaseContainer afterwards stops a second call from deleting again.
		/// </summary>
		protected internal void DestroyPrivateKeyContainer()
		{
			uint Prov = 0;

			if ((FProv != 0) && (FReleaseProv))
			{
				CryptReleaseContext(FProv, 0);
				FProv = 0;
			}
			if (FCachedProv != 0)
			{
				CryptReleaseContext(FCachedProv, 0);
				FCachedProv = 0;
			}
			if (FCachedAESProv != 0)
			{
				CryptReleaseContext(FCachedAESProv, 0);
				FCachedAESProv = 0;
			}
			FCachedKeySpec = 0;
			if ((FContName?.Length ?? 0) != 0)
			{
				CryptAcquireContext(ref Prov, FContName, FProvName, (uint)FProvType, CRYPT_DELETEKEYSET);
				FContName = "";
				FProvName = "";
				FReleaseContainer = false;
			}
		}

		/// <summary>
		/// Called after each DSA parameter is set, and does nothing until P, Q, G and Y are all
		/// non-empty. Setting the four in any order therefore imports the key on the fourth call.
		/// It then drops any existing key, provider and owned container, and picks the first
		/// provider able to do DSA. Finally it writes a public key blob and imports it into a new
		/// container.
		/// </summary>
		protected internal void UpdateDSAPublicKey()
		{
			bool Error;
			int i;
			byte[] Blob = null;
			uint ret_val;
			int tmpRefParam;
			uint Prov;
			uint Key = 0;
			TElWin32ProviderInfo WinProviderInfo;
			GCHandle GH;
			TElWin32CryptoProviderOptions WinCryptoProviderOptions;

			if (((FDSAP?.Length ?? 0) > 0) && ((FDSAQ?.Length ?? 0) > 0) && ((FDSAG?.Length ?? 0) > 0) && ((FDSAY?.Length ?? 0) > 0))
			{
				if (FHandle != 0)
				{
					CryptDestroyKey(FHandle);
					FHandle = 0;
				}
				if ((FProv != 0) && (FReleaseProv))
					CryptReleaseContext(FProv, 0);
				FProv = 0;
				if ((FReleaseContainer) && ((FContName?.Length ?? 0) > 0))
					DestroyPrivateKeyContainer();

				Error = false;
				WinProviderInfo = null;
				WinCryptoProviderOptions = (TElWin32CryptoProviderOptions)(FCryptoProvider.Options);
				// Error ends up true only when some provider, skipping non-FIPS ones in FIPS mode,
				// reports DSA support; if none does, WinProviderInfo is never used because the
				// exception below is raised.
				for (i = 0; i <= ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1; i++)
				{
					WinProviderInfo = (TElWin32ProviderInfo)(((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[i]);
					if ((WinCryptoProviderOptions.FFIPSMode) && (!WinProviderInfo.FFIPSCompliant))
					{
						continue;
					}
					else if (WinProviderInfo.IsAlgorithmSupported(ALGORITHM_DSA, 0, 0, WinCryptoProviderOptions.FFIPSMode))
					{
						Error = true;
						break;
					}
				}
				if (!Error)
				{
					throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", ALGORITHM_DSA));
				}
				tmpRefParam = 0;
				SBUtils.__Global.SetLength(ref Blob, 0);
				// Two-pass write: the first call reports the blob size in tmpRefParam, the buffer
				// is sized, and the second call fills it and returns success.
				SBMSKeyBlob.__Global.WriteMSDSSPublicKeyBlob(FDSAP, FDSAQ, FDSAG, FDSAY, ref Blob, 0, ref tmpRefParam);
				SBUtils.__Global.SetLength(ref Blob, tmpRefParam);
				if (!SBMSKeyBlob.__Global.WriteMSDSSPublicKeyBlob(FDSAP, FDSAQ, FDSAG, FDSAY, ref Blob, 0, ref tmpRefParam))
				{
					throw new EElCertStorageError("Invalid key format");
				}
				SBUtils.__Global.SetLength(ref Blob, tmpRefParam);
				// The container is in memory or named depending on
				// FStorePublicKeysInMemoryContainers, because only public material is imported
				// here.
				CreatePrivateKeyContainer(WinProviderInfo.FProviderType, WinProviderInfo.FProviderName, WinCryptoProviderOptions.FStorePublicKeysInMemoryContainers);
				Prov = FProv;
				GH = GCHandle.Alloc(Blob, GCHandleType.Pinned);
				try
				{
					ret_val = CryptImportKey(Prov, Marshal.UnsafeAddrOfPinnedArrayElement(Blob, 0), (uint)(Blob?.Length ?? 0), 0, 0, ref Key);
				}
				finally
				{
					GH.Free();
				}
				if (ret_val == 0)
				{
					ret_val = (uint)Marshal.GetLastWin32Error();
					throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", (int)ret_val));
				}
				FHandle = Key;
				FReleaseProv = true;
				// The handle holds only public DSA data, so GetIsSecret reports false for it.
				FImportedPrivateKey = false;
			}
		}

		protected internal bool IsContextCachingEnabled()
		{
			// Returns false when the owning provider is not a TElWin32CryptoProvider, so non-Win32
			// owners always take the uncached path.
			return FCryptoProvider is TElWin32CryptoProvider ? ((TElWin32CryptoProviderOptions)(((TElWin32CryptoProvider)FCryptoProvider).Options)).FCacheKeyContexts : false;
		}

		/// <summary>
		/// Returns Info unchanged unless all of these hold: the key is longer than 1024 bits,
		/// enhanced CSP use is enabled, one of the two enhanced options is on, and Info is the base
		/// RSA_FULL provider. If AutoSelect is on, substitution also needs an OS major version of
		/// at least 6, and Force is then not consulted. For example, a 2048-bit key with only Force
		/// set switches to an RSA_FULL entry named MS_ENH_PROV when the list has one; otherwise
		/// Info is kept.
		/// </summary>
		protected internal TElWin32ProviderInfo SubstitureRSAProviderIfNeeded(TElWin32ProviderInfo Info, int KeyBits)
		{
			bool IsXPPlus;
			TElWin32ProviderInfo Result = Info;
			int i;
			TElWin32ProviderInfo NewWinProviderInfo;

			if ((KeyBits <= 1024) || ((!((TElWin32CryptoProviderOptions)(FCryptoProvider.Options)).FForceEnhancedCSPForLongKeys) && (!((TElWin32CryptoProviderOptions)(FCryptoProvider.Options)).FAutoSelectEnhancedCSP)) || (!((TElWin32CryptoProviderOptions)(FCryptoProvider.Options)).FUseEnhancedCSP))
			{
				return Result;
			}
			if ((Info.FProviderType != PROV_RSA_FULL) || (Info.FProviderName != MS_DEF_PROV))
			{
				return Result;
			}
			IsXPPlus = false;
			if (((TElWin32CryptoProviderOptions)(FCryptoProvider.Options)).FAutoSelectEnhancedCSP)
			{
				if ((uint)Environment.OSVersion.Version.Major >= 6)
				{
					IsXPPlus = true;
				}
			}
			else if (((TElWin32CryptoProviderOptions)(FCryptoProvider.Options)).FForceEnhancedCSPForLongKeys)
			{
				IsXPPlus = true;
			}
			if (!IsXPPlus)
				return Result;
			for (i = 0; i <= ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1; i++)
			{
				NewWinProviderInfo = (TElWin32ProviderInfo)(((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[i]);
				if ((NewWinProviderInfo.FProviderType == PROV_RSA_FULL) && (NewWinProviderInfo.FProviderName == MS_ENH_PROV))
				{
					Result = NewWinProviderInfo;
					break;
				}
			}
			return Result;
		}

		protected override bool GetIsPublic()
		{
			return true;
		}
		/// <summary>
		/// A certificate-backed key answers from its key-provider-info property. A key with no
		/// certificate counts as secret only when a handle sits in a named container and the last
		/// import was a private one.
		/// </summary>
		protected override bool GetIsSecret()
		{
			bool Result;
			uint Prov = 0;
			uint Key = 0;

			if (FCertContext != 0)
			{
				// With CheckPresenseOnly true the acquire call only reads the property and leaves
				// Prov at 0, so a certificate carrying key-provider info takes the else branch and
				// reports secret.
				if (AcquireCertificateContext(ref Prov, true))
				{
					if (Prov != 0)
					{
						try
						{
							Result = !((CryptGetUserKey(Prov, AT_SIGNATURE, ref Key) == 0) && (CryptGetUserKey(Prov, AT_KEYEXCHANGE, ref Key) == 0));
							if (Result)
								CryptDestroyKey(Key);
						}
						finally
						{
							CryptReleaseContext(Prov, 0);
						}
					}
					else
						Result = true;
				}
				else
					Result = false;
			}
			else if ((FHandle != 0) && ((FContName?.Length ?? 0) > 0))
				Result = FImportedPrivateKey;
			else
				Result = false;
			return Result;
		}
		/// <summary>
		/// A private blob already loaded counts as exportable; otherwise the certificate's key is
		/// asked for its export size without copying anything.
		/// </summary>
		protected override bool GetIsExportable()
		{
			bool Result;

			if ((FPrivateKeyBlob?.Length ?? 0) > 0)
			{
				Result = true;
			}
			else
			{
				Result = LoadPrivateKeyFromWin32(true);
			}
			return Result;
		}

		protected override bool GetIsPersistent()
		{
			return true;
		}
		protected override bool GetIsValid()
		{
			return true;
		}

		/// <summary>
		/// Works through several sources in order. Symmetric keys use KP_KEYLEN from the live
		/// handle, falling back to FValue length × 8. Keys with a public blob use the cached
		/// modulus or P length × 8. Container keys use KP_KEYLEN, and certificate keys open the
		/// user key and read KP_KEYLEN. If no source applies, the result is 0.
		/// </summary>
		protected override int GetBits()
		{
			int Result = 0;
			uint Prov = 0;
			uint Key = 0;
			uint KeySpec = 0;
			uint DataLen = 0;
			GCHandle GH;
			uint ret_val;
			byte[] temp_magic = null;
			KeySpec = 0;
			if (SBUtils.__Global.IsSymmetricKeyAlgorithm(FAlgorithm))
			{
				if (FHandle != 0)
				{
					DataLen = 4;
					SBUtils.__Global.SetLength(ref temp_magic, 4);
					SBUtils.__Global.FillChar(temp_magic, 4, (byte)0, 0);
					GH = GCHandle.Alloc(temp_magic, GCHandleType.Pinned);
					try
					{
						ret_val = CryptGetKeyParam(FHandle, KP_KEYLEN, Marshal.UnsafeAddrOfPinnedArrayElement(temp_magic, 0), ref DataLen, 0);
					}
					finally
					{
						GH.Free();
					}
					if (ret_val != 0)
					{
						// KP_KEYLEN comes back as a little-endian 32-bit value; bytes 00 01 00 00
						// give 256 bits.
						Result = temp_magic[0] | (temp_magic[1] << 8) | (temp_magic[2] << 16) | (temp_magic[3] << 24);
					}
					else
						Result = (FValue?.Length ?? 0) * 8;
				}
				else
					Result = (FValue?.Length ?? 0) * 8;
			}
			else if ((FPublicKeyBlob?.Length ?? 0) > 0)
			{
				if (FAlgorithm == ALGORITHM_RSA)
				{
					// Byte length times 8: a 256-byte modulus reports 2048 bits, so the result
					// depends on how many bytes TrimParams left in FRSAM.
					Result = (FRSAM?.Length ?? 0) << 3;
				}
				else if (FAlgorithm == ALGORITHM_DSA)
				{
					Result = (FDSAP?.Length ?? 0) << 3;
				}
			}
			else if (((FContName?.Length ?? 0) > 0) && (FHandle != 0))
			{
				DataLen = 4;
				SBUtils.__Global.SetLength(ref temp_magic, 4);
				SBUtils.__Global.FillChar(temp_magic, 4, (byte)0, 0);
				GH = GCHandle.Alloc(temp_magic, GCHandleType.Pinned);
				try
				{
					ret_val = CryptGetKeyParam(FHandle, KP_KEYLEN, Marshal.UnsafeAddrOfPinnedArrayElement(temp_magic, 0), ref DataLen, 0);
				}
				finally
				{
					GH.Free();
				}
				Result = temp_magic[0] | (temp_magic[1] << 8) | (temp_magic[2] << 16) | (temp_magic[3] << 24);
			}
			else if (ObtainCertificateContext(ref Prov, ref KeySpec, false, IsContextCachingEnabled()))
			{
				try
				{
					// The signature key is tried first; if it fails the exchange key is tried, and
					// Key ends up holding whichever opened.
					if (!((CryptGetUserKey(Prov, AT_SIGNATURE, ref Key) == 0) && (CryptGetUserKey(Prov, AT_KEYEXCHANGE, ref Key) == 0)))
					{
						DataLen = 4;
						SBUtils.__Global.SetLength(ref temp_magic, 4);
						SBUtils.__Global.FillChar(temp_magic, 4, (byte)0, 0);
						GH = GCHandle.Alloc(temp_magic, GCHandleType.Pinned);
						try
						{
							CryptGetKeyParam(Key, KP_KEYLEN, Marshal.UnsafeAddrOfPinnedArrayElement(temp_magic, 0), ref DataLen, 0);
						}
						finally
						{
							GH.Free();
						}
						Result = temp_magic[0] | (temp_magic[1] << 8) | (temp_magic[2] << 16) | (temp_magic[3] << 24);
						CryptDestroyKey(Key);
					}
				}
				finally
				{
					CryptReleaseContext(Prov, 0);
				}
			}
			return Result;
		}

		protected override int GetAlgorithm()
		{
			return FAlgorithm;
		}

		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}
		protected override int GetMode()
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		protected override void SetMode(int Value)
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}
		protected override byte[] GetIV()
		{
			return FIV;
		}
		/// <summary>
		/// The IV is pushed into an existing CryptoAPI key only when it is at least 8 bytes;
		/// shorter or null values are still stored in FIV for the next AcquireKeyObject.
		/// </summary>
		protected override void SetIV(byte[] Value)
		{
			GCHandle GH;

			if (FHandle != 0)
			{
				if ((Value?.Length ?? 0) >= 8)
				{
					GH = GCHandle.Alloc(Value, GCHandleType.Pinned);
					try
					{
						CryptSetKeyParam(FHandle, __Global.KP_IV, Marshal.UnsafeAddrOfPinnedArrayElement(Value, 0), 0);
					}
					finally
					{
						GH.Free();
					}
				}
			}
			FIV = SBUtils.__Global.CloneArray(Value);
		}

		protected override byte[] GetValue()
		{
			return FValue;
		}
		protected override void SetValue(byte[] Value)
		{
			FValue = SBUtils.__Global.CloneArray(Value);
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				try
				{
					// Reset is skipped while the base object reports it is being destroyed;
					// base.Dispose runs in the finally block either way.
					if (!IsDestroying)
						Reset();
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElWin32CryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			FCertContext = 0;
			FHandle = 0;
			FProv = 0;
			// FReleaseProv starts true so that providers acquired later by this key are released
			// unless a caller marks them borrowed.
			FReleaseProv = true;
			FReleaseContainer = false;
			FCachedProv = 0;
			FCachedAESProv = 0;
			FCachedKeySpec = 0;
			Reset();
		}

		/// <summary>
		/// Releases the certificate context, key handle, owned provider, both cached providers and
		/// any container this key created, then clears blobs and flags and sets the algorithm back
		/// to ALGORITHM_UNKNOWN. The symmetric FValue and FIV are not touched here.
		/// </summary>
		public override void Reset()
		{
			if (FCertContext != 0)
			{
				CertFreeCertificateContext(FCertContext);
				FCertContext = 0;
			}
			if (FHandle != 0)
			{
				CryptDestroyKey(FHandle);
				FHandle = 0;
			}
			if (FProv != 0)
			{
				if (FReleaseProv)
					CryptReleaseContext(FProv, 0);
				FProv = 0;
			}
			if (FCachedProv != 0)
			{
				CryptReleaseContext(FCachedProv, 0);
				FCachedProv = 0;
			}
			if (FCachedAESProv != 0)
			{
				CryptReleaseContext(FCachedAESProv, 0);
				FCachedAESProv = 0;
			}
			FCachedKeySpec = 0;
			if ((FReleaseContainer) && ((FContName?.Length ?? 0) > 0))
			{
				DestroyPrivateKeyContainer();
			}
			FContName = "";
			SBUtils.__Global.SetLength(ref FPrivateKeyBlob, 0);
			SBUtils.__Global.SetLength(ref FPublicKeyBlob, 0);
			FRawPublicKey = false;
			FAlgorithm = ALGORITHM_UNKNOWN;
			FCertContext = 0;
			FHandle = 0;
			FProv = 0;
			FImportedPrivateKey = false;
		}

		/// <summary>
		/// Only symmetric keys can be generated. The algorithm is saved across Reset because Reset
		/// overwrites it. Bits is converted to whole bytes by shifting: 128 gives 16 random bytes,
		/// and 130 also gives 16.
		/// </summary>
		public override void Generate(int Bits, TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			int AlgTmp;

			if (!SBUtils.__Global.IsSymmetricKeyAlgorithm(FAlgorithm))
			{
				throw new EElWin32CryptoProviderError("Feature not available");
			}
			AlgTmp = FAlgorithm;
			Reset();
			FAlgorithm = AlgTmp;
			SBUtils.__Global.SetLength(ref FValue, Bits >> 3);
			SBUtils.__Global.SBRndGenerate(FValue, 0, FValue?.Length ?? 0);
		}

		public override void ChangeAlgorithm(int Algorithm)
		{
			throw new EElWin32CryptoProviderError("Feature not available");
		}

		/// <summary>
		/// Stores the raw input in FPublicKeyBlob and tears down any previous handle, owned
		/// provider and owned container. An RSA key is then imported into a new container.
		/// RefreshPublicKeyValues finally re-derives the cached parameters from the stored blob, so
		/// a DSA public key only gets its Y value here.
		/// </summary>
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			SBUtils.__Global.SetLength(ref FPublicKeyBlob, Size);
			SBUtils.__Global.Move(Buffer, StartIndex, FPublicKeyBlob, 0, FPublicKeyBlob?.Length ?? 0);
			if (FHandle != 0)
			{
				CryptDestroyKey(FHandle);
				FHandle = 0;
			}
			if ((FProv != 0) && (FReleaseProv))
				CryptReleaseContext(FProv, 0);
			FProv = 0;
			if ((FReleaseContainer) && ((FContName?.Length ?? 0) > 0))
				DestroyPrivateKeyContainer();
			FImportedPrivateKey = false;
			if (FAlgorithm == ALGORITHM_RSA)
				ImportRSAPublicKey(Buffer, StartIndex, Size);
			RefreshPublicKeyValues();
		}
		/// <summary>
		/// Symmetric input is split by InternalImportPublic into algorithm, value and IV; note that
		/// FAlgorithm is overwritten from the data. Asymmetric input is kept in FPrivateKeyBlob,
		/// imported into a new container, and flagged as a private import.
		/// </summary>
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null)
		{
			int i1 = 0;
			byte[] b1 = null, b2 = null;

			if (SBUtils.__Global.IsSymmetricKeyAlgorithm(FAlgorithm))
			{
				InternalImportPublic(Buffer, StartIndex, Size, ref i1, ref b1, ref b2);
				FAlgorithm = i1;
				SetValue(b1);
				SetIV(b2);
			}
			else
			{
				SBUtils.__Global.SetLength(ref FPrivateKeyBlob, Size);
				SBUtils.__Global.Move(Buffer, StartIndex, FPrivateKeyBlob, 0, FPrivateKeyBlob?.Length ?? 0);
				if (FHandle != 0)
				{
					CryptDestroyKey(FHandle);
					FHandle = 0;
				}
				if ((FProv != 0) && (FReleaseProv))
					CryptReleaseContext(FProv, 0);
				FProv = 0;
				if ((FReleaseContainer) && ((FContName?.Length ?? 0) > 0))
					DestroyPrivateKeyContainer();
				if (FAlgorithm == ALGORITHM_RSA)
					ImportRSAPrivateKey(Buffer, StartIndex, Size);
				else if (FAlgorithm == ALGORITHM_DSA)
					ImportDSAPrivateKey(Buffer, StartIndex, Size);
				FImportedPrivateKey = true;
			}
		}

		/// <summary>
		/// Follows a size-query protocol for asymmetric keys. A zero Size or null Buffer only
		/// reports the blob length; a large enough Size copies the blob and sets Size to its
		/// length; anything smaller throws. For example, a 140-byte blob with Size 200 copies 140
		/// bytes and returns Size 140.
		/// </summary>
		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			if (SBUtils.__Global.IsSymmetricKeyAlgorithm(FAlgorithm))
			{
				InternalExportPublic(FAlgorithm, FValue, FIV, ref Buffer, StartIndex, ref Size);
			}
			else if ((Size == 0) || (Buffer == null))
			{
				Size = FPublicKeyBlob?.Length ?? 0;
			}
			else if (Size >= (FPublicKeyBlob?.Length ?? 0))
			{
				Size = FPublicKeyBlob?.Length ?? 0;
				SBUtils.__Global.Move(FPublicKeyBlob, 0, Buffer, StartIndex, Size);
			}
			else
			{
				throw new EElWin32CryptoProviderError("Buffer too small");
			}
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null)
		{
			// Same size protocol as ExportPublic. A certificate key's private blob is loaded on
			// first use, and a non-exportable key reports Size 0 instead of throwing.
			if (IsExportable)
			{
				if ((FPrivateKeyBlob?.Length ?? 0) == 0)
					LoadPrivateKeyFromWin32();
				if ((Size == 0) || (Buffer == null))
				{
					Size = FPrivateKeyBlob?.Length ?? 0;
				}
				else if (Size >= (FPrivateKeyBlob?.Length ?? 0))
				{
					Size = FPrivateKeyBlob?.Length ?? 0;
					SBUtils.__Global.Move(FPrivateKeyBlob, 0, Buffer, StartIndex, Size);
				}
				else
				{
					throw new EElWin32CryptoProviderError("Buffer too small");
				}
			}
			else
				Size = 0;
		}
		/// <summary>
		/// Two-pass decode of the private key: lengths first, then the filled buffers. KeyBits is
		/// taken from the modulus and steers provider substitution. The same input is then
		/// rewritten as a Windows key blob, imported into a new named container, and kept as the
		/// live handle; M and E are cached for properties and equality checks.
		/// </summary>
		public void ImportRSAPrivateKey(byte[] Buffer, int StartIndex, int Size)
		{
			byte[] M = null, E = null, D = null, P = null, Q = null, DP = null, DQ = null, U = null;
			int MLen = 0, ELen = 0, DLen = 0, PLen = 0, QLen = 0, DPLen = 0, DQLen = 0, ULen = 0;
			int KeyBits;
			int BlobLen;
			uint ret_val;
			uint Key;
			uint Prov;
			int i;
			bool Error;
			TElWin32ProviderInfo WinProviderInfo;
			byte[] PubKeyBlob_ = null;
			GCHandle GH;
			TElWin32CryptoProviderOptions WinCryptoProviderOptions;

			SBRSA.__Global.DecodePrivateKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref M, ref MLen, ref E, ref ELen, ref D, ref DLen,
				ref P, ref PLen, ref Q, ref QLen, ref DP, ref DPLen, ref DQ, ref DQLen, ref U, ref ULen);

			SBUtils.__Global.SetLength(ref M, MLen);
			SBUtils.__Global.SetLength(ref E, ELen);
			SBUtils.__Global.SetLength(ref D, DLen);
			SBUtils.__Global.SetLength(ref P, PLen);
			SBUtils.__Global.SetLength(ref Q, QLen);
			SBUtils.__Global.SetLength(ref DP, DPLen);
			SBUtils.__Global.SetLength(ref DQ, DQLen);
			SBUtils.__Global.SetLength(ref U, ULen);
			if (!SBRSA.__Global.DecodePrivateKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref M, ref MLen, ref E, ref ELen, ref D, ref DLen,
				ref P, ref PLen, ref Q, ref QLen, ref DP, ref DPLen, ref DQ, ref DQLen, ref U, ref ULen))
			{
				throw new EElWin32CryptoProviderError("Invalid key format");
			}
			SBUtils.__Global.SetLength(ref M, MLen);
			SBUtils.__Global.SetLength(ref E, ELen);

			// BufferBitCount counts significant bits of the modulus, so for example a 2048-bit key
			// gives 2048 and takes the SubstitureRSAProviderIfNeeded path, while 1024 never does.
			KeyBits = SBUtils.__Global.BufferBitCount(M, 0, M?.Length ?? 0);
			Error = false;
			WinProviderInfo = null;
			WinCryptoProviderOptions = (TElWin32CryptoProviderOptions)(FCryptoProvider.Options);
			for (i = 0; i <= ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1; i++)
			{
				WinProviderInfo = (TElWin32ProviderInfo)(((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[i]);
				if ((WinCryptoProviderOptions.FFIPSMode) && (!WinProviderInfo.FFIPSCompliant))
				{
					continue;
				}
				else if (WinProviderInfo.IsAlgorithmSupported(ALGORITHM_RSA, 0, 0, WinCryptoProviderOptions.FFIPSMode))
				{
					Error  = true;
					break;
				}
			}
			if (!Error)
			{
				throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", ALGORITHM_RSA));
			}
			WinProviderInfo = SubstitureRSAProviderIfNeeded(WinProviderInfo, KeyBits);
			// The container is always named here, regardless of
			// FStorePublicKeysInMemoryContainers, since it receives private material.
			CreatePrivateKeyContainer(WinProviderInfo.FProviderType, WinProviderInfo.FProviderName);
			BlobLen = 0;
			SBUtils.__Global.SetLength(ref PubKeyBlob_, 0);
			SBMSKeyBlob.__Global.WriteMSKeyBlob(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref PubKeyBlob_, ref BlobLen, 1);
			SBUtils.__Global.SetLength(ref PubKeyBlob_, BlobLen);
			if (!SBMSKeyBlob.__Global.WriteMSKeyBlob(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref PubKeyBlob_, ref BlobLen, 1))
			{
				throw new EElCertStorageError("Invalid key format");
			}
			SBUtils.__Global.SetLength(ref PubKeyBlob_, BlobLen);
			Prov = FProv;
			Key = 0;
			GH = GCHandle.Alloc(PubKeyBlob_, GCHandleType.Pinned);
			try
			{
				ret_val = CryptImportKey(Prov, Marshal.UnsafeAddrOfPinnedArrayElement(PubKeyBlob_, 0), (uint)(PubKeyBlob_?.Length ?? 0), 0, 0, ref Key);
			}
			finally
			{
				GH.Free();
			}
			if (ret_val == 0)
			{
				ret_val = (uint)Marshal.GetLastWin32Error();
				throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", (int)ret_val));
			}
			FHandle = Key;
			FReleaseProv = true;
			FRSAM = M;
			FRSAE = E;
		}

		/// <summary>
		/// DSA counterpart of ImportRSAPrivateKey: two-pass decode, first DSA-capable provider,
		/// named container, key blob written with the last argument 2 and imported. P, Q, G and Y
		/// are kept for properties.
		/// </summary>
		public void ImportDSAPrivateKey(byte[] Buffer, int StartIndex, int Size)
		{
			byte[] P = null, Q = null, G = null, Y = null, X = null;
			int PLen = 0, QLen = 0, GLen = 0, YLen = 0, XLen = 0;
			int i;
			bool Error;
			TElWin32ProviderInfo WinProviderInfo;
			byte[] PubKeyBlob_ = null;
			int BlobLen = 0;
			uint ret_val;
			uint Key;
			uint Prov;
			GCHandle GH;
			TElWin32CryptoProviderOptions WinCryptoProviderOptions;

			SBDSA.__Global.DecodePrivateKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), P, ref PLen, ref Q, ref QLen, ref G, ref GLen, ref Y, ref YLen, ref X, ref XLen);
			SBUtils.__Global.SetLength(ref P, PLen);
			SBUtils.__Global.SetLength(ref Q, QLen);
			SBUtils.__Global.SetLength(ref G, GLen);
			SBUtils.__Global.SetLength(ref Y, YLen);
			SBUtils.__Global.SetLength(ref X, XLen);
			if (!SBDSA.__Global.DecodePrivateKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), P, ref PLen, ref Q, ref QLen, ref G, ref GLen, ref Y, ref YLen, ref X, ref XLen))
			{
				throw new EElWin32CryptoProviderError("Invalid key format");
			}
			SBUtils.__Global.SetLength(ref P, PLen);
			SBUtils.__Global.SetLength(ref Q, QLen);
			SBUtils.__Global.SetLength(ref G, GLen);
			SBUtils.__Global.SetLength(ref Y, YLen);
			SBUtils.__Global.SetLength(ref X, XLen);
			Error = false;
			WinCryptoProviderOptions = (TElWin32CryptoProviderOptions)(FCryptoProvider.Options);
			WinProviderInfo = null;
			for (i = 0; i <= ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1; i++)
			{
				WinProviderInfo = (TElWin32ProviderInfo)(((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[i]);
				if ((WinCryptoProviderOptions.FFIPSMode) && (!WinProviderInfo.FFIPSCompliant))
				{
					continue;
				}
				else if (WinProviderInfo.IsAlgorithmSupported(ALGORITHM_DSA, 0, 0, WinCryptoProviderOptions.FFIPSMode))
				{
					Error  = true;
					break;
				}
			}
			if (!Error)
			{
				throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", ALGORITHM_DSA));
			}
			CreatePrivateKeyContainer(WinProviderInfo.FProviderType, WinProviderInfo.FProviderName);
			BlobLen = 0;
			SBUtils.__Global.SetLength(ref PubKeyBlob_, 0);
			SBMSKeyBlob.__Global.WriteMSKeyBlob(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref PubKeyBlob_, ref BlobLen, 2);

			SBUtils.__Global.SetLength(ref PubKeyBlob_, BlobLen);
			if (!SBMSKeyBlob.__Global.WriteMSKeyBlob(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref PubKeyBlob_, ref BlobLen, 2))
			{
				throw new EElCertStorageError("Invalid key format");
			}
			SBUtils.__Global.SetLength(ref PubKeyBlob_, BlobLen);
			Prov = FProv;
			Key = 0;
			GH = GCHandle.Alloc(PubKeyBlob_, GCHandleType.Pinned);
			try
			{
				ret_val = CryptImportKey(Prov, Marshal.UnsafeAddrOfPinnedArrayElement(PubKeyBlob_, 0), (uint)(PubKeyBlob_?.Length ?? 0), 0, 0, ref Key);
			}
			finally
			{
				GH.Free();
			}
			if (ret_val == 0)
			{
				ret_val = (uint)Marshal.GetLastWin32Error();
				throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", (int)ret_val));
			}
			FHandle = Key;
			FReleaseProv = true;
			FDSAP = P;
			FDSAQ = Q;
			FDSAG = G;
			FDSAY = Y;
		}

		/// <summary>
		/// The input is first decoded with the raw flag set. If that fails it is decoded with the
		/// flag cleared, and M and E are re-encoded with the flag set so the blob writer always
		/// receives the same form. The raw-form blob is converted to a Windows public key blob and
		/// imported into a container whose kind follows FStorePublicKeysInMemoryContainers.
		/// </summary>
		public void ImportRSAPublicKey(byte[] Buffer, int StartIndex, int Size)
		{
			byte[] M = null, E = null;
			int MLen = 0, ELen = 0;
			byte[] RealPublicKeyBlob_ = null;
			byte[] DecodedBlob = null;
			byte[] PubKeyBlob_ = null;
			int PubKeyLen = 0;
			int KeyBits;
			int i;
			bool Error;
			TElWin32ProviderInfo WinProviderInfo;
			uint ret_val;
			uint Key;
			uint Prov;
			TElWin32ProviderInfo SelectedWinProviderInfo;
			GCHandle GH;
			TElWin32CryptoProviderOptions WinCryptoProviderOptions;

			SBRSA.__Global.DecodePublicKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref M, ref MLen, ref E, ref ELen, ref DecodedBlob, true);
			SBUtils.__Global.SetLength(ref M, MLen);
			SBUtils.__Global.SetLength(ref E, ELen);
			if (!SBRSA.__Global.DecodePublicKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref M, ref MLen, ref E, ref ELen, ref DecodedBlob, true))
			{
				MLen = 0;
				ELen = 0;
				SBRSA.__Global.DecodePublicKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref M, ref MLen, ref E, ref ELen, ref DecodedBlob, false);
				SBUtils.__Global.SetLength(ref M, MLen);
				SBUtils.__Global.SetLength(ref E, ELen);
				if (!SBRSA.__Global.DecodePublicKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref M, ref MLen, ref E, ref ELen, ref DecodedBlob, false))
				{
					throw new EElWin32CryptoProviderError("Invalid key format");
				}
				SBUtils.__Global.SetLength(ref M, MLen);
				SBUtils.__Global.SetLength(ref E, ELen);
				PubKeyLen = 0;
				SBRSA.__Global.EncodePublicKey(M, E, SBUtils.__Global.EmptyBuffer, ref RealPublicKeyBlob_, ref PubKeyLen, true);
				SBUtils.__Global.SetLength(ref RealPublicKeyBlob_, PubKeyLen);
				SBRSA.__Global.EncodePublicKey(M, E, SBUtils.__Global.EmptyBuffer, ref RealPublicKeyBlob_, ref PubKeyLen, true);
				SBUtils.__Global.SetLength(ref RealPublicKeyBlob_, PubKeyLen);

			}
			else
				RealPublicKeyBlob_ = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
			// Truncates M and E to the lengths reported by whichever decode succeeded before
			// counting the modulus bits.
			SBUtils.__Global.SetLength(ref M, MLen);
			SBUtils.__Global.SetLength(ref E, ELen);

			KeyBits = SBUtils.__Global.BufferBitCount(M, 0, M?.Length ?? 0);
			Error = false;
			WinProviderInfo = null;
			WinCryptoProviderOptions = (TElWin32CryptoProviderOptions)(FCryptoProvider.Options);
			for (i = 0; i <= ((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos.Count - 1; i++)
			{
				WinProviderInfo = (TElWin32ProviderInfo)(((TElWin32CryptoProvider)FCryptoProvider).FProviderInfos[i]);
				if ((WinCryptoProviderOptions.FFIPSMode) && (!WinProviderInfo.FFIPSCompliant))
				{
					continue;
				}
				else if (WinProviderInfo.IsAlgorithmSupported(ALGORITHM_RSA, 0, 0, WinCryptoProviderOptions.FFIPSMode))
				{
					Error = true;
					break;
				}
			}
			if (!Error)
			{
				throw new EElWin32CryptoProviderError(string.Format("Unsupported algorithm ({0})", ALGORITHM_RSA));
			}
			SelectedWinProviderInfo = SubstitureRSAProviderIfNeeded(WinProviderInfo, KeyBits);
			PubKeyLen = 0;
			SBUtils.__Global.SetLength(ref PubKeyBlob_, 0);
			SBMSKeyBlob.__Global.WriteMSPublicKeyBlob(RealPublicKeyBlob_, 0, RealPublicKeyBlob_?.Length ?? 0, ref PubKeyBlob_, 0, ref PubKeyLen, 1);
			SBUtils.__Global.SetLength(ref PubKeyBlob_, PubKeyLen);
			if (!SBMSKeyBlob.__Global.WriteMSPublicKeyBlob(RealPublicKeyBlob_, 0, RealPublicKeyBlob_?.Length ?? 0, ref PubKeyBlob_, 0, ref PubKeyLen, 1))
			{
				throw new EElCertStorageError("Invalid key format");
			}
			SBUtils.__Global.SetLength(ref PubKeyBlob_, PubKeyLen);
			CreatePrivateKeyContainer(SelectedWinProviderInfo.FProviderType, SelectedWinProviderInfo.FProviderName, WinCryptoProviderOptions.FStorePublicKeysInMemoryContainers);
			Prov = FProv;
			Key = 0;
			GH = GCHandle.Alloc(PubKeyBlob_, GCHandleType.Pinned);
			try
			{
				ret_val = CryptImportKey(Prov, Marshal.UnsafeAddrOfPinnedArrayElement(PubKeyBlob_, 0), (uint)(PubKeyBlob_?.Length ?? 0), 0, 0, ref Key);
			}
			finally
			{
				GH.Free();
			}
			if (ret_val == 0)
			{
				ret_val = (uint)Marshal.GetLastWin32Error();
				throw new EElWin32CryptoProviderError(string.Format("Win32 error: {0}", (int)ret_val));
			}
			FHandle = Key;
			FReleaseProv = true;
			FRSAM = M;
			FRSAE = E;
		}

		/// <summary>
		/// Creates a key of the same algorithm through the provider. The array fields are assigned
		/// directly, so both keys share those arrays, while FValue and FIV go through CloneArray.
		/// Native resources get their own references: the certificate context is duplicated and the
		/// key handle is duplicated. Owned or cached providers gain a reference, so each key can
		/// release its own without closing the other's.
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoKey Clone(TElCPParameters Params = null)
		{
			TElCustomCryptoKey Result;
			TElWin32CryptoKey ResultKey;
			nint ctx;
			uint hkey = 0;
			Result = CryptoProvider.CreateKey(FAlgorithm, 0, Params);
			ResultKey = (TElWin32CryptoKey)Result;
			ResultKey.FPrivateKeyBlob = FPrivateKeyBlob;
			ResultKey.FPublicKeyBlob = FPublicKeyBlob;
			ResultKey.FRawPublicKey = FRawPublicKey;
			ResultKey.FRSAM = FRSAM;
			ResultKey.FRSAE = FRSAE;
			ResultKey.FDSAP = FDSAP;
			ResultKey.FDSAQ = FDSAQ;
			ResultKey.FDSAG = FDSAG;
			ResultKey.FDSAY = FDSAY;
			if (FCertContext != 0)
			{
				ctx = CertDuplicateCertificateContext(FCertContext);
				Result.SetKeyProp((byte[])SB_KEYPROP_WIN32_CERTCONTEXT, SBCryptoProvUtils.__Global.GetBufferFromPointer(ctx));
			}
			if (FHandle != 0)
			{
				CryptDuplicateKey(FHandle, IntPtr.Zero, 0, ref hkey);
				ResultKey.FHandle = hkey;
			}
			if (FProv != 0)
			{
				ResultKey.FProv = FProv;
				ResultKey.FReleaseProv = FReleaseProv;
				if (FReleaseProv)
					CryptContextAddRef(FProv, 0, 0);
			}
			if (FCachedProv != 0)
			{
				ResultKey.FCachedProv = FCachedProv;
				CryptContextAddRef(FCachedProv, 0, 0);
				ResultKey.FCachedKeySpec = FCachedKeySpec;
			}
			if (FCachedAESProv != 0)
			{
				ResultKey.FCachedAESProv = FCachedAESProv;
				CryptContextAddRef(FCachedAESProv, 0, 0);
			}
			ResultKey.FValue = SBUtils.__Global.CloneArray(FValue);
			ResultKey.FIV = SBUtils.__Global.CloneArray(FIV);
			ResultKey.FProvType = FProvType;
			ResultKey.FProvName = FProvName;
			ResultKey.FContName = FContName;
			// The clone never deletes the container, even though it knows its name; only the
			// original key does that.
			ResultKey.FReleaseContainer = false;
			ResultKey.FImportedPrivateKey = FImportedPrivateKey;
			return Result;
		}

		public override SBCryptoProv.TElCustomCryptoKey ClonePublic(TElCPParameters Params = null)
		{
			return Clone(Params);
		}
		public override void ClearPublic()
		{
			Reset();
		}
		public override void ClearSecret()
		{
			if (FHandle != 0)
			{
				CryptDestroyKey(FHandle);
				FHandle = 0;
			}
			SBUtils.__Global.SetLength(ref FPrivateKeyBlob, 0);
		}

		/// <summary>
		/// Property IDs are matched by content. Most return cached fields directly; RSA D is
		/// decoded from FPrivateKeyBlob only when the key is exportable. Unknown IDs return
		/// Default.
		/// </summary>
		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			SBUtils.TBufferTypeConst KeyFormat = (SBUtils.TBufferTypeConst)"pkcs#1";
			int MLen, ELen, DLen;
			byte[] M = null, E = null, D = null;
			byte[] Result;

			if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_WIN32_CERTCONTEXT))
			{
				Result = SBCryptoProvUtils.__Global.GetBufferFromPointer(FCertContext);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_RSA_RAWKEY))
			{
				Result = SBCryptoProvUtils.__Global.GetBufferFromBool(FRawPublicKey);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_RSA_M))
			{
				Result = FRSAM;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_RSA_E))
			{
				Result = FRSAE;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_RSA_D))
			{
				if (IsExportable)
				{
					MLen = 0;
					ELen = 0;
					DLen = 0;
					SBRSA.__Global.DecodePrivateKey(FPrivateKeyBlob, ref M, ref MLen, ref E, ref ELen, ref D, ref DLen);
					// A non-positive length from the size probe means D could not be decoded, so
					// Default is returned instead of a partial value.
					if ((MLen <= 0) || (ELen <= 0) || (DLen <= 0))
					{
						return Default;
					}
					SBUtils.__Global.SetLength(ref M, MLen);
					SBUtils.__Global.SetLength(ref E, ELen);
					SBUtils.__Global.SetLength(ref D, DLen);
					SBRSA.__Global.DecodePrivateKey(FPrivateKeyBlob, ref M, ref MLen, ref E, ref ELen, ref D, ref DLen);
					SBUtils.__Global.SetLength(ref D, DLen);
					Result = D;
				}
				else
				{
					Result = Default;
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_P))
			{
				Result = FDSAP;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_Q))
			{
				Result = FDSAQ;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_G))
			{
				Result = FDSAG;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_Y))
			{
				Result = FDSAY;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_QBITS))
			{
				// The Q length is in bytes, so a 20-byte Q reports 160 bits.
				Result = SBCryptoProvUtils.__Global.GetBufferFromInteger((FDSAQ?.Length ?? 0) << 3);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_KEYFORMAT))
			{
				Result = (byte[])KeyFormat;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_HASH_ALGORITHM))
			{
				Result = (byte[])SBConstants.__Global.SB_OID_SHA1;
			}
			else
			{
				Result = Default;
			}
			return Result;
		}
		/// <summary>
		/// The certificate context pointer is stored as is and becomes owned by this key. Each DSA
		/// part is trimmed and then passed to UpdateDSAPublicKey, which imports only once all four
		/// parts are present. Unrecognised IDs are ignored.
		/// </summary>
		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_WIN32_CERTCONTEXT))
			{
				FCertContext = SBCryptoProvUtils.__Global.GetPointerFromBuffer(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_RSA_RAWKEY))
			{
				FRawPublicKey = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_P))
			{
				FDSAP = __Global.TrimParam(Value);
				UpdateDSAPublicKey();
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_Q))
			{
				FDSAQ = __Global.TrimParam(Value);
				UpdateDSAPublicKey();
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_G))
			{
				FDSAG = __Global.TrimParam(Value);
				UpdateDSAPublicKey();
			}
			else if (SBUtils.__Global.CompareContent(PropID, SB_KEYPROP_DSA_Y))
			{
				FDSAY = __Global.TrimParam(Value);
				UpdateDSAPublicKey();
			}
		}

		public override void PrepareForEncryption(bool MultiUse = false)
		{
			throw new EElWin32CryptoProviderError("Unsupported feature");
		}
		public override void PrepareForSigning(bool MultiUse = false)
		{
			throw new EElWin32CryptoProviderError("Unsupported feature");
		}
		public override void CancelPreparation()
		{
		}
		public override bool AsyncOperationFinished()
		{
			return false;
		}

		/// <summary>
		/// Keys of different algorithms are unequal. Comparing private parts needs both sides
		/// exportable, so a secret but non-exportable key on either side throws. RSA compares MGF
		/// and key-format properties, M and E, plus D unless PublicOnly. DSA compares P, Q, G and
		/// Y, plus X unless PublicOnly. Any other algorithm returns false.
		/// </summary>
		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = null)
		{
			bool Result = false;
			byte[] tmp, tmp2;
			if (Algorithm != Source.Algorithm)
			{
				return Result;
			}
			Result = true;
			if (((Source.IsSecret) && (!(Source.IsExportable))) || ((IsSecret) && (!(IsExportable))))
			{
				throw new EElWin32CryptoProviderError("Failed to export secret key");
			}
			if (Algorithm == ALGORITHM_RSA)
			{
				Result = (Result) && (SBUtils.__Global.CompareContent(GetKeyProp((byte[])SB_KEYPROP_MGF_ALGORITHM) ?? SBUtils.__Global.EmptyBuffer, Source.GetKeyProp((byte[])SB_KEYPROP_MGF_ALGORITHM) ?? SBUtils.__Global.EmptyBuffer)) && (SBUtils.__Global.CompareContent(GetKeyProp((byte[])SB_KEYPROP_KEYFORMAT) ?? SBUtils.__Global.EmptyBuffer, Source.GetKeyProp((byte[])SB_KEYPROP_KEYFORMAT) ?? SBUtils.__Global.EmptyBuffer));
				tmp = Source.GetKeyProp((byte[])SB_KEYPROP_RSA_M);
				// Each check keeps Result true only when it was already true and the lengths and
				// contents match; the first mismatch stays false for the rest of the method.
				if ((Result) && ((tmp?.Length ?? 0) == (FRSAM?.Length ?? 0)) && ((SBUtils.__Global.CompareMem(FRSAM, 0, tmp, 0, FRSAM?.Length ?? 0))))
				{
				}
				else
					Result = false;
				tmp = Source.GetKeyProp((byte[])SB_KEYPROP_RSA_E);
				if ((Result) && ((tmp?.Length ?? 0) == (FRSAE?.Length ?? 0)) && ((SBUtils.__Global.CompareMem(FRSAE, 0, tmp, 0, FRSAE?.Length ?? 0))))
				{
				}
				else
					Result = false;
				tmp = Source.GetKeyProp((byte[])SB_KEYPROP_RSA_D);
				tmp2 = GetKeyProp((byte[])SB_KEYPROP_RSA_D);
				if ((PublicOnly) || ((Result) && ((tmp?.Length ?? 0) == (tmp2?.Length ?? 0)) && ((SBUtils.__Global.CompareMem(tmp2, 0, tmp, 0, tmp2?.Length ?? 0)))))
				{
				}
				else
					Result = false;
			}
			else if (Algorithm == ALGORITHM_DSA)
			{
				tmp = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_P);
				if ((Result) && ((tmp?.Length ?? 0) == (FDSAP?.Length ?? 0)) && ((SBUtils.__Global.CompareMem(FDSAP, 0, tmp, 0, FDSAP?.Length ?? 0))))
				{
				}
				else
					Result = false;
				tmp = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_Q);
				if ((Result) && ((tmp?.Length ?? 0) == (FDSAQ?.Length ?? 0)) && ((SBUtils.__Global.CompareMem(FDSAQ, 0, tmp, 0, FDSAQ?.Length ?? 0))))
				{
				}
				else
					Result = false;
				tmp = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_G);
				if ((Result) && ((tmp?.Length ?? 0) == (FDSAG?.Length ?? 0)) && ((SBUtils.__Global.CompareMem(FDSAG, 0, tmp, 0, FDSAG?.Length ?? 0))))
				{
				}
				else
					Result = false;
				tmp = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_X);
				tmp2 = GetKeyProp((byte[])SB_KEYPROP_DSA_X);
				if ((PublicOnly) || ((Result) && ((tmp?.Length ?? 0) == (tmp2?.Length ?? 0)) && ((SBUtils.__Global.CompareMem(tmp2, 0, tmp, 0, tmp2?.Length ?? 0)))))
				{
				}
				else
					Result = false;
				tmp = Source.GetKeyProp((byte[])SB_KEYPROP_DSA_Y);
				if ((Result) && ((tmp?.Length ?? 0) == (FDSAY?.Length ?? 0)) && ((SBUtils.__Global.CompareMem(FDSAY, 0, tmp, 0, FDSAY?.Length ?? 0))))
				{
				}
				else
					Result = false;
			}
			else
				Result = false;
			return Result;
		}

		public override void Persistentiate()
		{
		}

		/// <summary>
		/// Returns the singleton metaclass so the provider framework can create keys of this type
		/// without naming the class directly.
		/// </summary>
		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass() => TElWin32CryptoKey.MetaClass.instance;

		/// <summary>
		/// Converts library mode numbers to CryptoAPI modes: default and CBC become CRYPT_MODE_CBC,
		/// CFB8 becomes CRYPT_MODE_CFB, ECB stays ECB, and anything else gives 0.
		/// </summary>
		private uint ModeToWin32Mode(int SBBMode)
		{
			uint Result;
			switch (SBBMode)
			{
				case MODE_DEFAULT:
				case MODE_CBC:
					Result = CRYPT_MODE_CBC;
					break;
				case MODE_CFB8:
					Result = CRYPT_MODE_CFB;
					break;
				case MODE_ECB:
					Result = CRYPT_MODE_ECB;
					break;
				default:
					Result = 0;
					break;
			}
			return Result;
		}

		/// <summary>
		/// Factory for TElWin32CryptoKey: it reports the concrete type and builds a key bound to
		/// the given provider, and one shared instance is exposed through Instance.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBCryptoProv.TElCustomCryptoKey.MetaClass
		{
			protected internal MetaClass() { }

			public static new TElWin32CryptoKey.MetaClass Instance => instance;
			internal static readonly new TElWin32CryptoKey.MetaClass instance = new TElWin32CryptoKey.MetaClass();

			public override System.Type ActualType => typeof(TElWin32CryptoKey);
			public override object @new(TElCustomCryptoProvider CryptoProvider) => new TElWin32CryptoKey(CryptoProvider);
		}
	}
}
