/*
 * Wraps the SB3DES routines as a built-in symmetric cipher with a 24-byte key and 8-byte blocks,
 * selected by the numeric ID 28675 or by the SB_OID_DES_EDE3_CBC identifier. SetKeyMaterial checks
 * the key and IV lengths before handing them to the base class. One of the two ExpandKey methods
 * then turns FKeyMaterial.Value into the three schedules held in FKey, and EncryptBlock or
 * DecryptBlock process one 8-byte block at a time with them. The nested MetaClass is a shared
 * singleton that builds instances and answers support and default-length queries, and the static
 * helpers at the end forward to it.
 */
namespace SBCryptoProvBuiltInSym
{
	using System;
	using SBConstants;
	using SBUtils;
	using SB3DES;
	using SBCryptoProv;
	
	internal class TElBuiltIn3DESSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Three key schedules of 192 words each, filled by ExpandKeyForEncryption or
		/// ExpandKeyForDecryption; it is null until one of them runs, and later expansions reuse
		/// the same arrays instead of reallocating them.
		/// </summary>
		protected uint[][] FKey = null;

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// The IV is optional: null or empty passes, otherwise it must be exactly one 8-byte
			// block, so for example a 16-byte IV throws.
			if (((Material.IV != null) && ( ((System.Array)Material.IV).Length != 0 )) && ( ((System.Array)Material.IV).Length != 8 ))
			{
				throw new EElSymmetricCryptoError("Invalid key material");
			}
			// The key must be exactly 24 bytes; a null key or a 16-byte value is rejected before
			// the base class sees it.
			if ((Material.Value == null) || ( ((System.Array)Material.Value).Length != 24 ))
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
			// Copies 8 bytes from Index into a scratch block, runs the cipher with the schedules
			// in FKey, then writes the 8-byte result at OutIndex, so both buffers need 8 bytes
			// available at their offsets.
			SBUtils.__Global.Move(Buffer, Index, block, 0, 8);
			SB3DES.__Global.Encrypt(block, FKey, ref resBlock);
			SBUtils.__Global.Move(resBlock, 0, OutBuffer, OutIndex, 8);
		}

		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			byte[] block;
			byte[] resBlock = null;
			block = new byte[8];
			resBlock = new byte[8];
			// Mirrors EncryptBlock but calls SB3DES Decrypt with whatever schedules FKey currently
			// holds.
			SBUtils.__Global.Move(Buffer, Index, block, 0, 8);
			SB3DES.__Global.Decrypt(block, FKey, ref resBlock);
			SBUtils.__Global.Move(resBlock, 0, OutBuffer, OutIndex, 8);
		}

		protected override void ExpandKeyForEncryption()
		{
			byte[][,] tempKey = null;
			int i;
			SB3DES.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, ref tempKey);
			// Allocates FKey only when it is absent or does not have three rows; otherwise the
			// existing rows are overwritten in place.
			if ((this.FKey == null) || ( ((System.Array)this.FKey).Length != 3 ))
			{
				this.FKey = new uint[3][];
				{
					var last = 2;
					for (i = 0; i <= last; i++)
					{
						this.FKey[i] = new uint[192];
					}
				}
			}
			{
				var last = 2;
				for (i = 0; i <= last; i++)
				{
					// 768 bytes per schedule matches the 192 uint words of each FKey row at 4
					// bytes apiece, so every row is filled completely.
					SBUtils.__Global.Move(tempKey[i], 0, FKey[i], 0, 768);
				}
			}
		}

		protected override void ExpandKeyForDecryption()
		{
			int i;
			byte[][,] tempKey = null;
			// Same allocation rule as ExpandKeyForEncryption, done here before the library call;
			// the order has no effect because FKey is not passed to that call.
			if ((FKey == null) || ( ((System.Array)FKey).Length != 3 ))
			{
				FKey = new uint[3][];
				{
					var last = 2;
					for (i = 0; i <= last; i++)
					{
						FKey[i] = new uint[192];
					}
				}
			}
			SB3DES.__Global.ExpandKeyForDecryption(FKeyMaterial.Value, ref tempKey);
			{
				var last = 2;
				for (i = 0; i <= last; i++)
				{
					SBUtils.__Global.Move(tempKey[i], 0, FKey[i], 0, 768);
				}
			}
		}

		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static TElBuiltIn3DESSymmetricCrypto.MetaClass Instance
			{
				get { return MetaClass.instance; }
			}
			internal static readonly MetaClass instance = new MetaClass();
			
			public override System.Type ActualType
			{
				get { return typeof(TElBuiltIn3DESSymmetricCrypto); }
			}

			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltIn3DESSymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID,  TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltIn3DESSymmetricCrypto(@AlgOID, Mode);
			}

			public override object @new(int AlgID,  TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltIn3DESSymmetricCrypto(@AlgID, Mode);
			}

			/// <summary>
			/// Both overloads ignore their identifier and always report 24-byte keys and 8-byte
			/// blocks.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 24;
				BlockLen = 8;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 24;
				BlockLen = 8;
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return SBUtils.__Global.CompareContent(@AlgOID, SBConstants.__Global.SB_OID_DES_EDE3_CBC);
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				return AlgID == 28675;
			}
		}

		/// <summary>
		/// Only the numeric ID 28675 is accepted; any other ID throws before a size is set.
		/// </summary>
		public TElBuiltIn3DESSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			if (AlgID == 28675)
			{
				FBlockSize = 8;
				FKeySize = 24;
			}
			else
				throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", AlgID));
		}

		/// <summary>
		/// The base is always built in CBC mode here, whatever Mode is passed; Mode itself is only
		/// checked to be cmDefault or cmCBC, and any other value throws.
		/// </summary>
		public TElBuiltIn3DESSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(TSBBuiltInSymmetricCryptoMode.cmCBC)
		{
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_EDE3_CBC))
			{
				switch (Mode)
				{
					case TSBBuiltInSymmetricCryptoMode.cmDefault:
					case TSBBuiltInSymmetricCryptoMode.cmCBC:
						break;
					
					default:
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				// Only this OID path stores FOID; the integer constructor leaves FOID alone.
				FOID = AlgOID;
				FBlockSize = 8;
				FKeySize = 24;
			}
			else
				throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
		}

		/// <summary>
		/// Defaults to the numeric ID 28675, so this constructor takes the integer path and does
		/// not assign FOID.
		/// </summary>
		public TElBuiltIn3DESSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this(28675, Mode)
		{
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltIn3DESSymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// The static helpers delegate to the singleton MetaClass, so class-level and metaclass
		/// queries give the same answers.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltIn3DESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltIn3DESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return TElBuiltIn3DESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltIn3DESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}
	}
}
