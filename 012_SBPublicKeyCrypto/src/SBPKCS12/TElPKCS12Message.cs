/*
 * Reads and writes password-protected PFX containers that hold X.509 certificates, CRLs and
 * private keys. LoadFromBuffer checks the outer structure and hands the AuthenticatedSafe bytes to
 * ProcessAuthenticatedSafe. From there each ContentInfo passes through ProcessSafeContents,
 * ProcessSafeBags and ProcessSafeBag to the bag handlers, which fill FCertificates, FCRLs and the
 * three parallel private-key lists. LoadFromBuffer then verifies the MAC over the same bytes and
 * attaches each decoded key to the certificate it matches. SaveToBuffer runs the reverse path
 * through SaveAuthenticatedSafe, the bag writers and SaveMACData, normally twice: once to measure
 * and once to write. Every password-based key, IV and MAC key comes from DeriveKeyFromPassword,
 * and integer algorithm ids choose both the cipher helpers and the sizes from GetKeyAndIVLengths.
 */
using System;
using System.Collections;
using System.ComponentModel;
using SBX509;
using SBUtils;
using SBMD;
using SBRSA;
using SBSHA;
using SBPKCS7;
using System.Runtime.InteropServices;
using SBRC2;
using SBASN1;
using SBASN1Tree;
using SBPKCS7Utils;
using SBMath;
using SB3DES;
using SBDSA;
using SBHashFunction;
using SBRandom;
using SBRC4;
using SBCRL;
using SBCRLStorage;
using SBCustomCertStorage;
using SBConstants;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBCustomCrypto;

namespace SBPKCS12
{
	
	/// <summary>
	/// Holds one container's decoded contents between calls: LoadFromBuffer replaces them and
	/// SaveToBuffer serialises them. Password, Iterations and the algorithm ids are read straight
	/// from fields at call time, so they must be set before the call that uses them. A save pass
	/// keeps its state in FEstimatingSize and FLastKeyId, so two saves on one instance must not
	/// overlap.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS12Message : System.IDisposable
	{
		/// <summary>
		/// FDigestAlgorithm, FDigestAlgorithmParams and FDigest are filled from the file's MacData
		/// by ProcessMACData during a load; the save path builds its own MacData and does not read
		/// them.
		/// </summary>
		private byte[] FDigestAlgorithm;
		private byte[] FDigestAlgorithmParams;
		private byte[] FDigest;
		/// <summary>
		/// FPrivateKeys, FPrivateKeyParams and FPrivateKeyAlgorithms are parallel lists: every
		/// decoded key bag appends one entry to each, so index i in all three describes the same
		/// key. LoadFromBuffer clears all three before parsing.
		/// </summary>
		private ArrayList FPrivateKeys;
		private ArrayList FPrivateKeyParams;
		private ArrayList FPrivateKeyAlgorithms;
		/// <summary>
		/// MAC salt read by ProcessMACData; SaveMACData generates a new 20-byte salt and does not
		/// use this field.
		/// </summary>
		private byte[] FSalt;
		/// <summary>
		/// Read directly by every derivation on load and on save; null counts as an empty password
		/// in the password-variant logic.
		/// </summary>
		private string FPassword;
		/// <summary>
		/// True for a whole SaveToBuffer pass that starts with a null buffer or a zero size; the
		/// bag writers then skip key derivation and encryption and only produce size estimates.
		/// </summary>
		private bool FEstimatingSize;
		/// <summary>
		/// Iteration count for every derivation on save. A load overwrites it with the count from
		/// the file's MacData, or with 1 when that element is absent.
		/// </summary>
		private int FIterations;
		private TElMemoryCertStorage FCertificates;
		private TElMemoryCRLStorage FCRLs;
		/// <summary>
		/// Algorithm ids for shrouded key bags, certificate bags and CRL bags respectively;
		/// GetKeyAndIVLengths and the cipher switches handle ids 29185 to 29189.
		/// </summary>
		private int FKeyEncryptionAlgorithm;
		private int FCertEncryptionAlgorithm;
		private int FCRLEncryptionAlgorithm;
		/// <summary>
		/// Source of the 8-byte PBE salts and the 20-byte MAC salt; seeded in the constructor.
		/// </summary>
		private TElRandom FRandom;
		/// <summary>
		/// Value written as the local key ID attribute. Each save resets it to 0x01000001 and it is
		/// bumped once per certificate and once per CRL, so a key bag and the cert bag written in
		/// the same loop turn share one ID.
		/// </summary>
		private uint FLastKeyId;
		/// <summary>
		/// With an empty password, lets the readers try a second derivation that keeps the
		/// password's two terminator bytes; see DeriveKeyFromPassword.
		/// </summary>
		private bool FUseEmptyPasswordWorkaround; 
		/// <summary>
		/// Assigned to every certificate loaded from a cert bag; Dispose does not free it.
		/// </summary>
		private TElCustomCryptoProviderManager FCryptoProviderManager;
		private bool FDisposed;
		//---------------------------------------------------------------------------
		protected int ProcessAuthenticatedSafe(byte[] Buffer)
		{
			// Parses the AuthenticatedSafe bytes, which must form one SEQUENCE (tag 48) of
			// ContentInfo SEQUENCEs, and feeds each element to ProcessSafeContents in order.
			// Returns 7937 when the buffer does not parse to exactly one element. Returns 7942
			// when an element is not a constructed SEQUENCE or does not load as a PKCS #7 message.
			// Otherwise it returns the first non-zero code from ProcessSafeContents. An empty
			// SEQUENCE gives 0.
			int Result;
			byte[] Safe = null;
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag Tag1;
			int I;
			int Size;
			TElPKCS7Message Mes;
			try
			{
				if (!Tag.LoadFromBuffer(Buffer))
				{
					Result = 7937;
					return Result;
				}
				if (Tag.Count != 1)
				{
					Result = 7937;
					return Result;
				}
				if (!Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 48))
				{
					Result = 7942;
					return Result;
				}
				Tag1 = Tag.GetField(0) as TElASN1ConstrainedTag;
				Result = 0;
				int LastIndex = Tag1.Count - 1; 
				int FirstIndex = 0; 
				if (FirstIndex <= LastIndex)
				{
					I = FirstIndex;
					do
					{
						// Every element must itself be a constructed SEQUENCE before it is treated
						// as a ContentInfo.
						if (!Tag1.GetField(I).IsConstrained || (Tag1.GetField(I).TagId != 48))
						{
							Result = 7942;
							return Result;
						}
						Size = 0;
						Mes = new TElPKCS7Message();
						try
						{
							// The element is re-encoded to bytes by size-then-fill. The first
							// SaveToBuffer into an empty buffer reports the length in Size, then
							// the buffer is grown and the second call writes. The last SetLength
							// trims to the written length.
							SBUtils.__Global.SetLength(ref Safe, Size);
							Tag1.GetField(I).SaveToBuffer(ref Safe, ref Size);
							SBUtils.__Global.SetLength(ref Safe, Size);
							Tag1.GetField(I).SaveToBuffer(ref Safe, ref Size);
							SBUtils.__Global.SetLength(ref Safe, Size);
							// Any load failure of the re-encoded element is reported as 7942,
							// whatever the PKCS #7 code was; the finally block still frees Mes on
							// this early return.
							if (Mes.LoadFromBuffer(Safe) != 0)
							{
								Result = 7942;
								return Result;
							}
							Result = ProcessSafeContents(Mes);
						}
						finally
						{
							object MesObj = Mes; 
							SBUtils.__Global.FreeAndNil(ref MesObj); 
							Mes = MesObj as TElPKCS7Message;
						}
						// Stops at the first failing element; bags already processed stay in the
						// storages.
						if (Result != 0)
							break;
						I++;
					}
					while (I <= LastIndex);
				}
			}
			finally
			{
				object TagObj = Tag; 
				SBUtils.__Global.FreeAndNil(ref TagObj); 
				Tag = TagObj as TElASN1ConstrainedTag;
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int ProcessMACData(TElASN1ConstrainedTag Tag, byte[] Buffer)
		{
			// Validates MacData, a SEQUENCE of 2 or 3 elements: a DigestInfo made of an algorithm
			// identifier and an OCTET STRING, an OCTET STRING salt, and an optional INTEGER
			// iteration count. It then checks the stored MAC against one computed over Buffer, the
			// AuthenticatedSafe bytes that LoadFromBuffer passes in. Structural errors give 7943,
			// a MAC that matches under no password variant gives 7953, and success gives 0.
			// FDigestAlgorithm, FDigestAlgorithmParams, FDigest and FSalt are filled as side
			// effects.
			TElASN1ConstrainedTag Tag1;
			byte[] Hash;
			byte[] Key;
			TElHashFunction HF;
			TElHMACKeyMaterial KeyMaterial;
			bool[] PassVariants = null;
			int Result;

			if ((Tag.TagId != 48) || (Tag.Count < 2) || (Tag.Count > 3))
			{
				Result = 7943;
				return Result;
			}
			if (!Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 48))
			{
				Result = 7943;
				return Result;
			}
			Tag1 = Tag.GetField(0) as TElASN1ConstrainedTag;
			if (Tag1.Count != 2)
			{
				Result = 7943;
				return Result;
			}
			if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag1.GetField(0), ref FDigestAlgorithm, ref FDigestAlgorithmParams, false) != 0)
			{
				Result = 7943;
				return Result;
			}
			if (Tag1.GetField(1).IsConstrained || (Tag1.GetField(1).TagId != 4))
			{
				Result = 7943;
				return Result;
			}
			// The expected MAC value is taken from the DigestInfo's OCTET STRING (tag 4).
			FDigest = (Tag1.GetField(1) as TElASN1SimpleTag).Content;
			if (Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 4))
			{
				Result = 7943;
				return Result;
			}
			FSalt = (Tag.GetField(1) as TElASN1SimpleTag).Content;
			if (Tag.Count == 3)
			{
				if (Tag.GetField(2).IsConstrained || (Tag.GetField(2).TagId != 2))
				{
					Result = 7943;
					return Result;
				}
				// The count replaces FIterations, so a later save on the same instance reuses the
				// file's count; without the INTEGER the count is 1.
				FIterations = __Global.BufToInt((Tag.GetField(2) as TElASN1SimpleTag).Content);
			}
			else
				FIterations = 1;
			string PasswordSource = FPassword;
			int PasswordLength;
			if (PasswordSource != null)
			{
				PasswordLength = PasswordSource.Length;
			}
			else
			{
				PasswordLength = 0;
			}
			// With an empty or null password and the workaround on, two derivations are tried. The
			// false variant leaves the password out of the key material, and the true variant
			// keeps its two zero terminator bytes. Otherwise only the false variant is tried.
			if ((PasswordLength == 0) && FUseEmptyPasswordWorkaround)
			{            
				SBUtils.__Global.SetLength(ref PassVariants, 2);
				PassVariants[0] = false;
				PassVariants[1] = true;
			}
			else
			{
				SBUtils.__Global.SetLength(ref PassVariants, 1);
				PassVariants[0] = false;
			}
                
			// Stays 7953 unless some variant produces a matching MAC.
			Result = 7953;
            
			bool[] VariantsSource = PassVariants;
			int VariantCount;
			if (VariantsSource != null)
			{
				VariantCount = VariantsSource.Length;
			}
			else
			{
				VariantCount = 0;
			}
			int LastVariant = VariantCount - 1; 
			int FirstVariant = 0; 
			if (FirstVariant <= LastVariant)
			{
				int i = FirstVariant;
				do
				{
					// Id 3 selects MAC-key derivation, and 28929 selects the SHA-1 branch of
					// DeriveKeyFromPassword; 20 bytes of key are requested for each variant.
					Key = DeriveKeyFromPassword(FPassword, FSalt, 3, 28929, FIterations, 20, PassVariants[i]);
					KeyMaterial = new TElHMACKeyMaterial((TElCustomCryptoProvider)null);
					KeyMaterial.Key = Key;
					// The derived key is set on an HMAC key material object, used with hash id
					// 29441 over all of Buffer, and both objects are freed inside the loop right
					// after Finish.
					HF = new TElHashFunction(29441, KeyMaterial);
					TElHashFunction HashFunction = HF; 
					byte[] Data = Buffer; 
					int DataOffset = 0; 
					byte[] DataSource = Buffer;
					int DataLength;
					if (DataSource != null)
					{
						DataLength = DataSource.Length;
					}
					else
					{
						DataLength = 0;
					}
					HashFunction.Update(Data, DataOffset, DataLength);
					Hash = HF.Finish();
					object HFObj = HF; 
					SBUtils.__Global.FreeAndNil(ref HFObj); 
					HF = HFObj as TElHashFunction;
					object KeyMaterialObj = KeyMaterial; 
					SBUtils.__Global.FreeAndNil(ref KeyMaterialObj); 
					KeyMaterial = KeyMaterialObj as TElHMACKeyMaterial;
					byte[] HashSource = Hash;
					int HashLength;
					if (Hash != null)
					{
						HashLength = HashSource.Length;
					}
					else
					{
						HashLength = 0;
					}
					byte[] DigestSource = FDigest;
					int DigestLength;
					if (DigestSource != null)
					{
						DigestLength = DigestSource.Length;
					}
					else
					{
						DigestLength = 0;
					}
					// A match needs equal length and equal bytes; the first matching variant ends
					// the loop with 0.
					if ((HashLength == DigestLength) && SBUtils.__Global.CompareMem(Hash, FDigest))
					{
						Result = 0;
						break;
					}
					i++;
				}
				while (i <= LastVariant);
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int ProcessSafeBags(byte[] P)
		{
			// Parses P as SafeContents: exactly one SEQUENCE whose elements must each be a
			// constructed SEQUENCE, passed on to ProcessSafeBag. Returns 7944 on a parse or shape
			// failure, the first non-zero bag result, or 0 when every bag succeeds or there are
			// none. It handles plain data contents directly and the decrypted bytes of encrypted
			// contents.
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag Tag1;
			int Result, I;
			try
			{
				if (!Tag.LoadFromBuffer(P))
				{
					Result = 7944;
					return Result;
				}
				if ((Tag.Count != 1) || !Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 48))
				{
					Result = 7944;
					return Result;
				}
				Tag1 = Tag.GetField(0) as TElASN1ConstrainedTag;
				Result = 0;
				int LastIndex = Tag1.Count - 1; 
				int FirstIndex = 0; 
				if (FirstIndex <= LastIndex)
				{
					I = FirstIndex;
					do
					{
						if (!Tag1.GetField(I).IsConstrained || (Tag1.GetField(I).TagId != 48))
						{
							Result = 7944;
							return Result;
						}
						// The bag loop stops at the first non-zero result, leaving earlier bags'
						// certificates, CRLs and keys in place.
						Result = ProcessSafeBag(Tag1.GetField(I) as TElASN1ConstrainedTag);
						if (Result != 0)
							break;
						I++;
					}
					while (I <= LastIndex);
				}
			}
			finally
			{
				object TagObj = Tag; 
				SBUtils.__Global.FreeAndNil(ref TagObj); 
				Tag = TagObj as TElASN1ConstrainedTag;
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int ProcessPrivateKeyInfo(byte[] Buffer, ref byte[] Algorithm, ref byte[] PrivateKey, ref byte[] PrivateKeyParams)
		{
			// Parses a PrivateKeyInfo: one SEQUENCE of 3 or 4 elements, namely the INTEGER version
			// 0, an algorithm identifier, the OCTET STRING key, and an optional fourth element
			// that is ignored. On success Algorithm gets the OID, PrivateKey the raw OCTET STRING
			// content and PrivateKeyParams a clone of the algorithm parameters. Returns 7955 when
			// the buffer does not parse at all and 7952 for a wrong shape. A failing
			// ProcessAlgorithmIdentifier passes its own code through.
			int result = 7952;
			TElASN1ConstrainedTag topLevel = new TElASN1ConstrainedTag();
			if (!topLevel.LoadFromBuffer(Buffer))
			{
				// 7955 is also the code the decryption loops leave when no variant decrypts, so
				// callers see both cases the same way.
				result = 7955;
				return result;
			}
			
			if (topLevel.Count != 1)
			{
				return result;
			}
			if (!topLevel.GetField(0).IsConstrained || (topLevel.GetField(0).TagId != 48))
			{
				return result;
			}
			TElASN1ConstrainedTag tag = (TElASN1ConstrainedTag)topLevel.GetField(0);

			if ((tag.Count < 3) || (tag.Count > 4))
			{
				return result;
			}
			if (tag.GetField(0).IsConstrained || (tag.GetField(0).TagId != 2))
			{
				return result;
			}
			// The version content must be a single zero byte; anything else fails with 7952.
			if (SBUtils.__Global.CompareContent((tag.GetField(0) as TElASN1SimpleTag).Content, (TBufferTypeConst)'\0') == false)
			{
				return result;
			}

			byte[] content = null;
			result = SBPKCS7.__Global.ProcessAlgorithmIdentifier(tag.GetField(1), ref Algorithm, ref content, false);
			if (result != 0)
			{
				return result;
			}

			if (tag.GetField(2).IsConstrained || (tag.GetField(2).TagId != 4))
			{
				result = 7952;
				return result;
			}

			PrivateKey = (tag.GetField(2) as TElASN1SimpleTag).Content;
			PrivateKeyParams = SBUtils.__Global.CloneBuffer(content);
			result = 0;
			return result;
		}
		//---------------------------------------------------------------------------
		protected int ProcessSafeContents(TElPKCS7Message Mes)
		{
			// Dispatches on the PKCS #7 content type. Plain data is parsed directly as
			// SafeContents, and encrypted data is first decrypted with the password. Any other
			// content type gives 7944.
			int Result;
			if (Mes.ContentType == TSBPKCS7ContentType.ctData)
				Result = ProcessSafeBags(Mes.Data);
			else if (Mes.ContentType == TSBPKCS7ContentType.ctEncryptedData)
				Result = ProcessEncryptedSafeBags(Mes);
			else
				Result = 7944;
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int ProcessSafeBag(TElASN1ConstrainedTag Tag)
		{
			// Checks the SafeBag shape: a SEQUENCE of 2 or 3 holding an OID, a [0] wrapper and
			// optional attributes, which are never read. The single constructed element inside the
			// wrapper goes to the handler for the bag OID. Unknown bag OIDs return 0, so such bags
			// are skipped without error; shape failures give 7945.
			byte[] OID;
			int Result;
			if (Tag.TagId != 48)
			{
				Result = 7945;
				return Result;
			}
			if ((Tag.Count < 2) || (Tag.Count > 3))
			{
				Result = 7945;
				return Result;
			}
			if (Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 6))
			{
				Result = 7945;
				return Result;
			}
			// 160 is the context-specific constructed [0] tag that wraps the bag value.
			if (!Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 160))
			{
				Result = 7945;
				return Result;
			}
			OID = (Tag.GetField(0) as TElASN1SimpleTag).Content;
			if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS8_SHROUDED_KEY_BAG))
			{
				// Each known bag type needs exactly one element inside [0], and it must be
				// constructed, because each handler takes a constrained tag.
				if (((Tag.GetField(1) as TElASN1ConstrainedTag).Count != 1) ||
					!(Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0).IsConstrained)
				{
					Result = 7945;
					return Result;
				}
				Result = ProcessShroudedKeyBag((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag);
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_CERT_BAG))
			{
				if (((Tag.GetField(1) as TElASN1ConstrainedTag).Count != 1) ||
					!(Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0).IsConstrained)
				{
					Result = 7945;
					return Result;
				}
				Result = ProcessCertBag((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag);
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_KEY_BAG))
			{
				if (((Tag.GetField(1) as TElASN1ConstrainedTag).Count != 1) ||
					!(Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0).IsConstrained)
				{
					Result = 7945;
					return Result;
				}
				Result = ProcessKeyBag((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag);
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_CRL_BAG))
			  {
				if (((Tag.GetField(1) as TElASN1ConstrainedTag).Count != 1) ||
					!(Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0).IsConstrained)
				{
					Result = 7945;
					return Result;
				}
				Result = ProcessCRLBag((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag);
			  }
			else
				Result = 0;
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int ProcessShroudedKeyBag(TElASN1ConstrainedTag Tag)
		{
			// Decrypts an EncryptedPrivateKeyInfo with a password-derived key and IV, parses the
			// plaintext with ProcessPrivateKeyInfo, and appends the key, its parameters and its
			// algorithm OID to the three parallel lists. Shape errors give 7946 and an OID that is
			// no known PBE scheme gives 7947. 7948 means the scheme has no key and IV sizes, and
			// 7955 means no password variant decrypts. Otherwise the ProcessPrivateKeyInfo code is
			// returned.
			byte[] OID = default(byte[]);
			byte[] Key = default(byte[]), IV;
			byte[] PrivateKeyInfo = default(byte[]);
			byte[] Salt = default(byte[]);
			byte[] Params = default(byte[]);
			int KeyLen = default(int);
			int IVLen = default(int);
			bool[] PassVariants = null;
			TElASN1ConstrainedTag TopLevel;
			
			int Len = default(int), Iters, I, Alg;
			bool Success = false;
			
			int Result = 7946;

			Success = false;
			if (Tag.TagId != 48)
				return Result;
			if (Tag.Count != 2)
				return Result;

			//	 EncryptedPrivateKeyInfo ::= SEQUENCE {
			//     encryptionAlgorithm  PBEAlgorithms,
			//     encryptedData OCTET STRING }

			if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag.GetField(0), ref OID, ref Params, false) != 0)
			{
				return Result;
			}
			
			// 32767 is the value the code treats as having no PBE algorithm for this OID.
			Alg = SBUtils.__Global.GetPBEAlgorithmByOID(OID);
			if (Alg == 32767)
			{
				Result = 7947;
				return Result;
			}
			
			// KeyLen and IVLen come from GetKeyAndIVLengths; for id 29187 they are 24 and 8.
			if (!GetKeyAndIVLengths(Alg, ref KeyLen, ref IVLen))
			{
				Result = 7948;
				return Result;
			}
			
			if (Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 4))
				return Result;

			TopLevel = new TElASN1ConstrainedTag();
			try
			{
				// Params holds the raw PBE parameters, which must be one SEQUENCE of an OCTET
				// STRING salt and an INTEGER iteration count.
				if (!TopLevel.LoadFromBuffer(Params))
					return Result;
				if (TopLevel.Count != 1)
					return Result;
				if (!TopLevel.GetField(0).IsConstrained || (TopLevel.GetField(0).TagId != 48))
					return Result;
				if ((TopLevel.GetField(0) as TElASN1ConstrainedTag).Count != 2)
					return Result;
				if ((TopLevel.GetField(0) as TElASN1ConstrainedTag).GetField(0).IsConstrained ||
					((TopLevel.GetField(0) as TElASN1ConstrainedTag).GetField(0).TagId != 4) ||
					(TopLevel.GetField(0) as TElASN1ConstrainedTag).GetField(1).IsConstrained ||
					((TopLevel.GetField(0) as TElASN1ConstrainedTag).GetField(1).TagId != 2))
					return Result;
				Salt = ((TopLevel.GetField(0) as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag).Content;
				Iters = __Global.BufToInt(((TopLevel.GetField(0) as TElASN1ConstrainedTag).GetField(1) as TElASN1SimpleTag).Content);
				string PasswordSource = FPassword;
				int PasswordLength;
				if (PasswordSource != null)
				{
					PasswordLength = PasswordSource.Length;
				}
				else
				{
					PasswordLength = 0;
				}
				if ((PasswordLength == 0) && FUseEmptyPasswordWorkaround)
				{
					SBUtils.__Global.SetLength(ref PassVariants, 2);
					PassVariants[0] = false;
					PassVariants[1] = true;
				}
				else
				{
					SBUtils.__Global.SetLength(ref PassVariants, 1);
					PassVariants[0] = false;
				}

				Result = 7955;
				bool[] VariantsSource = PassVariants;
				int VariantCount;
				if (VariantsSource != null)
				{
					VariantCount = VariantsSource.Length;
				}
				else
				{
					VariantCount = 0;
				}
				int LastVariant = VariantCount - 1;
				int FirstVariant = 0;
				if (FirstVariant <= LastVariant)
				{
					I = FirstVariant;
					do
					{
						// Id 1 derives the key and id 2 the IV from the same salt and count. For
						// ids with IVLen 0 the IV comes back empty, because DeriveKeyFromPassword
						// runs no hash blocks for Size 0.
						Key = DeriveKeyFromPassword(FPassword, Salt, 1, 28929, Iters, KeyLen, PassVariants[I]);
						IV = DeriveKeyFromPassword(FPassword, Salt, 2, 28929, Iters, IVLen, PassVariants[I]);
						byte[] EncryptedSource = (Tag.GetField(1) as TElASN1SimpleTag).Content;
						int EncryptedLength;
						if (EncryptedSource != null)
						{
							EncryptedLength = EncryptedSource.Length;
						}
						else
						{
							EncryptedLength = 0;
						}
						Len = EncryptedLength;
						// PrivateKeyInfo is sized to the ciphertext length. Len carries that
						// length into the decrypt helper, which replaces it with the plaintext
						// length once padding is removed.
						SBUtils.__Global.SetLength(ref PrivateKeyInfo, Len);
						switch (Alg)
						{
							case 29187:
								Success = Decrypt3DES((Tag.GetField(1) as TElASN1SimpleTag).Content,
									ref PrivateKeyInfo, ref Len, Key, IV);
								break;
							case 29188:
							case 29189:
								Success = DecryptRC2((Tag.GetField(1) as TElASN1SimpleTag).Content,
									ref PrivateKeyInfo, ref Len, Key, IV);
								break;
							case 29185:
							case 29186:
								Success = DecryptRC4((Tag.GetField(1) as TElASN1SimpleTag).Content,
									ref PrivateKeyInfo, ref Len, Key);
								break;
							default:
								Result = 7948;
								return Result;
						}
						// Success comes from the decrypt helper, which for the CBC ciphers
						// includes its padding check; the first successful variant ends the loop
						// with 0.
						if (Success)
						{
							Result = 0;
							break;
						}
						I++;
					}
					while (I <= LastVariant);
				}
				
				if (Result == 0)
				{
					// Trims to the plaintext length, then reuses OID, Key and Params as outputs.
					// After this call they hold the key's algorithm OID, the key bytes and the key
					// parameters, not the PBE values.
					SBUtils.__Global.SetLength(ref PrivateKeyInfo, Len);
					Result = ProcessPrivateKeyInfo(PrivateKeyInfo, ref OID, ref Key, ref Params);
					if (Result == 0)
					{
						// The three Add calls keep the parallel lists aligned; they run only when
						// parsing succeeded.
						FPrivateKeys.Add(Key);
						FPrivateKeyParams.Add(Params);
						FPrivateKeyAlgorithms.Add(OID);
					}
				}
			}
			finally
			{
				object TopLevelObj = TopLevel; 
				SBUtils.__Global.FreeAndNil(ref TopLevelObj); 
				TopLevel = TopLevelObj as TElASN1ConstrainedTag;
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int ProcessCertBag(TElASN1ConstrainedTag Tag)
		{
			// Accepts a CertBag: a SEQUENCE of the X.509 certificate type OID and a [0] wrapper
			// holding one OCTET STRING. It loads the certificate with the instance's crypto
			// provider manager and adds it to FCertificates. Shape errors give 7950 and other
			// certificate types 7951. Once loading is reached the result is 0. An exception from
			// LoadFromBuffer propagates after the finally block frees Cert.
			TElX509Certificate Cert;
			int Result = 7950;
			if ((Tag.TagId != 48) || (Tag.Count != 2))
				return Result;
			if (Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 6))
				return Result;
			if (!Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 160))
				return Result;
			
			if (!SBUtils.__Global.CompareContent((Tag.GetField(0) as TElASN1SimpleTag).Content, __Global.SB_OID_CERT_TYPE_X509))
			{
				Result = 7951;
				return Result;
			}
			if ((Tag.GetField(1) as TElASN1ConstrainedTag).Count != 1)
				return Result;
			if ((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0).IsConstrained ||
				((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0).TagId != 4))
				return Result;

			Cert = new TElX509Certificate((TSBComponentBase)null);
			try
			{
				Cert.CryptoProviderManager = this.FCryptoProviderManager;
				Cert.LoadFromBuffer((
				  (Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0) as
				  TElASN1SimpleTag).Content);

				FCertificates.Add(Cert, true);
			}
			finally
			{
				object CertObj = Cert; 
				SBUtils.__Global.FreeAndNil(ref CertObj); 
				Cert = CertObj as TElX509Certificate;
			}
			return 0;
		}
		//---------------------------------------------------------------------------
		protected int ProcessKeyBag(TElASN1ConstrainedTag Tag)
		{
			byte[] Key = null, KeyParams = null, PrivateKeyInfo = null;
			byte[] OID = null;
			int Result;
			int I = 0;
			Tag.SaveToBuffer(ref Key, ref I);
			SBUtils.__Global.SetLength(ref Key, I);
			Tag.SaveToBuffer(ref Key, ref I);
			SBUtils.__Global.SetLength(ref Key, I);
			Result = ProcessPrivateKeyInfo(Key, ref OID, ref PrivateKeyInfo, ref KeyParams);
			if (Result == 0)
			{
				FPrivateKeys.Add(PrivateKeyInfo);
				FPrivateKeyParams.Add(KeyParams);
				FPrivateKeyAlgorithms.Add(OID);
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int ProcessCRLBag(TElASN1ConstrainedTag Tag)
		{
			// Accepts a CRLBag: a SEQUENCE of the X.509 CRL type OID and a [0] wrapper holding one
			// OCTET STRING. Shape errors give 7957 and other CRL types 7958. A CRL whose
			// LoadFromBuffer reports a non-zero code is not added, yet the bag still returns 0.
			TElCertificateRevocationList CRL;
			byte[] Buf;
			int Result = 7957;
			if (!Tag.CheckType(48, true))
				return Result;
			if (Tag.Count != 2)
				return Result;
			if (Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 6))
				return Result;
			if (!Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 160))
				return Result;
			
			if (!SBUtils.__Global.CompareContent((Tag.GetField(0) as TElASN1SimpleTag).Content, __Global.SB_OID_CRL_TYPE_X509))
			{
				Result = 7958;
				return Result;
			}
			if ((Tag.GetField(1) as TElASN1ConstrainedTag).Count != 1)
				return Result;
			if ((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0).IsConstrained ||
				((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0).TagId != 4))
				return Result;
			
			Buf = ((Tag.GetField(1) as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag).Content;
			CRL = new TElCertificateRevocationList((Component)null);
			try
			{
				if (CRL.LoadFromBuffer(Buf) == 0)
					FCRLs.Add(CRL);
			}
			finally
			{
				object CRLObj = CRL; 
				SBUtils.__Global.FreeAndNil(ref CRLObj); 
				CRL = CRLObj as TElCertificateRevocationList;
			}
			return 0;
		}
		//---------------------------------------------------------------------------
		protected int ProcessEncryptedSafeBags(TElPKCS7Message Tag)
		{
			// Decrypts the encrypted-data content of a PKCS #7 message, using the PBE OID and
			// parameters of its content-encryption algorithm, then parses the plaintext as
			// SafeContents. Codes: 7947 for an unknown PBE OID, 7949 when salt and iteration count
			// cannot be read, and 7948 for an id without key and IV sizes. 7955 means no password
			// variant decrypts; otherwise the ProcessSafeBags result is returned.
			int Result;
			byte[] Salt = null, Key, IV;
			byte[] SafeContent = null;
			int Alg, Iters = 0;
			int KeyLen = 0, Len = 0, IVLen = 0;
			int I;
			bool Success;
			bool[] PassVariants = null;
			Alg = SBUtils.__Global.GetPBEAlgorithmByOID(Tag.EncryptedData.EncryptedContent.ContentEncryptionAlgorithm);
			if (Alg == 32767)
			{
				Result = 7947;
				return Result;
			}
			if (!__Global.ProcessPBEAlgorithmParams(Tag.EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams,
				ref Salt, ref Iters))
			{
				Result = 7949;
				return Result;
			}
			if (!GetKeyAndIVLengths(Alg, ref KeyLen, ref IVLen))
			{
				Result = 7948;
				return Result;
			}
			string PasswordSource = FPassword;
			int PasswordLength;
			if (PasswordSource != null)
			{
				PasswordLength = PasswordSource.Length;
			}
			else
			{
				PasswordLength = 0;
			}
			// Same variant rule as in ProcessMACData: two derivations for an empty password with
			// the workaround on, one otherwise.
			if ((PasswordLength == 0) && FUseEmptyPasswordWorkaround)
			{            
				SBUtils.__Global.SetLength(ref PassVariants, 2);
				PassVariants[0] = false;
				PassVariants[1] = true;
			}
			else
			{
				SBUtils.__Global.SetLength(ref PassVariants, 1);
				PassVariants[0] = false;
			}

			Result = 7955;
			bool[] VariantsSource = PassVariants;
			int VariantCount;
			if (VariantsSource != null)
			{
				VariantCount = VariantsSource.Length;
			}
			else
			{
				VariantCount = 0;
			}
			int LastVariant = VariantCount - 1; 
			int FirstVariant = 0; 
			if (FirstVariant <= LastVariant)
			{
				I = FirstVariant;
				do
				{
					Key = DeriveKeyFromPassword(FPassword, Salt, 1, 28929, Iters, KeyLen, PassVariants[I]);
					IV = DeriveKeyFromPassword(FPassword, Salt, 2, 28929, Iters, IVLen, PassVariants[I]);
					byte[] EncryptedSource = Tag.EncryptedData.EncryptedContent.EncryptedContent;
					int EncryptedLength;
					if (EncryptedSource != null)
					{
						EncryptedLength = EncryptedSource.Length;
					}
					else
					{
						EncryptedLength = 0;
					}
					Len = EncryptedLength;
					// The output buffer is sized to the ciphertext, and Len passes that capacity
					// in and the plaintext length out.
					SBUtils.__Global.SetLength(ref SafeContent, Len);
					switch (Alg)
					{
						case 29187:
							Success = Decrypt3DES(Tag.EncryptedData.EncryptedContent.EncryptedContent, ref SafeContent, ref Len, Key, IV);
							break;
						case 29188:
						case 29189:
							Success = DecryptRC2(Tag.EncryptedData.EncryptedContent.EncryptedContent, ref SafeContent, ref Len, Key, IV);
							break;
						case 29185:
						case 29186:
							Success = DecryptRC4(Tag.EncryptedData.EncryptedContent.EncryptedContent, ref SafeContent, ref Len, Key);
							break;
						// Unlike ProcessShroudedKeyBag, an unhandled id here counts as a failed
						// variant and the loop goes on instead of returning.
						default: 
						  {
						  	Success = false;
						  	break;
						  }
		  	        }
		  	        if (Success)
		  	        {
		  	        	Result = 0;
						break;
					}
					I++;
				}
				while (I <= LastVariant);
			}
			
			if (Result == 0)
			{
				// Len now holds the plaintext length after padding removal, so the buffer is
				// trimmed before parsing.
				SBUtils.__Global.SetLength(ref SafeContent, Len);
				Result = ProcessSafeBags(SafeContent);
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected bool EncryptRC2(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			// Encrypts with RC2 in CBC mode and adds padding in which every pad byte holds the pad
			// length. The input is split into its largest multiple of 8 and a tail. The tail is
			// copied into an 8-byte Pad block and the rest of Pad is filled with the count.
			// Example: 21 input bytes give Len 16, a tail of 5 and three bytes of value 3; 16
			// bytes give a whole extra block of eight 8s. OutSize is always Len + 8 and the result
			// is always true.
			TRC2Context Context = new TRC2Context();
			int Len;
			uint Len1;
			byte[] Pad = new byte[8];
			byte[] InSource = InBuffer;
			int InLength;
			if (InBuffer != null)
			{
				InLength = InSource.Length;
			}
			else
			{
				InLength = 0;
			}
			byte[] Buf = default(byte[]);
			int ALen = InLength;
			Len = ALen >> 3 << 3;
			SBUtils.__Global.Move(InBuffer, Len, Pad, 0, ALen - Len);
			int LastPad = 7; 
			int FirstPad = ALen - Len; 
			if (FirstPad <= LastPad)
			{
				int i = FirstPad;
				do
				{
					Pad[i] = (byte)(8 - (ALen - Len));
					i++;
				}
				while (i <= LastPad);
			}
			
			SBRC2.__Global.InitializeEncryptionCBC(ref Context, Key, IV);
			Len1 = (uint)Len;
			SBUtils.__Global.SetLength(ref Buf, Len);

			SBUtils.__Global.Move(InBuffer, 0, Buf, 0, Len);
			// Body and pad block go through the same Context, so the CBC chain continues from the
			// last body block into the pad block; the two calls must stay in this order.
			SBRC2.__Global.EncryptCBC(ref Context, Buf, ref OutBuffer, ref Len1);
			Len1 = 8;
			SBUtils.__Global.SetLength(ref Buf, (int)Len1);
			SBRC2.__Global.EncryptCBC(ref Context, Pad, ref Buf, ref Len1);
			
			byte[] OutSource = OutBuffer;
			int OutLength;
			if (OutSource != null)
			{
				OutLength = OutSource.Length;
			}
			else
			{
				OutLength = 0;
			}
			// OutBuffer is lengthened by 8 and the encrypted pad block is placed right after the
			// body, at offset Len.
			SBUtils.__Global.SetLength(ref OutBuffer, (OutLength + (int)Len1));
			SBUtils.__Global.Move(Buf, 0, OutBuffer, Len, (int)Len1);
			OutSize = Len + 8;
			return true;
		}
		//---------------------------------------------------------------------------
		protected bool DecryptRC2(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			// Decrypts in CBC mode into OutBuffer, using OutSize as the input length, then checks
			// the final byte and strips that many bytes. The byte must be 1 to 8 and no larger
			// than the decrypted size. Example: Size 24 with a last byte of 3 sets OutSize to 21.
			// An empty result, a null or short OutBuffer, or an out-of-range last byte returns
			// false and leaves OutSize unchanged.
			TRC2Context Context = new TRC2Context();
			SBRC2.__Global.InitializeDecryptionCBC(ref Context, Key, IV);
			uint Size = (uint)OutSize;
			bool Result = SBRC2.__Global.DecryptCBC(ref Context, InBuffer, ref OutBuffer, ref Size);
			if ((Size == 0) || (OutBuffer == null) || (Size > (uint)OutBuffer.Length) ||
				(OutBuffer[Size - 1] == 0) || (OutBuffer[Size - 1] > 8) || (OutBuffer[Size - 1] > Size))
			{
				Result = false;
			}
			else
			{
				OutSize = (int)(Size - OutBuffer[Size - 1]);
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected bool Encrypt3DES(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			// Same padding scheme and two-step CBC encryption as EncryptRC2, with the 3DES
			// context; a 21-byte input again yields 24 bytes.
			T3DESContext Context = new T3DESContext();
			int Len;
			uint Len1;
			byte[] Pad = new byte[8];
			byte[] InSource = InBuffer;
			int InLength;
			if (InBuffer != null)
			{
				InLength = InSource.Length;
			}
			else
			{
				InLength = 0;
			}
			byte[] Buf = default(byte[]);
			int ALen = InLength;
			Len = ALen >> 3 << 3;
			SBUtils.__Global.Move(InBuffer, Len, Pad, 0, ALen - Len);
			int LastPad = 7; 
			int FirstPad = ALen - Len; 
			if (FirstPad <= LastPad)
			{
				int i = FirstPad;
				do
				{
					Pad[i] = (byte)(8 - (ALen - Len));
					i++;
				}
				while (i <= LastPad);
			}
			
			SB3DES.__Global.InitializeEncryptionCBC(ref Context, Key, IV);
			Len1 = (uint)Len;
			SBUtils.__Global.SetLength(ref Buf, Len);

			SBUtils.__Global.Move(InBuffer, 0, Buf, 0, Len);
			SB3DES.__Global.EncryptCBC(ref Context, Buf, ref OutBuffer, ref Len1);
			Len1 = 8;
			SBUtils.__Global.SetLength(ref Buf, (int)Len1);
			SB3DES.__Global.EncryptCBC(ref Context, Pad, ref Buf, ref Len1);
			
			byte[] OutSource = OutBuffer;
			int OutLength;
			if (OutSource != null)
			{
				OutLength = OutSource.Length;
			}
			else
			{
				OutLength = 0;
			}
			SBUtils.__Global.SetLength(ref OutBuffer, (OutLength + (int)Len1));
			SBUtils.__Global.Move(Buf, 0, OutBuffer, Len, (int)Len1);
			OutSize = Len + 8;
			return true;
		}
		//---------------------------------------------------------------------------
		protected bool Decrypt3DES(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			// Same checks as DecryptRC2 with the 3DES context: the last byte must be 1 to 8 and at
			// most Size, and OutSize becomes Size minus that byte.
			T3DESContext Context = new T3DESContext();
			SB3DES.__Global.InitializeDecryptionCBC(ref Context, Key, IV);
			uint Size = (uint)OutSize;
			bool Result = SB3DES.__Global.DecryptCBC(ref Context, InBuffer, ref OutBuffer, ref Size);
			if ((Size == 0) || (OutBuffer == null) || (Size > (uint)OutBuffer.Length) ||
				(OutBuffer[Size - 1] == 0) || (OutBuffer[Size - 1] > 8) || (OutBuffer[Size - 1] > Size))
			{
				Result = false;
			}
			else
			{
				OutSize = (int)(Size - OutBuffer[Size - 1]);
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected bool EncryptRC4(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
		{
			// Stream encryption of the whole input, without padding. OutSize is not written, so it
			// keeps the caller's value, which EncryptContent has already required to be at least
			// the input length. Always returns true.
			TRC4Context Context = new TRC4Context();
			SBRC4.__Global.Initialize(ref Context, Key);
			byte[] InSource = InBuffer;
			int InLength;
			if (InBuffer != null)
			{
				InLength = InSource.Length;
			}
			else
			{
				InLength = 0;
			}
			uint Size = (uint)InLength;
			
			SBRC4.__Global.Encrypt(ref Context, InBuffer, ref OutBuffer, Size);
			
			return true;
		}
		//---------------------------------------------------------------------------
		protected bool DecryptRC4(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
		{
			// Decrypts the whole input with a fresh key schedule. OutSize becomes the input length
			// since nothing is padded, and success is whatever the library Decrypt reports.
			TRC4Context Context = new TRC4Context();
			SBRC4.__Global.Initialize(ref Context, Key);
			byte[] InSource = InBuffer;
			int InLength;
			if (InBuffer != null)
			{
				InLength = InSource.Length;
			}
			else
			{
				InLength = 0;
			}
			uint Size = (uint)InLength;
			bool Result = SBRC4.__Global.Decrypt(ref Context, InBuffer, ref OutBuffer, Size);
			OutSize = (int)Size;
			return Result;
		}
		//---------------------------------------------------------------------------
		protected bool EncryptContent(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, int Algorithm, byte[] Key, byte[] IV)
		{
			// Checks that OutSize is large enough, then dispatches to the cipher for Algorithm.
			// The block size b is taken from the IV length, so block ciphers need (n / b + 1) * b
			// bytes. With an 8-byte IV, 100 bytes need 104 and 96 bytes also need 104, because
			// padding always adds at least one byte. With no IV the output must hold the input
			// length. When too small, OutSize is set to the required size and false is returned;
			// unknown algorithms return false.
			int InBufferLength;
			int BlockSize;
			bool Result;

			byte[] InSource = InBuffer;
			int InLength;
			if (InBuffer != null)
			{
				InLength = InSource.Length;
			}
			else
			{
				InLength = 0;
			}
			InBufferLength = InLength;
			byte[] IVSource = IV;
			int IVLength;
			if (IV != null)
			{
				IVLength = IVSource.Length;
			}
			else
			{
				IVLength = 0;
			}
			BlockSize = IVLength;
			if ((BlockSize != 0) && (OutSize < ((InBufferLength / BlockSize) + 1) * BlockSize))
			{
				OutSize = ((InBufferLength / BlockSize) + 1) * BlockSize;
				Result = false;
				return Result;
			}
			if ((BlockSize == 0) && (OutSize < InBufferLength))
			{
				OutSize = InBufferLength;
				Result = false;
				return Result;
			}
			switch (Algorithm)
			{
				case 29187:
					Result = Encrypt3DES(InBuffer, ref OutBuffer, ref OutSize, Key, IV);
					break;
				case 29188: 
				case 29189: 
				  {
    			    Result = EncryptRC2(InBuffer, ref OutBuffer, ref OutSize, Key, IV);
					break;
				  }
				case 29185: 
				case 29186: 
				  {
    				Result = EncryptRC4(InBuffer, ref OutBuffer, ref OutSize, Key);
					break;
    			  }
				default: 
				  {
    				Result = false;
					break;
    			  }
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected bool GetKeyAndIVLengths(int AlgId, ref int KeyLen, ref int IVLen)
		{
			// Maps each supported id to key and IV lengths in bytes: 29187 gives 24 and 8, 29185
			// gives 16 and 0, 29186 gives 5 and 0, 29188 gives 16 and 8, and 29189 gives 5 and 8.
			// The cipher switches send 29187 to 3DES, 29188 and 29189 to RC2, and 29185 and 29186
			// to RC4. Any other id returns false and leaves both outputs untouched.
			bool Result = true;
			switch (AlgId)
			{
				case 29187:
					KeyLen = 24;
					IVLen = 8;
					break;
				case 29185:
					KeyLen = 16;
					IVLen = 0;
					break;
				case 29186:
					KeyLen = 5;
					IVLen = 0;
					break;
				case 29188:
					KeyLen = 16;
					IVLen = 8;
					break;
				case 29189:
					KeyLen = 5;
					IVLen = 8;
					break;
				default: 
					Result = false;
					break;
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected bool KeyCorresponds(TElX509Certificate Certificate, byte[] KeyBuffer)
		{
			// Decides whether KeyBuffer is the private key for Certificate by comparing values,
			// with one branch per public key algorithm id. Ids 0, 11 and 12 use the RSA parameters
			// and id 4 the DSS parameters. Id 21 loads the secret into a copy of the certificate's
			// EC key material and compares the two. Ids 23 and 24 return true without reading the
			// key, and any other id returns false.
			byte[] M = null, E = null, D = null, P = null, Q = null, G = null, Y = null;
			byte[] P1 = null, Q1 = null, G1 = null, Y1 = null, X = null;
			int mLen, eLen, dLen, pLen, qLen, gLen, yLen;
			int p1Len, q1Len, g1Len, y1Len, xLen;
            TElECKeyMaterial Key = null;
			bool Result = false;
			if ((Certificate.PublicKeyAlgorithm == 0) ||
				(Certificate.PublicKeyAlgorithm == 11) ||
				(Certificate.PublicKeyAlgorithm == 12))
			{
				mLen = 0;
				eLen = 0;
				SBUtils.__Global.SetLength(ref M, mLen);
				SBUtils.__Global.SetLength(ref E, eLen);
				// GetRSAParams is called size-then-fill: the first call with empty buffers reports
				// mLen and eLen, and the second fills the resized buffers.
				Certificate.GetRSAParams(ref M, ref mLen, ref E, ref eLen);
				SBUtils.__Global.SetLength(ref M, mLen);
				SBUtils.__Global.SetLength(ref E, eLen);
				Certificate.GetRSAParams(ref M, ref mLen, ref E, ref eLen);
				SBUtils.__Global.SetLength(ref M, mLen);
				SBUtils.__Global.SetLength(ref E, eLen);
				dLen = 0;
				pLen = 0;
				qLen = 0;
				SBUtils.__Global.SetLength(ref D, dLen);
				SBUtils.__Global.SetLength(ref P, pLen);
				SBUtils.__Global.SetLength(ref Q, qLen);
				// The private key is decoded the same way; values are compared only when the
				// second decode succeeds.
				SBRSA.__Global.DecodePrivateKey(KeyBuffer,
					ref D, ref dLen, ref P, ref pLen, ref Q, ref qLen);
				SBUtils.__Global.SetLength(ref D, dLen);
				SBUtils.__Global.SetLength(ref P, pLen);
				SBUtils.__Global.SetLength(ref Q, qLen);
				if (SBRSA.__Global.DecodePrivateKey(KeyBuffer,
					ref D, ref dLen, ref P, ref pLen, ref Q, ref qLen))
				{
					SBUtils.__Global.SetLength(ref D, dLen);
					SBUtils.__Global.SetLength(ref P, pLen);
					// The first decoded value must equal the certificate's M, and the
					// certificate's E must equal the second decoded value, P.
					Result = __Global.CompareLongIntMem(D, M) && __Global.CompareLongIntMem(E, P);
				}
			}
			else if (Certificate.PublicKeyAlgorithm == 4)
			{
				pLen = 0;
				qLen = 0;
				gLen = 0;
				yLen = 0;
				SBUtils.__Global.SetLength(ref P, pLen);
				SBUtils.__Global.SetLength(ref Q, qLen);
				SBUtils.__Global.SetLength(ref G, gLen);
				SBUtils.__Global.SetLength(ref Y, yLen);
				Certificate.GetDSSParams(ref P, ref pLen, ref Q, ref qLen, ref G, ref gLen, ref Y, ref yLen);
				SBUtils.__Global.SetLength(ref P, pLen);
				SBUtils.__Global.SetLength(ref Q, qLen);
				SBUtils.__Global.SetLength(ref G, gLen);
				SBUtils.__Global.SetLength(ref Y, yLen);
				Certificate.GetDSSParams(ref P, ref pLen, ref Q, ref qLen, ref G, ref gLen, ref Y, ref yLen);
				SBUtils.__Global.SetLength(ref P, pLen);
				SBUtils.__Global.SetLength(ref Q, qLen);
				SBUtils.__Global.SetLength(ref G, gLen);
				SBUtils.__Global.SetLength(ref Y, yLen);
				p1Len = 0;
				q1Len = 0;
				g1Len = 0;
				y1Len = 0;
				xLen = 0;
				SBUtils.__Global.SetLength(ref P1, p1Len);
				SBUtils.__Global.SetLength(ref Q1, q1Len);
				SBUtils.__Global.SetLength(ref G1, g1Len);
				SBUtils.__Global.SetLength(ref Y1, y1Len);
				SBUtils.__Global.SetLength(ref X, xLen);
				// The DSA decode follows the same size-then-fill shape, first for lengths and then
				// for values.
				SBDSA.__Global.DecodePrivateKey(KeyBuffer, P1, ref p1Len,
					ref Q1, ref q1Len, ref G1, ref g1Len, ref Y1, ref y1Len, ref X, ref xLen);
				SBUtils.__Global.SetLength(ref P1, p1Len);
				SBUtils.__Global.SetLength(ref Q1, q1Len);
				SBUtils.__Global.SetLength(ref G1, g1Len);
				SBUtils.__Global.SetLength(ref Y1, y1Len);
				SBUtils.__Global.SetLength(ref X, xLen);
				if (SBDSA.__Global.DecodePrivateKey(KeyBuffer, P1, ref p1Len,
					ref Q1, ref q1Len, ref G1, ref g1Len, ref Y1, ref y1Len, ref X, ref xLen))
				{
					SBUtils.__Global.SetLength(ref P1, p1Len);
					SBUtils.__Global.SetLength(ref Q1, q1Len);
					SBUtils.__Global.SetLength(ref G1, g1Len);
					SBUtils.__Global.SetLength(ref Y1, y1Len);
					// p, q, g and y decoded from the key must all equal the certificate's DSS
					// parameters; X is decoded but not compared.
					Result = __Global.CompareLongIntMem(P, P1) && __Global.CompareLongIntMem(Q, Q1) &&
						__Global.CompareLongIntMem(G, G1) && __Global.CompareLongIntMem(Y, Y1);
				}
			}
			else if (Certificate.PublicKeyAlgorithm == 21)
			{
				// Any exception while assigning, loading or comparing the EC key is caught and
				// leaves the result false.
				try
				{
					Key = new TElECKeyMaterial();
					try
					{
						// Assign copies the certificate's public EC material first, so LoadSecret
						// only adds the private part; Equals with true then compares against the
						// certificate's material.
						Key.Assign(Certificate.KeyMaterial);
						byte[] KeySource = KeyBuffer;
						int KeyLength;
						if (KeyBuffer != null)
						{
							KeyLength = KeySource.Length;
						}
						else
						{
							KeyLength = 0;
						}
						Key.LoadSecret(KeyBuffer, 0, KeyLength);
						Result = Key.Equals(Certificate.KeyMaterial, true);
					}
					finally
					{
                        object KeyObj = Key;
                        SBUtils.__Global.FreeAndNil(ref KeyObj);
                        Key = KeyObj as TElECKeyMaterial;
					}
				}
				catch
				{
				}
            }
			else if (Certificate.PublicKeyAlgorithm == 23)
            {
				Result = true;
			}
			else if (Certificate.PublicKeyAlgorithm == 24)
            {
				Result = true;
			}

			return Result;
		}
		//---------------------------------------------------------------------------
		protected byte[] DeriveKeyFromPassword(
			string Password,
			byte[] Salt,
			byte Id, /* 1 = derive key, 2 = derive iv, 3 - derive mac */
			int HashAlgorithm,
			int Iters,
			int Size,
			[DefaultParameterValue(false)] bool UseEmptyPassBugWorkaround)
		{
			byte[] tmpKey, tmpPass = null, tmpSalt = null, temp, Block = null, step = null;
			byte[] Pass = SBUtils.__Global.LittleEndianToBigEndianUnicode(SBUtils.__Global.StrToWideStr(Password));
			byte[] PassSource = Pass;
			int PassSourceLength;
			if (PassSource != null)
			{
				PassSourceLength = PassSource.Length;
			}
			else
			{
				PassSourceLength = 0;
			}
			int I;
			byte[] Hash;
			int i;
			int ResLen;
			int Len1;
			int PassLength = PassSourceLength;
			// Two zero bytes are appended as a terminator: the password abc gives 6 bytes of text
			// and 8 bytes in all.
			SBUtils.__Global.SetLength(ref Pass, PassLength + 2);
			Pass[PassLength] = 0;
			Pass[PassLength + 1] = 0;
			// P is the 64-byte block length used for D, for the salt and password fill, and for
			// the chunk arithmetic.
			int P = 64;
			int HashLen;
			TMessageDigest128 MD5Res;
			TMessageDigest160 SHA1Res;
			TLInt NTmp, QTmp, RTmp, N, MP1;
			byte[] Result = default(byte[]);

			// 28929 selects SHA-1 with HashLen 20 and 28930 selects MD5 with HashLen 16, matching
			// the hash calls below.
			if (HashAlgorithm == 28929)
			{
				HashLen = 20;
			}
			else if (HashAlgorithm == 28930)
			{
				HashLen = 16;
			}
			else
			{
				SBUtils.__Global.SetLength(ref Result, 0);
				return Result;
			}
			SBUtils.__Global.SetLength(ref step, P);
			byte[] StepSource = step;
			int StepLength;
			if (StepSource != null)
			{
				StepLength = StepSource.Length;
			}
			else
			{
				StepLength = 0;
			}
			int LastStep = StepLength - 1; 
			int FirstStep = 0; 
			if (FirstStep <= LastStep)
			{
				i = FirstStep;
				do
				{
					// D is P copies of Id, so key, IV and MAC derivations from the same password
					// and salt differ from the first hash on.
					step[i] = Id;
					i++;
				}
				while (i <= LastStep);
			}

			byte[] SaltSource = Salt;
			int SaltLength;
			if (SaltSource != null)
			{
				SaltLength = SaltSource.Length;
			}
			else
			{
				SaltLength = 0;
			}
			// Len1 rounds the salt length up to a multiple of P: an 8-byte salt gives 64 and a
			// 70-byte salt gives 128. An empty salt contributes no bytes at all.
			Len1 = SaltLength / P;
			byte[] SaltRemSource = Salt;
			int SaltRemLength;
			if (SaltRemSource != null)
			{
				SaltRemLength = SaltRemSource.Length;
			}
			else
			{
				SaltRemLength = 0;
			}
			if (SaltRemLength % P != 0)
			{
				Len1++;
			}
			Len1 *= P;
			byte[] SaltCheckSource = Salt;
			int SaltCheckLength;
			if (SaltCheckSource != null)
			{
				SaltCheckLength = SaltCheckSource.Length;
			}
			else
			{
				SaltCheckLength = 0;
			}
			if (SaltCheckLength > 0)
			{
				SBUtils.__Global.SetLength(ref tmpSalt, Len1);
				i = 0;
				// Fills tmpSalt with whole copies of Salt and a final partial copy: 8 bytes fill
				// 64 with eight copies, and 70 bytes fill 128 with one copy plus the first 58
				// bytes of the next.
				while (i < Len1)
				{
					int SaltRemaining = Len1 - i;
					byte[] SaltCopySource = Salt;
					int SaltCopyLength;
					if (SaltCopySource != null)
					{
						SaltCopyLength = SaltCopySource.Length;
					}
					else
					{
						SaltCopyLength = 0;
					}
					if (SaltRemaining >= SaltCopyLength)
					{
						SBUtils.__Global.Move(Salt, 0, tmpSalt, i, SaltCopyLength);
					}
					else
					{
						SBUtils.__Global.Move(Salt, 0, tmpSalt, i, Len1 - i);
					}
					int SaltOffset = i;
					byte[] SaltStepSource = Salt;
					int SaltStepLength;
					if (SaltStepSource != null)
					{
						SaltStepLength = SaltStepSource.Length;
					}
					else
					{
						SaltStepLength = 0;
					}
					i = SaltOffset + SaltStepLength;
				}
			}
			else
			{
				tmpSalt = SBUtils.__Global.EmptyBuffer;
			}

			byte[] PassBlockSource = Pass;
			int PassBlockLength;
			if (PassBlockSource != null)
			{
				PassBlockLength = PassBlockSource.Length;
			}
			else
			{
				PassBlockLength = 0;
			}
			// Same round-up for the password bytes, which already include the terminator: 8 bytes
			// give 64.
			Len1 = PassBlockLength / P;
			byte[] PassRemSource = Pass;
			int PassRemLength;
			if (PassRemSource != null)
			{
				PassRemLength = PassRemSource.Length;
			}
			else
			{
				PassRemLength = 0;
			}
			if (PassRemLength % P != 0)
			{
				Len1++;
			}
			Len1 *= P;
			string PasswordSource = Password;
			int PasswordLength;
			if (PasswordSource != null)
			{
				PasswordLength = PasswordSource.Length;
			}
			else
			{
				PasswordLength = 0;
			}
			byte[] PassCheckSource = Pass;
			int PassCheckLength;
			if (PassCheckSource != null)
			{
				PassCheckLength = PassCheckSource.Length;
			}
			else
			{
				PassCheckLength = 0;
			}
			// A non-empty password is always used. An empty one is left out entirely unless the
			// workaround flag is set. In that case the two terminator bytes alone are repeated to
			// fill 64 bytes, and the readers try both forms when the password is empty.
			bool UsePass;
			if (PasswordLength > 0)
			{
				UsePass = true;
			}
			else
			{
				if (UseEmptyPassBugWorkaround)
				{
					UsePass = PassCheckLength > 0;
				}
				else
				{
					UsePass = false;
				}
			}
			if (UsePass)
			{
				SBUtils.__Global.SetLength(ref tmpPass, Len1);
				i = 0;
				while (i < Len1)
				{
					int PassRemaining = Len1 - i;
					byte[] PassCopySource = Pass;
					int PassCopyLength;
					if (PassCopySource != null)
					{
						PassCopyLength = PassCopySource.Length;
					}
					else
					{
						PassCopyLength = 0;
					}
					if (PassRemaining >= PassCopyLength)
					{
						SBUtils.__Global.Move(Pass, 0, tmpPass, i, PassCopyLength);
					}
					else
					{
						SBUtils.__Global.Move(Pass, 0, tmpPass, i, Len1 - i);
					}
					int PassOffset = i;
					byte[] PassStepSource = Pass;
					int PassStepLength;
					if (PassStepSource != null)
					{
						PassStepLength = PassStepSource.Length;
					}
					else
					{
						PassStepLength = 0;
					}
					i = PassOffset + PassStepLength;
				}
			}
			else
			{
				tmpPass = SBUtils.__Global.EmptyBuffer;
			}
			
			// tmpKey is the filled salt followed by the filled password, a multiple of 64 bytes
			// long; it is updated in place after each output block.
			tmpKey = (byte[])((TBufferTypeConst)tmpSalt + (TBufferTypeConst)tmpPass);
			
			// The number of hash blocks is Size divided by HashLen, rounded up: 24 key bytes with
			// SHA-1 need 2 blocks and 8 IV bytes need 1. A Size of 0 needs none and returns an
			// empty array.
			Len1 = Size / HashLen;
			if (Size % HashLen != 0)
			{
				Len1++;
			}
			SBUtils.__Global.SetLength(ref Result, 0);
			SBMath.__Global.LCreate(out NTmp);
			SBMath.__Global.LCreate(out QTmp);
			SBMath.__Global.LCreate(out RTmp);
			SBMath.__Global.LCreate(out N);
			SBMath.__Global.LCreate(out MP1);
			// MP1 is the modulus for the chunk update below, built by a left shift of P >> 2, that
			// is 16; N is added into each sum.
			SBMath.__Global.LShiftLeft(ref MP1, (uint)(P >> 2));
			int LastBlock = Len1; 
			int FirstBlock = 1; 
			if (FirstBlock <= LastBlock)
			{
				I = FirstBlock;
				do
				{
					temp = (byte[])((TBufferTypeConst)step + (TBufferTypeConst)tmpKey);
					if (HashAlgorithm == 28929)
					{
						byte[] ShaInput = temp;
						byte[] ShaInputSource = temp;
						int ShaInputLength;
						if (ShaInputSource != null)
						{
							ShaInputLength = ShaInputSource.Length;
						}
						else
						{
							ShaInputLength = 0;
						}
						// CalculateHashSHA1 applies the hash Iters times in total to D || I.
						SHA1Res = CalculateHashSHA1(ShaInput, ShaInputLength, Iters);
						Hash = SBUtils.__Global.StructureToByteArray(SHA1Res);
					}
					else if (HashAlgorithm == 28930)
					{
						byte[] Md5Input = temp;
						byte[] Md5InputSource = temp;
						int Md5InputLength;
						if (Md5InputSource != null)
						{
							Md5InputLength = Md5InputSource.Length;
						}
						else
						{
							Md5InputLength = 0;
						}
						MD5Res = CalculateHashMD5(Md5Input, Md5InputLength, Iters);
						Hash = SBUtils.__Global.StructureToByteArray(MD5Res);
					}
					else
					{
						Hash = null;
					}
					// temp is reused as the 64-byte block B, filled with whole copies of the hash
					// and a final partial copy. With HashLen 20 the copies sit at 0, 20 and 40
					// with 4 bytes at 60; with HashLen 16 there are four whole copies and no
					// remainder.
					SBUtils.__Global.SetLength(ref temp, P);
					byte[] TempSource = temp;
					int TempLength;
					if (TempSource != null)
					{
						TempLength = TempSource.Length;
					}
					else
					{
						TempLength = 0;
					}
					int LastCopy = (TempLength / HashLen) - 1; 
					int FirstCopy = 0; 
					if (FirstCopy <= LastCopy)
					{
						i = FirstCopy;
						do
						{
							SBUtils.__Global.Move(Hash, 0, temp, i * HashLen, HashLen);
							i++;
						}
						while (i <= LastCopy);
					}
					
					SBUtils.__Global.Move(Hash, 0, temp, (P / HashLen) *
						HashLen, P % HashLen);
					byte[] SaltPartSource = tmpSalt;
					int SaltPartLength;
					if (SaltPartSource != null)
					{
						SaltPartLength = SaltPartSource.Length;
					}
					else
					{
						SaltPartLength = 0;
					}
					byte[] PassPartSource = tmpPass;
					int PassPartLength;
					if (PassPartSource != null)
					{
						PassPartLength = PassPartSource.Length;
					}
					else
					{
						PassPartLength = 0;
					}
					int LastChunk = ((SaltPartLength + PassPartLength) / P) - 1; 
					int FirstChunk = 0; 
					if (FirstChunk <= LastChunk)
					{
						i = FirstChunk;
						do
						{
							SBUtils.__Global.SetLength(ref Block, P);
							SBUtils.__Global.Move(tmpKey, i * P, Block, 0, P);
							SBUtils.__Global.PointerToLInt(ref NTmp, Block, P);
							byte[] ChunkInput = temp;
							byte[] ChunkInputSource = temp;
							int ChunkInputLength;
							if (ChunkInputSource != null)
							{
								ChunkInputLength = ChunkInputSource.Length;
							}
							else
							{
								ChunkInputLength = 0;
							}
							SBUtils.__Global.PointerToLInt(ref QTmp, ChunkInput, ChunkInputLength);
							SBMath.__Global.LAdd(NTmp, QTmp, ref RTmp);
							SBMath.__Global.LAdd(RTmp, N, ref NTmp);
							SBMath.__Global.LMod(NTmp, MP1, ref QTmp);
							ResLen = P;
							SBUtils.__Global.LIntToPointer(QTmp, ref Block, ref ResLen);
							SBUtils.__Global.Move(Block, 0, tmpKey, i * P, P);
							i++;
						}
						while (i <= LastChunk);
					}
					
					byte[] ResultSource = Result;
					int ResultLength;
					if (ResultSource != null)
					{
						ResultLength = ResultSource.Length;
					}
					else
					{
						ResultLength = 0;
					}
					byte[] HashSource = Hash;
					int HashLength;
					if (HashSource != null)
					{
						HashLength = HashSource.Length;
					}
					else
					{
						HashLength = 0;
					}
					// The block's hash is appended to Result.
					SBUtils.__Global.SetLength(ref Result, ResultLength + HashLength);
					byte[] ResultNewSource = Result;
					int ResultNewLength;
					if (ResultNewSource != null)
					{
						ResultNewLength = ResultNewSource.Length;
					}
					else
					{
						ResultNewLength = 0;
					}
					SBUtils.__Global.Move(Hash, 0, Result, (ResultNewLength - HashLen), HashLen);
					I++;
				}
				while (I <= LastBlock);
			}
			
			// Result is cut to Size: two SHA-1 blocks give 40 bytes, of which a 24-byte key keeps
			// the first 24. The big-number temporaries are then released.
			SBUtils.__Global.SetLength(ref Result, Size);
			SBMath.__Global.LDestroy(ref NTmp);
			SBMath.__Global.LDestroy(ref QTmp);
			SBMath.__Global.LDestroy(ref RTmp);
			SBMath.__Global.LDestroy(ref N);
			SBMath.__Global.LDestroy(ref MP1);
			return Result;
		}
		//---------------------------------------------------------------------------
		protected TMessageDigest160 CalculateHashSHA1(byte[] Buffer, int Size, int Iterations)
		{
			// Hashes the first Size bytes of Buffer, then rehashes the 20-byte digest Iterations -
			// 1 more times, so 1 gives one hash and 3 give three. A count of 0 or less still
			// hashes once.
			byte[] tmp;
			int I;
			tmp = SBUtils.__Global.StructureToByteArray(SBSHA.__Global.HashSHA1(Buffer, (uint)Size));
			int LastRound = Iterations - 2; 
			int FirstRound = 0; 
			if (FirstRound <= LastRound)
			{
				I = FirstRound;
				do
				{
					tmp = SBUtils.__Global.StructureToByteArray(SBSHA.__Global.HashSHA1(tmp, 20));
					I++;
				}
				while (I <= LastRound);
			}
			
			return (TMessageDigest160)SBUtils.__Global.ByteArrayToStructure(tmp, typeof(TMessageDigest160));
		}
		//---------------------------------------------------------------------------
		protected TMessageDigest128 CalculateHashMD5(byte[] Buffer, int Size, int Iterations)
		{
			// Same iteration rule as CalculateHashSHA1, with 16-byte digests.
			byte[] tmp;
			int I;
			tmp = SBUtils.__Global.StructureToByteArray(SBMD.__Global.HashMD5(Buffer, (uint)Size));
			int LastRound = Iterations - 2; 
			int FirstRound = 0; 
			if (FirstRound <= LastRound)
			{
				I = FirstRound;
				do
				{
					tmp = SBUtils.__Global.StructureToByteArray(SBMD.__Global.HashMD5(tmp, 16));
					I++;
				}
				while (I <= LastRound);
			}
			
			return (TMessageDigest128)SBUtils.__Global.ByteArrayToStructure(tmp, typeof(TMessageDigest128));
		}
		//---------------------------------------------------------------------------
		protected int SaveAuthenticatedSafe(TElASN1ConstrainedTag Tag, TElASN1ConstrainedTag MAC)
		{
			// Fills Tag with a ContentInfo of type data whose [0] OCTET STRING holds the DER of a
			// SEQUENCE of ContentInfos, one per bag. MAC is filled through SaveMACData over those
			// same bytes. For each certificate a shrouded key bag comes first when a key exists,
			// is extractable and the algorithm id is not 6; the cert bag follows, and each CRL
			// comes after all certificates. Each bag writer is called twice, to size the buffer
			// and then to fill it, and a non-zero writer result is returned at once.
			Tag.TagId = 48;
			TElASN1SimpleTag I = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			I.TagId = 6;
			I.Content = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA; /* PKCS7 data */
			TElASN1SimpleTag Tmp;
			TElASN1ConstrainedTag ContainerTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			ContainerTag.TagId = 160;
			I = ContainerTag.GetField(ContainerTag.AddField(false)) as TElASN1SimpleTag;
			I.TagId = 4;
			TElASN1ConstrainedTag NeededSafe = new TElASN1ConstrainedTag();
			NeededSafe.TagId = 48;
			int i;
			byte[] CertBuf = default(byte[]), CRLBuf = default(byte[]);
			for (i = 0; i <= (FCertificates.Count - 1); i++)
			{
				if (FCertificates[i].PrivateKeyExists && FCertificates[i].PrivateKeyExtractable &&
					(FCertificates[i].PublicKeyAlgorithm != 6))
				{
					int Len = 0;
					SBUtils.__Global.SetLength(ref CRLBuf, Len);
					// The first call sees an empty CRLBuf, so the writer only estimates and
					// reports a size with 64 bytes of slack. The second call, with the sized
					// buffer, derives keys and encrypts.
					this.SaveShroudedKeyBag(ref CRLBuf, ref Len, FCertificates[i]);
					SBUtils.__Global.SetLength(ref CRLBuf, Len);
                    int Ret = this.SaveShroudedKeyBag(ref CRLBuf, ref Len, FCertificates[i]);
                    if ( Ret != 0 )
                        return Ret;
					SBUtils.__Global.SetLength(ref CRLBuf, Len);
                    Tmp = NeededSafe.GetField(NeededSafe.AddField(false)) as TElASN1SimpleTag;
                    // The bag bytes already form a complete encoded ContentInfo, so the element is
                    // added with WriteHeader switched off and those bytes as its content.
                    Tmp.WriteHeader = false;
					Tmp.Content = SBUtils.__Global.CloneBuffer(CRLBuf);
				}
				int CertLen = 0;
				SBUtils.__Global.SetLength(ref CRLBuf, CertLen);
				this.SaveCertBag(FCertificates[i].CertificateBinary, ref CRLBuf, ref CertLen);
				SBUtils.__Global.SetLength(ref CRLBuf, CertLen);
                int CertRet = this.SaveCertBag(FCertificates[i].CertificateBinary, ref CRLBuf, ref CertLen);
                if (CertRet != 0)
                    return CertRet;

				SBUtils.__Global.SetLength(ref CRLBuf, CertLen);
                Tmp = NeededSafe.GetField(NeededSafe.AddField(false)) as TElASN1SimpleTag;
                Tmp.WriteHeader = false;
				Tmp.Content = SBUtils.__Global.CloneBuffer(CRLBuf);
				// FLastKeyId advances only after both bags for this certificate, so its key bag
				// and cert bag carry the same local key ID and the next certificate gets the next
				// value.
				FLastKeyId++;
			}
			int LastCRL = FCRLs.Count - 1; 
			int FirstCRL = 0; 
			if (FirstCRL <= LastCRL)
			{
				i = FirstCRL;
				do
				{
					int CRLLen = 0;
					// The CRL is encoded by size-then-fill into the buffer named CertBuf, which
					// then becomes the input to SaveCRLBag.
					FCRLs[i].SaveToBuffer(ref CertBuf, ref CRLLen);
					SBUtils.__Global.SetLength(ref CertBuf, CRLLen);
					FCRLs[i].SaveToBuffer(ref CertBuf, ref CRLLen);
					SBUtils.__Global.SetLength(ref CertBuf, CRLLen);
					
					CRLLen = 0;
					SBUtils.__Global.SetLength(ref CRLBuf, CRLLen);
					this.SaveCRLBag(CertBuf, ref CRLBuf, ref CRLLen);
					SBUtils.__Global.SetLength(ref CRLBuf, CRLLen);
                    int CRLRet = this.SaveCRLBag(CertBuf, ref CRLBuf, ref CRLLen);
                    if (CRLRet != 0)
                        return(CRLRet);
					SBUtils.__Global.SetLength(ref CRLBuf, CRLLen);
                    Tmp = NeededSafe.GetField(NeededSafe.AddField(false)) as TElASN1SimpleTag;
                    Tmp.WriteHeader = false;
					Tmp.Content = SBUtils.__Global.CloneBuffer(CRLBuf);
					// CRLs also advance FLastKeyId, although their bags carry no key ID attribute.
					FLastKeyId++;
					i++;
				}
				while (i <= LastCRL);
			}
			
			int SafeLen = 0;
			SBUtils.__Global.SetLength(ref CRLBuf, SafeLen);
			// The finished SEQUENCE of bags is encoded, stored as the OCTET STRING content, and
			// the same bytes are MACed, so the reader verifies exactly this encoding.
			NeededSafe.SaveToBuffer(ref CRLBuf, ref SafeLen);
			SBUtils.__Global.SetLength(ref CRLBuf, SafeLen);
			NeededSafe.SaveToBuffer(ref CRLBuf, ref SafeLen);
			SBUtils.__Global.SetLength(ref CRLBuf, SafeLen);
			I.Content = SBUtils.__Global.CloneBuffer(CRLBuf);
			SaveMACData(CRLBuf, MAC);
			return 0;
		}
		//---------------------------------------------------------------------------
		protected int SaveShroudedKeyBag(ref byte[] OutBuffer, ref int OutSize, TElX509Certificate Cert)
		{
			// Encrypts the certificate's private key as a PrivateKeyInfo under
			// FKeyEncryptionAlgorithm. The result is wrapped in a one-bag SafeContents inside an
			// unencrypted data ContentInfo and written to OutBuffer by size-then-fill. Returns
			// 7947 for an id with no OID, 7948 for sizing, encryption or final encoding failures,
			// and 7951 for DH keys.
			int Result;
			byte[] OID;
			TElPKCS7Message TopLevel;
			TElASN1ConstrainedTag Tag, Tag1, Tag2, Tag3, Tag4, Tag6, Tag7;
			TElPKCS7Attributes Atts;
			byte[] Buffer = default(byte[]);
			byte[] EncryptedBuffer = default(byte[]);
			byte[] tmpSalt;
			byte[] tmpKey = null;
			byte[] tmpIV = null;
			int Len = 0, tmpIVSize = 0;
			// Estimation mode applies when the whole save is estimating or OutBuffer is null or
			// empty. No key is derived, nothing is encrypted, and OutSize gains 64 bytes of slack
			// at the end.
			bool EstTmp = FEstimatingSize || (OutBuffer == null) || (OutBuffer.Length == 0);

			OID = SBUtils.__Global.GetOIDByPBEAlgorithm(this.FKeyEncryptionAlgorithm);
			if ((OID == null) || (OID.Length == 0))
			{
				Result = 7947;
				return Result;
			}
			
			Tag = new TElASN1ConstrainedTag();
			Tag.TagId = 48;
			Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			Tag1.TagId = 48;
			TElASN1SimpleTag BagIdTag = Tag1.GetField(Tag1.AddField(false)) as TElASN1SimpleTag; 
			BagIdTag.TagId = 6;
			BagIdTag.Content = (byte[])__Global.SB_OID_PKCS8_SHROUDED_KEY_BAG;
			Tag2 = Tag1.GetField(Tag1.AddField(true)) as TElASN1ConstrainedTag;
			Tag2.TagId = 160;
			Tag3 = Tag2.GetField(Tag2.AddField(true)) as TElASN1ConstrainedTag;
			Tag3.TagId = 48;
			Tag4 = Tag3.GetField(Tag3.AddField(true)) as TElASN1ConstrainedTag;
			Tag4.TagId = 48;
			TElASN1SimpleTag AlgIdTag = Tag4.GetField(Tag4.AddField(false)) as TElASN1SimpleTag; 
			AlgIdTag.TagId = 6;
			AlgIdTag.Content = OID;
			Tag4 = Tag4.GetField(Tag4.AddField(true)) as TElASN1ConstrainedTag;
			// A fresh 8-byte random salt is drawn on every call and stored in the algorithm
			// parameters together with FIterations.
			tmpSalt = FRandom.Generate(8);
			__Global.SavePBEAlgorithmParams(tmpSalt, FIterations, Tag4);
			
			// The sizes are looked up after the tags are built; an id that has an OID but no sizes
			// fails here with 7948.
			if (!GetKeyAndIVLengths(this.FKeyEncryptionAlgorithm, ref Len, ref tmpIVSize))
			{
				Result = 7948;
				return Result;
			}
			
			if (!EstTmp)
			{
				tmpKey = DeriveKeyFromPassword(FPassword, tmpSalt, 1, 28929, FIterations, Len, false);
				tmpIV = DeriveKeyFromPassword(FPassword, tmpSalt, 2, 28929, FIterations, tmpIVSize, false);
			}
			Tag6 = new TElASN1ConstrainedTag();
			Tag6.TagId = 48;
			TElASN1SimpleTag VersionTag = Tag6.GetField(Tag6.AddField(false)) as TElASN1SimpleTag; 
			// Version 0, the only value ProcessPrivateKeyInfo accepts on reading.
			VersionTag.TagId = 2;
			VersionTag.Content = SBUtils.__Global.GetByteArrayFromByte(0);
			Tag7 = Tag6.GetField(Tag6.AddField(true)) as TElASN1ConstrainedTag;
			Tag7.TagId = 48;
			// The certificate's public key algorithm identifier becomes the PrivateKeyInfo
			// algorithm, so the reader records the key under that OID.
			Cert.PublicKeyAlgorithmIdentifier.SaveToTag(Tag7);
			// DSA keys are written as just the private value X in an INTEGER, DH keys are refused,
			// and other key types are written by SaveSecret through size-then-fill.
			if (Cert.KeyMaterial is TElDSAKeyMaterial)
				Buffer = SBASN1.__Global.WriteInteger((Cert.KeyMaterial as TElDSAKeyMaterial).X, 2);
			else if (Cert.KeyMaterial is TElDHKeyMaterial)
			{
				Result = 7951;
				return Result;
			}
			else
			{
                int BufSize = 0;
                Cert.KeyMaterial.SaveSecret(ref Buffer, 0, ref BufSize);
                SBUtils.__Global.SetLength(ref Buffer, BufSize);
			    Cert.KeyMaterial.SaveSecret(ref Buffer, 0, ref BufSize);
                SBUtils.__Global.SetLength(ref Buffer, BufSize);
			}
			TElASN1SimpleTag KeyDataTag = Tag6.GetField(Tag6.AddField(false)) as TElASN1SimpleTag; 
			KeyDataTag.TagId = 4;
			KeyDataTag.Content = SBUtils.__Global.CloneBuffer(Buffer);
			Tag7 = Tag6.GetField(Tag6.AddField(true)) as TElASN1ConstrainedTag;
			Atts = new TElPKCS7Attributes();
			Atts.Count = 1;
			Atts[0] = (byte[])__Global.SB_OID_LOCAL_KEY_ID;
			// Local key ID attribute: the four bytes from GetByteArrayFromDWord are prefixed with
			// 04 04, making an OCTET STRING of length 4. The same Atts object is written twice: as
			// PrivateKeyInfo attributes under [0] and as the bag attributes.
			Buffer = SBUtils.__Global.GetByteArrayFromDWord(FLastKeyId);
			Atts.get_Values(0).Add((byte[])((TBufferTypeConst)"\x04\x04" + Buffer));
			SBPKCS7Utils.__Global.SaveAttributes(Tag7, Atts, 49);
			Tag7.TagId = 160;
			int KeyInfoLen;
			KeyInfoLen = 0;
			SBUtils.__Global.SetLength(ref Buffer, KeyInfoLen);
			// The PrivateKeyInfo is encoded by size-then-fill and becomes the plaintext for
			// encryption.
			Tag6.SaveToBuffer(ref Buffer, ref KeyInfoLen);
			SBUtils.__Global.SetLength(ref Buffer, KeyInfoLen);
			Tag6.SaveToBuffer(ref Buffer, ref KeyInfoLen);
			SBUtils.__Global.SetLength(ref Buffer, KeyInfoLen);
			
			// The ciphertext buffer gets the plaintext length plus the IV length, which covers the
			// padding EncryptContent demands, and KeyInfoLen is set to that capacity.
			SBUtils.__Global.SetLength(ref EncryptedBuffer, KeyInfoLen + tmpIVSize);
            byte[] EncryptedSource = EncryptedBuffer;
			int EncryptedLength;
			if (EncryptedSource != null)
			{
				EncryptedLength = EncryptedSource.Length;
			}
			else
			{
				EncryptedLength = 0;
			}
			KeyInfoLen = EncryptedLength;
			
			// In estimation mode EncryptedBuffer keeps its zero bytes, since only its length
			// matters for the size.
			if (!EstTmp && !EncryptContent(Buffer, ref EncryptedBuffer, ref KeyInfoLen, FKeyEncryptionAlgorithm, tmpKey, tmpIV))
			{
				Result = 7948;
				return Result;
			}
			SBUtils.__Global.SetLength(ref EncryptedBuffer, KeyInfoLen);
			TElASN1SimpleTag EncryptedDataTag = Tag3.GetField(Tag3.AddField(false)) as TElASN1SimpleTag; 
			EncryptedDataTag.TagId = 4;
			EncryptedDataTag.Content = SBUtils.__Global.CloneBuffer(EncryptedBuffer);
			// The bag attributes are added after the [0] value, so they follow it inside the
			// SafeBag.
			Tag2 = Tag1.GetField(Tag1.AddField(true)) as TElASN1ConstrainedTag;
			SBPKCS7Utils.__Global.SaveAttributes(Tag2, Atts, 49);
			int BagLen;
			BagLen = 0;
			SBUtils.__Global.SetLength(ref Buffer, BagLen);
			Tag.SaveToBuffer(ref Buffer, ref BagLen);
			SBUtils.__Global.SetLength(ref Buffer, BagLen);
			Tag.SaveToBuffer(ref Buffer, ref BagLen);
			SBUtils.__Global.SetLength(ref Buffer, BagLen);
			TopLevel = new TElPKCS7Message();
			try
			{
				TopLevel.ContentType = TSBPKCS7ContentType.ctData;
				TopLevel.Data = Buffer;
				if (!TopLevel.SaveToBuffer(ref OutBuffer, ref OutSize))
					Result = 7948;
				else
					Result = 0;
			}
			finally
			{
				object TopLevelObj = TopLevel; 
				SBUtils.__Global.FreeAndNil(ref TopLevelObj); 
				TopLevel = TopLevelObj as TElPKCS7Message;
			}
			if (EstTmp)
			{
				// The 64 bytes of slack make a buffer allocated from this estimate large enough
				// for the real output.
				OutSize = OutSize + 64;
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int SaveCertBag(byte[] CertBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			// Builds a one-bag SafeContents holding the certificate bytes in a CertBag with a
			// local key ID attribute. Its DER is encrypted under FCertEncryptionAlgorithm with a
			// fresh salt and written as an encrypted-data ContentInfo. Estimation mode works as in
			// SaveShroudedKeyBag: the certificate bytes are not copied, nothing is encrypted, and
			// 64 bytes are added to OutSize. Returns 7947 for an id with no OID and 7948 for
			// sizing, encryption or encoding failures.
			int Result;
			byte[] OID, tmpSalt, Buf = null, Out = null, EncryptedBuf = null, key = null, iv = null;
			
			TElPKCS7Message TopLevel;
			TElASN1ConstrainedTag Tag, Tag1, Tag2, Tag3;
			TElASN1SimpleTag Tag5;
			int OutputSize = default(int), IVLen = default(int), InSize;
			TElPKCS7Attributes Atts;
			bool EstTmp = FEstimatingSize || (OutBuffer == null) || (OutBuffer.Length == 0);
			OID = SBUtils.__Global.GetOIDByPBEAlgorithm(FCertEncryptionAlgorithm);
			if ((OID == null) || (OID.Length == 0))
			{
				Result = 7947;
				return Result;
			}
			
			Tag3 = new TElASN1ConstrainedTag();
			Tag3.TagId = 48;
			Tag = Tag3.GetField(Tag3.AddField(true)) as TElASN1ConstrainedTag;
			Tag.TagId = 48;
			TElASN1SimpleTag BagIdTag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag; 
			BagIdTag.TagId = 6;
			BagIdTag.Content = (byte[])__Global.SB_OID_CERT_BAG;
			Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			Tag1.TagId = 160;
			// The attributes tag is added after the [0] wrapper, so the field order is bag id,
			// value, attributes, even though the wrapper's content is filled in later.
			Tag2 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			Atts = new TElPKCS7Attributes();
			Atts.Count = 1;
			Atts[0] = (byte[])__Global.SB_OID_LOCAL_KEY_ID;
			Buf = SBUtils.__Global.GetByteArrayFromDWord(FLastKeyId);
			Atts.get_Values(0).Add((byte[])((TBufferTypeConst)"\x04\x04" + Buf));
			SBPKCS7Utils.__Global.SaveAttributes(Tag2, Atts, 49);
			Tag2.TagId = 49;
			Tag1 = Tag1.GetField(Tag1.AddField(true)) as TElASN1ConstrainedTag;
			Tag1.TagId = 48;
			TElASN1SimpleTag CertTypeTag = Tag1.GetField(Tag1.AddField(false)) as TElASN1SimpleTag; 
			CertTypeTag.TagId = 6;
			CertTypeTag.Content = (byte[])__Global.SB_OID_CERT_TYPE_X509;
			Tag1 = Tag1.GetField(Tag1.AddField(true)) as TElASN1ConstrainedTag;
			Tag1.TagId = 160;
			Tag5 = Tag1.GetField(Tag1.AddField(false)) as TElASN1SimpleTag;
			Tag5.TagId = 4;
			byte[] CertSource = CertBuffer;
			int CertLength;
			if (CertSource != null)
			{
				CertLength = CertSource.Length;
			}
			else
			{
				CertLength = 0;
			}
			SBUtils.__Global.SetLength(ref Buf, CertLength);
			// In estimation mode Buf stays zero-filled at the certificate's length, which encodes
			// to the same size.
			if (!EstTmp)
			{
				SBUtils.__Global.Move(CertBuffer, 0, Buf, 0, CertLength);
			}
			Tag5.Content = SBUtils.__Global.CloneBuffer(Buf);
			int Len;
			Len = 0;
			SBUtils.__Global.SetLength(ref Out, Len);
			Tag3.SaveToBuffer(ref Out, ref Len);
			SBUtils.__Global.SetLength(ref Out, Len);
			Tag3.SaveToBuffer(ref Out, ref Len);
			SBUtils.__Global.SetLength(ref Out, Len);
			// Tag2 is reused as a fresh tag for the PBE parameters, whose DER goes into Buf as the
			// content-encryption parameters.
			Tag2 = new TElASN1ConstrainedTag();
			tmpSalt = FRandom.Generate(8);
			__Global.SavePBEAlgorithmParams(tmpSalt, FIterations, Tag2);
			Len = 0;
			SBUtils.__Global.SetLength(ref Buf, Len);
			Tag2.SaveToBuffer(ref Buf, ref Len);
			SBUtils.__Global.SetLength(ref Buf, Len);
			Tag2.SaveToBuffer(ref Buf, ref Len);
			SBUtils.__Global.SetLength(ref Buf, Len);
			
			if (!GetKeyAndIVLengths(FCertEncryptionAlgorithm, ref OutputSize, ref IVLen))
			{
				Result = 7948;
				return Result;
			}
			
			if (!EstTmp)
			{
				key = DeriveKeyFromPassword(FPassword, tmpSalt, 1, 28929, FIterations, OutputSize, false);
				iv = DeriveKeyFromPassword(FPassword, tmpSalt, 2, 28929, FIterations, IVLen, false);
			}
			byte[] OutSource = Out;
			int OutLength;
			if (OutSource != null)
			{
				OutLength = OutSource.Length;
			}
			else
			{
				OutLength = 0;
			}
			// Capacity is the plaintext length plus IVLen, which meets EncryptContent's (n / b +
			// 1) * b requirement when b equals IVLen.
			InSize = OutLength + IVLen;
			SBUtils.__Global.SetLength(ref EncryptedBuf, InSize);
			if (!EstTmp)
			{
				if (!EncryptContent(Out, ref EncryptedBuf, ref InSize, FCertEncryptionAlgorithm, key, iv))
				{
					Result = 7948;
					return Result;
				}
				SBUtils.__Global.SetLength(ref EncryptedBuf, InSize);
			}
			
			TopLevel = new TElPKCS7Message();
			try
			{
				TopLevel.ContentType = TSBPKCS7ContentType.ctEncryptedData;
				TopLevel.EncryptedData.EncryptedContent.ContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
				TopLevel.EncryptedData.EncryptedContent.ContentEncryptionAlgorithm = OID;
				TopLevel.EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = Buf;
				TopLevel.EncryptedData.EncryptedContent.EncryptedContent = EncryptedBuf;
				if (!TopLevel.SaveToBuffer(ref OutBuffer, ref OutSize))
					Result = 7948;
				else
					Result = 0;
			}
			finally
			{
				object TopLevelObj = TopLevel; 
				SBUtils.__Global.FreeAndNil(ref TopLevelObj); 
				TopLevel = TopLevelObj as TElPKCS7Message;
			}
			if (EstTmp)
			{
				OutSize = OutSize + 64;
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int SaveCRLBag(byte[] CRLBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			// Same steps as SaveCertBag for one already-encoded CRL under FCRLEncryptionAlgorithm,
			// using the CRL bag and X.509 CRL type OIDs and adding no bag attributes.
			int Result;
			byte[] OID, tmpSalt, Buf = null, Out = null, EncryptedBuf = null, key = null, iv = null;
			TElPKCS7Message TopLevel;
			TElASN1ConstrainedTag Tag, Tag1, Tag2;
			TElASN1SimpleTag Tag4;
			int OutputSize = default(int), IVLen = default(int), EncLen;
			bool EstTmp = FEstimatingSize || (OutBuffer == null) || (OutBuffer.Length == 0);
			OID = SBUtils.__Global.GetOIDByPBEAlgorithm(FCRLEncryptionAlgorithm);
			if ((OID == null) || (OID.Length == 0))
			{
				Result = 7947;
				return Result;
			}
			
			Tag2 = new TElASN1ConstrainedTag();
			Tag2.TagId = 48;
			Tag = Tag2.GetField(Tag2.AddField(true)) as TElASN1ConstrainedTag;
			Tag.TagId = 48;
			TElASN1SimpleTag BagIdTag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag; 
			BagIdTag.TagId = 6;
			BagIdTag.Content = (byte[])__Global.SB_OID_CRL_BAG;
			Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			Tag1.TagId = 160;
			Tag1 = Tag1.GetField(Tag1.AddField(true)) as TElASN1ConstrainedTag;
			Tag1.TagId = 48;
			TElASN1SimpleTag CRLTypeTag = Tag1.GetField(Tag1.AddField(false)) as TElASN1SimpleTag; 
			CRLTypeTag.TagId = 6;
			CRLTypeTag.Content = (byte[])__Global.SB_OID_CRL_TYPE_X509;
			Tag1 = Tag1.GetField(Tag1.AddField(true)) as TElASN1ConstrainedTag;
			Tag1.TagId = 160;
			Tag4 = Tag1.GetField(Tag1.AddField(false)) as TElASN1SimpleTag;
			Tag4.TagId = 4;
			byte[] CRLSource = CRLBuffer;
			int CRLLength;
			if (CRLSource != null)
			{
				CRLLength = CRLSource.Length;
			}
			else
			{
				CRLLength = 0;
			}
			SBUtils.__Global.SetLength(ref Buf, CRLLength);
			if (!EstTmp)
			{
				SBUtils.__Global.Move(CRLBuffer, 0, Buf, 0, CRLLength);
			}
			Tag4.Content = SBUtils.__Global.CloneBuffer(Buf);
			int Len;
			Len = 0;
			SBUtils.__Global.SetLength(ref Out, Len);
			Tag2.SaveToBuffer(ref Out, ref Len);
			SBUtils.__Global.SetLength(ref Out, Len);
			Tag2.SaveToBuffer(ref Out, ref Len);
			SBUtils.__Global.SetLength(ref Out, Len);
			Tag = new TElASN1ConstrainedTag();
			// Each CRL bag gets its own random salt, so its key and IV differ from every other
			// bag's.
			tmpSalt = FRandom.Generate(8);
			__Global.SavePBEAlgorithmParams(tmpSalt, FIterations, Tag);
			Len = 0;
			SBUtils.__Global.SetLength(ref Buf, Len);
			Tag.SaveToBuffer(ref Buf, ref Len);
			SBUtils.__Global.SetLength(ref Buf, Len);
			Tag.SaveToBuffer(ref Buf, ref Len);
			SBUtils.__Global.SetLength(ref Buf, Len);
			
			if (!GetKeyAndIVLengths(FCRLEncryptionAlgorithm, ref OutputSize, ref IVLen))
			{
				Result = 7948;
				return Result;
			}
			
			if (!EstTmp)
			{
				key = DeriveKeyFromPassword(FPassword, tmpSalt, 1, 28929, FIterations, OutputSize, false);
				iv = DeriveKeyFromPassword(FPassword, tmpSalt, 2, 28929, FIterations, IVLen, false);
			}
			byte[] OutSource = Out;
			int OutLength;
			if (OutSource != null)
			{
				OutLength = OutSource.Length;
			}
			else
			{
				OutLength = 0;
			}
			EncLen = OutLength + IVLen;
			SBUtils.__Global.SetLength(ref EncryptedBuf, EncLen);
			if (!EstTmp)
			{
				if (!EncryptContent(Out, ref EncryptedBuf, ref EncLen, FCRLEncryptionAlgorithm, key, iv))
				{
					Result = 7948;
					return Result;
				}
				SBUtils.__Global.SetLength(ref EncryptedBuf, EncLen);
			}
			
			TopLevel = new TElPKCS7Message();
			try
			{
				TopLevel.ContentType = TSBPKCS7ContentType.ctEncryptedData;
				TopLevel.EncryptedData.EncryptedContent.ContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
				TopLevel.EncryptedData.EncryptedContent.ContentEncryptionAlgorithm = OID;
				TopLevel.EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = Buf;
				TopLevel.EncryptedData.EncryptedContent.EncryptedContent = EncryptedBuf;
				if (!TopLevel.SaveToBuffer(ref OutBuffer, ref OutSize))
					Result = 7948;
				else
					Result = 0;
			}
			finally
			{
				object TopLevelObj = TopLevel; 
				SBUtils.__Global.FreeAndNil(ref TopLevelObj); 
				TopLevel = TopLevelObj as TElPKCS7Message;
			}
			if (EstTmp)
			{
				OutSize = OutSize + 64;
			}
			return Result;
		}
		//---------------------------------------------------------------------------
		protected int SaveMACData(byte[] Buffer, TElASN1ConstrainedTag Tag)
		{
			// Fills Tag with MacData: a DigestInfo naming SHA-1, a 20-byte random salt and
			// FIterations as an INTEGER. The MAC key is derived with id 3 and 20 bytes and used
			// with hash id 29441 over Buffer. The result goes into the digest tag created earlier,
			// so the field order stays DigestInfo, salt, iterations. Always returns 0.
			TElASN1SimpleTag I, DigestValue;
			Tag.TagId = 48;
			TElASN1ConstrainedTag MAC = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			TElASN1ConstrainedTag Digest;
			MAC.TagId = 48;
			Digest = MAC.GetField(MAC.AddField(true)) as TElASN1ConstrainedTag;
			Digest.TagId = 48;
			byte[] SaltBuf, tmp, Key = default(byte[]);
			SBUtils.__Global.SetLength(ref Key, 0);
			TElHashFunction HF;
			TElHMACKeyMaterial KeyMaterial;
			TBufferTypeConst Sha1Oid = SBConstants.__Global.SB_OID_SHA1;
			SBPKCS7.__Global.SaveAlgorithmIdentifier(Digest, Sha1Oid.Data, Key, 0, true);
			DigestValue = MAC.GetField(MAC.AddField(false)) as TElASN1SimpleTag;
			DigestValue.TagId = 4;
			SaltBuf = FRandom.Generate(20);
			I = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			I.TagId = 4;
			I.Content = SBUtils.__Global.CloneBuffer(SaltBuf);
			I = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			I.TagId = 2;
			I.Content = __Global.IntToBuf(FIterations);
			// Unlike the readers, the writer always derives with the false variant, so an empty
			// password is written without its terminator bytes.
			Key = DeriveKeyFromPassword(FPassword, SaltBuf, 3, 28929, FIterations, 20, false);
			KeyMaterial = new TElHMACKeyMaterial((TElCustomCryptoProvider)null);
			KeyMaterial.Key = Key;
			HF = new TElHashFunction(29441, KeyMaterial);
			TElHashFunction HashFunction = HF; 
			byte[] Data = Buffer; 
			int DataOffset = 0; 
			byte[] DataSource = Buffer;
			int DataLength;
			if (DataSource != null)
			{
				DataLength = DataSource.Length;
			}
			else
			{
				DataLength = 0;
			}
			HashFunction.Update(Data, DataOffset, DataLength);
			tmp = HF.Finish();
			object HFObj = HF; 
			SBUtils.__Global.FreeAndNil(ref HFObj); 
			HF = HFObj as TElHashFunction;
			object KeyMaterialObj = KeyMaterial; 
			SBUtils.__Global.FreeAndNil(ref KeyMaterialObj); 
			KeyMaterial = KeyMaterialObj as TElHMACKeyMaterial;
			DigestValue.Content = SBUtils.__Global.CloneBuffer(tmp);
            return 0;
		}
		//---------------------------------------------------------------------------
		protected bool ComposeDSAPrivateKey(byte[] X, TElX509Certificate Certificate, ref byte[] OutBuffer,
			ref int OutSize)
		{			
			// Builds a full DSA private key SEQUENCE of the INTEGERs 0, p, q, g, y and x from the
			// certificate's DSS parameters and X, a DER buffer holding one INTEGER. Returns false
			// when the certificate's algorithm id is not 4, X is not a single INTEGER, or any
			// parameter comes back empty. Otherwise it returns SaveToBuffer's result, which works
			// size-then-fill through OutBuffer and OutSize.
			TElASN1ConstrainedTag Tag;
			TElASN1SimpleTag Tag1;
			byte[] P = null, Q = null, G = null, Y = null, Res;
			int iPLen = default(int), iQLen = default(int), iGLen = default(int), iYLen = default(int);
			bool Result = false;
			if (Certificate.PublicKeyAlgorithm != 4)
				return Result;
			
			Tag = new TElASN1ConstrainedTag();
			Tag.LoadFromBuffer(X);
			if (Tag.Count != 1 || Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 2))
				return Result;
			
			Res = SBUtils.__Global.CloneBuffer((Tag.GetField(0) as TElASN1SimpleTag).Content);
			iPLen = 0;
			iQLen = 0;
			iGLen = 0;
			iYLen = 0;
			SBUtils.__Global.SetLength(ref P, iPLen);
			SBUtils.__Global.SetLength(ref Q, iQLen);
			SBUtils.__Global.SetLength(ref G, iGLen);
			SBUtils.__Global.SetLength(ref Y, iYLen);
			Certificate.GetDSSParams(ref P, ref iPLen, ref Q, ref iQLen, ref G, ref iGLen, ref Y, ref iYLen);
			// The first GetDSSParams call only reports lengths; a zero length means the
			// certificate has no usable parameters.
			if ((iPLen <= 0) || (iQLen <= 0) || (iGLen <= 0) || (iYLen <= 0))
				return Result;
			
			SBUtils.__Global.SetLength(ref P, iPLen);
			SBUtils.__Global.SetLength(ref Q, iQLen);
			SBUtils.__Global.SetLength(ref G, iGLen);
			SBUtils.__Global.SetLength(ref Y, iYLen);
			Certificate.GetDSSParams(ref P, ref iPLen, ref Q, ref iQLen, ref G, ref iGLen, ref Y, ref iYLen);
			SBUtils.__Global.SetLength(ref P, iPLen);
			SBUtils.__Global.SetLength(ref Q, iQLen);
			SBUtils.__Global.SetLength(ref G, iGLen);
			SBUtils.__Global.SetLength(ref Y, iYLen);

			Tag = new TElASN1ConstrainedTag();
			Tag.TagId = 48;
			Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			Tag1.Content = SBUtils.__Global.GetByteArrayFromByte(0);
			Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			// A leading zero byte is inserted when the top bit is set, so the INTEGER reads as
			// positive: a first byte of 0xC3 becomes 00 C3 and the value grows by one byte. q, g,
			// y and x get the same treatment.
			if (P[0] >= 128)
			{
				byte[] PSource = P;
				int PLength;
				if (PSource != null)
				{
					PLength = PSource.Length;
				}
				else
				{
					PLength = 0;
				}
				SBUtils.__Global.SetLength(ref P, PLength + 1);
				SBUtils.__Global.Move(P, 0, P, 1, P.Length - 1);
				P[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(P);
			Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			if (Q[0] >= 128)
			{
				byte[] QSource = Q;
				int QLength;
				if (QSource != null)
				{
					QLength = QSource.Length;
				}
				else
				{
					QLength = 0;
				}
				SBUtils.__Global.SetLength(ref Q, QLength + 1);
				SBUtils.__Global.Move(Q, 0, Q, 1, Q.Length - 1);
				Q[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(Q);
			Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			if (G[0] >= 128)
			{
				byte[] GSource = G;
				int GLength;
				if (GSource != null)
				{
					GLength = GSource.Length;
				}
				else
				{
					GLength = 0;
				}
				SBUtils.__Global.SetLength(ref G, GLength + 1);
				SBUtils.__Global.Move(G, 0, G, 1, G.Length - 1);
				G[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(G);
			Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			if (Y[0] >= 128)
			{
				byte[] YSource = Y;
				int YLength;
				if (YSource != null)
				{
					YLength = YSource.Length;
				}
				else
				{
					YLength = 0;
				}
				SBUtils.__Global.SetLength(ref Y, YLength + 1);
				SBUtils.__Global.Move(Y, 0, Y, 1, Y.Length - 1);
				Y[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(Y);
			Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			if (Res[0] >= 128)
			{
				byte[] ResSource = Res;
				int ResLength;
				if (ResSource != null)
				{
					ResLength = ResSource.Length;
				}
				else
				{
					ResLength = 0;
				}
				SBUtils.__Global.SetLength(ref Res, ResLength + 1);
				SBUtils.__Global.Move(Res, 0, Res, 1, Res.Length - 1);
				Res[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(Res);
			return Tag.SaveToBuffer(ref OutBuffer, ref OutSize);
		}
		//---------------------------------------------------------------------------
		protected bool DecomposeDSAPrivateKey(byte[] KeyBlob, ref byte[] PrivateKey,
			ref int PrivateKeySize, ref byte[] Params, ref int ParamsSize)
		{
			// Splits a DSA private key blob into a parameter SEQUENCE of the INTEGERs p, q and g,
			// written to Params, and a lone INTEGER x, written to PrivateKey, both padded for
			// sign. Returns false when any decoded length is zero or the second decode fails.
			byte[] P = null, Q = null, G = null, Y = null, X = null;
			int PLen = 0, QLen = 0, GLen = 0, YLen = 0, XLen = 0;
			SBUtils.__Global.SetLength(ref P, PLen);
			SBUtils.__Global.SetLength(ref Q, QLen);
			SBUtils.__Global.SetLength(ref G, GLen);
			SBUtils.__Global.SetLength(ref Y, YLen);
			SBUtils.__Global.SetLength(ref X, XLen);
			// The first decode only reports lengths into the empty buffers; the second fills the
			// resized ones.
			SBDSA.__Global.DecodePrivateKey(KeyBlob, P, ref PLen,
				ref Q, ref QLen, ref G, ref GLen, ref Y, ref YLen, ref X, ref XLen);
			if ((PLen <= 0) || (QLen <= 0) || (GLen <= 0) || (XLen <= 0) || (YLen <= 0))
				return false;
			SBUtils.__Global.SetLength(ref P, PLen);
			SBUtils.__Global.SetLength(ref Q, QLen);
			SBUtils.__Global.SetLength(ref G, GLen);
			SBUtils.__Global.SetLength(ref Y, YLen);
			SBUtils.__Global.SetLength(ref X, XLen);
			bool Result = SBDSA.__Global.DecodePrivateKey(KeyBlob, P, ref PLen,
				ref Q, ref QLen, ref G, ref GLen, ref Y, ref YLen, ref X, ref XLen);
			if (!Result)
				return Result;
			SBUtils.__Global.SetLength(ref P, PLen);
			SBUtils.__Global.SetLength(ref Q, QLen);
			SBUtils.__Global.SetLength(ref G, GLen);
			SBUtils.__Global.SetLength(ref Y, YLen);
			SBUtils.__Global.SetLength(ref X, XLen);
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			Tag.TagId = 48;
			TElASN1SimpleTag Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			if (P[0] >= 128)
			{
				byte[] PSource = P;
				int PLength;
				if (PSource != null)
				{
					PLength = PSource.Length;
				}
				else
				{
					PLength = 0;
				}
				SBUtils.__Global.SetLength(ref P, PLength + 1);
				SBUtils.__Global.Move(P, 0, P, 1, P.Length - 1);
				P[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(P);
			Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			if (Q[0] >= 128)
			{
				byte[] QSource = Q;
				int QLength;
				if (QSource != null)
				{
					QLength = QSource.Length;
				}
				else
				{
					QLength = 0;
				}
				SBUtils.__Global.SetLength(ref Q, QLength + 1);
				SBUtils.__Global.Move(Q, 0, Q, 1, Q.Length - 1);
				Q[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(Q);
			Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			Tag1.TagId = 2;
			if (G[0] >= 128)
			{
				byte[] GSource = G;
				int GLength;
				if (GSource != null)
				{
					GLength = GSource.Length;
				}
				else
				{
					GLength = 0;
				}
				SBUtils.__Global.SetLength(ref G, GLength + 1);
				SBUtils.__Global.Move(G, 0, G, 1, G.Length - 1);
				G[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(G);
			// x is encoded as a standalone INTEGER, not as part of the SEQUENCE.
			Tag1 = new TElASN1SimpleTag();
			Tag1.TagId = 2;
			if (X[0] >= 128)
			{
				byte[] XSource = X;
				int XLength;
				if (XSource != null)
				{
					XLength = XSource.Length;
				}
				else
				{
					XLength = 0;
				}
				SBUtils.__Global.SetLength(ref X, XLength + 1);
				SBUtils.__Global.Move(X, 0, X, 1, X.Length - 1);
				X[0] = 0;
			}
			Tag1.Content = SBUtils.__Global.CloneBuffer(X);
			Result = Tag.SaveToBuffer(ref Params, ref ParamsSize);
			// Both encodings are always attempted, so both sizes are reported even when the first
			// buffer is too small; the result is true only if both succeed.
			return Tag1.SaveToBuffer(ref PrivateKey, ref PrivateKeySize) && Result;
		}
		//---------------------------------------------------------------------------
		protected string GetPassword()
		{
			return this.FPassword;
		}
		//---------------------------------------------------------------------------
		protected void SetPassword(string Value)
		{
			this.FPassword = Value;
		}
	
		public TElPKCS12Message()
		{
			// Creates empty storages and lists and seeds FRandom from a 16-byte block: the tick
			// count at offsets 0 and 12 and the current time as an OLE date at offset 4. Defaults
			// are the workaround on, certificates and CRLs under id 29189 (RC2 with a 5-byte key),
			// keys under 29187 (3DES), one iteration and no crypto provider manager.
			double Time;
			uint r;
			byte[] Temp = new byte[16];
			
			FPrivateKeys = new ArrayList();
			FPrivateKeyParams = new ArrayList();
			FPrivateKeyAlgorithms = new ArrayList();
			FCertificates = new TElMemoryCertStorage((Component)null);
			FCRLs = new TElMemoryCRLStorage();
			FRandom = new TElRandom();
			r = (uint)Environment.TickCount;
			Time = DateTime.Now.ToOADate();
			SBUtils.__Global.Move(BitConverter.GetBytes(r), 0, Temp, 0, 4);
			SBUtils.__Global.Move(BitConverter.GetBytes(Time), 0, Temp, 4, 8);
			SBUtils.__Global.Move(BitConverter.GetBytes(r), 0, Temp, 12, 4);
			FRandom.Randomize(Temp);

			FDisposed = false;
			FUseEmptyPasswordWorkaround = true;
			FCertEncryptionAlgorithm = 29189;
			FCRLEncryptionAlgorithm = 29189;
			FKeyEncryptionAlgorithm = 29187;
			FIterations = 1;
			FCryptoProviderManager = null;
		}
    
		public virtual void Dispose()
		{
			// Frees the storages, the key lists and the random generator once; FDisposed makes
			// later calls do nothing. FCryptoProviderManager is left alone.
			if (!FDisposed)
			{
				object Obj = FCertificates; 
				SBUtils.__Global.FreeAndNil(ref Obj); 
				FCertificates = Obj as TElMemoryCertStorage;
				Obj = FCRLs; 
				SBUtils.__Global.FreeAndNil(ref Obj); 
				FCRLs = Obj as TElMemoryCRLStorage;
				Obj = FPrivateKeys; 
				SBUtils.__Global.FreeAndNil(ref Obj); 
				FPrivateKeys = Obj as ArrayList;
				Obj = FPrivateKeyParams; 
				SBUtils.__Global.FreeAndNil(ref Obj); 
				FPrivateKeyParams = Obj as ArrayList;
				Obj = FPrivateKeyAlgorithms; 
				SBUtils.__Global.FreeAndNil(ref Obj); 
				FPrivateKeyAlgorithms = Obj as ArrayList;
				Obj = FRandom; 
				SBUtils.__Global.FreeAndNil(ref Obj); 
				FRandom = Obj as TElRandom;
				FDisposed = true;
			}
		}
		
		public int LoadFromBuffer(byte[] Buffer)
		{
			// Replaces the instance's contents with those parsed from Buffer. The outer value must
			// be one SEQUENCE of 2 or 3 elements: the INTEGER version 3, a ContentInfo of type
			// data carrying the AuthenticatedSafe, and optional MacData. Bags are processed before
			// the MAC is checked, so a MAC failure returns its code with the storages already
			// filled. Each certificate is then paired with the first key that matches it. Returns
			// the first non-zero code, or 0.
			int Result;
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag Tag1;
			TElASN1SimpleTag Tag2;
			int r;
			byte[] ContentType = default(byte[]), Temp = null, Temp1 = null;
			bool Success;
			SBUtils.__Global.CheckLicenseKey();
			// Earlier contents are cleared first, so a failed load leaves only what was parsed
			// before the failure.
			while (FCertificates.Count > 0)
			{
				FCertificates.Remove(0);
			}
			FCRLs.Clear();
			FPrivateKeys.Clear();
			FPrivateKeyParams.Clear();
			FPrivateKeyAlgorithms.Clear();
			if (!Tag.LoadFromBuffer(Buffer))
			{
				Result = 7937;
				return Result;
			}
			if (Tag.Count != 1)
			{
				Result = 7938;
				return Result;
			}
			if (!Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 48))
			{
				Result = 7939;
				return Result;
			}
			Tag1 = Tag.GetField(0) as TElASN1ConstrainedTag;
			if ((Tag1.Count > 3) || (Tag1.Count < 2))
			{
				Result = 7939;
				return Result;
			}
			if (Tag1.GetField(0).IsConstrained || (Tag1.GetField(0).TagId != 2))
			{
				Result = 7939;
				return Result;
			}
			Tag2 = Tag1.GetField(0) as TElASN1SimpleTag;
			// The version must be the single byte 3; anything else gives 7940.
			if (!SBUtils.__Global.CompareContent(Tag2.Content, (TBufferTypeConst)'\u0003'))
			{
				Result = 7940;
				return Result;
			}
			if (!Tag1.GetField(1).IsConstrained || (Tag1.GetField(1).TagId != 48))
			{
				Result = 7939;
				return Result;
			}
			r = 0;
			SBUtils.__Global.SetLength(ref Temp, r);
			// ProcessContentInfo is called size-then-fill: the first call reports r, Temp is
			// sized, and the second call fills it and is the one whose result is checked.
			SBPKCS7.__Global.ProcessContentInfo(Tag1.GetField(1) as TElASN1ConstrainedTag, ref Temp, ref r, ref ContentType);
			SBUtils.__Global.SetLength(ref Temp, r);
			if (!SBPKCS7.__Global.ProcessContentInfo(Tag1.GetField(1) as TElASN1ConstrainedTag, ref Temp, ref r, ref ContentType))
			{
				Result = 7941;
				return Result;
			}
			if (!SBUtils.__Global.CompareContent(ContentType, SBPKCS7.__Global.SB_OID_PKCS7_DATA))
			{
				Result = 7941;
				return Result;
			}
			SBUtils.__Global.SetLength(ref Temp, r);
			Result = ProcessAuthenticatedSafe(Temp);
			if (Result != 0)
			{
				return Result;
			}
			if (Tag1.Count == 3)
			{
				if (!Tag1.GetField(2).IsConstrained)
				{
					Result = 7939;
					return Result;
				}
				// The MAC covers Temp, the AuthenticatedSafe bytes just parsed; without MacData no
				// MAC is checked.
				Result = ProcessMACData(Tag1.GetField(2) as TElASN1ConstrainedTag, Temp);
				if (Result != 0)
				{
					return Result;
				}
			}
			int LastCert = FCertificates.Count - 1; 
			int FirstCert = 0; 
			if (FirstCert <= LastCert)
			{
				int SafeItem = FirstCert;
				do
				{
					int LastKey = FPrivateKeys.Count - 1; 
					int FirstKey = 0; 
					if (FirstKey <= LastKey)
					{
						int KeyItem = FirstKey;
						do
						{
							// Keys are tried in list order and the first match stops the search.
							// Keys are never removed, so one key can be attached to several
							// certificates.
							Success = KeyCorresponds(FCertificates[SafeItem], FPrivateKeys[KeyItem] as byte[]);
							if (Success)
							{
								FCertificates[SafeItem].LoadKeyFromBuffer(FPrivateKeys[KeyItem] as byte[]);
								break;
							}
							// The DSA writer stores only X (see SaveShroudedKeyBag), so for DSA
							// certificates a non-matching key is rebuilt from the certificate's
							// parameters with ComposeDSAPrivateKey. When that works it is loaded
							// without a further match check.
							if (!Success && (FCertificates[SafeItem].PublicKeyAlgorithm == 4))
							{
								r = 0;
								SBUtils.__Global.SetLength(ref Temp1, r);
								this.ComposeDSAPrivateKey(FPrivateKeys[KeyItem] as byte[], 
									FCertificates[SafeItem], ref Temp1, ref r);
								SBUtils.__Global.SetLength(ref Temp1, r);
								if (this.ComposeDSAPrivateKey(FPrivateKeys[KeyItem] as byte[], 
									FCertificates[SafeItem], ref Temp1, ref r))
								{
									SBUtils.__Global.SetLength(ref Temp1, r);
									FCertificates[SafeItem].LoadKeyFromBuffer(Temp1);
									break;
								}
							}
							KeyItem++;
						}
						while (KeyItem <= LastKey);
					}
					SafeItem++;
				}
				while (SafeItem <= LastCert);
			}
			// Pairing failures are not reported; certificates without a matching key simply stay
			// without one.
			return 0;
		}

		public int SaveToBuffer(out byte[] Buffer)
		{
			// Two-pass wrapper. The first call with a null buffer runs in estimation mode and
			// returns 7956 with the needed size in r; the buffer is then allocated and the real
			// pass run. Any other first result, including errors from the bag writers, is returned
			// directly.
			int r = 0;
			Buffer = null;
			int ret = this.SaveToBuffer(ref Buffer, ref r);
		    if (ret == 7956)
		    {
    		    SBUtils.__Global.SetLength(ref Buffer, r);
    		    ret = this.SaveToBuffer(ref Buffer, ref r);
			    SBUtils.__Global.SetLength(ref Buffer, r);
			}
			return ret;
		}
		
		public int SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			int Result;
			// A null buffer or zero size starts estimation mode for the whole pass; the bag
			// writers then skip derivation and encryption, and that pass's random salts are
			// discarded.
			FEstimatingSize = ((Buffer == null) || (Size == 0));
			// Reset on every pass so the estimation and the real pass number their local key IDs
			// identically.
			FLastKeyId = 0x01000001;
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag Tag1, Tag2;
			TElASN1SimpleTag Tag3;
			try
			{
				Tag.TagId = 48;
				Tag3 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
				// Version INTEGER 3, the only value LoadFromBuffer accepts.
				Tag3.Content = SBUtils.__Global.GetByteArrayFromByte(3);
				Tag3.TagId = 2;
				Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				Tag2 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				// Tag1 becomes the AuthenticatedSafe ContentInfo and Tag2 the MacData, in that
				// field order.
				Result = this.SaveAuthenticatedSafe(Tag1, Tag2);
				if (Result != 0)
				{
					return Result;
				}
				// A failed final encoding gives 7956, which the two-pass wrapper treats as the cue
				// to allocate and retry.
				if (Tag.SaveToBuffer(ref Buffer, ref Size))
					Result = 0;
				else
					Result = 7956;
			}
			finally
			{
				object TagObj = Tag; 
				SBUtils.__Global.FreeAndNil(ref TagObj); 
				Tag = TagObj as TElASN1ConstrainedTag;
			}
			return Result;
		}

		/// <summary>
		/// Values below 2 still give one hash per derivation block, as CalculateHashSHA1 shows.
		/// </summary>
		public int Iterations
		{
			get { return FIterations; }
			set { FIterations = value; }
		}

		
		/// <summary>
		/// Read at each load and save rather than kept in derived form, so a change between calls
		/// takes effect at the next call.
		/// </summary>
		public string Password
		{
			get { return GetPassword(); }
			set { SetPassword(value); }
		}

		
		public TElMemoryCertStorage Certificates
		{
			get { return FCertificates; }
		}

		
		public TElMemoryCRLStorage CRLs
		{
			get { return FCRLs; }
		}

		
		/// <summary>
		/// Must be an id that has an OID from GetOIDByPBEAlgorithm and sizes in GetKeyAndIVLengths,
		/// or saving a key returns 7947 or 7948 respectively.
		/// </summary>
		public int KeyEncryptionAlgorithm
		{
			get { return this.FKeyEncryptionAlgorithm; }
			set { this.FKeyEncryptionAlgorithm = value; }
		}

		
		public int CertEncryptionAlgorithm
		{
			get { return this.FCertEncryptionAlgorithm; }
			set { FCertEncryptionAlgorithm = value; }
		}

		
		public int CRLEncryptionAlgorithm
		{
			get { return this.FCRLEncryptionAlgorithm; }
			set { this.FCRLEncryptionAlgorithm = value; }
		}

		
		/// <summary>
		/// Only affects reading; the writers always derive with the workaround off.
		/// </summary>
		public bool UseEmptyPasswordWorkaround
		{
			get { return FUseEmptyPasswordWorkaround; }
			set { FUseEmptyPasswordWorkaround = value; }
		}

		
		/// <summary>
		/// Handed to each certificate loaded from a cert bag during LoadFromBuffer.
		/// </summary>
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
	}
}
