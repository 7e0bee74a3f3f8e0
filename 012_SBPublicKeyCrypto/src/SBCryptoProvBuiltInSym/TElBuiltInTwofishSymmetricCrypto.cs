/*
 * Adapts the Twofish block cipher to the built-in symmetric crypto base class, with a 16-byte
 * block and a key of 16, 24 or 32 bytes. The algorithm ID picks the variant: the generic Twofish
 * ID sets only the block size, and the sized variants also fix FKeySize. No OID is supported: the
 * OID constructor always throws, and the MetaClass reports every OID as unsupported. The expand
 * methods build FKey from the stored key bytes, and the block methods read FKey, so expansion must
 * come first. The nested MetaClass singleton creates instances and reports support and default
 * lengths.
 */
using System.Runtime.InteropServices;

#pragma warning disable 1587

#region Using directives

#endregion

namespace SBCryptoProvBuiltInSym
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	internal class TElBuiltInTwofishSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Expanded key passed by ref to ExpandKey and by value to the block routines.
		/// </summary>
		protected SBTwofish.TTwofishExpandedKey FKey;

		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			// The IV may be absent (null counts as 0) or one 16-byte block; any other length
			// throws.
			switch ((Material.IV == null) ? 0 : Material.IV.Length) {
				case 0:
				case 16:
					// NOP
					break;
				default:
					throw new EElSymmetricCryptoError("Invalid key material");
			}

			// The key must be 16, 24 or 32 bytes; for example, a 20-byte or null key throws.
			switch ((Material.Value == null) ? 0 : Material.Value.Length) {
				case 16:
				case 24:
				case 32:
					// NOP
					break;
				default:
					throw new EElSymmetricCryptoError("Invalid key material");
			}

			base.SetKeyMaterial(Material);
		}

		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			// Encrypts the 16-byte block at Buffer[Index] into OutBuffer at OutIndex; OutBuffer is
			// passed as out.
			SBTwofish.__Global.EncryptBlock(FKey, Buffer, Index, out OutBuffer, OutIndex);
		}

		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			SBTwofish.__Global.DecryptBlock(FKey, Buffer, Index, out OutBuffer, OutIndex);
		}

		protected override void ExpandKeyForEncryption()
		{
			// Fills FKey in place from the key bytes stored by SetKeyMaterial.
			SBTwofish.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
		}

		protected override void ExpandKeyForDecryption()
		{
			// Uses the same expansion for decryption; only the block routine differs.
			SBTwofish.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
		}

		public TElBuiltInTwofishSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			// For example, Twofish_192 gives FKeySize 24 and FBlockSize 16, while plain Twofish
			// sets only FBlockSize; any other ID throws.
			switch (AlgID) {
				case (int)(TSBSymmetricAlgorithm.Twofish):
					
					FBlockSize = 16;
					
					break;
				case (int)(TSBSymmetricAlgorithm.Twofish_128):
					
					FKeySize = 16;
					FBlockSize = 16;
					
					break;
				case (int)(TSBSymmetricAlgorithm.Twofish_192):
					
					FKeySize = 24;
					FBlockSize = 16;
					
					break;
				case (int)(TSBSymmetricAlgorithm.Twofish_256):
					
					FKeySize = 32;
					FBlockSize = 16;
					
					break;
				default:
					throw new EElSymmetricCryptoError(
						string.Format("Unsupported algorithm ({0})", AlgID));
			}
		}
		
		/// <summary>
		/// Always throws after the base constructor runs with the default mode; Mode is ignored,
		/// and any OID is rejected.
		/// </summary>
		public TElBuiltInTwofishSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(TSBBuiltInSymmetricCryptoMode.cmDefault)
		{
			throw new EElSymmetricCryptoError(
				string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
		}
		
		/// <summary>
		/// With no algorithm given, the object is built through the AlgID constructor using generic
		/// Twofish.
		/// </summary>
		public TElBuiltInTwofishSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this((int)(TSBSymmetricAlgorithm.Twofish), Mode)
		{
		}
		
		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgID);
		}
		
		
		[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			protected internal MetaClass()
			{
				// NOP
			}

			public static TElBuiltInTwofishSymmetricCrypto.MetaClass Instance
			{
				get { return instance; }
			}
			
			internal static readonly TElBuiltInTwofishSymmetricCrypto.MetaClass instance = 
				new TElBuiltInTwofishSymmetricCrypto.MetaClass();
			
			public override System.Type ActualType
			{
				get { return typeof(TElBuiltInTwofishSymmetricCrypto); }
			}
			
			public override object @new(
				TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInTwofishSymmetricCrypto(Mode);
			}

			public override object @new(
				byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInTwofishSymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(
				int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInTwofishSymmetricCrypto(AlgID, Mode);
			}
			
			/// <summary>
			/// Returns 16 and 16 for any OID, even though no OID is supported.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 16;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				// Twofish_256 gives 32 and 16; generic Twofish gives key 0 and block 16; any other
				// ID gives 0 and 0.
				switch (AlgID) {
					case (int)TSBSymmetricAlgorithm.Twofish_128:
						KeyLen = 16;
						BlockLen = 16;
						break;
					case (int)TSBSymmetricAlgorithm.Twofish_192:
						KeyLen = 24;
						BlockLen = 16;
						break;
					case (int)TSBSymmetricAlgorithm.Twofish_256:
						KeyLen = 32;
						BlockLen = 16;
						break;
					default:
						KeyLen = 0;
						BlockLen = 
							(AlgID == (int)TSBSymmetricAlgorithm.Twofish) 
								? 16 : 0;
						break;
				}
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				// Every OID is reported unsupported, which matches the OID constructor that always
				// throws.
				return false;
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				// Only the generic ID and the 128, 192 and 256 variants return true.
				switch (AlgID) {
					case (int)TSBSymmetricAlgorithm.Twofish:
					case (int)TSBSymmetricAlgorithm.Twofish_128:
					case (int)TSBSymmetricAlgorithm.Twofish_192:
					case (int)TSBSymmetricAlgorithm.Twofish_256:
						return true;
				}

				return false;
			}
		}
	}
}
