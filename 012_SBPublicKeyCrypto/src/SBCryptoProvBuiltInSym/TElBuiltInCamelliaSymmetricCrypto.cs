/*
 * Wraps the SBCamellia routines as a built-in symmetric cipher with 16-byte blocks and 16-, 24- or
 * 32-byte keys. An instance is chosen either by numeric ID or by one of three CBC object
 * identifiers: IDs 28697, 28698 and 28699 and each OID fix one key size, while ID 28690 leaves
 * FKeySize at 0. SetKeyMaterial validates lengths, an ExpandKey method fills FKey from
 * FKeyMaterial.Value, and both block methods pass FKey to SBCamellia with a flag derived from
 * FKeySize. The nested MetaClass singleton creates instances and answers support and
 * default-length queries.
 */
namespace SBCryptoProvBuiltInSym
{
	using System;
	using SBConstants;
	using SBUtils;
	using SBCamellia;
	using SBCryptoProv;
	
	internal class TElBuiltInCamelliaSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// The expanded key, produced by ExpandKeyForEncryption or ExpandKeyForDecryption and read
		/// by both block methods.
		/// </summary>
		protected SBCamellia.TSBCamelliaExpandedKey FKey;

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// The IV may be null or empty; any other length must equal the 16-byte block size.
			if (((Material.IV != null) && ( ((System.Array)Material.IV).Length != 0 )) && ( ((System.Array)Material.IV).Length != 16 ))
			{
				throw new EElSymmetricCryptoError("Invalid key material");
			}
			// A null key counts as length 0 and falls to the default branch; only 16, 24 or 32
			// bytes pass, so for example a 20-byte key throws.
			switch ((Material.Value == null) ? 0 : ((System.Array)Material.Value).Length)
			{
				case 16:
				case 24:
				case 32:
					break;
				
				default:
					throw new EElSymmetricCryptoError("Invalid key material");
			}
			base.SetKeyMaterial(Material);
		}

		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			// The last argument is false only when FKeySize is 16; every other FKeySize value
			// passes true.
			if (FKeySize == 16)
			{
				SBCamellia.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, FKey, false);
			}
			else
			{
				SBCamellia.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, FKey, true);
			}
		}

		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			// Makes the same SBCamellia EncryptBlock call as encryption, with the same flag rule;
			// the only input that differs is the schedule that the chosen expansion left in FKey.
			if (FKeySize == 16)
			{
				SBCamellia.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, FKey, false);
			}
			else
			{
				SBCamellia.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, FKey, true);
			}
		}

		protected override void ExpandKeyForEncryption()
		{
			// Replaces FKey wholesale through the out parameter, discarding any earlier schedule.
			SBCamellia.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, out FKey);
		}

		protected override void ExpandKeyForDecryption()
		{
			// Replaces FKey the same way, so the expansion called last is the one both block
			// methods use.
			SBCamellia.__Global.ExpandKeyForDecryption(FKeyMaterial.Value, out FKey);
		}

		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static TElBuiltInCamelliaSymmetricCrypto.MetaClass Instance
			{
				get { return MetaClass.instance; }
			}
			internal static readonly MetaClass instance = new MetaClass();
			
			public override System.Type ActualType
			{
				get { return typeof(TElBuiltInCamelliaSymmetricCrypto); }
			}

			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCamelliaSymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID,  TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCamelliaSymmetricCrypto(@AlgOID, Mode);
			}

			public override object @new(int AlgID,  TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCamelliaSymmetricCrypto(@AlgID, Mode);
			}

			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				// Each CBC OID maps to its key size (the 192-bit OID gives 24, for example) and an
				// unknown OID yields KeyLen 0, while BlockLen is always 16.
				if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC))
					KeyLen = 16;
				else
				{
					if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC))
						KeyLen = 24;
					else
					{
						if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC))
							KeyLen = 32;
						else
							KeyLen = 0;
					}
				}
				BlockLen = 16;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				// Numeric IDs map the same way: 28697 gives 16, 28698 gives 24 and 28699 gives 32,
				// and any other ID, 28690 included, gives 0.
				switch (AlgID)
				{
					case 28697:
						KeyLen = 16;
						break;
					
					case 28698:
						KeyLen = 24;
						break;
					
					case 28699:
						KeyLen = 32;
						break;
					
					default:
						KeyLen = 0;
						break;
				}
				BlockLen = 16;
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return ((SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC) || SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC)) || SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC));
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				// Unlike GetDefaultKeyAndBlockLengths, this also accepts 28690, which has no fixed
				// default key length.
				return ((AlgID == 28690) || (AlgID == 28697) || (AlgID == 28698) || (AlgID == 28699));
			}
		}

		public TElBuiltInCamelliaSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			// 28690 accepts the algorithm without fixing a key size and sets FKeySize to 0; the
			// other three IDs fix 16, 24 or 32 bytes, and any other ID throws.
			if (AlgID == 28690)
			{
				FKeySize = 0;
				FBlockSize = 16;
			}
			else
			{
				if (AlgID == 28697)
				{
					FBlockSize = 16;
					FKeySize = 16;
				}
				else
				{
					if (AlgID == 28698)
					{
						FBlockSize = 16;
						FKeySize = 24;
					}
					else
					{
						if (AlgID == 28699)
						{
							FBlockSize = 16;
							FKeySize = 32;
						}
						else
							throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", AlgID));
					}
				}
			}
		}

		/// <summary>
		/// Mode reaches the base constructor together with the OID; each branch then rejects modes
		/// other than cmDefault and cmCBC before storing FOID and the sizes.
		/// </summary>
		public TElBuiltInCamelliaSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(@AlgOID, Mode)
		{
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC))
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
				FBlockSize = 16;
				FKeySize = 16;
			}
			else
			{
				if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC))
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
					FBlockSize = 16;
					FKeySize = 24;
				}
				else
				{
					if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC))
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
						FBlockSize = 16;
						FKeySize = 32;
					}
					else
						throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
				}
			}
		}

		/// <summary>
		/// Defaults to the generic ID 28690, so a parameterless instance starts with FKeySize 0 and
		/// goes through the integer constructor.
		/// </summary>
		public TElBuiltInCamelliaSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this(28690, Mode)
		{
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// The static helpers delegate to the singleton MetaClass, so class-level and metaclass
		/// queries agree.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}
	}
}
