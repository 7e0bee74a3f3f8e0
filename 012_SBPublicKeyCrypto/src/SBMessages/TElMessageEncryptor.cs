/*
 * Builds PKCS #7/CMS messages from a buffer or a stream: either EnvelopedData, where a random
 * content key is wrapped for each certificate in CertStorage, or EncryptedData, where the caller
 * supplies the key. Each Encrypt overload follows the same order: size Key and IV with
 * AdjustKeyAndIVLengths, fill them from the seeded FRandom through GenerateContentKey, write the
 * algorithm parameters, then encrypt the content and save the message. Buffer overloads encrypt in
 * memory through EncryptContent, while stream overloads wrap the input in a chunked encrypting
 * stream that the message reads as it is saved. FAlgorithm and FBitsInKey are shared state that
 * CalculateEstimatedSize and AdjustKeyAndIVLengths may rewrite during a call, so property values
 * can change after encrypting.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using SBUtils;
using SBRandom;
using SBCustomCertStorage;
using SBPKCS7;
using SBSymmetricCrypto;
using SBCryptoProv;
using static SBUtils.__Global;
using static SBPKCS7.__Global;

namespace SBMessages
{
	/// <summary>
	/// This class is used for PKCS #7/CMS message encryption.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElMessageEncryptor : TElMessageProcessor
	{
		/// <summary>
		/// Recipient certificates, held by the reference that was set; the EnvelopedData overloads
		/// try to add one recipient per certificate.
		/// </summary>
		private TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Content algorithm constant, 3DES by default; it is replaced by
		/// ChooseEncryptionAlgorithm's choice when estimation runs with the PROCESS_CODING bit
		/// clear.
		/// </summary>
		private int FAlgorithm;
		/// <summary>
		/// Requested key size in bits, read only for RC2 and RC4 and rewritten in place by
		/// AdjustKeyAndIVLengths; other algorithms take the factory's default lengths.
		/// </summary>
		private int FBitsInKey;
		/// <summary>
		/// Source of content keys and IVs, seeded once in the constructor and freed in Dispose.
		/// </summary>
		private TElRandom FRandom;
		private bool FUseUndefSize;
		private bool FUseImplicitContentEncoding;
		/// <summary>
		/// Bit flags tested against the SB_MESSAGE_ENCRYPTION_OPTION_ constants below.
		/// </summary>
		private short FEncryptionOptions;

		/// <summary>
		/// Algorithm constants that get special handling in key sizing, cipher mode and parameter
		/// encoding; any other value goes through the symmetric crypto factory.
		/// </summary>
		private const int SB_ALGORITHM_CNT_RC4 = 28673;
		private const int SB_ALGORITHM_CNT_3DES = 28675;
		private const int SB_ALGORITHM_CNT_RC2 = 28676;

		/// <summary>
		/// When this bit is clear, CalculateEstimatedSize replaces the configured algorithm and key
		/// size with ChooseEncryptionAlgorithm's result.
		/// </summary>
		private const short SB_MESSAGE_ENCRYPTION_OPTION_PROCESS_CODING = 1;
		/// <summary>
		/// When set, the EnvelopedData buffer overload writes only the EnvelopedData structure
		/// instead of the full message.
		/// </summary>
		private const short SB_MESSAGE_ENCRYPTION_OPTION_WRAP_NOT = 2;

		/// <summary>
		/// Result codes returned by the Encrypt overloads; 0 means success.
		/// </summary>
		private const int SBB_INSUFFICIENT_BUFFER = 8196;
		private const int SBB_INVALID_ARGUMENT = 8199;
		private const int SBB_INVALID_ALGORITHM = 8200;
		private const int SBB_MSG_ENCRYPTION_ERROR = 8201;
		private const int SBB_INVALID_KEY_LENGTH = 8202;
		private const int SBB_MSG_SAVE_ERROR = 8213;

		/// <summary>
		/// Sets the certificate storage used for encryption.
		/// </summary>
		protected void SetCertStorage(TElCustomCertStorage Value)
		{
			FCertStorage = Value;
		}

		/// <summary>
		/// Requests from FRandom as many bytes as each buffer already holds, so
		/// AdjustKeyAndIVLengths must size Key and IV first; a null buffer leads to a request for 0
		/// bytes.
		/// </summary>
		protected void GenerateContentKey(ref byte[] KeyBuffer, ref byte[] IVBuffer)
		{
			FRandom.Generate(ref KeyBuffer, KeyBuffer == null ? 0 : KeyBuffer.Length);
			FRandom.Generate(ref IVBuffer, IVBuffer == null ? 0 : IVBuffer.Length);
		}

		/// <summary>
		/// Encrypts InBuffer in one call with PKCS #5 padding and reports failure as false instead
		/// of throwing: a factory that returns no cipher, or any exception, gives false. OutSize
		/// holds the capacity of OutBuffer on entry and the written length on return.
		/// </summary>
		protected bool EncryptContent(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			TElSymmetricCryptoFactory Factory;
			TElSymmetricCrypto Crypto;
			TElSymmetricKeyMaterial KeyMaterial;
			TSBSymmetricCryptoMode Mode;
			object Obj;

			bool Result = true;

			try
			{
				Factory = new TElSymmetricCryptoFactory();
				try
				{
					Factory.CryptoProviderManager = FCryptoProviderManager;
					// RC4 is a stream cipher and takes the default mode; every other algorithm
					// runs in CBC with the IV.
					if (FAlgorithm != SB_ALGORITHM_CNT_RC4)
					{
						Mode = TSBSymmetricCryptoMode.cmCBC;
					}
					else
					{
						Mode = TSBSymmetricCryptoMode.cmDefault;
					}
					Crypto = Factory.CreateInstance(FAlgorithm, Mode);
				}
				finally
				{
					// The factory is needed only to create the cipher, so it is freed before
					// encryption starts.
					Obj = Factory;
					FreeAndNil(ref Obj);
					Factory = Obj as TElSymmetricCryptoFactory;
				}

				if (Crypto != null)
				{
					try
					{
						// The key material is built without a provider and only carries Key and
						// IV; it and the cipher are freed in nested finally blocks even when
						// Encrypt throws.
						KeyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
						try
						{
							KeyMaterial.Key = Key;
							KeyMaterial.IV = IV;
							Crypto.KeyMaterial = KeyMaterial;
							
							Crypto.Padding = TSBSymmetricCipherPadding.cpPKCS5;
							Crypto.OnProgress += this.HandleProgress;
							Crypto.Encrypt(InBuffer, 0, InBuffer == null ? 0 : InBuffer.Length, ref OutBuffer, 0, ref OutSize);
						}
						finally
						{
							Obj = KeyMaterial;
							FreeAndNil(ref Obj);
							KeyMaterial = Obj as TElSymmetricKeyMaterial;
						}
					}
					finally
					{
						Obj = Crypto;
						FreeAndNil(ref Obj);
						Crypto = Obj as TElSymmetricCrypto;
					}
				}
				else
				{
					Result = false;
				}
			}

			catch
			{
				Result = false;
			}

			return Result;
		}

		/// <summary>
		/// Fills in the RC2-CBC parameters
		/// </summary>
		protected byte[] FillRC2Params(int KeyLen, byte[] IV)
		{
			byte[] Result;

			// KeyLen is in bytes. For a 4-byte key the result is just the IV with its two-char
			// prefix. Otherwise KeyLen << 3 converts bytes to bits to index
			// RC2KeyLength2Identifiers (a 16-byte key reads entry 128); that identifier is placed
			// before the prefixed IV, and the whole is led by '0' and a one-char total length.
			if (KeyLen == 4)
			{
				Result = (byte[])((TBufferTypeConst)"\u0004\u0008" + IV);
			}
			else
			{
				Result = (byte[])(TBufferTypeConst)("\u0002\u0002\0" + new string((char)__Global.RC2KeyLength2Identifiers[KeyLen << 3], 1));
				Result = (byte[])(Result + (TBufferTypeConst)"\u0004\u0008" + IV);
				
				Result = (byte[])((TBufferTypeConst)'0' + (char)(short)(Result == null ? 0 : Result.Length) + Result);
			}

			return Result;
		}

		/// <summary>
		/// Selects encryption algorithm suitable for owner
		/// </summary>
		protected int ChooseEncryptionAlgorithm(TSBLongwordPair[][] Algs, ref int Bits)
		{
			// Returns RC2 and sets Bits to 128; CalculateEstimatedSize stores both into FAlgorithm
			// and FBitsInKey.
			int Result;

			Result = SB_ALGORITHM_CNT_RC2;
			Bits = 128;

			return Result;
		}

		protected override void Dispose(bool Disposing)
		{
			// FDisposed makes repeated calls do nothing; FRandom is freed only on explicit
			// disposal, and base.Dispose runs even if freeing throws.
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object Obj = FRandom;
						FreeAndNil(ref Obj);
						FRandom = Obj as TElRandom;
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		protected bool AdjustKeyAndIVLengths(ref byte[] Key, ref byte[] IV)
		{
			// Returns false only when the factory has no default lengths for an algorithm other
			// than RC2 or RC4; callers map that to SBB_INVALID_ALGORITHM.
			int KeyLength = 0, BlockLength = 0;
			bool Result;

			if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
			{
				// RC2 key size normalisation: above 255 bits becomes 240, 0 becomes 128, and other
				// values round down to a multiple of 8, so 100 bits becomes 96 and yields a
				// 12-byte key. The adjusted value is written back to FBitsInKey.
				if (FBitsInKey > 255)
				{
					FBitsInKey = 240;
				}

				if (FBitsInKey == 0)
				{
					FBitsInKey = 128;
				}

				if (FBitsInKey % 8 != 0)
				{
					FBitsInKey = (FBitsInKey / 8) * 8;
				}

				SetLength(ref Key, FBitsInKey >> 3);
				// RC2 gets an 8-byte IV, which FillRC2Params later embeds in the parameters.
				SetLength(ref IV, 8);
				Result = true;
			}
			else if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
			{
				// RC4 uses the same bit normalisation as RC2 but gets an empty IV, since it runs
				// without chaining.
				if (FBitsInKey > 255)
				{
					FBitsInKey = 240;
				}

				if (FBitsInKey == 0)
				{
					FBitsInKey = 128;
				}

				if (FBitsInKey % 8 != 0)
				{
					FBitsInKey = (FBitsInKey / 8) * 8;
				}

				SetLength(ref Key, FBitsInKey >> 3);
				SetLength(ref IV, 0);
				Result = true;
			}
			else
			{
				// Other algorithms ignore FBitsInKey and take the key and block lengths the
				// factory reports; the block length becomes the IV length.
				TElSymmetricCryptoFactory Factory = new TElSymmetricCryptoFactory();
				try
				{
					Factory.CryptoProviderManager = FCryptoProviderManager;
					Result = Factory.GetDefaultKeyAndBlockLengths(FAlgorithm, ref KeyLength, ref BlockLength);
				}
				finally
				{
					object Obj = Factory;
					FreeAndNil(ref Obj);
					Factory = Obj as TElSymmetricCryptoFactory;
				}

				if (Result)
				{
					SetLength(ref Key, KeyLength);
					SetLength(ref IV, BlockLength);
				}
			}

			return Result;
		}

		/// <summary>
		/// Estimates output bytes: for each certificate the BitsInAlg value from GetRSAParams, plus
		/// the OID, value and serial number lengths for each issuer RDN entry and 20 per entry,
		/// then InSize and 512. One certificate with BitsInAlg 2048 and two entries of 3-byte OID,
		/// 10-byte value and 16-byte serial gives 2048 + 58 + 40 + 512 = 2658 + InSize.
		/// </summary>
		protected int CalculateEstimatedSize(int InSize)
		{
			int Result = 0;
			TSBLongwordPair[][] Algs = new TSBLongwordPair[0][];
			int CertIndex, j;
			int KeyBits = 0, BitsInAlg;
			int AlgorithmName;
			byte[] Modulus = null, Exponent = null;
				
			for (CertIndex = 0; CertIndex < FCertStorage.Count; CertIndex++)
			{
				BitsInAlg = 0;
				KeyBits = 0;
				SetLength(ref Modulus, 0);
				SetLength(ref Exponent, 0);
				FCertStorage[CertIndex].GetRSAParams(ref Modulus, ref BitsInAlg, ref Exponent, ref KeyBits);

				Result += BitsInAlg;
				for (j = 0; j < FCertStorage[CertIndex].IssuerRDN.Count; j++)
				{
					Result += (FCertStorage[CertIndex].IssuerRDN.get_OIDs(j) == null ? 
						0 : FCertStorage[CertIndex].IssuerRDN.get_OIDs(j).Length) + 
						(FCertStorage[CertIndex].IssuerRDN[j] == null ? 0 : FCertStorage[CertIndex].IssuerRDN[j].Length) + 
							(FCertStorage[CertIndex].SerialNumber == null ? 0 : FCertStorage[CertIndex].SerialNumber.Length);
				}
				Result += FCertStorage[CertIndex].IssuerRDN.Count * 20;
			}

			// With PROCESS_CODING clear, this also fixes the algorithm and key size for the rest
			// of the Encrypt call, which is why the stream overload calls it even though it
			// ignores the size.
			if ((EncryptionOptions & SB_MESSAGE_ENCRYPTION_OPTION_PROCESS_CODING) == 0)
			{
				AlgorithmName = ChooseEncryptionAlgorithm(Algs, ref KeyBits);
				FBitsInKey = KeyBits;
				FAlgorithm = AlgorithmName;
			}
			
			Result += InSize;
			Result += 512;

			return Result;
		}
	
		/// <summary>
		/// Sets the content algorithm parameters for EnvelopedData; the EncryptedData overloads
		/// repeat the same three branches inline, so the two must stay in step.
		/// </summary>
		protected void SetupAlgorithmParams(TElPKCS7EnvelopedData EnvData,
			byte[] Key, byte[] IV)
		{
			if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
			{
				// RC2 parameters are derived from the key length in bytes and the 8-byte IV.
				EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = FillRC2Params(Key == null ? 0 : Key.Length, IV);
			}
			else if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
			{
				// RC4 gets a fixed value with no IV.
				EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = BytesOfString("\u0005\0");
			}
			else
			{
				// other ciphers: the IV as an OCTET STRING
				EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = 
					(byte[])((TBufferTypeConst)'\u0004' + (char)(short)(IV == null ? 0 : IV.Length) + IV);
			}
		}

		protected Stream CreateEncryptingStream(Stream Source, long SourceCount,
			byte[] Key, byte[] IV)
		{
			// SourceCount is narrowed to int here, so a count above int.MaxValue is rejected.
			if (SourceCount > int.MaxValue)
			{
				throw new ArgumentOutOfRangeException("SourceCount");
			}
			// The chunked stream reads Source and encrypts with FAlgorithm, Key and IV; its
			// progress is rerouted so handlers see the encryptor as sender. The caller owns the
			// returned stream and frees it after saving.
			Stream Result = new TElChunkedEncryptingStream(Source, FAlgorithm, 
				Key, IV, (int)SourceCount, FCryptoProviderManager);
            ((TElChunkedEncryptingStream)(Result)).OnProgress += new SBUtils.TSBProgressEvent(this.OnEncStreamProgress);
			return Result;
		}

		/// <summary>
		/// Starts Cancel at false, so without an FOnProgress handler encryption continues, and
		/// reports this object rather than the inner stream as Sender.
		/// </summary>
		protected void OnEncStreamProgress(object Sender, long Total, long Current,
            ref bool Cancel)
		{
			Cancel = false;
			if (FOnProgress != null)
			{
				FOnProgress(this, Total, Current, ref Cancel);
			}
		}
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="AOwner">AOwner param stands for component owner</param>
		public TElMessageEncryptor(Component AOwner)
			: base()
		{
			// FRandom is seeded with 32 bytes from the system RandomNumberGenerator before any key
			// is drawn.
			FRandom = new TElRandom();
			byte[] seed = null;
			SetLength(ref seed, 32);
			RandomNumberGenerator.Create().GetBytes(seed);

			FRandom.Randomize(seed);

			// 3DES is the default; with BitsInKey left at 0, its key and IV lengths come from the
			// factory.
			Algorithm = SB_ALGORITHM_CNT_3DES;
			FUseUndefSize = true;
			UseOAEP = false;
			FUseImplicitContentEncoding = false;
			FDisposed = false;
			FErrorInfo = "";
			// PROCESS_CODING is set, so CalculateEstimatedSize keeps the configured Algorithm
			// unless the caller clears this bit.
			FEncryptionOptions = SB_MESSAGE_ENCRYPTION_OPTION_PROCESS_CODING;
		}

		public TElMessageEncryptor() : this(null)
		{
		}

		/// <summary>
		/// Encrypts a buffer with PKCS #7.
		/// </summary>
		/// <param name="InBuffer">The input buffer to encapsulate in the PKCS #7 EnvelopedData.</param>
		/// <param name="OutBuffer">The output buffer to receive the PKCS #7 EnvelopedData.</param>
		/// <param name="OutSize">The size of the output buffer.</param>
		public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			// check the license.
			CheckLicenseKey();
			if (GetVersion() == 0 ? GetUserName() != GetCompanyName() : true)
			{
				System.Threading.Thread.Sleep(1500);
			}

			TElPKCS7Message Message;
			TElPKCS7EnvelopedData EnvData;
			TElPKCS7Recipient Recipient;

			int i, Estimation, OffsetOriginal;
			int Result;
			byte[] Key = null, IV = null;
			byte[] EncBuffer = null;
			object Obj;

			FErrorInfo = "";

			// An empty or missing CertStorage fails before any work, since an EnvelopedData needs
			// at least one recipient.
			if (FCertStorage == null || FCertStorage.Count <= 0)
			{
				Result = SBB_INVALID_ARGUMENT;
				return Result;
			}

			try
			{
				// Estimation may throw while reading certificate parameters; that becomes
				// SBB_MSG_ENCRYPTION_ERROR with OutSize cleared.
				Estimation = CalculateEstimatedSize(InBuffer == null ? 0 : InBuffer.Length);
			}

			catch
			{
				OutSize = 0;
				Result = SBB_MSG_ENCRYPTION_ERROR;
				return Result;
			}

			// A too-small OutSize is replaced with the estimate, so the caller can allocate that
			// many bytes and call again; OutBuffer is not touched.
			if (Estimation > OutSize)
			{
				OutSize = Estimation;
				Result = SBB_INSUFFICIENT_BUFFER;
				return Result;
			}

			Message = new TElPKCS7Message();
			Message.UseUndefSize = FUseUndefSize;
			Message.ContentType = TSBPKCS7ContentType.ctEnvelopedData;
			EnvData = Message.EnvelopedData;
			EnvData.Version = 0;

			// Runs after estimation, so Key and IV are sized for whatever algorithm estimation
			// settled on.
			if (!AdjustKeyAndIVLengths(ref Key, ref IV))
			{
				Result = SBB_INVALID_ALGORITHM;
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				return Result;
			}

			GenerateContentKey(ref Key, ref IV);

			// Each certificate gets a slot added at the end; if FillRecipient cannot wrap Key for
			// it, that slot is removed at once, so later indices are unaffected and the
			// certificate is skipped.
			for (i = 0; i < FCertStorage.Count; i++)
			{
				OffsetOriginal = EnvData.AddRecipient();
				Recipient = EnvData[OffsetOriginal];
				if (!FillRecipient(Recipient, FCertStorage[i], Key))
				{
					EnvData.RemoveRecipient(OffsetOriginal);
				}
			}

			// If no certificate produced a recipient, the content could not be decrypted by
			// anyone, so the call fails.
			if (EnvData.RecipientCount == 0)
			{
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				Result = SBB_INVALID_ARGUMENT;
				return Result;
			}

			EnvData.ContentEncryptionAlgorithm = FAlgorithm;

			EnvData.EncryptedContent.ContentType = (byte[])SB_OID_PKCS7_DATA;
			EnvData.EncryptedContent.ContentEncryptionAlgorithm =
				GetOIDByAlgorithm(FAlgorithm);
			EnvData.EncryptedContent.UseImplicitContentEncoding = UseImplicitContentEncoding;

			SetupAlgorithmParams(EnvData, Key, IV);

			// Capacity is the input length plus two IV lengths, leaving room for padding: 100
			// input bytes with an 8-byte IV give 116. EncryptContent then replaces OffsetOriginal
			// with the written length, which trims EncBuffer.
			OffsetOriginal = (0 + (InBuffer == null ? 0 : InBuffer.Length)) + (2  * (IV == null ? 0 : IV.Length));
			SetLength(ref EncBuffer, OffsetOriginal);
			
			if (!EncryptContent(InBuffer, ref EncBuffer, ref OffsetOriginal, Key, IV))
			{
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				Result = SBB_MSG_ENCRYPTION_ERROR;
				return Result; 
			}
			SetLength(ref EncBuffer, OffsetOriginal);

			EnvData.EncryptedContent.EncryptedContent = EncBuffer;
			Result = 0;
			// With WRAP_NOT set only the EnvelopedData is serialised; either save reporting false
			// is returned as SBB_INSUFFICIENT_BUFFER.
			if ((EncryptionOptions & SB_MESSAGE_ENCRYPTION_OPTION_WRAP_NOT) == 0)
			{
				if (!Message.SaveToBuffer(ref OutBuffer, ref OutSize))
				{
					Result = SBB_INSUFFICIENT_BUFFER;
				}
			}
			else
			{
				if (!Message.EnvelopedData.SaveToBuffer(ref OutBuffer, 0, ref OutSize))
				{
					Result = SBB_INSUFFICIENT_BUFFER;
				}
			}

			// Once created, Message is freed before each return.
			Obj = Message;
			FreeAndNil(ref Obj);
			Message = Obj as TElPKCS7Message;

			return Result;
		}

		/// <summary>
		/// Encrypts a buffer with PKCS #7 using the key supplied and not the recipient's public
		/// key.
		/// </summary>
		/// <param name="InBuffer">Input buffer to encrypt</param>
		/// <param name="OutBuffer">Output buffer</param>
		/// <param name="OutSize">Size of output buffer</param>
		/// <param name="Key">Encryption key</param>
		public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize,
			byte[] Key)
		{
			// check the license.
			CheckLicenseKey();
			if (GetVersion() == 0 ? GetUserName() != GetCompanyName() : true)
			{
				System.Threading.Thread.Sleep(1500);
			}

			int KeyLen, Estimation, OffsetOriginal;

			KeyLen = Key == null ? 0 : Key.Length;

			TElPKCS7Message Message;
			TElPKCS7EncryptedData EncrData;

			byte[] ContentKey = null;
			byte[] IV = null;
			byte[] EncBuffer = null;
			int Result;
			object Obj;

			FErrorInfo = "";

			// estimate size for output
			Estimation = 0;
			Estimation += (InBuffer == null ? 0 : InBuffer.Length); // space for content
			Estimation += 400; // additional overhead

			// is there enough place in output buffer?
			if (Estimation > OutSize)
			{
				OutSize = Estimation;
				Result = SBB_INSUFFICIENT_BUFFER;
				return Result;
			}

			// No certificates take part here: the result is EncryptedData, and
			// CalculateEstimatedSize is not called, so the PROCESS_CODING bit has no effect.
			Message = new TElPKCS7Message();
			Message.UseUndefSize = FUseUndefSize;
			Message.ContentType = TSBPKCS7ContentType.ctEncryptedData;
			EncrData = Message.EncryptedData;
			EncrData.Version = 0;

			if (!AdjustKeyAndIVLengths(ref ContentKey, ref IV))
			{
				Result = SBB_INVALID_ALGORITHM;
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				return Result;
			}

			// The caller's key must match the length AdjustKeyAndIVLengths chose, e.g. 16 bytes
			// for RC2 with BitsInKey 128; otherwise SBB_INVALID_KEY_LENGTH.
			if (KeyLen != (ContentKey == null ? 0 : ContentKey.Length))
			{
				Result = SBB_INVALID_KEY_LENGTH;
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				return Result;
			}

			// Random generation fills both buffers, then the caller's Key overwrites the content
			// key, so only the IV stays random.
			GenerateContentKey(ref ContentKey, ref IV);
			
			Move(Key, 0, ContentKey, 0, ContentKey == null ? 0 : ContentKey.Length);
			
			EncrData.EncryptedContent.ContentType = (byte[])SB_OID_PKCS7_DATA;
			EncrData.EncryptedContent.ContentEncryptionAlgorithm = GetOIDByAlgorithm(FAlgorithm);
			// Same parameter encoding as SetupAlgorithmParams, applied to the EncryptedData
			// content.
			if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
			{
				EncrData.EncryptedContent.ContentEncryptionAlgorithmParams = FillRC2Params(ContentKey == null ? 0 : ContentKey.Length, IV);
			}
			else if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
			{
				EncrData.EncryptedContent.ContentEncryptionAlgorithmParams = BytesOfString("\u0005\0");
			}
			else
			{
				// other ciphers: the IV as an OCTET STRING
				EncrData.EncryptedContent.ContentEncryptionAlgorithmParams =
					(byte[])((TBufferTypeConst)'\u0004' + (char)(short)(IV == null ? 0 : IV.Length) + IV);
			}

			// Same capacity rule and trimming as the EnvelopedData buffer overload.
			OffsetOriginal = (0 + (InBuffer == null ? 0 : InBuffer.Length)) + (2  * (IV == null ? 0 : IV.Length));
			SetLength(ref EncBuffer, OffsetOriginal);

			if (!EncryptContent(InBuffer, ref EncBuffer, ref OffsetOriginal, ContentKey, IV))
			{
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				Result = SBB_MSG_ENCRYPTION_ERROR;
				return Result;
			}
			SetLength(ref EncBuffer, OffsetOriginal);

			EncrData.EncryptedContent.EncryptedContent = EncBuffer;
			Result = 0;
			// The full message is saved regardless of EncryptionOptions.
			if (!Message.SaveToBuffer(ref OutBuffer, ref OutSize))
			{
				Result = SBB_INSUFFICIENT_BUFFER;
			}

			Obj = Message;
			FreeAndNil(ref Obj);
			Message = Obj as TElPKCS7Message;

			return Result;
		}

		/// <summary>
		/// Encrypts a buffer with PKCS #7.
		/// </summary>
		/// <param name="InBuffer">The input buffer to encapsulate in the PKCS #7 EnvelopedData.</param>
		/// <param name="InStartIndex">index into InBuffer to first byte of data</param>
		/// <param name="InSize">Size of InBuffer</param>
		public int Encrypt(byte[] InBuffer, int InStartIndex, int InSize, 
			byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			// Works on copies: the requested slice of InBuffer and an OutSize-byte scratch output,
			// copied into OutBuffer at OutStartIndex only on success. When the estimate exceeds
			// OutSize, OutSize returns the estimate and OutBuffer stays unchanged.
			byte[] CloneInBuf = CloneBuffer(InBuffer, InStartIndex, InSize);
			byte[] CloneOutBuf = null;
			SetLength(ref CloneOutBuf, OutSize);
			// Do inner encrypt on the new buffers
			int Result = Encrypt(CloneInBuf, ref CloneOutBuf, ref OutSize);

			// keep the bytes we've encrypted at the proper place in the out buffer
			if (Result == 0)
			{
				Move(CloneOutBuf, 0, OutBuffer, OutStartIndex, OutSize);
			}
			return Result;
		}

		/// <summary>
		/// Encrypts a buffer with key supplied (not using recipients).
		/// </summary>
		/// <param name="InBuffer">Input buffer to encrypt</param>
		/// <param name="InStartIndex">Input buffer start index</param>
		/// <param name="InSize">Input buffer size</param>
		/// <param name="OutBuffer">Output buffer</param>
		/// <param name="OutStartIndex">OUtput buffer start index</param>
		/// <param name="OutSize">Output buffer size</param>
		/// <param name="Key">Encryption key</param>
		public int Encrypt(byte[] InBuffer, int InStartIndex, int InSize,
			byte[] OutBuffer, int OutStartIndex, ref int OutSize, byte[] Key)
		{
			// Same copy-in, copy-out pattern as the overload above, for the caller-keyed
			// EncryptedData path.
			byte[] CloneInBuf = CloneBuffer(InBuffer, InStartIndex, InSize);
			byte[] CloneOutBuf = null;
			SetLength(ref CloneOutBuf, OutSize);
			int Result = Encrypt(CloneInBuf, ref CloneOutBuf, ref OutSize, Key);
			if (Result == 0)
			{
				Move(CloneOutBuf, 0, OutBuffer, OutStartIndex, OutSize);
			}

			return Result;
		}

		/// <summary>
		/// Encrypts a stream with PKCS #7 EnvelopedData.
		/// </summary>
		/// <param name="InStream">The input stream to encapsulate in the PKCS #7 EnvelopedData.</param>
		/// <param name="OutStream">The output stream to receive the PKCS #7 EnvelopedData.</param>
		/// <param name="InCount">The amount of input data.</param>
		public int Encrypt(Stream InStream, Stream OutStream, long InCount = 0)
		{
			// check the license.
			CheckLicenseKey();
			if (GetVersion() == 0 ? GetUserName() != GetCompanyName() : true)
			{
				System.Threading.Thread.Sleep(1500);
			}


			TElPKCS7Message Message;
			TElPKCS7EnvelopedData EnvData;
			TElPKCS7Recipient Recipient;

			int i, OffsetOriginal;
			int Result;
			byte[] Key = null, IV = null;
			Stream EncryptingStream;
			object Obj;

			FErrorInfo = "";

			if (FCertStorage == null || FCertStorage.Count <= 0)
			{
				Result = SBB_INVALID_ARGUMENT;
				return Result;
			}

			try
			{
				// The size is discarded; the call is made for its effect on FAlgorithm and
				// FBitsInKey and to fail early when certificate parameters cannot be read.
				CalculateEstimatedSize(0);
			}

			catch
			{
				Result = SBB_MSG_ENCRYPTION_ERROR;
				return Result;
			}

			Message = new TElPKCS7Message();
			Message.UseUndefSize = FUseUndefSize;
			Message.ContentType = TSBPKCS7ContentType.ctEnvelopedData;
			EnvData = Message.EnvelopedData;
			EnvData.Version = 0;

			if (!AdjustKeyAndIVLengths(ref Key, ref IV))
			{
				Result = SBB_INVALID_ALGORITHM;
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				return Result;
			}

			GenerateContentKey(ref Key, ref IV);

			for (i = 0; i < FCertStorage.Count; i++)
			{
				OffsetOriginal = EnvData.AddRecipient();
				Recipient = EnvData[OffsetOriginal];
				if (!FillRecipient(Recipient, FCertStorage[i], Key))
				{
					EnvData.RemoveRecipient(OffsetOriginal);
				}
			}

			if (EnvData.RecipientCount == 0)
			{
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				Result = SBB_INVALID_ARGUMENT;
				return Result;
			}

			EnvData.ContentEncryptionAlgorithm = FAlgorithm;

			EnvData.EncryptedContent.ContentType = (byte[])SB_OID_PKCS7_DATA;
			EnvData.EncryptedContent.ContentEncryptionAlgorithm =
				GetOIDByAlgorithm(FAlgorithm);
			EnvData.EncryptedContent.UseImplicitContentEncoding = UseImplicitContentEncoding;

			SetupAlgorithmParams(EnvData, Key, IV);
			
			// CreateEncryptingStream throws for InCount above int.MaxValue; this outer catch turns
			// that, like any failure before saving, into SBB_INVALID_ALGORITHM.
			try
			{
				EncryptingStream = CreateEncryptingStream(InStream, InCount, Key, IV);
				if (EncryptingStream != null)
				{
					try
					{
						// The data source reads the encrypting stream, so encryption happens
						// lazily while SaveToStream writes OutStream; an exception during saving
						// is reported as SBB_MSG_SAVE_ERROR.
						EnvData.EncryptedContent.DataSource.Init(
							EncryptingStream, 0, EncryptingStream.Length);
					
						try
						{
							Message.SaveToStream(OutStream);
							Result = 0;
						}

						catch
						{
							Result = SBB_MSG_SAVE_ERROR;
						}
					}
					finally
					{
						// The encrypting stream is freed before the message, whether or not saving
						// succeeded.
						Obj = EncryptingStream;
						FreeAndNil(ref Obj);
						EncryptingStream = Obj as Stream;
					}
				}
				else
				{
					Result = SBB_INVALID_ALGORITHM;
				}
			}
			catch
			{
				Result = SBB_INVALID_ALGORITHM;
			}

			Obj = Message;
			FreeAndNil(ref Obj);
			Message = Obj as TElPKCS7Message;

			return Result;
		}

		
		/// <summary>
		/// Encrypts a stream with PKCS #7 EncryptedData.
		/// </summary>
		/// <param name="InStream">The input stream to encapsulate in the PKCS #7 EncryptedData.</param>
		/// <param name="OutStream">The output stream to receive the PKCS #7 EncryptedData.</param>
		/// <param name="Key">The key to encrypt the stream with.</param>
		/// <param name="InCount">Input stream size</param>
		public int Encrypt(Stream InStream, Stream OutStream, byte[] Key,
			long InCount = 0)
		{
			// check the license.
			CheckLicenseKey();
			if (GetVersion() == 0 ? GetUserName() != GetCompanyName() : true)
			{
				System.Threading.Thread.Sleep(1500);
			}

			int KeyLen = Key == null ? 0 : Key.Length;

			TElPKCS7Message Message;
			TElPKCS7EncryptedData EncrData;

			byte[] ContentKey = null;
			byte[] IV = null;
			int Result;
			Stream EncryptingStream;
			object Obj;

			FErrorInfo = "";

			// No CertStorage check or estimation: this path builds EncryptedData with the caller's
			// key, so the option bits are not consulted.
			Message = new TElPKCS7Message();
			Message.UseUndefSize = FUseUndefSize;
			Message.ContentType = TSBPKCS7ContentType.ctEncryptedData;
			EncrData = Message.EncryptedData;
			EncrData.Version = 0;

			if (!AdjustKeyAndIVLengths(ref ContentKey, ref IV))
			{
				Result = SBB_INVALID_ALGORITHM;
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				return Result;
			}

			// Same length rule as the buffer overload: Key must have exactly the byte count
			// AdjustKeyAndIVLengths chose.
			if (KeyLen != (ContentKey == null ? 0 : ContentKey.Length))
			{
				Result = SBB_INVALID_KEY_LENGTH;
				Obj = Message;
				FreeAndNil(ref Obj);
				Message = Obj as TElPKCS7Message;
				return Result;
			}

			// Only the IV keeps its random bytes; the content key is overwritten with the caller's
			// Key right after.
			GenerateContentKey(ref ContentKey, ref IV);
			
			Move(Key, 0, ContentKey, 0, ContentKey == null ? 0 : ContentKey.Length);
			
			EncrData.EncryptedContent.ContentType = (byte[])SB_OID_PKCS7_DATA;
			EncrData.EncryptedContent.ContentEncryptionAlgorithm = GetOIDByAlgorithm(FAlgorithm);
			if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
			{
				EncrData.EncryptedContent.ContentEncryptionAlgorithmParams = FillRC2Params(ContentKey == null ? 0 : ContentKey.Length, IV);
			}
			else if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
			{
				EncrData.EncryptedContent.ContentEncryptionAlgorithmParams = BytesOfString("\u0005\0");
			}
			else
			{
				// other ciphers: the IV as an OCTET STRING
				EncrData.EncryptedContent.ContentEncryptionAlgorithmParams =
					 (byte[])((TBufferTypeConst)'\u0004' + (char)(short)(IV == null ? 0 : IV.Length) + IV);
			}

			try
			{
				// Same lazy encryption, error mapping and cleanup order as the EnvelopedData
				// stream overload.
				EncryptingStream = CreateEncryptingStream(InStream, InCount, ContentKey, IV);
				if (EncryptingStream != null)
				{
					try
					{
						EncrData.EncryptedContent.DataSource.Init(
							EncryptingStream, 0, EncryptingStream.Length);

						try
						{
							Message.SaveToStream(OutStream);
							Result = 0;
						}
						catch
						{
							Result = SBB_MSG_SAVE_ERROR;
						}
					}
					finally
					{
						Obj = EncryptingStream;
						FreeAndNil(ref Obj);
						EncryptingStream = Obj as Stream;
					}
				}
				else
				{
					Result = SBB_INVALID_ALGORITHM;
				}
			}
			catch
			{
				Result = SBB_INVALID_ALGORITHM;
			}

			Obj = Message;
			FreeAndNil(ref Obj);
			Message = Obj as TElPKCS7Message;
			return Result;
		}


		// Properties

		/// <summary>
		/// Contains the certificates of the recipient(s).
		/// </summary>
		public TElCustomCertStorage CertStorage
		{
			get{ return FCertStorage; }
			// Stores the reference only; the recipient overloads read the storage at call time.
			set{ SetCertStorage(value); }
		}

		/// <summary>
		/// Contains the algorithm to use for encrypting.
		/// </summary>
		public int Algorithm
		{
			get{ return FAlgorithm; }
			// Not validated here; an unsupported value surfaces as SBB_INVALID_ALGORITHM when
			// Encrypt sizes the key, and estimation may overwrite it.
			set{ FAlgorithm = value; }
		}

		/// <summary>
		/// Contains the key length to use for encrypting.
		/// </summary>
		public int BitsInKey
		{
			get{ return FBitsInKey; }
			// Only RC2 and RC4 use it, and Encrypt may rewrite it, e.g. 300 becomes 240.
			set{ FBitsInKey = value; }
		}

		/// <summary>
		/// Controls whether to use undefinite lengths when encoding enveloped data.
		/// </summary>
		public bool UseUndefSize 
		{
			get{ return FUseUndefSize; }
			// Copied to each new message's UseUndefSize.
			set{ FUseUndefSize = value; }
		}

		/// <summary>
		/// Specifies whether OAEP mode should be used.
		/// </summary>
		public bool UseOAEP 
		{
			get{ return FUseOAEP; }
			set{ FUseOAEP = value; }
		}

		/// <summary>
		/// Encryption options
		/// </summary>
		public short EncryptionOptions 
		{
			get{ return FEncryptionOptions; }
			// Combination of the PROCESS_CODING and WRAP_NOT bits; the constructor sets
			// PROCESS_CODING alone.
			set{ FEncryptionOptions = value; }
		}
		/// <summary>
		/// Applied to the encrypted content only by the EnvelopedData overloads.
		/// </summary>
		public bool UseImplicitContentEncoding 
		{
			get{ return FUseImplicitContentEncoding; }
			set{ FUseImplicitContentEncoding = value; }
		}
	} // TElMessageEncryptor

} // namespace SBMessages
