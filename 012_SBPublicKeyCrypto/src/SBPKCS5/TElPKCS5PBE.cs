/*
 * Implements PKCS#5 password-based encryption in two schemes. The older scheme derives 16 bytes by
 * repeated hashing and splits them into an 8-byte key and an 8-byte IV. The newer scheme derives a
 * key with PBKDF2 over HMAC-SHA1 and takes the IV from the parameters. An object is built either
 * by parsing an algorithm OID and its DER parameters, or by choosing a cipher; in the second case
 * a random salt, a random IV and 2048 iterations are generated and encoded into
 * EncryptionAlgorithmParams. Both routes fill the same private fields, which Encrypt and Decrypt
 * later read to derive the key and drive a cipher from TElSymmetricCryptoFactory. FIndex is a row
 * number into several parallel tables in __Global, so one row's OID, scheme, hash and block cipher
 * belong together.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBRandom;
using SBRC2;
using SBASN1Tree;
using SBASN1;
using SBPKCS7;
using SBHashFunction;
using SBSymmetricCrypto;
using SBCryptoProv;
using Global = SBUtils.__Global;

namespace SBPKCS5
{
	/// <summary>
	/// PKCS#5 PBE scheme.
	/// </summary>
	/// <remarks>
	/// A TElPKCS5PBE object provides encryption functionality using password-based encryption schemes (PBE).
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS5PBE
	{
		/// <summary>
		/// DER tag bytes: INTEGER and OCTET STRING are universal tags 2 and 4, and 48 is SEQUENCE
		/// with the constructed bit set, which is why the SEQUENCE checks pass true to CheckType.
		/// </summary>
		private const byte SB_ASN1_INTEGER = 2;
		private const byte SB_ASN1_OCTETSTRING = 4;
		private const byte SB_ASN1_SEQUENCE = 48;

		/// <summary>
		/// Internal algorithm ids, compared with the result of Global.GetAlgorithmByOID and handed
		/// to the symmetric factory; SB_ALGORITHM_UNKNOWN is the no-match result.
		/// </summary>
		private const int SB_ALGORITHM_CNT_DESCBC = 28674;
		private const int SB_ALGORITHM_CNT_3DESCBC = 28675;
		private const int SB_ALGORITHM_CNT_RC2CBC = 28676;
		private const int SB_ALGORITHM_CNT_AES128CBC = 28677;
		private const int SB_ALGORITHM_CNT_AES192CBC = 28678;
		private const int SB_ALGORITHM_CNT_AES256CBC = 28679;
		private const int SB_ALGORITHM_UNKNOWN = 32767;
		private const int SB_ALGORITHM_DGST_SHA1 = 28929;
		private const int SB_ALGORITHM_MAC_HMACSHA1 = 29441;

		/// <summary>
		/// Scheme ids as stored in SB_PKCS5_PBES_FUNCTIONS, on which Encrypt and Decrypt dispatch,
		/// and key-derivation ids kept in FKeyDerivationFunction, of which the PBES2 paths accept
		/// only PBKDF2.
		/// </summary>
		private const int SB_PKCS5_PBE_ID_PBES1 = 29249;
		private const int SB_PKCS5_PBE_ID_PBES2 = 29250;
		private const int SB_PKCS5_PARAMS_ID_PBKDF1 = 29265;
		private const int SB_PKCS5_PARAMS_ID_PBKDF2 = 29266;

		/// <summary>
		/// Global.FreeAndNil takes a ref object, so the reference is boxed into a local and
		/// whatever is left there is cast back, letting callers free typed locals inside finally
		/// blocks.
		/// </summary>
		private static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object tmp = Obj;
			Global.FreeAndNil(ref tmp);
			Obj = tmp as T;
		}

		/// <summary>
		/// Derives Size bytes for the older scheme by hashing password followed by salt, then
		/// rehashing the digest FIterationCount times in total, and finally truncating. Hash
		/// support problems surface as EElPKCS5UnsupportedError.
		/// </summary>
		private void DeriveKeyKDF1(byte[] Password, int Size, ref byte[] Key)
		{
			try 
			{
				// The digest must cover the request: a 160-bit digest gives 160 >> 3 = 20 bytes,
				// enough for the 16 bytes the PBES1 paths ask for, while a request for 24 would
				// throw.
				int HashSize = TElHashFunction.GetDigestSizeBits(this.FHashFunction, (TElCustomCryptoProvider)null);
				
				if ((HashSize >> 3) < Size) 
					throw new EElPKCS5InternalError("Digest too short");

				// This scheme accepts only an 8-byte salt and a positive count; a null salt counts
				// as length 0 and is rejected.
				if ((this.FSalt == null ? 0 : this.FSalt.Length) != 8 || this.FIterationCount <= 0)
					throw new EElPKCS5InvalidParameterError("Invalid salt or iteration count");
			}
			catch (EElHashFunctionUnsupportedError E)
			{
				throw new EElPKCS5UnsupportedError(E.Message);
			}

			TElHashFunction hashFnc;
			try 
			{
				hashFnc = new TElHashFunction(this.FHashFunction, (TElCustomCryptoProvider)null);
			}
			catch (EElHashFunctionUnsupportedError E)
			{
				throw new EElPKCS5UnsupportedError(E.Message);
			}
			
			byte[] derivedKey = null;
			try
			{
				derivedKey = (byte[])((TBufferTypeConst)Password + this.FSalt);

				// The same hash object is reused for every round, so Reset must come first or each
				// digest would include the previous rounds' data.
				for (int i = 0; i <= (this.FIterationCount - 1); i++) 
				{
					hashFnc.Reset();
					hashFnc.Update(derivedKey, 0, derivedKey == null ? 0 : derivedKey.Length);
					derivedKey = hashFnc.Finish();
				}
			}
			catch (Exception)
			{
				// Any failure while hashing is replaced by a generic internal error, so the
				// original exception text is not passed on.
				throw new EElPKCS5InternalError("Internal error");
			}
			finally
			{
				FreeAndNil(ref hashFnc);
			}

			// Truncates the final digest to Size, e.g. 20 bytes down to 16.
			Global.SetLength(ref derivedKey, Size);
			Key = derivedKey;
		}

		/// <summary>
		/// PBKDF2: the key is built from blocks T_i of hLen bytes, where T_i is the XOR of
		/// U_1..U_c, U_1 = PRF(password, salt || INT(i)) and each later U is the PRF of the
		/// previous U. Blocks are appended and the result is cut to Size.
		/// </summary>
		private void DeriveKeyKDF2(byte[] Password, int Size, ref byte[] Key)
		{
			int	hLen = 0;
			int	l = 0;
			byte[] T = null;
			try
			{
				hLen = this.FPseudoRandomFunctionSize;
				// Number of blocks, rounded up; hLen comes from FPseudoRandomFunctionSize and must
				// be nonzero, which both setters ensure by storing 20. For Size 32: (32 - 1) / 20
				// + 1 = 2 blocks, 40 bytes before truncation.
				l = (Size - 1) / hLen + 1;
			}
			catch (EElHashFunctionUnsupportedError e)
			{
				throw new EElPKCS5UnsupportedError(e.Message);
			}
			
			Global.SetLength(ref Key, 0);
			for (int i = 1; i <= l; i++) 
			{
				Global.SetLength(ref T, hLen);
				// T must start at zero because it accumulates the XOR of every U in this block.
				Global.FillChar(T, hLen, (byte)0, 0);
				// Block number i is appended as a 4-byte big-endian integer, so block 1 uses salt
				// followed by 00 00 00 01.
				byte[] u = (byte[])((TBufferTypeConst)this.FSalt + IntToBytesBE(i));
				for (int j = 0; j < this.FIterationCount; j++) 
				{
					// Each round feeds the previous output back in, chaining U_j from U_(j-1).
					u = PRF(Global.StringOfBytes(Password), u);
					for (int k = 0; k < (u == null ? 0 : u.Length); k++)
						T[k] ^= u[k];
				}
				Key = (byte[])((TBufferTypeConst)Key + T);
			}
			// Drops the excess of the last block, e.g. 40 bytes down to 32.
			Global.SetLength(ref Key, Size);
		}

		/// <summary>
		/// Linear search over the seven supported-OID table rows; returns the row used as FIndex,
		/// or -1 when the OID matches none.
		/// </summary>
		private int FindAlgIndexByOID(byte[] OID)
		{
			int result = -1;
				
			for (int i = 0; i <= 6; i++) 
			{
				if (Global.CompareContent(__Global.SB_PKCS5_SUPPORTED_OIDs[i], OID)) 
				{
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Parses SEQUENCE { OCTET STRING salt, INTEGER iterations } into FSalt and
		/// FIterationCount, requiring exactly two elements, an 8-byte salt and a positive count.
		/// </summary>
		private void ProcessPBES1Params(byte[] Params)
		{
			TElASN1ConstrainedTag root = new TElASN1ConstrainedTag();
			try
			{
				if (!root.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				if ((root.Count != 1 || !root.GetField(0).CheckType((byte)SB_ASN1_SEQUENCE, true)) ||
					(((TElASN1ConstrainedTag)root.GetField(0)).Count != 2) ||
					(!((TElASN1ConstrainedTag)root.GetField(0)).GetField(0).CheckType((byte)SB_ASN1_OCTETSTRING, false)) ||
					(!((TElASN1ConstrainedTag)root.GetField(0)).GetField(1).CheckType((byte)SB_ASN1_INTEGER, false)))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				FSalt = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)root.GetField(0)).GetField(0)).Content;
				FIterationCount = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)((TElASN1ConstrainedTag)root.GetField(0)).GetField(1));
				if ((this.FSalt == null ? 0 : this.FSalt.Length) != 8 || this.FIterationCount <= 0)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				// Hash and cipher come from the table row, so FIndex must already be set; the
				// constructor assigns it before calling this.
				FHashFunction = __Global.SB_PKCS5_HASH_FUNCTIONS[FIndex];
				FAlgorithm = __Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex];
			}
			finally
			{
				FreeAndNil(ref root);
			}
		}

		/// <summary>
		/// Parses SEQUENCE { AlgorithmIdentifier keyDerivation, AlgorithmIdentifier
		/// encryptionScheme }, rejecting any other shape before either identifier is interpreted.
		/// </summary>
		private void ProcessPBES2Params(byte[] Params)
		{
			TElASN1ConstrainedTag root = new TElASN1ConstrainedTag();
			try
			{
				if (!root.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
	
				if ((root.Count != 1 || !root.GetField(0).CheckType((byte)SB_ASN1_SEQUENCE, true)) ||
					(((TElASN1ConstrainedTag)root.GetField(0)).Count != 2) ||
					(!((TElASN1ConstrainedTag)root.GetField(0)).GetField(0).CheckType((byte)SB_ASN1_SEQUENCE, true)) ||
					(!((TElASN1ConstrainedTag)root.GetField(0)).GetField(1).CheckType((byte)SB_ASN1_SEQUENCE, true)))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
	
				byte[] foundOID = null, OIDParams = null;
				byte[] esOID = null, esParams = null;

				TElASN1ConstrainedTag tmp_0 = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)root.GetField(0)).GetField(0);
				if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(tmp_0, ref foundOID, ref OIDParams, false) != 0)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
	
				TElASN1ConstrainedTag tmp_1 = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)root.GetField(0)).GetField(1);
				if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(tmp_1, ref esOID, ref esParams, false) != 0)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				
				// Order matters: ProcessESParams runs second and assigns FKeyLength from the
				// cipher, replacing any keyLength read from the PBKDF2 parameters.
				ProcessKDFParams(foundOID, OIDParams);
				ProcessESParams(esOID, esParams);
			}
			finally
			{
				FreeAndNil(ref root);
			}
		}
		
		/// <summary>
		/// The older scheme's decryption: 16 derived bytes are split so that bytes 0-7 become the
		/// key and bytes 8-15 the IV, then the whole input is decrypted with the cipher chosen by
		/// FAlgorithm.
		/// </summary>
		private void DecryptPBES1(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] longKey = null;
			DeriveKeyKDF1(Global.BytesOfString(Password), 16, ref longKey);
			byte[] shortKey = null, shortIV = null;
			Global.SetLength(ref shortKey, 8);
			Global.SetLength(ref shortIV, 8);
			Global.Move(longKey, 0, shortKey, 0, 8);
			Global.Move(longKey, 8, shortIV, 0, 8);

			TElSymmetricKeyMaterial keyMaterial = null;
			TElSymmetricCryptoFactory factory = new TElSymmetricCryptoFactory();
			try
			{
				// The factory returns null for an algorithm it cannot build, which is reported as
				// unsupported before any key material is made.
				TElSymmetricCrypto crypto = factory.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);
				if (crypto == null)
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex])));
				keyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
				keyMaterial.Key = shortKey;
				keyMaterial.IV = shortIV;
				try
				{
					// Key material has to be attached before Decrypt; the crypto object is freed
					// in the inner finally, the factory and key material in the outer one.
					crypto.KeyMaterial = keyMaterial;
					crypto.Decrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					FreeAndNil(ref crypto);
				}
			}
			finally
			{
				FreeAndNil(ref factory);
				FreeAndNil(ref keyMaterial);
			}
		}

		/// <summary>
		/// The newer scheme's decryption: a key of FKeyLength bytes comes from PBKDF2, while the IV
		/// is the stored FIV taken from the parameters or generated by the constructor.
		/// </summary>
		private void DecryptPBES2(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] fullKey = null;
			if(FKeyDerivationFunction == SB_PKCS5_PARAMS_ID_PBKDF2)
				DeriveKeyKDF2(Global.BytesOfString(Password), FKeyLength, ref fullKey);
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(FKeyDerivationFunction)));
			TElSymmetricKeyMaterial keyMaterial = null;
			TElSymmetricCryptoFactory factory = new TElSymmetricCryptoFactory();
			try
			{
				TElSymmetricCrypto crypto = factory.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);
				if (crypto == null)
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex])));
				keyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
				keyMaterial.Key = fullKey;
				keyMaterial.IV = FIV;
				crypto.KeyMaterial = keyMaterial;
				try
				{
					crypto.Decrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					FreeAndNil(ref crypto);
				}
			}
			finally
			{
				FreeAndNil(ref keyMaterial);
				FreeAndNil(ref factory);
			}
		}

		/// <summary>
		/// Mirror of DecryptPBES1 with Encrypt; the same 16-byte derivation and 8/8 split give the
		/// same key and IV for the same password, salt and count.
		/// </summary>
		private void EncryptPBES1(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] longKey = null;
			DeriveKeyKDF1(Global.BytesOfString(Password), 16, ref longKey);
			byte[] shortKey = null, shortIV = null;
			Global.SetLength(ref shortKey, 8);
			Global.SetLength(ref shortIV, 8);
			Global.Move(longKey, 0, shortKey, 0, 8);
			Global.Move(longKey, 8, shortIV, 0, 8);

			TElSymmetricKeyMaterial keyMaterial = null;
			TElSymmetricCryptoFactory factory = new TElSymmetricCryptoFactory();
			try
			{
				TElSymmetricCrypto crypto = factory.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);
				if (crypto == null)
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex])));
				keyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
				keyMaterial.Key = shortKey;
				keyMaterial.IV = shortIV;
				try
				{
					crypto.KeyMaterial = keyMaterial;
					crypto.Encrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					FreeAndNil(ref crypto);
				}
			}
			finally
			{
				FreeAndNil(ref keyMaterial);
				FreeAndNil(ref factory);
			}
		}

		/// <summary>
		/// Mirror of DecryptPBES2 with Encrypt, using FKeyLength bytes of PBKDF2 output and FIV.
		/// </summary>
		private void EncryptPBES2(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] fullKey = null;
			if (FKeyDerivationFunction == SB_PKCS5_PARAMS_ID_PBKDF2)
				DeriveKeyKDF2(Global.BytesOfString(Password), FKeyLength, ref fullKey);
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(FKeyDerivationFunction)));
			TElSymmetricKeyMaterial keyMaterial = null;
			TElSymmetricCryptoFactory factory = new TElSymmetricCryptoFactory();
			try
			{
				TElSymmetricCrypto crypto = factory.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);
				if (crypto == null)
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex])));
				keyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
				keyMaterial.Key = fullKey;
				keyMaterial.IV = FIV;
				crypto.KeyMaterial = keyMaterial;

				try
				{
					crypto.Encrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					FreeAndNil(ref crypto);
				}
			}
			finally
			{
				FreeAndNil(ref keyMaterial);
				FreeAndNil(ref factory);
			}
		}

		/// <summary>
		/// Only the PBKDF2 OID is accepted; any other OID is reported in dotted form.
		/// </summary>
		private void ProcessKDFParams(byte[] OID, byte[] Params)
		{
			// key derivation function
			if (Global.CompareContent(SBConstants.__Global.SB_OID_PBKDF2, OID))
				ProcessPBKDF2Params(Params);
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.OIDToStr(OID)));
		}

		/// <summary>
		/// Parses PBKDF2 parameters in order: salt, iteration count, optional key length, optional
		/// PRF identifier. The index i advances only past elements that were consumed.
		/// </summary>
		private void ProcessPBKDF2Params(byte[] Params)
		{
			TElASN1ConstrainedTag root = new TElASN1ConstrainedTag();
			try
			{
				if (!root.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
	
				if (root.Count != 1 || !(root.GetField(0).CheckType((byte)SB_ASN1_SEQUENCE, true)))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
	
				TElASN1ConstrainedTag tmp = (TElASN1ConstrainedTag)root.GetField(0);
				int i = 0;
				if (i >= tmp.Count || !(tmp.GetField(i).CheckType((byte)SB_ASN1_OCTETSTRING, false)))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				// Unlike the older scheme, the salt length is not checked here.
				FSalt = ((TElASN1SimpleTag)tmp.GetField(i)).Content;
	
				i++;
				if (i >= tmp.Count || !(tmp.GetField(i).CheckType((byte)SB_ASN1_INTEGER, false)))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				FIterationCount = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)tmp.GetField(i));
				if (FIterationCount <= 0)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
				
				i++;
				// The optional key length is recognised by being an INTEGER in third place and
				// must be positive if present.
				if (i < tmp.Count && tmp.GetField(i).CheckType((byte)SB_ASN1_INTEGER, false))
				{
					FKeyLength = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)tmp.GetField(i));
					if (FKeyLength <= 0)
						throw new EElPKCS5InvalidParameterError("Invalid parameters");
					i++;
				}
				
				byte[] foundOID = null, OIDParams = null;
				// An optional PRF identifier must name HMAC-SHA1; its parameters are read but not
				// checked.
				if (i < tmp.Count && tmp.GetField(i).CheckType((byte)SB_ASN1_SEQUENCE, true))
				{
					if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(tmp.GetField(i), ref foundOID, ref OIDParams, false) != 0)
						throw new EElPKCS5InvalidParameterError("Invalid parameters");
					if (!Global.CompareContent(foundOID, SBConstants.__Global.SB_OID_RSA_HMACSHA1))
						throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.OIDToStr(foundOID)));
					i++;
				}
				
				// The PRF is set to HMAC-SHA1 with 20-byte output whether or not the identifier
				// was present.
				FPseudoRandomFunction = SB_ALGORITHM_MAC_HMACSHA1;
				FPseudoRandomFunctionSize = 20;
				
				// Any element left over after the recognised ones makes the parameters invalid.
				if (i < tmp.Count)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
			}
			finally
			{
				FreeAndNil(ref root);
			}
			// Set only once the whole structure has parsed without throwing.
			FKeyDerivationFunction = SB_PKCS5_PARAMS_ID_PBKDF2;
		}

		/// <summary>
		/// Reads the encryption scheme identifier: maps the OID to an internal cipher id, extracts
		/// the IV and key length in bytes, and stores these together with the OID itself.
		/// </summary>
		private void ProcessESParams(byte[] OID, byte[] Params)
		{
			byte[] IV = null;
			int EffectiveKeyLen = 0;
			int algorithmByOID = Global.GetAlgorithmByOID(OID, false);
			if (algorithmByOID == SB_ALGORITHM_UNKNOWN)
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.OIDToStr(OID)));
			if (algorithmByOID == SB_ALGORITHM_CNT_RC2CBC)
			{
				// When RC2 parameters fail to parse, the method returns without assigning
				// FKeyLength, FIV, FSymmetricAlgorithm or FAlgorithm.
				if (!SBRC2.__Global.ParseASN1Params(Params, ref IV, ref EffectiveKeyLen))
					return;
				// RC2 gives its effective key length in bits; shifting by 3 gives bytes, e.g. 128
				// becomes 16.
				EffectiveKeyLen >>= 3;
			}
			else
			{
				TElASN1ConstrainedTag root = new TElASN1ConstrainedTag();
				try
				{
					if (!root.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length))
						throw new EElPKCS5UnsupportedError("Invalid parameters");
					if (root.Count != 1 || !(root.GetField(0).CheckType((byte)SB_ASN1_OCTETSTRING, false)))
						throw new EElPKCS5UnsupportedError("Invalid parameters");
					// The other ciphers take the IV as a single OCTET STRING; it is copied so the
					// stored IV is not tied to the freed tag tree.
					IV = Global.CloneBuffer(((TElASN1SimpleTag)root.GetField(0)).Content);
				}
				finally
				{
					FreeAndNil(ref root);
				}

				// Fixed key sizes in bytes for the non-RC2 ciphers; any other recognised OID is
				// rejected.
				if (algorithmByOID == SB_ALGORITHM_CNT_DESCBC)
					EffectiveKeyLen = 8;
				else if (algorithmByOID == SB_ALGORITHM_CNT_3DESCBC)
					EffectiveKeyLen = 24;
				else if (algorithmByOID == SB_ALGORITHM_CNT_AES128CBC)
					EffectiveKeyLen = 16;
				else if (algorithmByOID == SB_ALGORITHM_CNT_AES192CBC)
					EffectiveKeyLen = 24;
				else if (algorithmByOID == SB_ALGORITHM_CNT_AES256CBC)
					EffectiveKeyLen = 32;
				else
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.OIDToStr(OID)));
			}

			// Fields are assigned only after every check has passed.
			FKeyLength = EffectiveKeyLen;
			FIV = IV;
			FSymmetricAlgorithm = OID;
			FAlgorithm = algorithmByOID;
		}

		/// <summary>
		/// Chooses the encoder by the scheme version set in the constructor.
		/// </summary>
		private byte[] WriteESParams()
		{
			if (FVersion == TSBPKCS5Version.sbP5v1)
				return WriteES1Params();
			else
				return WriteES2Params();
		}

		/// <summary>
		/// Encodes SEQUENCE { OCTET STRING salt, INTEGER iterations }, the same shape
		/// ProcessPBES1Params reads.
		/// </summary>
		private byte[] WriteES1Params()
		{
			TElASN1ConstrainedTag root = new TElASN1ConstrainedTag();
			try
			{
				root.TagId = 48;
				TElASN1SimpleTag entry = (TElASN1SimpleTag)root.GetField(root.AddField(false));
				entry.TagId = (byte)SB_ASN1_OCTETSTRING;
				entry.Content = FSalt;
				entry = (TElASN1SimpleTag)root.GetField(root.AddField(false));
				entry.TagId = (byte)SB_ASN1_INTEGER;
				SBASN1Tree.__Global.ASN1WriteInteger(entry, FIterationCount);
			
				int sz = 0;
				byte[] result = null;
				// Two-pass save: sz from the first call sizes the buffer, which the second call
				// then fills.
				root.SaveToBuffer(ref result, ref sz);
				Global.SetLength(ref result, sz);

				root.SaveToBuffer(ref result, ref sz);
				Global.SetLength(ref result, sz);

				return result;
			}
			finally
			{
				FreeAndNil(ref root);
			}
		}

		/// <summary>
		/// Encodes SEQUENCE { AlgorithmIdentifier(PBKDF2, SEQUENCE { salt, iterations,
		/// AlgorithmIdentifier(HMAC-SHA1) }), AlgorithmIdentifier(cipher OID, cipher params) }. No
		/// keyLength element is written, and only PBKDF2 can be encoded.
		/// </summary>
		private byte[] WriteES2Params()
		{
			TElASN1ConstrainedTag root = new TElASN1ConstrainedTag();
			try
			{
				root.TagId = 48;
				TElASN1ConstrainedTag entry;
				if (FKeyDerivationFunction == SB_PKCS5_PARAMS_ID_PBKDF2)
				{
					entry = (TElASN1ConstrainedTag)root.GetField(root.AddField(true));
					TElASN1ConstrainedTag params_RC5 = new TElASN1ConstrainedTag();
					byte[] buffer_RC5 = null;
					try
					{
						params_RC5.TagId = 48;
						TElASN1SimpleTag tag_RC5 = (TElASN1SimpleTag)params_RC5.GetField(params_RC5.AddField(false));
						tag_RC5.TagId = (byte)SB_ASN1_OCTETSTRING;
						tag_RC5.Content = FSalt;
						tag_RC5 = (TElASN1SimpleTag)params_RC5.GetField(params_RC5.AddField(false));
						tag_RC5.TagId = (byte)SB_ASN1_INTEGER;
						SBASN1Tree.__Global.ASN1WriteInteger(tag_RC5, FIterationCount);
						TElASN1ConstrainedTag algId_RC5 = (TElASN1ConstrainedTag)params_RC5.GetField(params_RC5.AddField(true));
						// The PRF identifier is written with empty parameters.
						SBPKCS7.__Global.SaveAlgorithmIdentifier(algId_RC5, (byte[])SBConstants.__Global.SB_OID_RSA_HMACSHA1, new byte[0], 0, true);
						int sz_RC5 = 0;
						params_RC5.SaveToBuffer(ref buffer_RC5, ref sz_RC5);
						Global.SetLength(ref buffer_RC5, sz_RC5);
						params_RC5.SaveToBuffer(ref buffer_RC5, ref sz_RC5);
						Global.SetLength(ref buffer_RC5, sz_RC5);
					}
					finally
					{
						FreeAndNil(ref params_RC5);
					}
					
					// The encoded PBKDF2 parameter sequence becomes the parameters of the first
					// identifier.
					SBPKCS7.__Global.SaveAlgorithmIdentifier(entry, (byte[])SBConstants.__Global.SB_OID_PBKDF2, buffer_RC5, 0, true);
				}
				else
					throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(FKeyDerivationFunction)));
				
				entry = (TElASN1ConstrainedTag)root.GetField(root.AddField(true));

				byte[] OIDParams = null;
				// RC2 parameters take the key length in bits, e.g. 16 bytes become 128.
				if (FAlgorithm == SB_ALGORITHM_CNT_RC2CBC)
					SBRC2.__Global.WriteASN1Params(FIV, FKeyLength * 8, ref OIDParams);
				else
					OIDParams = (byte[])((TBufferTypeConst)(char)SB_ASN1_OCTETSTRING + (char)(short)(FIV == null ? 0 : FIV.Length) + FIV);
				SBPKCS7.__Global.SaveAlgorithmIdentifier(entry, FSymmetricAlgorithm, OIDParams, 0, true);
	
				int sz = 0;
				byte[] result = null;
				root.SaveToBuffer(ref result, ref sz);
				Global.SetLength(ref result, sz);

				root.SaveToBuffer(ref result, ref sz);
				Global.SetLength(ref result, sz);
	
				return result;
			}
			finally
			{
				FreeAndNil(ref root);
			}
		}

		/// <summary>
		/// Dispatches on FPseudoRandomFunction; HMAC-SHA1 is the only PRF either setter stores.
		/// </summary>
		private byte[] PRF(string Password, byte[] Salt)
		{
			if (FPseudoRandomFunction == SB_ALGORITHM_MAC_HMACSHA1)
				return PRFHMACSHA1(Password, Salt);
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(FPseudoRandomFunction)));
		}

		/// <summary>
		/// Each call builds fresh HMAC key material from the password and a new hash object, so
		/// every PBKDF2 round runs one full HMAC over Salt, which is the previous U.
		/// </summary>
		private byte[] PRFHMACSHA1(string Password, byte[] Salt)
		{
			byte[] result;
			TElHMACKeyMaterial hmasKeyMaterial = new TElHMACKeyMaterial((TElCustomCryptoProvider)null);
			hmasKeyMaterial.Key = Global.BytesOfString(Password);
			TElHashFunction hmasFn = new TElHashFunction(SB_ALGORITHM_MAC_HMACSHA1, hmasKeyMaterial);
			hmasFn.Update(Salt, 0, Salt == null ? 0 : Salt.Length);
			result = hmasFn.Finish();
			
			FreeAndNil(ref hmasFn);
			FreeAndNil(ref hmasKeyMaterial);

			return result;
		}

		/// <summary>
		/// Builds the scheme from a received OID and its DER parameters. The OID fixes FIndex, and
		/// the table row's scheme id then selects the PBES1 or PBES2 parser; unknown OIDs throw.
		/// </summary>
		public TElPKCS5PBE(byte[] OID, byte[] Params)
		{
			FIndex = FindAlgIndexByOID(OID);
			if (FIndex < 0)
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.OIDToStr(OID)));
			
			FEncryptionAlgorithm = OID;
			FEncryptionAlgorithmParams = Params;
			
			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PKCS5_PBE_ID_PBES1)
			{
				ProcessPBES1Params(Params);
				FVersion = TSBPKCS5Version.sbP5v1;
			}
			else if(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PKCS5_PBE_ID_PBES2)
			{
				ProcessPBES2Params(Params);
				FVersion = TSBPKCS5Version.sbP5v2;
			}
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex])));
		}

		/// <summary>
		/// Builds a new scheme for encryption. Each supported cipher gets its key length, OID and
		/// id; the salt, the IV for PBES2, and the encoded parameters are then generated.
		/// </summary>
		public TElPKCS5PBE(int StreamAlg, int HashAlg, bool UseNewVersion = true)
		{
			if (UseNewVersion)
			{
				// Table row 6 supplies the OID, and it is also the row Encrypt and Decrypt look up
				// in SB_PKCS5_PBES_FUNCTIONS.
				FIndex = 6;
				switch (StreamAlg)
				{
					case SB_ALGORITHM_CNT_DESCBC:
						FKeyLength = 8;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_DESCBC;
						break;
					case SB_ALGORITHM_CNT_3DESCBC:
						FKeyLength = 24;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_EDE3_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_3DESCBC;
						break;
					case SB_ALGORITHM_CNT_RC2CBC:
						FKeyLength = 16;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_RC2_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_RC2CBC;
						break;
					case SB_ALGORITHM_CNT_AES128CBC:
						FKeyLength = 16;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_AES128_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_AES128CBC;
						break;
					case SB_ALGORITHM_CNT_AES192CBC:
						FKeyLength = 24;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_AES192_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_AES192CBC;
						break;
					case SB_ALGORITHM_CNT_AES256CBC:
						FKeyLength = 32;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_AES256_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_AES256CBC;
						break;
					default:
						throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(StreamAlg)));
				}
				
				FKeyDerivationFunction = SB_PKCS5_PARAMS_ID_PBKDF2;
				FPseudoRandomFunction = SB_ALGORITHM_MAC_HMACSHA1;
				FPseudoRandomFunctionSize = 20;
				FHashFunction = SB_ALGORITHM_DGST_SHA1;
				// AES ciphers get a 16-byte random IV, the others 8 bytes.
				int ivLen = (FAlgorithm == SB_ALGORITHM_CNT_AES128CBC || FAlgorithm == SB_ALGORITHM_CNT_AES192CBC || FAlgorithm == SB_ALGORITHM_CNT_AES256CBC) ? 16 : 8;
				Global.SetLength(ref FIV, ivLen);
				Global.SBRndGenerate(FIV, 0, ivLen);
				FVersion = TSBPKCS5Version.sbP5v2;
			}
			else
			{
				// The older scheme supports only DES and RC2, at table rows 2 and 5; it sets no IV
				// because key and IV both come from the derived bytes.
				switch (StreamAlg)
				{
					case SB_ALGORITHM_CNT_DESCBC:
						FKeyLength = 8;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_DESCBC;
						FIndex = 2;
						break;
					case SB_ALGORITHM_CNT_RC2CBC:
						FKeyLength = 16;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_RC2_CBC;
						FAlgorithm = SB_ALGORITHM_CNT_RC2CBC;
						FIndex = 5;
						break;
					default:
						throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(StreamAlg)));
				}
				FKeyDerivationFunction = SB_PKCS5_PARAMS_ID_PBKDF1;
				FHashFunction = SB_ALGORITHM_DGST_SHA1;
				FVersion = TSBPKCS5Version.sbP5v1;
			}
			// The OID published through EncryptionAlgorithmOID is read from the chosen table row.
			FEncryptionAlgorithm = (byte[])__Global.SB_PKCS5_SUPPORTED_OIDs[FIndex];
			FIterationCount = 2048;
			
			// An 8-byte salt satisfies the length check in DeriveKeyKDF1 as well as PBKDF2.
			Global.SetLength(ref FSalt, 8);
			Global.SBRndGenerate(FSalt, 0, 8);
			
			// Runs last, once salt, count, IV and algorithm fields are all set, because the
			// encoders read them.
			FEncryptionAlgorithmParams = WriteESParams();
		}

		/// <summary>
		/// Decrypts using the fields set at construction. Passing OutCount as 0 performs no
		/// decryption and only reports InCount as the output size.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			SBUtils.__Global.CheckLicenseKey();
			if (OutCount == 0)
				OutCount = InCount;
			else
				if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PKCS5_PBE_ID_PBES1)
				DecryptPBES1(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			else
				if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PKCS5_PBE_ID_PBES2)
				DecryptPBES2(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex])));
		}

		/// <summary>
		/// Encrypts using the fields set at construction. Passing OutCount as 0 only reports
		/// InCount + 32 as the output size, e.g. 100 input bytes give 132.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			SBUtils.__Global.CheckLicenseKey();
			if(OutCount == 0)
				OutCount = InCount + 32;
			else
			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PKCS5_PBE_ID_PBES1)
				EncryptPBES1(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			else
				if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == SB_PKCS5_PBE_ID_PBES2)
				EncryptPBES2(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			else
				throw new EElPKCS5UnsupportedError(string.Format("Unsupported algorithm: {0}", Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex])));
		}

		/// <summary>
		/// Checks membership in the seven-entry SB_PKCS5_SUPPORTED_ALGs table.
		/// </summary>
		public static bool IsAlgorithmSupported(int Alg)
		{
			bool result = false;
			for (int i = 0; i <= 6; i++)
			{
				if (Alg == __Global.SB_PKCS5_SUPPORTED_ALGs[i])
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Checks the OID against the same seven rows FindAlgIndexByOID searches.
		/// </summary>
		public static bool IsAlgorithmSupported(byte[] OID)
		{
			bool result = false;
			for (int i = 0; i <= 6; i++)
			{
				if (Global.CompareContent(OID, __Global.SB_PKCS5_SUPPORTED_OIDs[i]))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Maps a supported OID to the algorithm id in the same table row, or SB_ALGORITHM_UNKNOWN
		/// when none match.
		/// </summary>
		public static int GetAlgorithmByOID(byte[] OID)
		{
			int result = SB_ALGORITHM_UNKNOWN;
			for (int i = 0; i <= 6; i++)
			{
				if (Global.CompareContent(OID, __Global.SB_PKCS5_SUPPORTED_OIDs[i]))
				{
					result = __Global.SB_PKCS5_SUPPORTED_ALGs[i];
					break;
				}
			}
			return result;
		}

		public int Algorithm 
		{
			get {
				return FAlgorithm;
			}
		}
	
		public TSBPKCS5Version Version 
		{
			get {
				return FVersion;
			}
		}
	
		public byte[] EncryptionAlgorithmOID 
		{
			get {
				return FEncryptionAlgorithm;
			}
		}
	
		/// <summary>
		/// Either the parameters passed to the parsing constructor or the DER produced by
		/// WriteESParams.
		/// </summary>
		public byte[] EncryptionAlgorithmParams 
		{
			get {
				return FEncryptionAlgorithmParams;
			}
		}
		
		/// <summary>
		/// Big-endian 4-byte form of Value, most significant byte first: 1 gives 00 00 00 01.
		/// </summary>
		private byte[] IntToBytesBE(int Value)
		{
			byte[] result = null;
			Global.SetLength(ref result, 4);
			result[0] = (byte)(Value >> 24);
			result[1] = (byte)(Value >> 16 & 255);
			result[2] = (byte)(Value >> 8 & 255);
			result[3] = (byte)(Value & 255);
			return result;
		}

		/// <summary>
		/// Internal cipher id passed to the factory; FKeyLength is the cipher key size in bytes.
		/// </summary>
		int FAlgorithm;
		int FKeyLength;
		int FIterationCount;
		byte[] FSalt = null;
		int FKeyDerivationFunction;
		int FPseudoRandomFunction;
		int FPseudoRandomFunctionSize;
		int FHashFunction;
		/// <summary>
		/// Row into the parallel __Global tables; it must be valid before any dispatch in Encrypt
		/// or Decrypt.
		/// </summary>
		int FIndex;
		/// <summary>
		/// IV for the newer scheme only; the older scheme derives its IV.
		/// </summary>
		byte[] FIV = null;
		/// <summary>
		/// FEncryptionAlgorithm is the PBE scheme OID, while FSymmetricAlgorithm is the inner
		/// cipher OID written into the PBES2 parameters.
		/// </summary>
		byte[] FEncryptionAlgorithm = null;
		byte[] FEncryptionAlgorithmParams = null;
		byte[] FSymmetricAlgorithm = null;
		TSBPKCS5Version FVersion;
	};
}
