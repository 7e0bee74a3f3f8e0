/*
 * Converts keys between the ASN.1 encodings used by the RSA, DSA and GOST modules and
 * Microsoft-style key blobs. A blob is an 8-byte header (blob type, version 2, two zero bytes, a
 * 4-byte algorithm id) followed by an algorithm-specific body whose numbers are stored
 * byte-reversed, least significant byte first. ParseMSKeyBlob reads the header with
 * ParsePublicKeyStruc, then dispatches on blob type and algorithm id. It re-encodes the key
 * through EncodeRSAPublicKey, the RSA encoder, DSS2PrivateKey or a GOST key unwrap. The writers go
 * the other way: WriteMSKeyBlob sizes the output with EstimateBlobSize and hands the body to
 * WriteRSAPrivateKey or WriteDSSPrivateKey, while WriteMSKeyBlobEx adds a GOST path through
 * WriteCPGOSTPrivateKey. All entry points share one size protocol: OutSize carries the capacity in
 * and the byte count out, and a too-small buffer fails while reporting the needed size so the
 * caller can retry.
 */
using System;
using System.Runtime.InteropServices;
namespace SBMSKeyBlob
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// Error codes returned by ParseMSKeyBlob and its helpers, which return 0 on success; 8449
		/// means the first header byte is not one of the accepted blob types.
		/// </summary>
		public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_BLOB_TYPE = 8449;

		/// <summary>
		/// Returned for truncated input, nonzero reserved header bytes, a wrong body magic or body
		/// length, or a failed GOST unwrap.
		/// </summary>
		public const int SB_MSKEYBLOB_ERROR_INVALID_FORMAT = 8450;

		/// <summary>
		/// Returned when the second header byte is not 2.
		/// </summary>
		public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_VERSION = 8451;

		/// <summary>
		/// Returned when the output buffer or an encoder call cannot hold the result.
		/// </summary>
		public const int SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL = 8452;

		public const int SB_MSKEYBLOB_ERROR_NO_PRIVATE_KEY = 8453;

		public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_ALGORITHM = 8454;

		/// <summary>
		/// BlobType values taken by WriteMSKeyBlob and the public-key writer; other values produce
		/// no key body.
		/// </summary>
		public const int SB_KEY_BLOB_RSA = 1;

		public const int SB_KEY_BLOB_DSS = 2;

		/// <summary>
		/// Blob type codes; ParsePublicKeyStruc accepts exactly these four values in the first
		/// header byte, and the writers emit 6 for public and 7 for private blobs.
		/// </summary>
		internal const int MS_SIMPLEKEYBLOB = 1;

		internal const int MS_PUBLICKEYBLOB = 6;

		internal const int MS_PRIVATEKEYBLOB = 7;

		internal const int MS_PLAINTEXTKEYBLOB = 8;

		/// <summary>
		/// Version byte required in the second header byte and written by every writer.
		/// </summary>
		internal const int MS_VERSION = 2;

		/// <summary>
		/// Value of the first byte after the GOST magic; WriteMSKeyBlobEx writes it and
		/// ParseMSKeyBlob requires it.
		/// </summary>
		internal const int MS_CP_VERSION = 32;

		// Placeholder for the 32-byte key-encryption key used when wrapping GOST private keys.
		private static readonly byte[] CPKeyWrapKEK = new byte[32];

		// Placeholder for the 32-byte key-encryption key used when unwrapping GOST private keys.
		private static readonly byte[] CPKeyUnwrapKEK = new byte[32];

		/// <summary>
		/// Writes a public key blob for an RSA public key given in ASN.1 form at Buffer[StartIndex,
		/// StartIndex+Size): header, the 12-byte field from WriteRSAPUBKEY, then the modulus
		/// byte-reversed. Returns false with OutSize 0 for any BlobType other than 1, false with
		/// OutSize set to 1024 + 2*Size when the buffer is smaller, and true with OutSize equal to
		/// the bytes written.
		/// </summary>
		internal static bool WriteMSPublicKeyBlob(byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, byte BlobType)
		{
			int startOffset;
			int offset;
			int headerSize;
			int requiredSize;
			uint keyAlg;
			byte[] modulus = null;
			int index;
			byte[] exponent = null;
			int modulusSize;
			int exponentSize = 0;
			byte[] emptyBuffer = SBUtils.__Global.EmptyBuffer;
			uint pubExp;
			int shift;
			bool result = false;
			if (BlobType != 1)
			{
				OutSize = 0;
				return result;
			}
			// An upper bound, not an exact size: an input of 140 bytes asks for 1304.
			requiredSize = 1024 + Size * 2;
			if (requiredSize > OutSize)
			{
				OutSize = requiredSize;
				return result;
			}
			offset = OutStartIndex;
			startOffset = offset;
			// Header bytes: public blob type 6, version 2, two zero reserved bytes.
			OutBuffer[offset + 0] = 6;
			OutBuffer[offset + 1] = 2;
			OutBuffer[offset + 2] = 0;
			OutBuffer[offset + 3] = 0;
			if (BlobType == 2)
			{
				keyAlg = 2228224u;
			}
			else if (BlobType == 1)
			{
				keyAlg = 10747904u;
			}
			else
			{
				keyAlg = 0u;
			}
			// The id is written most significant byte first while ParsePublicKeyStruc reads it
			// least significant first, so 10747904 (0x00A40000) lands as 00 A4 00 00 and reads
			// back as 41984, the value ParseMSKeyBlob tests for RSA.
			OutBuffer[offset + 4] = (byte)(keyAlg >> 24);
			OutBuffer[offset + 5] = (byte)((keyAlg >> 16) & 255u);
			OutBuffer[offset + 6] = (byte)((keyAlg >> 8) & 255u);
			OutBuffer[offset + 7] = (byte)(keyAlg & 255u);
			offset += 8;
			if (keyAlg == 10747904u)
			{
				modulusSize = 0;
				// The first decode call only reports the modulus and exponent sizes; the arrays
				// are then sized and the call repeated to get the bytes.
				SBRSA.__Global.DecodePublicKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref modulus, ref modulusSize, ref exponent, ref exponentSize, ref emptyBuffer, true);
				SBUtils.__Global.SetLength(ref modulus, modulusSize);
				SBUtils.__Global.SetLength(ref exponent, exponentSize);
				if (!SBRSA.__Global.DecodePublicKey(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref modulus, ref modulusSize, ref exponent, ref exponentSize, ref emptyBuffer, true))
				{
					return result;
				}
				SBUtils.__Global.SetLength(ref modulus, modulusSize);
				// Leading zero bytes are dropped so the bit length counts only significant bytes:
				// a 129-byte modulus with a sign byte becomes 128 bytes, 1024 bits.
				modulus = SBUtils.__Global.TrimZeros(modulus);
				modulusSize = (modulus != null) ? modulus.Length : 0;
				pubExp = 0u;
				// Folds the big-endian exponent bytes into one integer: 01 00 01 gives 0x010001,
				// 65537.
				index = exponentSize - 1;
				shift = 0;
				while (index >= 0)
				{
					pubExp |= (uint)exponent[index] << shift;
					shift += 8;
					index--;
				}
				// headerSize passes the space available to WriteRSAPUBKEY and comes back as the 12
				// bytes it wrote.
				headerSize = 12;
				WriteRSAPUBKEY(6, (uint)(modulusSize * 8), pubExp, ref OutBuffer, offset, ref headerSize);
				offset += headerSize;
				// The modulus is stored reversed, least significant byte first.
				for (index = 0; index < modulusSize; index++)
				{
					OutBuffer[offset + index] = modulus[modulusSize - index - 1];
				}
				offset += modulusSize;
				OutSize = offset - startOffset;
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Writes a DSS public key blob from big-endian P, Q, G and Y: header, 4-byte magic,
		/// little-endian bit length of P, then P, a 20-byte Q, G and Y each as wide as P, all
		/// byte-reversed, followed by four 0xFF bytes and 20 zero bytes. Null arrays count as
		/// empty. OutSize follows the capacity protocol, with 1024 plus the four lengths as the
		/// bound.
		/// </summary>
		internal static bool WriteMSDSSPublicKeyBlob(byte[] P, byte[] Q, byte[] G, byte[] Y, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			int requiredSize;
			uint keyAlg;
			uint bitLen;
			uint keySize;
			int index;
			int last;
			int startIndex;
			int pSize = (P != null) ? P.Length : 0;
			int qSize = (Q != null) ? Q.Length : 0;
			int gSize = (G != null) ? G.Length : 0;
			int ySize = (Y != null) ? Y.Length : 0;
			requiredSize = 1024 + pSize + qSize + gSize + ySize;
			if (requiredSize > OutSize)
			{
				OutSize = requiredSize;
				return false;
			}
			startIndex = OutStartIndex;
			OutBuffer[OutStartIndex + 0] = 6;
			OutBuffer[OutStartIndex + 1] = 2;
			OutBuffer[OutStartIndex + 2] = 0;
			OutBuffer[OutStartIndex + 3] = 0;
			keyAlg = 2228224u;
			OutBuffer[OutStartIndex + 4] = (byte)(keyAlg >> 24);
			OutBuffer[OutStartIndex + 5] = (byte)((keyAlg >> 16) & 255u);
			OutBuffer[OutStartIndex + 6] = (byte)((keyAlg >> 8) & 255u);
			OutBuffer[OutStartIndex + 7] = (byte)(keyAlg & 255u);
			OutStartIndex += 8;
			OutBuffer[OutStartIndex + 0] = 68;
			OutBuffer[OutStartIndex + 1] = 83;
			OutBuffer[OutStartIndex + 2] = 83;
			OutBuffer[OutStartIndex + 3] = 49;
			index = 0;
			// Leading zeros of P are skipped so keySize is its significant length; a 129-byte P
			// starting with 0 gives a 128-byte width and 1024 bits.
			while (index < pSize && P[index] == 0)
			{
				index++;
			}
			keySize = (uint)(pSize - index);
			bitLen = keySize * 8;
			OutBuffer[OutStartIndex + 4] = (byte)(bitLen & 255u);
			OutBuffer[OutStartIndex + 5] = (byte)((bitLen >> 8) & 255u);
			OutBuffer[OutStartIndex + 6] = (byte)((bitLen >> 16) & 255u);
			OutBuffer[OutStartIndex + 7] = (byte)((bitLen >> 24) & 255u);
			OutStartIndex += 8;
			// Zeroes the P, Q, G and Y areas up front (3*keySize + 20 bytes), so a shorter Q, G or
			// Y leaves zero high-order bytes after its reversed copy.
			SBUtils.__Global.FillChar(OutBuffer, (int)(keySize * 3 + 20), 0, OutStartIndex);
			last = (int)(keySize - 1);
			for (index = 0; index <= last; index++)
			{
				OutBuffer[OutStartIndex + index] = P[pSize - index - 1];
			}
			OutStartIndex += (int)keySize;
			// Copies at most the 20 low-order bytes of Q; the Q field always advances by 20.
			last = (int)SBUtils.__Global.Min(19L, qSize - 1);
			for (index = 0; index <= last; index++)
			{
				OutBuffer[OutStartIndex + index] = Q[qSize - index - 1];
			}
			OutStartIndex += 20;
			// G and Y copy at most keySize low-order bytes each, and each field always takes
			// keySize bytes.
			last = (int)(SBUtils.__Global.Min(keySize, (uint)gSize) - 1u);
			for (index = 0; index <= last; index++)
			{
				OutBuffer[OutStartIndex + index] = G[gSize - index - 1];
			}
			OutStartIndex += (int)keySize;
			last = (int)(SBUtils.__Global.Min(keySize, (uint)ySize) - 1u);
			for (index = 0; index <= last; index++)
			{
				OutBuffer[OutStartIndex + index] = Y[ySize - index - 1];
			}
			OutStartIndex += (int)keySize;
			OutBuffer[OutStartIndex + 0] = byte.MaxValue;
			OutBuffer[OutStartIndex + 1] = byte.MaxValue;
			OutBuffer[OutStartIndex + 2] = byte.MaxValue;
			OutBuffer[OutStartIndex + 3] = byte.MaxValue;
			OutStartIndex += 4;
			SBUtils.__Global.FillChar(OutBuffer, 20, 0, OutStartIndex);
			OutStartIndex += 20;
			OutSize = OutStartIndex - startIndex;
			return true;
		}

		/// <summary>
		/// Parses a blob and writes the key it holds into OutBuffer, returning 0 or an error code,
		/// with BlobType set from the header. RSA public blobs become an ASN.1 sequence of modulus
		/// and exponent, and RSA private blobs go to the RSA private key encoder. DSS blobs are
		/// completed and re-encoded by DSS2PrivateKey, and GOST blobs are unwrapped to a raw
		/// 32-byte key. Blob types 1 and 8 return the body after the header unchanged.
		/// </summary>
		public static int ParseMSKeyBlob(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, out int BlobType)
		{
			byte[] modulus = null;
			byte[] privateExponent = null;
			byte[] prime1 = null;
			byte[] prime2 = null;
			byte[] exponent1 = null;
			byte[] exponent2 = null;
			byte[] coefficient = null;
			byte[] ukm = null;
			byte[] kek = null;
			byte[] wrappedKey = null;
			byte[] unwrappedKey = null;
			byte[] mac = null;
			byte[] magic = null;
			int index;
			int last;
			int offset;
			uint keyAlg;
			uint bitLen;
			uint pubExp;
			int result;
			byte[] pubExpBytes = new byte[4];
			BlobType = 0;
			SBUtils.__Global.SetLength(ref ukm, 0);
			SBUtils.__Global.SetLength(ref kek, 0);
			SBUtils.__Global.SetLength(ref wrappedKey, 0);
			SBUtils.__Global.SetLength(ref unwrappedKey, 0);
			SBUtils.__Global.SetLength(ref mac, 0);
			SBUtils.__Global.SetLength(ref magic, 0);
			// A null buffer or one shorter than the header is rejected before any byte is read.
			int remaining = (Buffer != null) ? Buffer.Length : 0;
			if (remaining < 8)
			{
				return 8450;
			}
			offset = 0;
			result = ParsePublicKeyStruc(Buffer, offset, out BlobType, out keyAlg);
			if (result != 0)
			{
				return result;
			}
			remaining -= 8;
			offset += 8;
			if ((BlobType == 6) | (BlobType == 7))
			{
				if (remaining < 12)
				{
					return 8450;
				}
				// Two algorithm ids take the RSA path; both share the same body layout.
				if ((keyAlg == 41984) || (keyAlg == 9216))
				{
					result = ParseRSAPUBKEY(Buffer, offset, BlobType, out bitLen, out pubExp);
					if (result != 0)
					{
						return result;
					}
					// The exponent becomes 4 big-endian bytes for the encoders: 65537 gives 00 01
					// 00 01.
					pubExpBytes[0] = (byte)(pubExp >> 24);
					pubExpBytes[1] = (byte)((pubExp >> 16) & 255u);
					pubExpBytes[2] = (byte)((pubExp >> 8) & 255u);
					pubExpBytes[3] = (byte)(pubExp & 255u);
					remaining -= 12;
					offset += 12;
					// bitLen >> 3 is the modulus length in bytes, 128 for a 1024-bit key.
					if (remaining < (int)(bitLen >> 3))
					{
						return 8450;
					}
					if (BlobType == 6)
					{
						SBUtils.__Global.SetLength(ref modulus, (int)(bitLen >> 3));
						last = (int)((bitLen >> 3) - 1);
						for (index = 0; index <= last; index++)
						{
							// Reverses the stored little-endian modulus into big-endian order.
							modulus[index] = Buffer[offset + (int)(bitLen >> 3) - index - 1];
						}
						if (EncodeRSAPublicKey(modulus, pubExpBytes, ref OutBuffer, ref OutSize))
						{
							result = 0;
						}
						else
						{
							result = 8452;
						}
					}
					else
					{
						// A private body holds the modulus (bitLen/8), five half-length values
						// (bitLen/16 each) and the private exponent (bitLen/8). For 1024 bits that
						// is 128 + 5*64 + 128 = 576 bytes, equal to bitLen/2 + bitLen/16.
						if ((long)remaining < (long)(bitLen >> 1) + (long)(bitLen >> 4))
						{
							return 8450;
						}
						SBUtils.__Global.SetLength(ref modulus, (int)(bitLen >> 3));
						SBUtils.__Global.SetLength(ref privateExponent, (int)(bitLen >> 3));
						SBUtils.__Global.SetLength(ref prime1, (int)(bitLen >> 4));
						SBUtils.__Global.SetLength(ref prime2, (int)(bitLen >> 4));
						SBUtils.__Global.SetLength(ref exponent1, (int)(bitLen >> 4));
						SBUtils.__Global.SetLength(ref exponent2, (int)(bitLen >> 4));
						SBUtils.__Global.SetLength(ref coefficient, (int)(bitLen >> 4));
						last = (int)((bitLen >> 3) - 1);
						// Each value is read backwards from its end offset; for 1024 bits the
						// private exponent ends at 2*128 + 5*64 = 576, the last byte of the body.
						for (index = 0; index <= last; index++)
						{
							modulus[index] = Buffer[offset + (int)(bitLen >> 3) - index - 1];
							privateExponent[index] = Buffer[offset + (int)(((bitLen >> 3) << 1) + 5 * (bitLen >> 4)) - index - 1];
						}
						last = (int)((bitLen >> 4) - 1);
						for (index = 0; index <= last; index++)
						{
							// End offsets for 1024 bits are prime1 192, prime2 256, exponent1 320
							// (3*bitLen is shifted as a whole), exponent2 384 and coefficient 448.
							// The order after the modulus is therefore prime1, prime2, exponent1,
							// exponent2, coefficient.
							prime1[index] = Buffer[offset + (int)((bitLen >> 3) + (bitLen >> 4)) - index - 1];
							prime2[index] = Buffer[offset + (int)((bitLen >> 3) + ((bitLen >> 4) << 1)) - index - 1];
							exponent1[index] = Buffer[offset + (int)((bitLen >> 3) + (3 * bitLen >> 4)) - index - 1];
							exponent2[index] = Buffer[offset + (int)((bitLen >> 3) + ((bitLen >> 4) << 2)) - index - 1];
							coefficient[index] = Buffer[offset + (int)((bitLen >> 3) + (5 * bitLen >> 4)) - index - 1];
						}
						if (SBRSA.__Global.EncodePrivateKey(modulus, pubExpBytes, privateExponent, prime1, prime2, exponent1, exponent2, coefficient, ref OutBuffer, ref OutSize))
						{
							result = 0;
						}
						else
						{
							result = 8452;
						}
					}
				}
				else if (keyAlg == 8704)
				{
					// Reads the bit length from the 8-byte magic and length field after the
					// header.
					ParseDSSPUBKEY(Buffer, offset, out bitLen);
					remaining -= 8;
					offset += 8;
					index = (int)(bitLen >> 3);
					// The body must hold P and G (index bytes each) plus Q and the private key (20
					// bytes each): 2*128 + 40 = 296 for a 1024-bit key.
					if (remaining < 2 * index + 40)
					{
						return 8450;
					}
					result = DSS2PrivateKey(Buffer, offset, index, ref OutBuffer, ref OutSize);
				}
				else if ((keyAlg == 11806) || (keyAlg == 11811))
				{
					// GOST output is always a 32-byte key, so the capacity check comes before the
					// body is validated.
					if (OutSize < 32)
					{
						result = 8452;
						OutSize = 32;
						return result;
					}
					result = 8450;
					// 106 bytes is the 8 bytes of magic and version plus the fixed 98-byte ASN.1
					// block that WriteCPGOSTPrivateKey emits.
					if (remaining != 106)
					{
						return result;
					}
					SBUtils.__Global.SetLength(ref magic, 4);
					SBUtils.__Global.Move(Buffer, offset, magic, 0, 4);
					offset += 4;
					if (!SBUtils.__Global.CompareMem(magic, 0, SBUtils.__Global.BytesOfString("MAG1"), 0, 4))
					{
						return result;
					}
					// The second 4-byte field reuses the magic array, and only its first byte is
					// checked.
					SBUtils.__Global.Move(Buffer, offset, magic, 0, 4);
					offset += 4;
					if (magic[0] != 32)
					{
						return result;
					}
					SBUtils.__Global.SetLength(ref ukm, 8);
					SBUtils.__Global.SetLength(ref mac, 4);
					SBUtils.__Global.SetLength(ref kek, 32);
					SBUtils.__Global.SetLength(ref wrappedKey, 32);
					SBUtils.__Global.SetLength(ref unwrappedKey, 32);
					// These are fixed positions in the DER block. Six header bytes (outer
					// sequence, inner sequence, octet string tag and length) precede the 8-byte
					// UKM, which ends at 14. A sequence header and an octet string header put the
					// 32-byte wrapped key at 18..50, and two more header bytes put the 4-byte MAC
					// at 52. This holds only while every length uses the single-byte form.
					SBUtils.__Global.Move(Buffer, offset + 6, ukm, 0, 8);
					SBUtils.__Global.Move(Buffer, offset + 18, wrappedKey, 0, 32);
					SBUtils.__Global.Move(Buffer, offset + 52, mac, 0, 4);
					SBUtils.__Global.Move(CPKeyUnwrapKEK, 0, kek, 0, 32);
					if (!SBGOST2814789.__Global.KeyUnwrapCryptoPro(ukm, wrappedKey, kek, mac, ref unwrappedKey, ref remaining))
					{
						return result;
					}
					// The key is copied to the start of OutBuffer, not at an offset.
					SBUtils.__Global.Move(unwrappedKey, 0, OutBuffer, 0, 32);
					OutSize = 32;
					result = 0;
				}
			}
			else
			{
				// For blob types 1 and 8, OutSize reports the body length whether or not it fit,
				// so a failed call tells the caller what to allocate.
				if (OutSize < remaining)
				{
					result = 8452;
				}
				else
				{
					SBUtils.__Global.Move(Buffer, offset, OutBuffer, 0, remaining);
					result = 0;
				}
				OutSize = remaining;
			}
			return result;
		}

		/// <summary>
		/// Writes a private key blob (type 7) from an ASN.1 private key: BlobType 1 reads an RSA
		/// private key sequence, 2 a DSA one. Returns false with OutSize 0 when the input cannot be
		/// parsed, and false with OutSize set to the estimate when the buffer is too small. On
		/// success it returns true with OutSize = 8 + body length.
		/// </summary>
		public static bool WriteMSKeyBlob(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, byte BlobType)
		{
			int requiredSize;
			try
			{
				// EstimateBlobSize throws on malformed input; the catch turns that into a plain
				// false.
				requiredSize = EstimateBlobSize(Buffer, BlobType);
			}
			catch
			{
				OutSize = 0;
				return false;
			}
			if (requiredSize > OutSize)
			{
				OutSize = requiredSize;
				return false;
			}
			int offset = 0;
			OutBuffer[0] = 7;
			OutBuffer[1] = 2;
			OutBuffer[2] = 0;
			OutBuffer[3] = 0;
			uint keyAlg;
			if (BlobType == 2)
			{
				keyAlg = 2228224u;
			}
			else if (BlobType == 1)
			{
				keyAlg = 10747904u;
			}
			else
			{
				keyAlg = 0u;
			}
			OutBuffer[4] = (byte)(keyAlg >> 24);
			OutBuffer[5] = (byte)((keyAlg >> 16) & 255u);
			OutBuffer[6] = (byte)((keyAlg >> 8) & 255u);
			OutBuffer[7] = (byte)(keyAlg & 255u);
			offset += 8;
			int written;
			// Body writers return -1 on failure, and any other BlobType also ends with false after
			// the header bytes are written.
			if (keyAlg == 2228224)
			{
				written = WriteDSSPrivateKey(Buffer, ref OutBuffer, offset);
			}
			else if (keyAlg == 10747904)
			{
				written = WriteRSAPrivateKey(Buffer, ref OutBuffer, offset);
			}
			else
			{
				written = -1;
			}
			if (written != -1)
			{
				OutSize = 8 + written;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Chooses the blob writer from the algorithm object's type. RSA and DSA go to
		/// WriteMSKeyBlob, GOST R 34.10 keys get a 114-byte blob built here, and anything else
		/// returns false with OutSize 0.
		/// </summary>
		public static bool WriteMSKeyBlobEx(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, SBAlgorithmIdentifier.TElAlgorithmIdentifier Algorithm)
		{
			if (Algorithm is SBAlgorithmIdentifier.TElRSAAlgorithmIdentifier)
			{
				return WriteMSKeyBlob(Buffer, ref OutBuffer, ref OutSize, 1);
			}
			if (Algorithm is SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier)
			{
				return WriteMSKeyBlob(Buffer, ref OutBuffer, ref OutSize, 2);
			}
			if (Algorithm is SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier)
			{
				// 114 = 8-byte header + 8 bytes of magic and version + the 98-byte ASN.1 block.
				if (OutSize < 114)
				{
					OutSize = 114;
					return false;
				}
				// The blob is built in its own array and copied to OutBuffer only on success, so a
				// failed wrap leaves OutBuffer untouched.
				byte[] blob = null;
				SBUtils.__Global.SetLength(ref blob, 114);
				blob[0] = 7;
				blob[1] = 2;
				blob[2] = 0;
				blob[3] = 0;
				uint keyAlg;
				// The two OIDs select distinct ids; written big-endian, 506331136 and 590217216
				// read back as 11806 and 11811, the values ParseMSKeyBlob checks.
				if (SBUtils.__Global.CompareContent(Algorithm.AlgorithmOID, SBConstants.__Global.SB_OID_GOST_R3410_1994))
				{
					keyAlg = 506331136u;
				}
				else if (SBUtils.__Global.CompareContent(Algorithm.AlgorithmOID, SBConstants.__Global.SB_OID_GOST_R3410_2001))
				{
					keyAlg = 590217216u;
				}
				else
				{
					keyAlg = 0u;
				}
				blob[4] = (byte)(keyAlg >> 24);
				blob[5] = (byte)((keyAlg >> 16) & 255u);
				blob[6] = (byte)((keyAlg >> 8) & 255u);
				blob[7] = (byte)(keyAlg & 255u);
				blob[8] = (byte)"MAG1"[0];
				blob[9] = (byte)"MAG1"[1];
				blob[10] = (byte)"MAG1"[2];
				blob[11] = (byte)"MAG1"[3];
				blob[12] = 32;
				blob[13] = 0;
				blob[14] = 0;
				blob[15] = 0;
				// WriteCPGOSTPrivateKey returns 98 or 0, so success gives OutSize 114.
				int written = WriteCPGOSTPrivateKey(Buffer, ref blob, 16, Algorithm);
				if (written > 0)
				{
					OutSize = written + 16;
					SBUtils.__Global.Move(blob, 0, OutBuffer, 0, OutSize);
					return true;
				}
				OutSize = 0;
				return false;
			}
			OutSize = 0;
			return false;
		}

		/// <summary>
		/// Reads the 8-byte header at Index: an accepted blob type, version 2, two zero bytes, then
		/// the algorithm id least significant byte first. The caller must ensure 8 bytes are
		/// present, and the checks run in that order, so the first failing field decides the code.
		/// </summary>
		internal static int ParsePublicKeyStruc(byte[] Buffer, int Index, out int BlobType, out uint KeyAlg)
		{
			int result;
			BlobType = 0;
			KeyAlg = 0;
			byte b = Buffer[Index];
			if (!((b == 1) | (b == 6) | (b == 7) | (b == 8)))
			{
				result = 8449;
				return result;
			}
			BlobType = Buffer[Index];
			Index++;
			if (Buffer[Index] != 2)
			{
				result = 8451;
				return result;
			}
			Index++;
			if (Buffer[Index] != 0 || Buffer[Index + 1] != 0)
			{
				result = 8450;
				return result;
			}
			Index += 2;
			KeyAlg = (uint)(Buffer[Index + 3] << 24) | (uint)(Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
			return 0;
		}

		/// <summary>
		/// Reads the 12-byte field after the header: a little-endian magic, bit length and public
		/// exponent. The magic must be the public one with blob type 6 or the private one with blob
		/// type 7; any other pairing gives the format error with the outputs left 0.
		/// </summary>
		internal static int ParseRSAPUBKEY(byte[] Buffer, int Index, int BlobType, out uint BitLen, out uint PubExp)
		{
			uint magic;
			int result = 0;
			BitLen = 0;
			PubExp = 0;
			magic = (uint)(Buffer[Index + 3] << 24) | (uint)(Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
			if (magic != 826364754 || BlobType != 6)
			{
				if (magic != 843141970 || BlobType != 7)
				{
					result = 8450;
					return result;
				}
			}
			Index += 4;
			BitLen = (uint)(Buffer[Index + 3] << 24) | (uint)(Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
			Index += 4;
			PubExp = (uint)(Buffer[Index + 3] << 24) | (uint)(Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
			return result;
		}

		/// <summary>
		/// Writes the same 12-byte field in little-endian order, with the magic chosen by BlobType.
		/// Size carries capacity in and 12 out. With less than 12 it returns 8452 and sets Size to
		/// 12, a blob type other than 6 or 7 then returns 8450, and success returns 0.
		/// </summary>
		internal static int WriteRSAPUBKEY(int BlobType, uint BitLen, uint PubExp, ref byte[] Buffer, int StartIndex, ref int Size)
		{
			uint magic;
			int result = 12;
			int error;
			if (Size < result)
			{
				Size = result;
				error = 8452;
				return error;
			}
			if (BlobType == 6)
			{
				magic = 826364754u;
			}
			else
			{
				if (BlobType != 7)
				{
					error = 8450;
					return error;
				}
				magic = 843141970u;
			}
			Buffer[StartIndex] = (byte)(magic & 255u);
			Buffer[StartIndex + 1] = (byte)((magic >> 8) & 255u);
			Buffer[StartIndex + 2] = (byte)((magic >> 16) & 255u);
			Buffer[StartIndex + 3] = (byte)((magic >> 24) & 255u);
			Buffer[StartIndex + 4] = (byte)(BitLen & 255u);
			Buffer[StartIndex + 5] = (byte)((BitLen >> 8) & 255u);
			Buffer[StartIndex + 6] = (byte)((BitLen >> 16) & 255u);
			Buffer[StartIndex + 7] = (byte)((BitLen >> 24) & 255u);
			Buffer[StartIndex + 8] = (byte)(PubExp & 255u);
			Buffer[StartIndex + 9] = (byte)((PubExp >> 8) & 255u);
			Buffer[StartIndex + 10] = (byte)((PubExp >> 16) & 255u);
			Buffer[StartIndex + 11] = (byte)((PubExp >> 24) & 255u);
			Size = result;
			return 0;
		}

		/// <summary>
		/// Accepts either of two magic values, then reads the little-endian bit length; on a wrong
		/// magic BitLen stays 0.
		/// </summary>
		internal static int ParseDSSPUBKEY(byte[] Buffer, int Index, out uint BitLen)
		{
			uint magic;
			int result = 0;
			BitLen = 0;
			magic = (uint)(Buffer[Index + 3] << 24) | (uint)(Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
			if (magic != 827544388 && magic != 844321604)
			{
				result = 8450;
				return result;
			}
			Index += 4;
			BitLen = (uint)(Buffer[Index + 3] << 24) | (uint)(Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
			return result;
		}

		/// <summary>
		/// Builds a DER SEQUENCE of two INTEGERs, modulus then exponent, from big-endian byte
		/// arrays, and returns the result of SaveToBuffer. Modulus must hold at least one byte,
		/// since its first byte is read.
		/// </summary>
		internal static bool EncodeRSAPublicKey(byte[] Modulus, byte[] Exponent, ref byte[] OutBuffer, ref int OutSize)
		{
			int modulusSize = (Modulus != null) ? Modulus.Length : 0;
			int exponentSize = (Exponent != null) ? Exponent.Length : 0;
			SBASN1Tree.TElASN1ConstrainedTag sequence = new SBASN1Tree.TElASN1ConstrainedTag();
			sequence.TagId = 48;
			SBASN1Tree.TElASN1SimpleTag integerTag = sequence.GetField(sequence.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			integerTag.TagId = 2;
			byte[] content = null;
			int index;
			// A first byte of 128 or more would read as a negative INTEGER, so a zero byte is
			// prepended: 80 1F becomes 00 80 1F.
			if (Modulus[0] < 128)
			{
				SBUtils.__Global.SetLength(ref content, modulusSize);
				index = 0;
			}
			else
			{
				SBUtils.__Global.SetLength(ref content, modulusSize + 1);
				content[0] = 0;
				index = 1;
			}
			SBUtils.__Global.Move(Modulus, 0, content, index, modulusSize);
			integerTag.Content = content;
			// The second INTEGER holds the exponent.
			integerTag = (sequence.GetField(sequence.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
			integerTag.TagId = 2;
			if (Exponent[0] < 128)
			{
				SBUtils.__Global.SetLength(ref content, exponentSize);
				index = 0;
			}
			else
			{
				SBUtils.__Global.SetLength(ref content, exponentSize + 1);
				content[0] = 0;
				index = 1;
			}
			SBUtils.__Global.SetLength(ref content, exponentSize);
			SBUtils.__Global.Move(Exponent, 0, content, index, (content != null) ? content.Length : 0);
			integerTag.Content = content;
			return sequence.SaveToBuffer(ref OutBuffer, ref OutSize);
		}

		/// <summary>
		/// Rebuilds a DSA private key from a private DSS blob body starting at P: P and G of
		/// BytesInKey bytes, Q and X of 20 bytes, each stored least significant byte first. The
		/// blob carries no public value, so Y is recomputed as G^X mod P before encoding. Returns
		/// 0, or 8452 when the encoder fails.
		/// </summary>
		internal static int DSS2PrivateKey(byte[] Buffer, int P, int BytesInKey, ref byte[] OutBuffer, ref int OutSize)
		{
			byte[] prime = null;
			byte[] subprime = null;
			byte[] generator = null;
			byte[] privateKey = null;
			byte[] publicKey = null;
			int byteIndex;
			int index = P;
			SBUtils.__Global.SetLength(ref prime, BytesInKey);
			// Each loop fills its array from the end, reversing the bytes into big-endian order,
			// while index walks forward through the blob.
			for (byteIndex = BytesInKey - 1; byteIndex >= 0; byteIndex--)
			{
				prime[byteIndex] = Buffer[index];
				index++;
			}
			SBUtils.__Global.SetLength(ref subprime, 20);
			for (byteIndex = 19; byteIndex >= 0; byteIndex--)
			{
				subprime[byteIndex] = Buffer[index];
				index++;
			}
			SBUtils.__Global.SetLength(ref generator, BytesInKey);
			for (byteIndex = BytesInKey - 1; byteIndex >= 0; byteIndex--)
			{
				generator[byteIndex] = Buffer[index];
				index++;
			}
			SBUtils.__Global.SetLength(ref privateKey, 20);
			for (byteIndex = 19; byteIndex >= 0; byteIndex--)
			{
				privateKey[byteIndex] = Buffer[index];
				index++;
			}
			// A failing first encode, with a zero public value sized as G plus 4 bytes, returns
			// 8452 before the exponentiation is run.
			int generatorSize = (generator != null) ? generator.Length : 0;
			SBUtils.__Global.SetLength(ref publicKey, generatorSize + 4);
			if (!SBDSA.__Global.EncodePrivateKey(prime, subprime, generator, publicKey, privateKey, ref OutBuffer, ref OutSize))
			{
				int result = 8452;
				return result;
			}
			SBMath.TLInt exponentInt;
			SBMath.TLInt baseInt;
			SBMath.TLInt modulusInt;
			SBMath.TLInt resultInt;
			SBMath.__Global.LCreate(out exponentInt);
			SBMath.__Global.LCreate(out baseInt);
			SBMath.__Global.LCreate(out modulusInt);
			SBMath.__Global.LCreate(out resultInt);
			// Loads X, G and P as big integers and computes Y = G^X mod P.
			SBUtils.__Global.PointerToLInt(ref exponentInt, privateKey, 20);
			SBUtils.__Global.PointerToLInt(ref baseInt, generator, BytesInKey);
			SBUtils.__Global.PointerToLInt(ref modulusInt, prime, BytesInKey);
			SBMath.__Global.LMModPower(baseInt, exponentInt, modulusInt, ref resultInt, null, null, false);
			// The output array gets four bytes per unit of the result's Length before conversion.
			SBUtils.__Global.SetLength(ref publicKey, (int)resultInt.Length << 2);
			SBUtils.__Global.LIntToPointer(resultInt, ref publicKey);
			SBMath.__Global.LDestroy(ref exponentInt);
			SBMath.__Global.LDestroy(ref baseInt);
			SBMath.__Global.LDestroy(ref modulusInt);
			SBMath.__Global.LDestroy(ref resultInt);
			if (SBDSA.__Global.EncodePrivateKey(prime, subprime, generator, publicKey, privateKey, ref OutBuffer, ref OutSize))
			{
				return 0;
			}
			return 8452;
		}

		/// <summary>
		/// Returns an upper bound on the WriteMSKeyBlob output from the length of field 1 of the
		/// inner sequence, the modulus or P. It throws EElMSKeyBlobError unless the input is one
		/// constructed element with 9 fields for RSA or 6 for DSA. Other BlobType values give 0.
		/// </summary>
		internal static int EstimateBlobSize(byte[] Buffer, byte BlobType)
		{
			int result;
			if (BlobType == 1)
			{
				SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
				if (!tag.LoadFromBuffer(Buffer))
				{
					throw new EElMSKeyBlobError("");
				}
				if ((tag.Count != 1) || !tag.GetField(0).IsConstrained)
				{
					throw new EElMSKeyBlobError("");
				}
				if ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).Count != 9)
				{
					throw new EElMSKeyBlobError("");
				}
				byte[] content = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
				int contentSize = (content != null) ? content.Length : 0;
				// For a 1024-bit modulus stored with a sign byte, 129*5 + 16 = 661, above the 596
				// bytes actually written (8 + 12 + 128 + 5*64 + 128).
				result = contentSize * 5 + 16;
			}
			else if (BlobType == 2)
			{
				SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
				if (!tag.LoadFromBuffer(Buffer))
				{
					throw new EElMSKeyBlobError("");
				}
				if ((tag.Count != 1) || !tag.GetField(0).IsConstrained)
				{
					throw new EElMSKeyBlobError("");
				}
				if ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).Count != 6)
				{
					throw new EElMSKeyBlobError("");
				}
				byte[] content = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
				int contentSize = (content != null) ? content.Length : 0;
				// For a 129-byte P this gives 354, while the written DSS blob is 8 + 8 + 128 + 20
				// + 128 + 20 + 4 + 20 = 336 bytes.
				result = contentSize * 2 + 96;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Writes the private DSS body at Offset from an ASN.1 DSA private key and returns its
		/// length, or -1 when decoding fails or any part is empty. Layout: 4-byte magic,
		/// little-endian bit length of P, then P, Q, G and X byte-reversed, X zero-padded to 20
		/// bytes, four 0xFF bytes and 20 random bytes. The public value is decoded but not written;
		/// DSS2PrivateKey recomputes it when parsing.
		/// </summary>
		internal static int WriteDSSPrivateKey(byte[] Buffer, ref byte[] Dest, int Offset)
		{
			int offset;
			int primeSize = 0;
			int subprimeSize = 0;
			int generatorSize = 0;
			int publicKeySize = 0;
			int privateKeySize = 0;
			byte[] prime = null;
			byte[] subprime = null;
			byte[] generator = null;
			byte[] publicKey = null;
			byte[] privateKey = null;
			int index;
			int bitLen;
			// The first decode call reports the part sizes, and the arrays are sized before the
			// second call fills them.
			SBDSA.__Global.DecodePrivateKey(Buffer, prime, ref primeSize, ref subprime, ref subprimeSize, ref generator, ref generatorSize, ref publicKey, ref publicKeySize, ref privateKey, ref privateKeySize);
			if (primeSize <= 0 || subprimeSize <= 0 || generatorSize <= 0 || privateKeySize <= 0 || publicKeySize <= 0)
			{
				return -1;
			}
			SBUtils.__Global.SetLength(ref prime, primeSize);
			SBUtils.__Global.SetLength(ref subprime, subprimeSize);
			SBUtils.__Global.SetLength(ref generator, generatorSize);
			SBUtils.__Global.SetLength(ref publicKey, publicKeySize);
			SBUtils.__Global.SetLength(ref privateKey, privateKeySize);
			if (!SBDSA.__Global.DecodePrivateKey(Buffer, prime, ref primeSize, ref subprime, ref subprimeSize, ref generator, ref generatorSize, ref publicKey, ref publicKeySize, ref privateKey, ref privateKeySize))
			{
				return -1;
			}
			SBUtils.__Global.SetLength(ref prime, primeSize);
			SBUtils.__Global.SetLength(ref subprime, subprimeSize);
			SBUtils.__Global.SetLength(ref generator, generatorSize);
			SBUtils.__Global.SetLength(ref privateKey, privateKeySize);
			// Leading zero bytes are stripped, but Q and X stop at 20 bytes and G at the length of
			// P, so a 20-byte Q that starts with 0 keeps its zero.
			while (prime[0] == 0)
			{
				prime = SBUtils.__Global.Copy(prime, 1, (prime != null) ? prime.Length : 0);
			}
			while (subprime[0] == 0 && ((subprime != null) ? subprime.Length : 0) > 20)
			{
				subprime = SBUtils.__Global.Copy(subprime, 1, (subprime != null) ? subprime.Length : 0);
			}
			while (generator[0] == 0 && ((generator != null) ? generator.Length : 0) > ((prime != null) ? prime.Length : 0))
			{
				generator = SBUtils.__Global.Copy(generator, 1, (generator != null) ? generator.Length : 0);
			}
			while (privateKey[0] == 0 && ((privateKey != null) ? privateKey.Length : 0) > 20)
			{
				privateKey = SBUtils.__Global.Copy(privateKey, 1, (privateKey != null) ? privateKey.Length : 0);
			}
			primeSize = (prime != null) ? prime.Length : 0;
			subprimeSize = (subprime != null) ? subprime.Length : 0;
			generatorSize = (generator != null) ? generator.Length : 0;
			privateKeySize = (privateKey != null) ? privateKey.Length : 0;
			// The bit length comes from the trimmed P: 128 bytes gives 1024.
			bitLen = primeSize << 3;
			offset = Offset;
			Dest[offset + 0] = 68;
			Dest[offset + 1] = 83;
			Dest[offset + 2] = 83;
			Dest[offset + 3] = 50;
			Dest[offset + 4] = (byte)(bitLen & 255);
			Dest[offset + 5] = (byte)((bitLen >> 8) & 255);
			Dest[offset + 6] = (byte)((bitLen >> 16) & 255);
			Dest[offset + 7] = (byte)((bitLen >> 24) & 255);
			offset += 8;
			for (index = 0; index < primeSize; index++)
			{
				Dest[offset + index] = prime[primeSize - index - 1];
			}
			offset += primeSize;
			for (index = 0; index < subprimeSize; index++)
			{
				Dest[offset + index] = subprime[subprimeSize - index - 1];
			}
			offset += subprimeSize;
			for (index = 0; index < generatorSize; index++)
			{
				Dest[offset + index] = generator[generatorSize - index - 1];
			}
			offset += generatorSize;
			for (index = 0; index < privateKeySize; index++)
			{
				Dest[offset + index] = privateKey[privateKeySize - index - 1];
			}
			offset += privateKeySize;
			// Zero padding fills the X field to 20 bytes; a 19-byte X gets one zero byte, in the
			// high-order position because the bytes are reversed.
			for (index = 0; index <= 19 - privateKeySize; index++)
			{
				Dest[offset + index] = 0;
			}
			offset += 20 - privateKeySize;
			for (index = 0; index <= 3; index++)
			{
				Dest[offset + index] = byte.MaxValue;
			}
			offset += 4;
			// The last 20 bytes come from SBRndGenerate, so two calls on the same key write
			// different blobs.
			for (index = 0; index <= 19; index++)
			{
				Dest[offset + index] = (byte)SBUtils.__Global.SBRndGenerate(256u);
			}
			offset += 20;
			return offset - Offset;
		}

		/// <summary>
		/// Writes the private RSA body at Offset from a DER RSA private key sequence and returns
		/// its length. It returns -1 if the input does not load, is not one constructed element
		/// with at least 9 primitive fields, or has a public exponent over 4 bytes. Fields are
		/// taken by position: 1 modulus, 2 public exponent, 4 to 8 the primes, exponents and
		/// coefficient, and 3 the private exponent, written last. ParseMSKeyBlob reads them back in
		/// this same order.
		/// </summary>
		internal static int WriteRSAPrivateKey(byte[] Buffer, ref byte[] Dest, int Offset)
		{
			int offset;
			int index;
			int bitLen;
			int partLen;
			int valueSize;
			byte[] modulus;
			byte[] value;
			byte[] padded = null;
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			if (!tag.LoadFromBuffer(Buffer))
			{
				int result = -1;
				return result;
			}
			if ((tag.Count != 1 || !tag.GetField(0).IsConstrained) || (tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).Count < 9)
			{
				int result = -1;
				return result;
			}
			for (index = 0; index <= 8; index++)
			{
				if ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(index).IsConstrained)
				{
					int result = -1;
					return result;
				}
			}
			SBASN1Tree.TElASN1SimpleTag simpleTag = (tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1) as SBASN1Tree.TElASN1SimpleTag;
			modulus = simpleTag.Content;
			// Skips leading zero bytes of the modulus so the bit length counts only significant
			// bytes.
			for (index = 0; index <= ((modulus != null) ? modulus.Length : 0) && modulus[index] == 0; index++)
			{
			}
			modulus = SBUtils.__Global.Copy(modulus, index, (modulus != null) ? modulus.Length : 0);
			int modulusSize = (modulus != null) ? modulus.Length : 0;
			bitLen = modulusSize << 3;
			offset = Offset;
			Dest[offset + 0] = 82;
			Dest[offset + 1] = 83;
			Dest[offset + 2] = 65;
			Dest[offset + 3] = 50;
			Dest[offset + 4] = (byte)(bitLen & 255);
			Dest[offset + 5] = (byte)((bitLen >> 8) & 255);
			Dest[offset + 6] = (byte)((bitLen >> 16) & 255);
			Dest[offset + 7] = (byte)(bitLen >> 24);
			simpleTag = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(2) as SBASN1Tree.TElASN1SimpleTag);
			value = simpleTag.Content;
			valueSize = (value != null) ? value.Length : 0;
			if (valueSize > 4)
			{
				int result = -1;
				return result;
			}
			// The exponent is left-padded to 4 big-endian bytes, then written reversed: 01 00 01
			// becomes 00 01 00 01 and is stored as 01 00 01 00.
			if (valueSize < 4)
			{
				SBUtils.__Global.SetLength(ref padded, 4);
				SBUtils.__Global.FillChar(padded, 4, 0, 0);
				SBUtils.__Global.Move(value, 0, padded, 4 - valueSize, valueSize);
				SBUtils.__Global.SetLength(ref value, 4);
				SBUtils.__Global.Move(padded, 0, value, 0, 4);
			}
			Dest[offset + 8] = value[3];
			Dest[offset + 9] = value[2];
			Dest[offset + 10] = value[1];
			Dest[offset + 11] = value[0];
			offset += 12;
			for (index = 0; index < modulusSize; index++)
			{
				Dest[offset + index] = modulus[modulusSize - index - 1];
			}
			offset += modulusSize;
			simpleTag = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(4) as SBASN1Tree.TElASN1SimpleTag);
			value = simpleTag.Content;
			for (index = 0; value[index] == 0; index++)
			{
			}
			value = SBUtils.__Global.Copy(value, index, (value != null) ? value.Length : 0);
			// Each half-length value is trimmed of leading zeros, left-padded to bitLen/16 bytes
			// (64 for 1024 bits) and stored reversed; a 63-byte prime gets one high-order zero
			// byte.
			partLen = bitLen >> 4;
			valueSize = (value != null) ? value.Length : 0;
			if (valueSize < partLen)
			{
				SBUtils.__Global.SetLength(ref padded, partLen);
				SBUtils.__Global.FillChar(padded, partLen, 0, 0);
				SBUtils.__Global.Move(value, 0, padded, partLen - valueSize, valueSize);
				SBUtils.__Global.SetLength(ref value, partLen);
				SBUtils.__Global.Move(padded, 0, value, 0, partLen);
			}
			valueSize = (value != null) ? value.Length : 0;
			for (index = 0; index < valueSize; index++)
			{
				Dest[offset + index] = value[valueSize - index - 1];
			}
			offset += valueSize;
			simpleTag = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(5) as SBASN1Tree.TElASN1SimpleTag);
			value = simpleTag.Content;
			for (index = 0; value[index] == 0; index++)
			{
			}
			value = SBUtils.__Global.Copy(value, index, (value != null) ? value.Length : 0);
			// Field 5, the second prime, is handled the same way.
			partLen = bitLen >> 4;
			valueSize = (value != null) ? value.Length : 0;
			if (valueSize < partLen)
			{
				SBUtils.__Global.SetLength(ref padded, partLen);
				SBUtils.__Global.FillChar(padded, partLen, 0, 0);
				SBUtils.__Global.Move(value, 0, padded, partLen - valueSize, valueSize);
				SBUtils.__Global.SetLength(ref value, partLen);
				SBUtils.__Global.Move(padded, 0, value, 0, partLen);
			}
			valueSize = (value != null) ? value.Length : 0;
			for (index = 0; index < valueSize; index++)
			{
				Dest[offset + index] = value[valueSize - index - 1];
			}
			offset += valueSize;
			simpleTag = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(6) as SBASN1Tree.TElASN1SimpleTag);
			value = simpleTag.Content;
			for (index = 0; value[index] == 0; index++)
			{
			}
			value = SBUtils.__Global.Copy(value, index, (value != null) ? value.Length : 0);
			// Field 6, the first CRT exponent, is handled the same way.
			partLen = bitLen >> 4;
			valueSize = (value != null) ? value.Length : 0;
			if (valueSize < partLen)
			{
				SBUtils.__Global.SetLength(ref padded, partLen);
				SBUtils.__Global.FillChar(padded, partLen, 0, 0);
				SBUtils.__Global.Move(value, 0, padded, partLen - valueSize, valueSize);
				SBUtils.__Global.SetLength(ref value, partLen);
				SBUtils.__Global.Move(padded, 0, value, 0, partLen);
			}
			valueSize = (value != null) ? value.Length : 0;
			for (index = 0; index < valueSize; index++)
			{
				Dest[offset + index] = value[valueSize - index - 1];
			}
			offset += valueSize;
			simpleTag = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(7) as SBASN1Tree.TElASN1SimpleTag);
			value = simpleTag.Content;
			for (index = 0; value[index] == 0; index++)
			{
			}
			value = SBUtils.__Global.Copy(value, index, (value != null) ? value.Length : 0);
			// Field 7, the second CRT exponent, is handled the same way.
			partLen = bitLen >> 4;
			valueSize = (value != null) ? value.Length : 0;
			if (valueSize < partLen)
			{
				SBUtils.__Global.SetLength(ref padded, partLen);
				SBUtils.__Global.FillChar(padded, partLen, 0, 0);
				SBUtils.__Global.Move(value, 0, padded, partLen - valueSize, valueSize);
				SBUtils.__Global.SetLength(ref value, partLen);
				SBUtils.__Global.Move(padded, 0, value, 0, partLen);
			}
			valueSize = (value != null) ? value.Length : 0;
			for (index = 0; index < valueSize; index++)
			{
				Dest[offset + index] = value[valueSize - index - 1];
			}
			offset += valueSize;
			simpleTag = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(8) as SBASN1Tree.TElASN1SimpleTag);
			value = simpleTag.Content;
			for (index = 0; value[index] == 0; index++)
			{
			}
			value = SBUtils.__Global.Copy(value, index, (value != null) ? value.Length : 0);
			// Field 8, the coefficient, is the last half-length value.
			partLen = bitLen >> 4;
			valueSize = (value != null) ? value.Length : 0;
			if (valueSize < partLen)
			{
				SBUtils.__Global.SetLength(ref padded, partLen);
				SBUtils.__Global.FillChar(padded, partLen, 0, 0);
				SBUtils.__Global.Move(value, 0, padded, partLen - valueSize, valueSize);
				SBUtils.__Global.SetLength(ref value, partLen);
				SBUtils.__Global.Move(padded, 0, value, 0, partLen);
			}
			valueSize = (value != null) ? value.Length : 0;
			for (index = 0; index < valueSize; index++)
			{
				Dest[offset + index] = value[valueSize - index - 1];
			}
			offset += valueSize;
			simpleTag = ((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(3) as SBASN1Tree.TElASN1SimpleTag);
			value = simpleTag.Content;
			for (index = 0; value[index] == 0; index++)
			{
			}
			value = SBUtils.__Global.Copy(value, index, (value != null) ? value.Length : 0);
			// The private exponent uses the full modulus width, bitLen/8 bytes, so for 1024 bits
			// it takes 128 bytes.
			partLen = bitLen >> 3;
			valueSize = (value != null) ? value.Length : 0;
			if (valueSize < partLen)
			{
				SBUtils.__Global.SetLength(ref padded, partLen);
				SBUtils.__Global.FillChar(padded, partLen, 0, 0);
				SBUtils.__Global.Move(value, 0, padded, partLen - valueSize, valueSize);
				SBUtils.__Global.SetLength(ref value, partLen);
				SBUtils.__Global.Move(padded, 0, value, 0, partLen);
			}
			valueSize = (value != null) ? value.Length : 0;
			for (index = 0; index < valueSize; index++)
			{
				Dest[offset + index] = value[valueSize - index - 1];
			}
			offset += valueSize;
			return offset - Offset;
		}

		/// <summary>
		/// Wraps a 32-byte GOST private key with a fresh random 8-byte UKM and the class's wrap
		/// key. It DER-encodes the UKM, wrapped key, MAC, algorithm parameters and 4 zero attribute
		/// bytes, then copies the encoding to Dest at Offset. Returns 98 on success, and 0 when the
		/// key is not exactly 32 bytes, the wrap fails, or the encoding is not 98 bytes long.
		/// </summary>
		internal static int WriteCPGOSTPrivateKey(byte[] Buffer, ref byte[] Dest, int Offset, SBAlgorithmIdentifier.TElAlgorithmIdentifier Algorithm)
		{
			int bufferSize = (Buffer != null) ? Buffer.Length : 0;
			if (bufferSize != 32)
			{
				int result = 0;
				return result;
			}
			byte[] ukm = null;
			byte[] mac = null;
			byte[] attributes = null;
			byte[] key = null;
			byte[] kek = null;
			byte[] wrappedKey = null;
			byte[] encoded = null;
			SBUtils.__Global.SetLength(ref ukm, 8);
			SBUtils.__Global.SetLength(ref mac, 4);
			SBUtils.__Global.SetLength(ref attributes, 4);
			SBUtils.__Global.SetLength(ref key, 32);
			SBUtils.__Global.SetLength(ref kek, 32);
			SBUtils.__Global.SetLength(ref wrappedKey, 32);
			// The UKM is random per call, so wrapping the same key twice gives different output.
			SBUtils.__Global.SBRndGenerate(ref ukm, 8);
			SBUtils.__Global.Move(Buffer, 0, key, 0, 32);
			SBUtils.__Global.Move(CPKeyWrapKEK, 0, kek, 0, 32);
			int size = 32;
			int macSize = 4;
			if (!SBGOST2814789.__Global.KeyWrapCryptoPro(ukm, key, kek, ref wrappedKey, ref size, ref mac, ref macSize))
			{
				int result = 0;
				return result;
			}
			attributes[0] = 0;
			attributes[1] = 0;
			attributes[2] = 0;
			attributes[3] = 0;
			SBASN1Tree.TElASN1ConstrainedTag root = new SBASN1Tree.TElASN1ConstrainedTag();
			root.TagId = 48;
			int written;
			try
			{
				// The root sequence holds a constructed element for the key data and a primitive
				// octet string for the attributes.
				root.AddField(true);
				root.AddField(false);
				SBASN1Tree.TElASN1ConstrainedTag node = root.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
				node.TagId = 48;
				// The inner sequence holds the UKM octet string, a sequence of wrapped key and
				// MAC, and a context-tagged element carrying the parameters.
				node.AddField(false);
				node.AddField(true);
				node.AddField(true);
				(node.GetField(0) as SBASN1Tree.TElASN1SimpleTag).TagId = 4;
				(node.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content = ukm;
				node = (node.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
				node.TagId = 48;
				node.AddField(false);
				node.GetField(0).TagId = 4;
				(node.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content = wrappedKey;
				node.AddField(false);
				node.GetField(1).TagId = 4;
				(node.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content = mac;
				node = ((root.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(2) as SBASN1Tree.TElASN1ConstrainedTag);
				// 160 (0xA0) is the ASN.1 context-specific constructed tag [0].
				node.TagId = 160;
				node.AddField(false);
				node.GetField(0).TagId = 3;
				(node.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content = SBUtils.__Global.BytesOfString("\u0007\u0080");
				node.AddField(true);
				// Algorithm parameters are saved into the second element and retagged [0]; a
				// parameter sequence with three entries loses its third.
				Algorithm.SaveToTag(node.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
				node.GetField(1).TagId = 160;
				if ((node.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count >= 2 && ((node.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count == 3)
				{
					((node.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).RemoveField(2);
				}
				(root.GetField(1) as SBASN1Tree.TElASN1SimpleTag).TagId = 4;
				(root.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content = attributes;
				// SaveToBuffer is called first with size 0 to learn the needed length, then again
				// into an array of that size.
				size = 0;
				root.SaveToBuffer(ref encoded, ref size);
				SBUtils.__Global.SetLength(ref encoded, size);
				root.SaveToBuffer(ref encoded, ref size);
				SBUtils.__Global.SetLength(ref encoded, size);
			}
			finally
			{
				// FreeAndNil takes an object by reference, hence the temporary; being in finally,
				// it runs even if building the tree throws.
				object @object = root;
				SBUtils.__Global.FreeAndNil(ref @object);
				root = (@object as SBASN1Tree.TElASN1ConstrainedTag);
			}
			// Only a 98-byte encoding is accepted, matching the fixed offsets ParseMSKeyBlob
			// reads; Dest must have room for 98 bytes after Offset.
			if (size != 98)
			{
				written = 0;
				return written;
			}
			SBUtils.__Global.Move(encoded, 0, Dest, Offset, size);
			written = 98;
			return written;
		}
	}
}
