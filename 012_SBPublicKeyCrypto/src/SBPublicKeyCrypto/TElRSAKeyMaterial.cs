/*
 * Holds an RSA key inside a provider key object (FKey) and converts it between PEM, raw key blobs,
 * PKCS#8 containers, XML RSAKeyValue text and the PSS/OAEP algorithm-identifier parameters.
 * Loading routines turn the input into one blob, PEM-decoding it with the passphrase when IsPEM
 * reports PEM, and pass it to FKey.ImportPublic or ImportSecret. Saving routines export from FKey,
 * optionally wrap the key in PKCS#8, then optionally PEM-encode it, using a size-query protocol on
 * the caller's buffer. PSS/OAEP settings (hash, MGF, salt size, trailer, label) are stored as key
 * properties on FKey, not in fields, so they travel with the key object. FKeyFormat and
 * FStoreFormat decide how SaveSecret wraps the key, and LoadSecret sets them from what it parsed.
 * The nested MetaClass singleton reads and writes the ASN.1 parameter blocks and creates
 * instances.
 */
using System;
using SBUtils;
using SBPEM;
using SBPKCS8;
using SBRSA;
using SBMath;
using SBASN1;
using SBASN1Tree;
using SBCryptoProv;
using SBConstants;
using SBCustomCrypto;
using SBAlgorithmIdentifier;
using SBCryptoProvUtils;
using System.Runtime.InteropServices;
namespace SBPublicKeyCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElRSAKeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// Decides which PKCS#8 algorithm and parameters SaveSecret writes: OAEP, PSS, or plain RSA
		/// encryption for any other value. LoadSecret sets it from the algorithm found in a PKCS#8
		/// container.
		/// </summary>
		protected internal TSBRSAKeyFormat FKeyFormat;
		/// <summary>
		/// Used to decrypt PEM and PKCS#8 input on load and to protect PKCS#8 output. In SaveSecret
		/// a non-empty value also turns on PEM encryption; SavePublic never uses it.
		/// </summary>
		protected internal string FPassphrase;
		/// <summary>
		/// When true, SavePublic and SaveSecret return PEM text instead of the binary encoding.
		/// </summary>
		protected internal bool FPEMEncode;
	
		#region Internal Methods
		
		/// <summary>
		/// Puts serialization settings back to their defaults before a new key is loaded. The
		/// passphrase and the key properties on FKey are left as they are.
		/// </summary>
		protected internal void Reset()
		{
			FPEMEncode = false;
			FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}
		
		
		/// <summary>
		/// Reads the modulus from the provider key on every call; this class caches nothing, so the
		/// value always reflects FKey's current contents.
		/// </summary>
		protected internal byte[] GetM()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, null);
		}
		
		 
		
		 
		
		protected internal byte[] GetE()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, null);
		}
		
		 
		
		 
		
		protected internal byte[] GetD()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_D, null);
		}
		
		 
		
		 
		
		/// <summary>
		/// Validity and bit length come straight from the provider key object.
		/// </summary>
		protected	override bool GetValid()
		{
			return FKey.IsValid;
		}
		
		 
		
		 
		
		protected override int GetBits()
		{
			return FKey.Bits;
		}
		
		 
		
		 
		
		/// <summary>
		/// Each setter of this kind does nothing while FBusy is set: the call returns without error
		/// and the new value is dropped.
		/// </summary>
		protected internal void SetPassphrase(string Value)
		{
			if ( FBusy )
				return;
			FPassphrase = Value;
		}
		
		 
		
		 
		
		protected internal void SetPEMEncode(bool Value)
		{
			if ( FBusy )
				return;
			FPEMEncode = Value;
		}
		
		 
		
		 
		
		/// <summary>
		/// The label is stored on the key as bytes from BytesOfString, and GetStrLabel converts it
		/// back with StringOfBytes.
		/// </summary>
		protected internal void SetStrLabel(string Value)
		{
			if ( FBusy )
				return;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_STRLABEL, SBUtils.__Global.BytesOfString(Value));
		}
		
		 
		
		 
		
		/// <summary>
		/// The integer is stored as a buffer on the key; GetSaltSize reverses this with
		/// GetIntegerPropFromBuffer.
		/// </summary>
		protected internal void SetSaltSize(int Value)
		{
			if ( FBusy )
				return;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}
		
		 
		
		 
		
		/// <summary>
		/// The MGF algorithm is stored on the key as an OID, so GetMGFAlgorithm has to map the OID
		/// back to an algorithm value.
		/// </summary>
		protected internal void SetMGFAlgorithm(int Value)
		{
			if ( FBusy )
				return;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(Value));
		}
		
		 
		
		 
		
		/// <summary>
		/// The trailer field is stored as an integer buffer, in the same way as the salt size.
		/// </summary>
		protected internal void SetTrailerField(int Value)
		{
			if ( FBusy )
				return;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}
		
		 
		
		 
		
		/// <summary>
		/// The hash algorithm is stored on the key as an OID, and GetHashAlgorithm maps it back.
		/// </summary>
		protected internal void SetHashAlgorithm(int Value)
		{
			if ( FBusy )
				return;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(Value));
		}
		
		 
		
		 
		
		/// <summary>
		/// The flag is stored as a boolean buffer and read back by GetRawPublicKey.
		/// </summary>
		protected internal void SetRawPublicKey(bool Value)
		{
			if ( FBusy )
				return;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_RAWKEY, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}
		
		 
		
		 
		
		protected internal string GetStrLabel()
		{
			return SBUtils.__Global.StringOfBytes(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_STRLABEL, null));
		}
		
		 
		
		 
		
		protected internal int GetSaltSize()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE, null), 0);
		}
		
		 
		
		 
		
		protected internal int GetMGFAlgorithm()
		{
			return SBUtils.__Global.GetAlgorithmByOID(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, null), false);
		}
		
		 
		
		 
		
		protected internal int GetTrailerField()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD, null), 0);
		}
		
		 
		
		 
		
		protected internal int GetHashAlgorithm()
		{
			return SBUtils.__Global.GetHashAlgorithmByOID(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, null));
		}
		
		 
		
		 
		
		protected internal bool GetRawPublicKey()
		{
			return SBCryptoProvUtils.__Global.GetBoolFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_RAWKEY, null), false);
		}
		
		 
		
		 
		
		/// <summary>
		/// Key generation is delegated entirely to FKey. When a working thread exists, its
		/// ProgressHandler receives progress callbacks; otherwise no progress callback is passed.
		/// </summary>
		protected internal override void InternalGenerate(int Bits)
		{
			SBUtils.TSBProgressFunc vProgressFunc;
			if ( FWorkingThread != null )
				vProgressFunc = ((TElPublicKeyMaterialWorkingThread)FWorkingThread).ProgressHandler;
			else
				vProgressFunc = null;
			FKey.Generate(Bits, null, vProgressFunc, null);
		}
		
		 
		
		/// <summary>
		/// Adds nothing to the base disposal.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}
		#endregion
	
		#region Public Methods
		
		/// <summary>
		/// The provider creates an empty key object for the fixed algorithm value passed to
		/// CreateKey. Reset already applies the format defaults that the following lines set again.
		/// </summary>
		public TElRSAKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29697, 0, null);
			// An empty passphrase means PEM output from SaveSecret is written unencrypted.
			FPassphrase = "";
			FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}
		
		 
		
		/// <summary>
		/// Same set-up as the single-provider constructor, with the provider manager also handed to
		/// the base class.
		/// </summary>
		public TElRSAKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29697, 0, null);
			FPassphrase = "";
			FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}
		
		 
		
		/// <summary>
		/// Copies the serialization settings, then replaces this object's key with a clone made by
		/// the source key's own provider. Throws for any source that is not RSA key material.
		/// </summary>
		public override void Assign(TElKeyMaterial Source)
		{
			if ( !(Source is TElRSAKeyMaterial) )
				throw new EElPublicKeyCryptoError("Invalid key material type");
			FPassphrase = ((TElRSAKeyMaterial)Source).FPassphrase;
			FPEMEncode = ((TElRSAKeyMaterial)Source).FPEMEncode;
			FKeyFormat = ((TElRSAKeyMaterial)Source).FKeyFormat;
			FStoreFormat = ((TElRSAKeyMaterial)Source).FStoreFormat;
			// The old key is released through the current FProvider before FProvider is switched
			// to the source's provider.
			FProvider.ReleaseKey(ref FKey);
			FKey = ((TElRSAKeyMaterial)Source).FKey.CryptoProvider.CloneKey(((TElRSAKeyMaterial)Source).FKey);
			FProvider = ((TElRSAKeyMaterial)Source).FProvider;
			FProviderManager = ((TElRSAKeyMaterial)Source).FProviderManager;
		}
		
		 
		
		 
		
		/// <summary>
		/// Maps an algorithm identifier onto this key. Plain RSA sets only the format; PSS also
		/// copies hash, MGF, salt size and trailer; OAEP also copies hash, MGF and label. Any other
		/// identifier type throws. These property setters are ignored while FBusy is set, but the
		/// KeyFormat setter is not.
		/// </summary>
		public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElRSAAlgorithmIdentifier)
			{
				// PSS/OAEP properties already stored on FKey are left as they are for plain RSA.
				KeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			}
			else
			{
				if (AlgorithmIdentifier is TElRSAPSSAlgorithmIdentifier)
				{
					KeyFormat = TSBRSAKeyFormat.rsaPSS;
					HashAlgorithm = ((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).HashAlgorithm;
					
					MGFAlgorithm = ((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).MGF;
					SaltSize = ((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).SaltSize;
					TrailerField = ((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).TrailerField;
				} 
				else
				{
					if (AlgorithmIdentifier is TElRSAOAEPAlgorithmIdentifier)
					{
						KeyFormat = TSBRSAKeyFormat.rsaOAEP;
						HashAlgorithm = ((TElRSAOAEPAlgorithmIdentifier)AlgorithmIdentifier).HashAlgorithm;
						
						MGFAlgorithm = ((TElRSAOAEPAlgorithmIdentifier)AlgorithmIdentifier).MGF;
						
						StrLabel = ((TElRSAOAEPAlgorithmIdentifier)AlgorithmIdentifier).StrLabel;
					}
					else
						throw new EElPublicKeyCryptoError("Invalid key parameters");
				}
			}
		}
		
		 
		
		/// <summary>
		/// Reverse of LoadParameters. The key stores only one hash, so HashAlgorithm fills both the
		/// hash and MGF-hash slots of the identifier. A plain RSA identifier receives nothing, and
		/// unknown identifier types throw.
		/// </summary>
		public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElRSAAlgorithmIdentifier)
			{
			}
			else
			{
				if (AlgorithmIdentifier is TElRSAPSSAlgorithmIdentifier)
				{
					((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).HashAlgorithm = HashAlgorithm;
					((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).MGF = MGFAlgorithm;
					((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).MGFHashAlgorithm = HashAlgorithm;
					((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).SaltSize = SaltSize;
					((TElRSAPSSAlgorithmIdentifier)AlgorithmIdentifier).TrailerField = TrailerField;
				} 
				else
				{
					if (AlgorithmIdentifier is TElRSAOAEPAlgorithmIdentifier)
					{
						((TElRSAOAEPAlgorithmIdentifier)AlgorithmIdentifier).HashAlgorithm = HashAlgorithm;
						((TElRSAOAEPAlgorithmIdentifier)AlgorithmIdentifier).MGF = MGFAlgorithm;
						((TElRSAOAEPAlgorithmIdentifier)AlgorithmIdentifier).MGFHashAlgorithm = HashAlgorithm;
						((TElRSAOAEPAlgorithmIdentifier)AlgorithmIdentifier).StrLabel = StrLabel;
					}
					else
						throw new EElPublicKeyCryptoError("Invalid key parameters");
				}
			}
		}
		
		 
		
		 
		
		/// <summary>
		/// Imports a public key from PEM or binary input. Reset runs first, so format settings left
		/// by an earlier key do not carry over.
		/// </summary>
		public override void LoadPublic(byte[] Buffer, int Start, int Size)
		{
			Reset();
			byte[] Blob = null;
			int BlobSize = 0;
			string Procinfo = null;
			int Ret;
			byte[] TempRes = null;
			// The input slice is copied into TempRes because SBPEM Decode takes a whole array, not
			// an offset and length.
			if ( IsPEM(Buffer, Start, Size) )
			{
				BlobSize = 0;
				SBUtils.__Global.SetLength(ref TempRes, Size);
				SBUtils.__Global.Move(Buffer, Start, TempRes, 0, Size);
				// Sizing pass: with BlobSize 0, Decode reports the needed size and its return
				// value is ignored; the second call below does the real decode and its result is
				// checked.
				SBPEM.__Global.Decode(TempRes, ref Blob, FPassphrase, ref BlobSize, ref Procinfo);
				SBUtils.__Global.SetLength(ref Blob, BlobSize);
				Ret = SBPEM.__Global.Decode(TempRes, ref Blob, FPassphrase, ref BlobSize, ref Procinfo);
				if ( Ret != 0 )
					throw new EElPublicKeyCryptoError("Invalid PEM data");
			}
			else
			{
				// Non-PEM input is passed to ImportPublic as it is; the provider decides whether
				// the format is acceptable.
				SBUtils.__Global.SetLength(ref Blob, Size);
				SBUtils.__Global.Move(Buffer, Start, Blob, 0, Size);
				BlobSize = Size;
			}
			FKey.ImportPublic(Blob, 0, BlobSize, null);
		}
		
		 
		
		/// <summary>
		/// Builds an encoded public key from a bare modulus and exponent, tagged with the
		/// rsaEncryption OID, then re-enters the buffer overload above, which resets format
		/// settings.
		/// </summary>
		public void LoadPublic(byte[] Modulus, int ModulusStartIndex, int ModulusSize, byte[] Exponent, int ExponentStartIndex, int ExponentSize)
		{
			byte[] TempRes = null;
			int TempResSize = 0;
			// Sizing pass: the first EncodePublicKey reports the needed size in TempResSize, and
			// the second one fills the resized buffer.
			SBRSA.__Global.EncodePublicKey(SBUtils.__Global.CloneBuffer(Modulus, ModulusStartIndex, ModulusSize), SBUtils.__Global.CloneBuffer(Exponent, ExponentStartIndex, ExponentSize), SBConstants.__Global.SB_OID_RSAENCRYPTION, ref TempRes, ref TempResSize, false);
			SBUtils.__Global.SetLength(ref TempRes, TempResSize);
			SBRSA.__Global.EncodePublicKey(SBUtils.__Global.CloneBuffer(Modulus, ModulusStartIndex, ModulusSize), SBUtils.__Global.CloneBuffer(Exponent, ExponentStartIndex, ExponentSize), SBConstants.__Global.SB_OID_RSAENCRYPTION, ref TempRes, ref TempResSize, false);
			LoadPublic(TempRes, 0, TempResSize);
		}
		
		 
		
		 
		
		/// <summary>
		/// Imports a private key. PEM input is decoded first, then the blob is tried as PKCS#8 with
		/// the passphrase. If that succeeds, the inner key material is imported, PSS/OAEP
		/// parameters are read, and the store format becomes PKCS#8. Otherwise, unless the
		/// passphrase was rejected, the blob is imported as it stands.
		/// </summary>
		public override void LoadSecret(byte[] Buffer, int Start, int Size)
		{
			byte[] Blob = null;
			byte[] TempRes = null;
			string Procinfo = null;
			int Ba = 0;
			int Bb = 0;
			int Bc = 0;
			int Bd = 0;
			int Be = 0;
			int BlobSize = 0;
			int PKAlgorithm = 0;
			int Ret;
			Reset();
			FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
			if ( IsPEM(Buffer, Start, Size) )
			{
				BlobSize = 0;
				SBUtils.__Global.SetLength(ref TempRes, Size);
				SBUtils.__Global.Move(Buffer, Start, TempRes, 0, Size);
				// Two-pass PEM decode, as in LoadPublic.
				SBPEM.__Global.Decode(TempRes, ref Blob, FPassphrase, ref BlobSize, ref Procinfo);
				SBUtils.__Global.SetLength(ref Blob, BlobSize);
				Ret = SBPEM.__Global.Decode(TempRes, ref Blob, FPassphrase, ref BlobSize, ref Procinfo);
				if ( Ret != 0 )
				{
					// One specific PEM return code is reported as a passphrase error; any other
					// non-zero code is reported as bad PEM data.
					if ( Ret == 7426 )
						throw new EElPublicKeyCryptoError("Invalid passphrase");
					else
						throw new EElPublicKeyCryptoError("Invalid PEM data");
				}
			}
			else
			{
				SBUtils.__Global.SetLength(ref Blob, Size);
				SBUtils.__Global.Move(Buffer, Start, Blob, 0, Size);
				BlobSize = Size;
			}
			TElPKCS8PrivateKey PKCS8Key = new TElPKCS8PrivateKey();
			try
			{
				// If the blob is not PKCS#8, LoadFromBuffer returns non-zero. Apart from the
				// passphrase code checked below, control then runs through the finally block to
				// the raw import at the end.
				Ret = PKCS8Key.LoadFromBuffer(Blob, 0, BlobSize, FPassphrase);
				if ( Ret == 0 )
				{
					PKAlgorithm = SBUtils.__Global.GetPKAlgorithmByOID(PKCS8Key.KeyAlgorithm);
					// Only algorithm values 0, 11 and 12 are accepted. Below, 11 is read with PSS
					// parameters and 12 with OAEP parameters.
					if ( (PKAlgorithm != 0) && (PKAlgorithm != 11) && (PKAlgorithm != 12) )
					{
							throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
					}
					// A container with no key material yields an empty blob.
					BlobSize = (PKCS8Key.KeyMaterial != null) ? PKCS8Key.KeyMaterial.Length : 0;
					SBUtils.__Global.SetLength(ref Blob, BlobSize);
					SBUtils.__Global.Move(PKCS8Key.KeyMaterial, 0, Blob, 0, BlobSize);
					FKey.ImportSecret(Blob, 0, BlobSize, null);
					if ( PKAlgorithm == 11 )
					{
						MetaClass TempMetaClass = GetMetaClass() as MetaClass;
						// The PSS parameter reader's result is not checked. Only the hash (Ba) and
						// salt size (Bb) outputs are copied onto the key.
						TempMetaClass.ReadPSSParams(PKCS8Key.KeyAlgorithmParams,  0, (PKCS8Key.KeyAlgorithmParams != null) ? PKCS8Key.KeyAlgorithmParams.Length : 0, ref Ba, ref Bb, ref Bc, ref Bd, ref Be);
						SaltSize = Bb;
						HashAlgorithm = Ba;
						FKeyFormat = TSBRSAKeyFormat.rsaPSS;
					} 
					else
					{
						if ( PKAlgorithm == 12 )
						{
							MetaClass TempMetaClass = GetMetaClass() as MetaClass;
							// Procinfo is reused here as the label output. Bd receives the MGF
							// hash, and it is not stored.
							TempMetaClass.ReadOAEPParams(PKCS8Key.KeyAlgorithmParams, 0, (PKCS8Key.KeyAlgorithmParams != null) ? PKCS8Key.KeyAlgorithmParams.Length : 0, ref Ba, ref Bd, ref Procinfo);
							StrLabel = Procinfo;
							HashAlgorithm = Ba;
							FKeyFormat = TSBRSAKeyFormat.rsaOAEP;
						}
					}
					// Returning here skips the raw import below; the finally block still frees the
					// PKCS#8 object.
					FStoreFormat = TSBKeyStoreFormat.ksfPKCS8;
					return;
				}
				else
					if ( Ret == 8964 )
					throw new EElPublicKeyCryptoError("Invalid passphrase");
			}
			finally
			{
				// FreeAndNil takes a ref object, so the key is passed through an object local and
				// read back.
				object PKCS8KeyObject = PKCS8Key;
				SBUtils.__Global.FreeAndNil(ref PKCS8KeyObject);
				PKCS8Key = PKCS8KeyObject as TElPKCS8PrivateKey;
			}
			// Reached only when the blob was not a valid PKCS#8 container; FKeyFormat and
			// FStoreFormat keep their PKCS#1/raw defaults.
			FKey.ImportSecret(Blob, 0, BlobSize, null);
		}
		
		 
		
		 
		
		/// <summary>
		/// Size protocol: Size 0 only reports the required length; a Size at least that large
		/// receives the data and is set to the actual length; any other Size throws. For example,
		/// if the PEM text needs 450 bytes, a call with Size 0 returns 450 and a second call with
		/// 450 writes it.
		/// </summary>
		public override void SavePublic(ref byte[] Buffer, int Start, ref int Size)
		{
			int BufSize = 0;
			byte[] TempBuffer = null;
			// First ExportPublic call with no buffer only learns the length; the next call fills
			// Blob.
			FKey.ExportPublic(ref TempBuffer, 0, ref BufSize, null);
			byte[] Blob = null;
			SBUtils.__Global.SetLength(ref Blob, BufSize);
			FKey.ExportPublic(ref Blob, 0, ref BufSize, null);
			SBUtils.__Global.SetLength(ref Blob, BufSize);
			if ( PEMEncode )
			{
				BufSize = 0;
				// Sizing call with BufSize 0. The public key is always written under the "PUBLIC
				// KEY" label and never encrypted.
				SBPEM.__Global.Encode(Blob, ref TempBuffer, ref BufSize, "PUBLIC KEY", false, "");
				if ( BufSize <= Size )
				{
					// TempBuffer is grown to the caller's capacity so the real Encode can write
					// into it and shrink Size to the bytes produced.
					SBUtils.__Global.SetLength(ref TempBuffer, Size);
					if ( !SBPEM.__Global.Encode(Blob, ref TempBuffer, ref Size, "PUBLIC KEY", false, "") )
						throw new EElPublicKeyCryptoError("PEM write error");
					else
						SBUtils.__Global.Move(TempBuffer, 0, Buffer, Start, Size);
				}
				else
				{
					if ( Size == 0 )
						Size = BufSize;
					else
						throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
			}
			else
			{
				// Binary path: same size protocol, applied to the exported blob directly.
				if ( Size == 0 )
					Size = (Blob != null) ? Blob.Length : 0;
				else
				{
					if ( Size < ((Blob != null) ? Blob.Length : 0) )
						throw new EElPublicKeyCryptoError("Output buffer is too small");
					Size = (Blob != null) ? Blob.Length : 0;
					SBUtils.__Global.Move(Blob, 0, Buffer, Start, Size);
				}
			}
		}
		
		 
		
		 
		
		/// <summary>
		/// Exports the secret key, wraps it in PKCS#8 when FStoreFormat says so, then PEM-encodes
		/// it if requested. It uses the same size protocol as SavePublic.
		/// </summary>
		public override void SaveSecret(ref byte[] Buffer, int Start, ref int Size)
		{
			byte[] Key = null;
			byte[] TempBuffer = null;
			int TempBufSize = 0;
			bool Procinfo;
			// Sizing pass; Key is reused later as the PEM output buffer.
			FKey.ExportSecret(ref Key, 0, ref TempBufSize, null);
			byte[] Blob = null;
			SBUtils.__Global.SetLength(ref Blob, TempBufSize);
			FKey.ExportSecret(ref Blob, 0, ref TempBufSize, null);
			SBUtils.__Global.SetLength(ref Blob, TempBufSize);
			if ( FStoreFormat == TSBKeyStoreFormat.ksfPKCS8 )
			{
				TElPKCS8PrivateKey PKCS8Key = new TElPKCS8PrivateKey();
				// The PKCS#8 container is set to a fixed symmetric algorithm value, used when the
				// passphrase protects it.
				PKCS8Key.UseNewFeatures = true;
				PKCS8Key.SymmetricAlgorithm = 28675;
				PKCS8Key.KeyMaterial = Blob;
				if ( FKeyFormat == TSBRSAKeyFormat.rsaOAEP )
				{
					PKCS8Key.KeyAlgorithm = SBConstants.__Global.SB_OID_RSAOAEP.Data;
					// OAEP parameters repeat HashAlgorithm as the MGF hash, because the key stores
					// only one hash.
					PKCS8Key.KeyAlgorithmParams = ((MetaClass)GetMetaClass()).WriteOAEPParams(HashAlgorithm, HashAlgorithm, StrLabel);
				}
				else
				{
					if ( FKeyFormat == TSBRSAKeyFormat.rsaPSS )
					{
						PKCS8Key.KeyAlgorithm = SBConstants.__Global.SB_OID_RSAPSS.Data;
						// PSS parameters are written with MGF 513 and trailer 1, the same defaults
						// ReadPSSParams assumes.
						PKCS8Key.KeyAlgorithmParams = ((MetaClass)GetMetaClass()).WritePSSParams(HashAlgorithm, SaltSize, 513, 1);
					}
					else
					{
						PKCS8Key.KeyAlgorithm = SBConstants.__Global.SB_OID_RSAENCRYPTION.Data;
						// Plain RSA in PKCS#8 carries an ASN.1 NULL as its algorithm parameters.
						PKCS8Key.KeyAlgorithmParams = SBASN1.__Global.WriteNULL();
					}
				}
				TempBufSize = 0;
				// Two-pass save: the first call sizes, the second writes, and Blob ends up holding
				// the PKCS#8 encoding.
				PKCS8Key.SaveToBuffer(Blob, 0, ref TempBufSize, FPassphrase, false);
				SBUtils.__Global.SetLength(ref Blob, TempBufSize);
				PKCS8Key.SaveToBuffer(Blob, 0, ref TempBufSize, FPassphrase, false);
				SBUtils.__Global.SetLength(ref Blob, TempBufSize);
			}
			if ( PEMEncode )
			{
				TempBufSize = 0;
				// Procinfo is reused here as the PEM encryption flag: true only for a non-null,
				// non-empty passphrase.
				Procinfo = (FPassphrase != null) && FPassphrase.Length > 0;
				// Sizing call under the "RSA PRIVATE KEY" label, which is used whether or not the
				// blob was wrapped in PKCS#8.
				SBPEM.__Global.Encode(Blob, ref Key, ref TempBufSize, "RSA PRIVATE KEY", Procinfo, FPassphrase);
				if ( TempBufSize <= Size )
				{
					SBUtils.__Global.SetLength(ref Key, Size);
					if ( !SBPEM.__Global.Encode(Blob, ref Key, ref Size, "RSA PRIVATE KEY", Procinfo, FPassphrase) )
						throw new EElPublicKeyCryptoError("PEM write error");
					else
						SBUtils.__Global.Move(Key, 0, Buffer, Start, Size);
				}
				else
				{
					if ( Size == 0 )
						Size = TempBufSize;
					else
						throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
			}
			else
			{
				// Binary path: same size protocol, applied to the raw or PKCS#8 blob.
				if ( Size == 0 )
					Size = (Blob != null) ? Blob.Length : 0;
				else
				{
					if ( Size < ((Blob != null) ? Blob.Length : 0) )
						throw new EElPublicKeyCryptoError("Output buffer is too small");
					Size = (Blob != null) ? Blob.Length : 0;
					SBUtils.__Global.Move(Blob, 0, Buffer, Start, Size);
				}
			}
		}
		
		 
		
		 
		
		/// <summary>
		/// Parses an RSAKeyValue element. Values is used in N, E, D, P, Q, DP, DQ, InverseQ order,
		/// as the calls below pass it. It picks the richest encoding the supplied fields allow: all
		/// CRT parts, primes only, private exponent only, or public key only.
		/// </summary>
		public override void LoadFromXML(string Str)
		{
			Clear();
			byte[][] Values = __Global.ParseXmlString(Str, "RSAKeyValue", __Global.xmlRSAParamNames);
			// Exactly eight slots are needed, and the modulus and exponent must be non-empty;
			// everything else is optional.
			if ((Values == null) || (Values.Length != 8) || (Values[0] == null) || (Values[0].Length == 0) || (Values[1] == null) || (Values[1].Length == 0))
			{
				throw new EElPublicKeyCryptoError("Invalid XML string");
			}
			byte[] PrivKey = null;
			int PrivKeySize = 0;
			// If any CRT value (DP, DQ or InverseQ) is present, all eight parts go straight to the
			// library encoder, which decides whether the set is usable.
			if (((Values[5] != null) && (Values[5].Length > 0)) || ((Values[6] != null) && (Values[6].Length > 0)) || ((Values[7] != null) && (Values[7].Length > 0)))
			{
				// Sizing call; the second call below fills PrivKey and its result decides success.
				SBRSA.__Global.EncodePrivateKey(Values[0], Values[1], Values[2], Values[3], Values[4], Values[5], Values[6], Values[7], ref PrivKey, ref PrivKeySize);
				SBUtils.__Global.SetLength(ref PrivKey, PrivKeySize);
				if (!SBRSA.__Global.EncodePrivateKey(Values[0], Values[1], Values[2], Values[3], Values[4], Values[5], Values[6], Values[7], ref PrivKey, ref PrivKeySize))
				{
					throw new EElPublicKeyCryptoError("Invalid secret key");
				}
				FKey.ImportSecret(PrivKey, 0, PrivKeySize, null);
			}
			else 
			if (((Values[3] != null) && (Values[3].Length > 0)) || ((Values[4] != null) && (Values[4].Length > 0)))
			{
				// Values[0] and Values[1] are known non-empty here, so only the optional slots
				// need null checks for their lengths. The first call runs with OutSize 0 to learn
				// the size.
				EncodePrivateKey(Values[0], 0, Values[0].Length, Values[1], 0, Values[1].Length, Values[2], 0, (Values[2] != null) ? Values[2].Length : 0, Values[3], 0, (Values[3] != null) ? Values[3].Length : 0, Values[4], 0, (Values[4] != null) ? Values[4].Length : 0, ref PrivKey, 0, ref PrivKeySize);
				SBUtils.__Global.SetLength(ref PrivKey, PrivKeySize);
				if (!EncodePrivateKey(Values[0], 0, Values[0].Length, Values[1], 0, Values[1].Length, Values[2], 0, (Values[2] != null) ? Values[2].Length : 0, Values[3], 0, (Values[3] != null) ? Values[3].Length : 0, Values[4], 0, (Values[4] != null) ? Values[4].Length : 0, ref PrivKey, 0, ref PrivKeySize))
				{
					throw new EElPublicKeyCryptoError("Invalid secret key");
				}
				FKey.ImportSecret(PrivKey, 0, PrivKeySize, null);
			}
			else 
			if ((Values[2] != null) && (Values[2].Length > 0))
			{
				SBRSA.__Global.EncodePrivateKey(Values[0], Values[1], Values[2], ref PrivKey, ref PrivKeySize);
				SBUtils.__Global.SetLength(ref PrivKey, PrivKeySize);
				if (!SBRSA.__Global.EncodePrivateKey(Values[0], Values[1], Values[2], ref PrivKey, ref PrivKeySize))
				{
					throw new EElPublicKeyCryptoError("Invalid secret key");
				}
				FKey.ImportSecret(PrivKey, 0, PrivKeySize, null);
			}
			else
			{
				// With no private fields, the result is a public key tagged with the rsaEncryption
				// OID.
				SBRSA.__Global.EncodePublicKey(Values[0], Values[1], SBConstants.__Global.SB_OID_RSAENCRYPTION, ref PrivKey, ref PrivKeySize, false);
				SBUtils.__Global.SetLength(ref PrivKey, PrivKeySize);
				if (!SBRSA.__Global.EncodePublicKey(Values[0], Values[1], SBConstants.__Global.SB_OID_RSAENCRYPTION, ref PrivKey, ref PrivKeySize, false))
				{
					throw new EElPublicKeyCryptoError("Invalid public key");
				}
				FKey.ImportPublic(PrivKey, 0, PrivKeySize, null);
			}
		}
		
		 
		
		 
		
		/// <summary>
		/// Produces RSAKeyValue XML with base64 fields. With IncludePrivateKey and a secret key, it
		/// tries to write all eight private parts. If decoding the exported blob fails, it falls
		/// back to modulus, exponent and D from the key properties. With only a public key, it
		/// writes the modulus and exponent. It returns an empty string when there is no key.
		/// </summary>
		public override string SaveToXML([DefaultParameterValue(false)] bool IncludePrivateKey)
		{
			byte[] Blob = null, Modulus = null, Exponent = null, D = null, P = null, Q = null, Dp = null, Dq = null, QInv = null;
			int BlobSize, Ms, Es, Ds, Ps, Qs, Dps, Dqs, QInvs;
			string Res = "";
			if (IncludePrivateKey && SecretKey)
			{
				BlobSize = 0;
				FKey.ExportSecret(ref Blob, 0, ref BlobSize, null);
				SBUtils.__Global.SetLength(ref Blob, BlobSize);
				FKey.ExportSecret(ref Blob, 0, ref BlobSize, null);
				SBUtils.__Global.SetLength(ref Blob, BlobSize);
				// An empty export means no usable secret key, even though SecretKey reported one.
				if (BlobSize <= 0)
				{
					throw new EElPublicKeyCryptoError("Invalid secret key");
				}
				Ms = 0;
				Es = 0;
				Ds = 0;
				Ps = 0;
				Qs = 0;
				Dps = 0;
				Dqs = 0;
				QInvs = 0;
				// First DecodePrivateKey call starts with all sizes 0; it fills in the sizes, the
				// arrays are then allocated, and the second call decodes into them.
				SBRSA.__Global.DecodePrivateKey(Blob, ref Modulus, ref Ms, ref Exponent, ref Es, ref D, ref Ds, ref P, ref Ps, ref Q, ref Qs, ref Dp, ref Dps, ref Dq, ref Dqs, ref QInv, ref QInvs);
				SBUtils.__Global.SetLength(ref Modulus, Ms);
				SBUtils.__Global.SetLength(ref Exponent, Es);
				SBUtils.__Global.SetLength(ref D, Ds);
				SBUtils.__Global.SetLength(ref P, Ps);
				SBUtils.__Global.SetLength(ref Q, Qs);
				SBUtils.__Global.SetLength(ref Dp, Dps);
				SBUtils.__Global.SetLength(ref Dq, Dqs);
				SBUtils.__Global.SetLength(ref QInv, QInvs);
				if (SBRSA.__Global.DecodePrivateKey(Blob, ref Modulus, ref Ms, ref Exponent, ref Es, ref D, ref Ds, ref P, ref Ps, ref Q, ref Qs, ref Dp, ref Dps, ref Dq, ref Dqs, ref QInv, ref QInvs))
				{
					// Trims each component to the length the decoder actually wrote.
					SBUtils.__Global.SetLength(ref Modulus, Ms);
					SBUtils.__Global.SetLength(ref Exponent, Es);
					SBUtils.__Global.SetLength(ref D, Ds);
					SBUtils.__Global.SetLength(ref P, Ps);
					SBUtils.__Global.SetLength(ref Q, Qs);
					SBUtils.__Global.SetLength(ref Dp, Dps);
					SBUtils.__Global.SetLength(ref Dq, Dqs);
					SBUtils.__Global.SetLength(ref QInv, QInvs);
					// Element names and order match what LoadFromXML parses.
					Res = string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><D>{2}</D><P>{3}</P><Q>{4}</Q><DP>{5}</DP><DQ>{6}</DQ><InverseQ>{7}</InverseQ></RSAKeyValue>", 
						new object[]{__Global.ConvertToBase64String(Modulus),
				   		__Global.ConvertToBase64String(Exponent),
				   		__Global.ConvertToBase64String(D),
				   		__Global.ConvertToBase64String(P),
				   		__Global.ConvertToBase64String(Q),
				   		__Global.ConvertToBase64String(Dp),
				   		__Global.ConvertToBase64String(Dq),
				   		__Global.ConvertToBase64String(QInv)});
				}
				else
				{
					Res = string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><D>{2}</D></RSAKeyValue>",
						new object[]{__Global.ConvertToBase64String(this.PublicModulus),
									   __Global.ConvertToBase64String(PublicExponent),
									   __Global.ConvertToBase64String(PrivateExponent)});
				}
			}
			else
			if (PublicKey)
			{
				Res = string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
					new object[]{__Global.ConvertToBase64String(PublicModulus),
					__Global.ConvertToBase64String(PublicExponent)});
			}
			// Empty when there is neither a secret key to include nor a public key.
			return Res;
		}
		
		 
		
		 
		
		/// <summary>
		/// Encodes all eight RSA components from array slices. OutSize is the caller's capacity on
		/// entry and the encoded length on exit. OutBuffer is filled at OutIndex only on success.
		/// </summary>
		public bool EncodePrivateKey(byte[] N, int NIndex, int NSize, byte[] E, int EIndex, int ESize, byte[] D, int DIndex, int DSize, byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] DP, int DPIndex, int DPSize, byte[] DQ, int DQIndex, int DQSize, byte[] QInv, int QInvIndex, int QInvSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			byte[] _N = SBUtils.__Global.Copy(N, NIndex, NSize);
			byte[] _E = SBUtils.__Global.Copy(E, EIndex, ESize);
			byte[] _D = SBUtils.__Global.Copy(D, DIndex, DSize);
			byte[] _P = SBUtils.__Global.Copy(P, PIndex, PSize);
			byte[] _Q = SBUtils.__Global.Copy(Q, QIndex, QSize);
			byte[] _DP = SBUtils.__Global.Copy(DP, DPIndex, DPSize);
			byte[] _DQ = SBUtils.__Global.Copy(DQ, DQIndex, DQSize);
			byte[] _QInv = SBUtils.__Global.Copy(QInv, QInvIndex, QInvSize);
			byte[] TempOutBuffer = null;
			// Scratch output sized to the caller's capacity; with OutSize 0, as in LoadFromXML's
			// first pass, the call serves only to learn the size.
			SBUtils.__Global.SetLength(ref TempOutBuffer, OutSize);
			bool result = false;
			if (SBRSA.__Global.EncodePrivateKey(_N, _E, _D, _P, _Q, _DP, _DQ, _QInv, ref TempOutBuffer, ref OutSize))
			{
				SBUtils.__Global.Move(TempOutBuffer, 0, OutBuffer, OutIndex, OutSize);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
		
		 
		
		 
		
		/// <summary>
		/// Derives the CRT values from N, E, P, Q and an optional D, then calls the full overload.
		/// Worked example with p=5, q=11, e=3: phi=4*10=40, d=27 (3*27=81=2*40+1), DP=27 mod 4=3,
		/// DQ=27 mod 10=7, and InverseQ is 1 because 11 mod 5 is 1.
		/// </summary>
		public bool EncodePrivateKey(byte[] N, int NIndex, int NSize, byte[] E, int EIndex, int ESize, byte[] D, int DIndex, int DSize, byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TLInt ND = default(TLInt), NP = default(TLInt), NQ = default(TLInt), NQInv = default(TLInt), M = default(TLInt), X = default(TLInt), NPhi = default(TLInt);
			SBMath.__Global.LCreate(out ND);
			SBMath.__Global.LCreate(out NP);
			SBMath.__Global.LCreate(out NQ);
			SBMath.__Global.LCreate(out M);
			SBMath.__Global.LCreate(out X);
			SBMath.__Global.LCreate(out NQInv);
			SBMath.__Global.LCreate(out NPhi);
			byte[] DPBuf = null, DQBuf = null, QInvBuf = null, DBuf = null;
			try
			{
				SBUtils.__Global.PointerToLInt(ref NP, P, PIndex, PSize);
				SBUtils.__Global.PointerToLInt(ref NQ, Q, QIndex, QSize);
				// An empty D is computed from E and phi=(p-1)(q-1) by the extended-GCD routine,
				// whose second output goes into ND.
				if (DSize == 0)
				{
					SBMath.__Global.LCopy(ref M, NP);
					SBMath.__Global.LCopy(ref X, NQ);
					SBMath.__Global.LDec(ref M);
					SBMath.__Global.LDec(ref X);
					SBMath.__Global.LMult(M, X, ref NPhi);
					// M is reused: after holding p-1 it is reloaded with the public exponent.
					SBUtils.__Global.PointerToLInt(ref M, E, EIndex, ESize);
					SBMath.__Global.LGCD(M, NPhi, ref X, ref ND);
				}
				else
				{
					SBUtils.__Global.PointerToLInt(ref ND, D, DIndex, DSize);
				}
				// The extended GCD of q and p puts the inverse of q into NQInv; NPhi is reused as
				// scratch output.
				SBMath.__Global.LGCD(NQ, NP, ref NPhi, ref NQInv);
				// P and Q are lowered to p-1 and q-1 only after the inverse is computed, because
				// that step needs the original primes.
				SBMath.__Global.LDec(ref NP);
				SBMath.__Global.LDec(ref NQ);
				SBMath.__Global.LModEx(ND, NP, ref M);
				SBMath.__Global.LModEx(ND, NQ, ref X);
				// Each output buffer is sized at four bytes per element of the big integer;
				// LIntToPointer then reports the length actually written.
				Int32 NDPSize = M.Length * 4;
				Int32 NDQSize = X.Length * 4;
				Int32 NQInvSize = NQInv.Length * 4;
				Int32 NDSize = ND.Length * 4;
				SBUtils.__Global.SetLength(ref DPBuf, NDPSize);
				SBUtils.__Global.SetLength(ref DQBuf, NDQSize);
				SBUtils.__Global.SetLength(ref QInvBuf, NQInvSize);
				SBUtils.__Global.SetLength(ref DBuf, NDSize);
				SBUtils.__Global.LIntToPointer(M, ref DPBuf, ref NDPSize);
				SBUtils.__Global.LIntToPointer(X, ref DQBuf, ref NDQSize);
				SBUtils.__Global.LIntToPointer(NQInv, ref QInvBuf, ref NQInvSize);
				SBUtils.__Global.LIntToPointer(ND, ref DBuf, ref NDSize);
				// The caller's original P and Q slices are passed on unchanged; only the derived
				// values come from the local buffers.
				return EncodePrivateKey(N, NIndex, NSize, E, EIndex, ESize, DBuf, 0, NDSize, P, PIndex, PSize, Q, QIndex, QSize, DPBuf, 0, NDPSize, DQBuf, 0, NDQSize, QInvBuf, 0, NQInvSize, ref OutBuffer, OutIndex, ref OutSize);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref ND);
				SBMath.__Global.LDestroy(ref NP);
				SBMath.__Global.LDestroy(ref NQ);
				SBMath.__Global.LDestroy(ref M);
				SBMath.__Global.LDestroy(ref X);
				SBMath.__Global.LDestroy(ref NQInv);
				SBMath.__Global.LDestroy(ref NPhi);
			}
		}
		
		 
		
		 
		
		/// <summary>
		/// Splits an encoded private key into caller buffers. On entry each size is the capacity
		/// available at its index; scratch arrays of those sizes receive the parts. On success they
		/// are copied out and the sizes hold the lengths written. On failure nothing is copied into
		/// the caller buffers.
		/// </summary>
		public bool DecodePrivateKey(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] N, int NIndex, ref int NSize, ref byte[] E, int EIndex, ref int ESize, ref byte[] D, int DIndex, ref int DSize, ref byte[] P, int PIndex, ref int PSize, ref byte[] Q, int QIndex, ref int QSize, ref byte[] DP, int DPIndex, ref int DPSize, ref byte[] DQ, int DQIndex, ref int DQSize, ref byte[] QInv, int QInvIndex, ref int QInvSize)
		{
			byte[] _Blob = SBUtils.__Global.Copy(Blob, BlobIndex, BlobSize);
			byte[] _N = null;
			byte[] _E = null;
			byte[] _D = null;
			byte[] _P = null;
			byte[] _Q = null;
			byte[] _DP = null;
			byte[] _DQ = null;
			byte[] _QInv = null;
			SBUtils.__Global.SetLength(ref _N, NSize);
			SBUtils.__Global.SetLength(ref _E, ESize);
			SBUtils.__Global.SetLength(ref _D, DSize);
			SBUtils.__Global.SetLength(ref _P, PSize);
			SBUtils.__Global.SetLength(ref _Q, QSize);
			SBUtils.__Global.SetLength(ref _DP, DPSize);
			SBUtils.__Global.SetLength(ref _DQ, DQSize);
			SBUtils.__Global.SetLength(ref _QInv, QInvSize);
			if (SBRSA.__Global.DecodePrivateKey(_Blob, ref _N, ref NSize, ref _E, ref ESize, ref _D, ref DSize, ref _P, ref PSize, ref _Q, ref QSize, ref _DP, ref DPSize, ref _DQ, ref DQSize, ref _QInv, ref QInvSize)) 
			{
				SBUtils.__Global.Move(_N, 0, N, NIndex, NSize);
				SBUtils.__Global.Move(_E, 0, E, EIndex, ESize);
				SBUtils.__Global.Move(_D, 0, D, DIndex, DSize);
				SBUtils.__Global.Move(_P, 0, P, PIndex, PSize);
				SBUtils.__Global.Move(_Q, 0, Q, QIndex, QSize);
				SBUtils.__Global.Move(_DP, 0, DP, DPIndex, DPSize);
				SBUtils.__Global.Move(_DQ, 0, DQ, DQIndex, DQSize);
				SBUtils.__Global.Move(_QInv, 0, QInv, QInvIndex, QInvSize);
				return true;
			} 
			else
			{
				return false;
			}
		}
		
		 
		
		/// <summary>
		/// The constructor's fresh key is released by Assign and replaced by a clone of this key;
		/// the provider manager is copied as well.
		/// </summary>
		public override TElKeyMaterial Clone()
		{
			TElKeyMaterial Result = new TElRSAKeyMaterial(FProvider);
			Result.Assign(this);
			return Result;
		}
		
		 
		
		 
		
		/// <summary>
		/// Returns false for non-RSA material or when only one side has a public part. If both
		/// sides hold secret keys and PublicOnly is false, the provider's key comparison decides.
		/// Otherwise the result needs equal MGF algorithm, key format, modulus bytes and exponent
		/// bytes.
		/// </summary>
		public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			byte[] MdSource = null;
			SBUtils.__Global.SetLength(ref MdSource, 0);
			byte[] MdSelf = null;
			SBUtils.__Global.SetLength(ref MdSelf, 0);
			bool result = false;
			if (!(Source is TElRSAKeyMaterial))
			{
				return result;
			}
			if (this.Key.IsPublic != Source.Key.IsPublic)
				return result;
			if (this.Key.IsSecret && Source.Key.IsSecret && (!PublicOnly))
			{
				result = this.Key.Equals(Source.Key, false, null);
				return result;
			}
			result = true;
			result = result && (GetMGFAlgorithm() == ((TElRSAKeyMaterial)Source).GetMGFAlgorithm()) && (KeyFormat == ((TElRSAKeyMaterial)Source).KeyFormat);
			MdSource = ((TElRSAKeyMaterial)Source).GetM();
			MdSelf = GetM();
			// Lengths are compared first, so CompareMem is called only on equal-length arrays. A
			// 256-byte modulus never matches a 128-byte one, even when the shorter array is a
			// prefix of the longer.
			result = result && (((MdSource != null) ? MdSource.Length : 0) == ((MdSelf != null) ? MdSelf.Length : 0)) && (SBUtils.__Global.CompareMem(MdSelf, 0, MdSource, 0, (MdSelf != null) ? MdSelf.Length : 0));
			MdSource = ((TElRSAKeyMaterial)Source).GetE();
			MdSelf = GetE();
			result = result && (((MdSource != null) ? MdSource.Length : 0) == ((MdSelf != null) ? MdSelf.Length : 0)) && (SBUtils.__Global.CompareMem(MdSelf, 0, MdSource, 0, (MdSelf != null) ? MdSelf.Length : 0));
			return result;
		}
		
		 
		
		 
		
		/// <summary>
		/// Clearing is delegated to the provider key; the serialization settings stay as they are.
		/// </summary>
		public override void ClearSecret()
		{
			FKey.ClearSecret();
		}
		
		 
		
		 
		
		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}
		
		 
		
		 
		
		/// <summary>
		/// Every instance returns the same metaclass singleton.
		/// </summary>
		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		 
		
		/// <summary>
		/// Static wrappers forward to the singleton, so callers without a key instance can encode
		/// or decode PSS/OAEP parameter blocks.
		/// </summary>
		public static bool ReadOAEPParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int MGFHashAlgorithm, ref string StrLabel)
		{
			return MetaClass.instance.ReadOAEPParams(InBuffer, InBufferStart, InBufferSize, ref HashAlgorithm, ref MGFHashAlgorithm, ref StrLabel);
		}
		
		 
		
		public static byte[] WriteOAEPParams(int HashAlgorithm, int MGFHashAlgorithm,
			string StrLabel)
		{
			return MetaClass.instance.WriteOAEPParams(HashAlgorithm, MGFHashAlgorithm, StrLabel);
		}
		
		 
		
		public static bool ReadPSSParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int SaltSize,
			ref int MGF, ref int MGFHashAlgorithm, ref int TrailerField)
		{
			return MetaClass.instance.ReadPSSParams(InBuffer, InBufferStart, InBufferSize, ref HashAlgorithm, ref SaltSize, ref MGF, ref MGFHashAlgorithm, ref TrailerField);
		}
		
		 
		
		public static byte[] WritePSSParams(int HashAlgorithm, int SaltSize, int MGFAlgorithm, int TrailerField)
		{
			return MetaClass.instance.WritePSSParams(HashAlgorithm, SaltSize, MGFAlgorithm, TrailerField);
		}
		
		#endregion

	
		#region Properties
	
		#region Property _KeyFormat_
		
		/// <summary>
		/// This property is used for private key serialization. PKCS #1 format
		/// does not support RSA-PSS and RSA-OAEP specific parameters, so these should
		/// be encoded using PKCS #8 format.
		/// </summary>
		public TSBRSAKeyFormat KeyFormat
		{
			get
			{
				return FKeyFormat;
			}
			set
			{
				FKeyFormat = value;
			}
		}
		/// <summary>
		/// Reads return the field directly; writes go through SetPassphrase and are ignored while
		/// FBusy is set.
		/// </summary>
		public string Passphrase
		{
			get
			{
               return FPassphrase;
            }
			set
			{
				SetPassphrase(value);
			}
		}
		/// <summary>
		/// Only the setter goes through the FBusy check.
		/// </summary>
		public bool PEMEncode
		{
			get
			{
              return FPEMEncode;
            }
			set
			{
				SetPEMEncode(value);
			}
		}
		/// <summary>
		/// Label for OAEP, stored on the provider key as bytes and written into OAEP parameters on
		/// save.
		/// </summary>
		public string StrLabel
		{
			get
			{
				return GetStrLabel();
			}
			set
			{
				SetStrLabel(value);
			}
		}
		
		#endregion
		#region Property _SaltSize_
		
		/// <summary>
		/// Salt length in bytes for PSS signature scheme.
		/// </summary>
		public int SaltSize
		{
			get
			{
				return GetSaltSize();
			}
			set
			{
				SetSaltSize(value);
			}
		}

		#endregion
		#region Property _MGFAlgorithm_
		
		/// <summary>
		/// MGF algorithm for RSA-PSS and RSA-OAEP specific parameters.
		/// </summary>
		public int MGFAlgorithm
		{
			get
			{
              return GetMGFAlgorithm();
            }
			set
			{
				SetMGFAlgorithm(value);
			}
		}
		
		#endregion
		#region Property _TrailerField_
		
		/// <summary>
		/// Trailer field for PSS signature scheme
		/// </summary>
		public int TrailerField
		{
			get
			{
				return GetTrailerField();
			}
			set
			{
				SetTrailerField(value);
			}
		}
		
		#endregion
		#region Property _HashAlgorithm_
		
		/// <summary>
		/// Hash algorithm - for serialization of RSA-PSS and RSA-OAEP
		/// specific parameters in PKCS #8 format.
		/// </summary>
		public int HashAlgorithm
		{
			get
			{
              return GetHashAlgorithm();
            }
			set
			{
				SetHashAlgorithm(value);
			}
		}
		
		#endregion
		#region Property _RawPublicKey_
		
		/// <summary>
		/// Set this property to <b>true</b> to encode raw public key
		/// when exporting public key.
		/// </summary>
		public bool RawPublicKey
		{
			get
			{
              return GetRawPublicKey();
            }
			set
			{
				SetRawPublicKey(value);
			}
		}
		
		#endregion

		#region Публичные свойства только на чтение
		/// <summary>
		/// Read-only views of the key components, each read again from FKey on every access.
		/// </summary>
		public byte[] PublicModulus 
		{
			get {
				return GetM();
			}
		}

		public byte[] PublicExponent 
		{
			get {
				return GetE();
			}
		}
		
		public byte[] PrivateExponent 
		{
			get {
				return GetD();
			}
		}
		#endregion

		#endregion
		/// <summary>
		/// Type object for RSA key material: it creates instances and handles the ASN.1 PSS/OAEP
		/// parameter blocks. The methods do not depend on per-instance state, so one shared
		/// instance serves all callers.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// Created once when the type is initialised; Instance and the static wrappers all use
			/// it.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();
			
			#region Properties
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElRSAKeyMaterial);
				}
			}
			
			#endregion
			
			#region Methods
			
			/// <summary>
			/// Parses OAEP parameters. It accepts an ASN.1 NULL (tag 5), which keeps the defaults,
			/// or a SEQUENCE (tag 48) of at most three optional explicit fields, [0] hash, [1] MGF
			/// and [2] label, in that order. Outputs are set to defaults first and may be partly
			/// updated before a later check returns false.
			/// </summary>
			public bool ReadOAEPParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int MGFHashAlgorithm, ref string StrLabel)
			{
				HashAlgorithm = 28929;
				MGFHashAlgorithm = 28929;
				StrLabel = "";
				TElASN1ConstrainedTag vParams = null;
				TElASN1ConstrainedTag vParams2 = null;
				TElASN1ConstrainedTag vParams3 = null;
				int state = 0;
				int i = 0;
				bool result = false;
				vParams = new TElASN1ConstrainedTag();
				if (!vParams.LoadFromBuffer(InBuffer, InBufferStart, InBufferSize))
					return result;
				if (vParams.Count != 1)
					return result;
				// Only a single top-level element is accepted; a NULL there means all defaults
				// apply.
				if (vParams.GetField(0).CheckType(5, false))
				{
					result = true;
					return result;
				}
				if (!vParams.GetField(0).CheckType(48, true))
					return result;
				vParams2 = (TElASN1ConstrainedTag)vParams.GetField(0);
				if (vParams2.Count > 3)
					return result;
				// state records the last field seen. Each branch rejects a field whose tag comes
				// before an earlier one or repeats it, so a second [0] after [0] fails because
				// state is already 1.
				while ((state < 3) && (i < vParams2.Count))
				{
					vParams3 = (TElASN1ConstrainedTag)vParams2.GetField(i);
					i++;
					// Every field must be a constructed wrapper with exactly one child.
					if (vParams3.IsConstrained ? vParams3.Count != 1 : true)
						return result;
					if (vParams3.TagId == 160)
					{
						if (state > 0)
							return result;
						if (!(vParams3.GetField(0)).IsConstrained)
							return result;
						vParams3 = (TElASN1ConstrainedTag)vParams3.GetField(0);
						// Accepts only 1 or 2 children. For count 3 the condition gives true and
						// the parse fails; for count 0, 0<1 gives true and it fails; for counts 1
						// and 2 parsing continues.
						if (vParams3.Count <= 2 ? vParams3.Count < 1 : true)
							return result;
						if (!vParams3.GetField(0).CheckType(6, false))
							return result;
						// The optional second element of the hash sequence must be an ASN.1 NULL.
						if (vParams3.Count > 1)
							if (!vParams3.GetField(1).CheckType(5,false))
								return result;
						HashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((TElASN1SimpleTag)vParams3.GetField(0)).Content);
						state = 1;
					}
					else 
					if (vParams3.TagId == 161)
					{
						if (state > 1)
							return result;
						if (!(vParams3.GetField(0)).IsConstrained)
							return result;
						vParams3 = (TElASN1ConstrainedTag)vParams3.GetField(0);
						// The MGF sequence must be the MGF1 OID followed by a hash sequence; any
						// other MGF OID is rejected.
						if ((vParams3.Count != 2) || !vParams3.GetField(0).CheckType(6, false) || !vParams3.GetField(1).CheckType(48, true))
							return result;
						if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)vParams3.GetField(0)).Content, SBConstants.__Global.SB_OID_MGF1))
							return result;
						vParams3 = (TElASN1ConstrainedTag)vParams3.GetField(1);
						if (vParams3.Count <= 2 ? vParams3.Count < 1 : true)
							return result;
						if (!vParams3.GetField(0).CheckType(6, false))
							return result;
						if (vParams3.Count > 1)
							if (!vParams3.GetField(1).CheckType(5, false))
								return result;
						MGFHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((TElASN1SimpleTag)vParams3.GetField(0)).Content);
						state = 2;
					}
					else 
					if (vParams3.TagId == 162)
					{
						if (state > 2)
							return result;
						// The label is a SEQUENCE of the pSpecified OID and an OCTET STRING (tag
						// 4), whose bytes become the string.
						if (!vParams3.GetField(0).CheckType(48, true))
							return result;
						vParams3 = (TElASN1ConstrainedTag)vParams3.GetField(0);
						if ((vParams3.Count != 2) || (!vParams3.GetField(0).CheckType(6, false)))
							return result;
						if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)vParams3.GetField(0)).Content, SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED))
							return result;
						if (!vParams3.GetField(1).CheckType(4, false))
							return result;
						StrLabel = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)vParams3.GetField(1)).Content);
						state = 3;
					}
					else return result;
				} //while
				return true;
			}
			
			 
			
			/// <summary>
			/// Builds OAEP parameters and omits anything equal to the default hash value or an
			/// empty label. If every field is omitted, it returns an ASN.1 NULL instead of an empty
			/// SEQUENCE; for example, default hash, default MGF hash and an empty label give the
			/// NULL encoding.
			/// </summary>
			public byte[] WriteOAEPParams(int HashAlgorithm, int MGFHashAlgorithm, string StrLabel)
			{
				TElASN1SimpleTag AsnSource2 = null;
				TElASN1ConstrainedTag vSequence = null, vField = null;
				int OutBufSize = 0;
				byte[] OutBuf = SBUtils.__Global.EmptyBuffer;
				vSequence = new TElASN1ConstrainedTag();
				vSequence.TagId = 48;
				// Explicit [0] wrapping a SEQUENCE of the hash OID and a NULL.
				if (HashAlgorithm != 28929)
				{
					vField = (TElASN1ConstrainedTag) vSequence.GetField(vSequence.AddField(true));
					vField.TagId = 160;
					vField = (TElASN1ConstrainedTag) vField.GetField(vField.AddField(true));
					vField.TagId = 48;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 6;
					AsnSource2.Content = SBUtils.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 5;
				}
				// Explicit [1] wrapping SEQUENCE{MGF1 OID, SEQUENCE{hash OID, NULL}}.
				if (MGFHashAlgorithm != 28929)
				{
					vField = (TElASN1ConstrainedTag) vSequence.GetField(vSequence.AddField(true));
					vField.TagId = 161;
					vField = (TElASN1ConstrainedTag) vField.GetField(vField.AddField(true));
					vField.TagId = 48;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 6;
					AsnSource2.Content = SBConstants.__Global.SB_OID_MGF1;
					vField = (TElASN1ConstrainedTag) vField.GetField(vField.AddField(true));
					vField.TagId = 48;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 6;
					AsnSource2.Content = SBUtils.__Global.GetOIDByHashAlgorithm(MGFHashAlgorithm);
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 5;
				}
				if ((StrLabel != null) && (StrLabel.Length != 0))
				{
					vField = (TElASN1ConstrainedTag) vSequence.GetField(vSequence.AddField(true));
					vField.TagId = 162;
					vField = (TElASN1ConstrainedTag) vField.GetField(vField.AddField(true));
					vField.TagId = 48;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 6;
					AsnSource2.Content = SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 4;
					AsnSource2.Content = SBUtils.__Global.BytesOfString(StrLabel);
				}
				OutBufSize = 0;
				if (vSequence.Count == 0)
				{
					OutBuf = SBASN1.__Global.WriteNULL();
				}
				else
				{
					// Two-pass save: size, then write. A failed write yields an empty buffer
					// instead of an exception.
					vSequence.SaveToBuffer(ref OutBuf, ref OutBufSize);
					SBUtils.__Global.SetLength(ref OutBuf, OutBufSize);
					if (!vSequence.SaveToBuffer(ref OutBuf, ref OutBufSize))
						OutBuf = SBUtils.__Global.EmptyBuffer;
					else
						SBUtils.__Global.SetLength(ref OutBuf, OutBufSize);
				}
				return OutBuf;
			}
			
			 
			
			/// <summary>
			/// Parses PSS parameters. Defaults are the default hash, salt 20, MGF 513, default MGF
			/// hash and trailer 1. It accepts a NULL or a SEQUENCE of ordered explicit fields: [0]
			/// hash, [1] MGF, [2] salt INTEGER, [3] trailer INTEGER. The MGF output always keeps
			/// 513 because only the MGF1 OID passes the check.
			/// </summary>
			public bool ReadPSSParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int SaltSize,
				ref int MGF, ref int MGFHashAlgorithm, ref int TrailerField)
			{
				TElASN1ConstrainedTag vParams = null;
				TElASN1ConstrainedTag vParams2 = null;
				TElASN1ConstrainedTag vParams3 = null;
				int state = 0;
				int i = 0;
				bool result = false;
				HashAlgorithm = 28929;
				SaltSize = 20;
				MGF = 513;
				MGFHashAlgorithm = 28929;
				TrailerField = 1;
				vParams = new TElASN1ConstrainedTag();
				// The load result is not checked; an unparsable buffer is rejected by the count
				// check that follows.
				vParams.LoadFromBuffer(InBuffer, InBufferStart, InBufferSize);
				if (vParams.Count != 1)
					return result;
				if (vParams.GetField(0).CheckType(5, false))
				{
					result = true;
					return result;
				}
				if (!vParams.GetField(0).CheckType(48, true))
					return result;
				vParams2 = (TElASN1ConstrainedTag)vParams.GetField(0);
				if (vParams2.Count > 3)
					return result;
				while ((state < 4) && (i < vParams2.Count))
				{
					vParams3 = (TElASN1ConstrainedTag)vParams2.GetField(i);
					i++;
					// As in the OAEP reader, each field must be constructed and hold exactly one
					// child.
					if (vParams3.IsConstrained ? vParams3.Count != 1 : true)
						return result;
					if (vParams3.TagId == 160)
					{
						if (state > 0)
							return result;
						if (!(vParams3.GetField(0)).IsConstrained)
							return result;
						vParams3 = (TElASN1ConstrainedTag)vParams3.GetField(0);
						if (vParams3.Count <= 2 ? vParams3.Count < 1 : true)
							return result;
						if (!vParams3.GetField(0).CheckType(6, false))
							return result;
						if (vParams3.Count > 1)
							if (!vParams3.GetField(1).CheckType(5, false))
								return result;
						HashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((TElASN1SimpleTag)vParams3.GetField(0)).Content);
						state = 1;
					}
					else 
					if (vParams3.TagId == 161)
					{
						if (state > 1)
							return result;
						if (!(vParams3.GetField(0)).IsConstrained)
							return result;
						vParams3 = (TElASN1ConstrainedTag)vParams3.GetField(0);
						if ((vParams3.Count != 2) || !vParams3.GetField(0).CheckType(6, false) || !vParams3.GetField(1).CheckType(48, true))
							return result;
						if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)vParams3.GetField(0)).Content, SBConstants.__Global.SB_OID_MGF1))
							return result;
						vParams3 = (TElASN1ConstrainedTag)vParams3.GetField(1);
						if (vParams3.Count <= 2 ? vParams3.Count < 1 : true)
							return result;
						if (!vParams3.GetField(0).CheckType(6, false))
							return result;
						if (vParams3.Count > 1)
							if (!vParams3.GetField(1).CheckType(5, false))
								return result;
						MGFHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((TElASN1SimpleTag)vParams3.GetField(0)).Content);
						state = 2;
					}
					else 
					if (vParams3.TagId == 162)
					{
						if (state > 2)
							return result;
						// The salt must be an INTEGER (tag 2) directly inside the explicit [2]
						// wrapper.
						if (!vParams3.GetField(0).CheckType(2, false))
							return result;
						SaltSize = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)vParams3.GetField(0));
						state = 3;
					}
					else 
					if (vParams3.TagId == 163)
					{
						if (state > 3)
							return result;
						if (!vParams3.GetField(0).CheckType(2, false))
							return result;
						TrailerField = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)vParams3.GetField(0));
						// Any trailer value other than 1 makes the whole parse fail, even though
						// the value has already been stored in TrailerField.
						if (TrailerField != 1)
							return result;
						state = 4;
					}
					else return result;
				} //while
				return true;
			}
			
			 
			
			/// <summary>
			/// Builds PSS parameters. Any MGF other than 513 yields an empty buffer. Hash and MGF
			/// fields appear only for a non-default hash, with the MGF hash taken from
			/// HashAlgorithm. Salt is always written, and the trailer only when it is not 1. For
			/// example, default hash, salt 32 and trailer 1 give SEQUENCE{[2]{INTEGER 32}}.
			/// </summary>
			public byte[] WritePSSParams(int HashAlgorithm, int SaltSize, int MGFAlgorithm, int TrailerField)
			{
				TElASN1SimpleTag AsnSource2 = null;
				TElASN1ConstrainedTag vSequence = null, vField = null;
				int OutBufSize = 0;
				byte[] OutBuf = SBUtils.__Global.EmptyBuffer;
				if (MGFAlgorithm != 513)
					return OutBuf;
				vSequence = new TElASN1ConstrainedTag();
				vSequence.TagId = 48;
				if (HashAlgorithm != 28929)
				{
					vField = (TElASN1ConstrainedTag) vSequence.GetField(vSequence.AddField(true));
					vField.TagId = 160;
					vField = (TElASN1ConstrainedTag) vField.GetField(vField.AddField(true));
					vField.TagId = 48;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 6;
					AsnSource2.Content = SBUtils.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 5;
				}
				if (HashAlgorithm != 28929)
				{
					vField = (TElASN1ConstrainedTag) vSequence.GetField(vSequence.AddField(true));
					vField.TagId = 161;
					vField = (TElASN1ConstrainedTag) vField.GetField(vField.AddField(true));
					vField.TagId = 48;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 6;
					AsnSource2.Content = SBConstants.__Global.SB_OID_MGF1;
					vField = (TElASN1ConstrainedTag) vField.GetField(vField.AddField(true));
					vField.TagId = 48;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 6;
					AsnSource2.Content = SBUtils.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 5;
				}
				// The salt field is always present, so this SEQUENCE is never empty and no NULL
				// form is produced.
				vField = (TElASN1ConstrainedTag) vSequence.GetField(vSequence.AddField(true));
				vField.TagId = 162;
				AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
				AsnSource2.TagId = 2;
				SBASN1Tree.__Global.ASN1WriteInteger(AsnSource2, SaltSize);
				if (TrailerField != 1)
				{
					vField = (TElASN1ConstrainedTag) vSequence.GetField(vSequence.AddField(true));
					vField.TagId = 163;
					AsnSource2 = (TElASN1SimpleTag) vField.GetField(vField.AddField(false));
					AsnSource2.TagId = 2;
					SBASN1Tree.__Global.ASN1WriteInteger(AsnSource2, TrailerField);
				}
				OutBufSize = 0;
				// Two-pass save as in WriteOAEPParams; a failed write returns an empty buffer.
				vSequence.SaveToBuffer(ref OutBuf, ref OutBufSize);
				SBUtils.__Global.SetLength(ref OutBuf, OutBufSize);
				if (!vSequence.SaveToBuffer(ref OutBuf, ref OutBufSize))
					OutBuf = SBUtils.__Global.EmptyBuffer;
				else
					SBUtils.__Global.SetLength(ref OutBuf, OutBufSize);
				return OutBuf;
			}
			/// <summary>
			/// Factory overloads let code that holds only the metaclass create instances; each
			/// overload passes its arguments to the matching constructor.
			/// </summary>
			public override object @new()
			{
				return new TElRSAKeyMaterial();
			}

			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElRSAKeyMaterial(Manager, Prov);
			}

			
			public override object @new(TElCustomCryptoProvider Prov)
			{
				return new TElRSAKeyMaterial(Prov);
			}
			#endregion
		}
	}
}
