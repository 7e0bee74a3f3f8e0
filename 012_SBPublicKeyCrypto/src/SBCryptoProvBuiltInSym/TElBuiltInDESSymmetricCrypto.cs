/*
 * Wraps the SBDES routines as a built-in single-DES cipher with an 8-byte key and 8-byte blocks,
 * identified by the numeric ID 28674 or the SB_OID_DES_CBC identifier. SetKeyMaterial checks the
 * key material's length, and one of the ExpandKey methods expands it into the byte matrix FKey.
 * EncryptBlock and DecryptBlock then each copy one 8-byte block in, transform it with FKey and
 * copy it out. The nested MetaClass singleton builds instances and reports support and fixed
 * default lengths, and the static helpers forward to it.
 */
namespace SBCryptoProvBuiltInSym
{
	using System;
	using SBConstants;
	using SBUtils;
	using SBDES;
	using SBCryptoProv;
	
	internal class TElBuiltInDESSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// The key schedule matrix, null until an ExpandKey method assigns it through its out
		/// parameter.
		/// </summary>
		protected byte[,] FKey = null;

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// The IV is optional: null or empty passes, otherwise it must be exactly 8 bytes.
			if (((Material.IV != null) && ( ((System.Array)Material.IV).Length != 0 )) && ( ((System.Array)Material.IV).Length != 8 ))
			{
				throw new EElSymmetricCryptoError("Invalid key material");
			}
			// The key must be exactly 8 bytes, so a null key or a 24-byte value is rejected here.
			if ((Material.Value == null) || ( ((System.Array)Material.Value).Length != 8 ))
			{
				throw new EElSymmetricCryptoError("Invalid key material");
			}
			base.SetKeyMaterial(Material);
		}

		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			byte[] block;
			byte[] resBlock = null;
			block = new byte[8];
			resBlock = new byte[8];
			// Copies 8 bytes from Index into a scratch block, encrypts them with FKey and writes 8
			// bytes at OutIndex; both buffers need 8 bytes available at those offsets.
			SBUtils.__Global.Move(Buffer, Index, block, 0, 8);
			SBDES.__Global.Encrypt(block, FKey, out resBlock);
			SBUtils.__Global.Move(resBlock, 0, OutBuffer, OutIndex, 8);
		}

		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			byte[] block;
			byte[] resBlock = null;
			block = new byte[8];
			resBlock = new byte[8];
			SBUtils.__Global.Move(Buffer, Index, block, 0, 8);
			// Same copy-in, copy-out pattern as EncryptBlock, using SBDES Decrypt.
			SBDES.__Global.Decrypt(block, FKey, out resBlock);
			SBUtils.__Global.Move(resBlock, 0, OutBuffer, OutIndex, 8);
		}

		protected override void ExpandKeyForEncryption()
		{
			// Replaces FKey with a new schedule; the expansion called last is the one the block
			// methods use.
			SBDES.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, out FKey);
		}

		protected override void ExpandKeyForDecryption()
		{
			SBDES.__Global.ExpandKeyForDecryption(FKeyMaterial.Value, out FKey);
		}

		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static TElBuiltInDESSymmetricCrypto.MetaClass Instance
			{
				get { return MetaClass.instance; }
			}
			internal static readonly MetaClass instance = new MetaClass();
			
			public override System.Type ActualType
			{
				get { return typeof(TElBuiltInDESSymmetricCrypto); }
			}

			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInDESSymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID,  TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInDESSymmetricCrypto(@AlgOID, Mode);
			}

			public override object @new(int AlgID,  TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInDESSymmetricCrypto(@AlgID, Mode);
			}

			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				// Both overloads ignore the identifier and always report an 8-byte key and an
				// 8-byte block.
				KeyLen = 8;
				BlockLen = 8;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 8;
				BlockLen = 8;
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return SBUtils.__Global.CompareContent(@AlgOID, SBConstants.__Global.SB_OID_DES_CBC);
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				return AlgID == 28674;
			}
		}

		public TElBuiltInDESSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			// Only the numeric ID 28674 is accepted; any other ID throws.
			if (AlgID == 28674)
			{
				FBlockSize = 8;
				FKeySize = 8;
			}
			else
				throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", AlgID));
		}

		/// <summary>
		/// Unlike the 3DES OID constructor, this one forwards Mode to the base along with the OID,
		/// and Mode must still be cmDefault or cmCBC.
		/// </summary>
		public TElBuiltInDESSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(@AlgOID, Mode)
		{
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_CBC))
			{
				switch (Mode)
				{
					case TSBBuiltInSymmetricCryptoMode.cmDefault:
					case TSBBuiltInSymmetricCryptoMode.cmCBC:
						break;
					
					default:
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FOID = AlgOID;
				FBlockSize = 8;
				FKeySize = 8;
			}
			else
				throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
		}

		/// <summary>
		/// Defaults to the numeric ID 28674 and so goes through the integer constructor, which does
		/// not assign FOID.
		/// </summary>
		public TElBuiltInDESSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this(28674, Mode)
		{
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInDESSymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// The static helpers delegate to the singleton MetaClass, so both entry points give
		/// identical answers.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInDESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInDESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return TElBuiltInDESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltInDESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}
	}
}
