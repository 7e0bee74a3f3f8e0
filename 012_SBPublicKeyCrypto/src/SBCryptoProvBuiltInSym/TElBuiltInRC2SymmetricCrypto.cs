/*
 * Adapts the RC2 block cipher to the built-in symmetric crypto base class, with an 8-byte block
 * and a variable-length key. The constructors accept only the RC2_40_CBC ID or the RC2-CBC OID and
 * set the block size, but leave FKeySize untouched. SetKeyMaterial checks the IV and key lengths
 * before passing the material to the base class. The expand methods derive a 64-word schedule into
 * FKey, and the block methods stage each block through temporary 8-byte arrays because the RC2
 * routines work on whole arrays. The nested MetaClass singleton creates instances and reports
 * support and default lengths.
 */
using System.Runtime.InteropServices;

#pragma warning disable 1587

#region Using directives

#endregion

namespace SBCryptoProvBuiltInSym
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	internal class TElBuiltInRC2SymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Key schedule of 64 16-bit words, filled by the expand methods and used by every block
		/// call.
		/// </summary>
		protected System.UInt16[] FKey;

		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			// The IV may be absent (null counts as 0) or exactly 8 bytes; any other length throws.
			switch ((Material.IV == null) ? 0 : Material.IV.Length) {
				case 0:
				case 8:
					// NOP
					break;
				default:
					throw new EElSymmetricCryptoError("Invalid key material");
			}

			// The key may be 1 to 16 bytes inclusive; for example, 5 bytes pass, while 0, null or
			// 17 bytes throw.
			if (((Material.Value == null) ? 0 : Material.Value.Length) < 1 || ((Material.Value == null) ? 0 : Material.Value.Length) > 16) {
				throw new EElSymmetricCryptoError("Invalid key material");
			}

			base.SetKeyMaterial(Material);
		}

		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			// SBRC2.Encrypt takes a block array with no offset, so 8 bytes from Buffer[Index] are
			// copied into lInput, and the result is copied back into OutBuffer at OutIndex.
			byte[] lInput = new byte[8];
			byte[] lOutput = new byte[8];
			SBUtils.__Global.Move(Buffer, Index, lInput, 0, 8);
			SBRC2.__Global.Encrypt(lInput, FKey, out lOutput);
			SBUtils.__Global.Move(lOutput, 0, OutBuffer, OutIndex, 8);
		}

		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			// Same staging as EncryptBlock, here around SBRC2.Decrypt.
			byte[] lInput = new byte[8];
			byte[] lOutput = new byte[8];
			SBUtils.__Global.Move(Buffer, Index, lInput, 0, 8);
			SBRC2.__Global.Decrypt(lInput, FKey, out lOutput);
			SBUtils.__Global.Move(lOutput, 0, OutBuffer, OutIndex, 8);
		}

		protected override void ExpandKeyForEncryption()
		{
			// Makes sure FKey holds exactly 64 entries before the schedule is derived.
			if (((FKey == null) ? 0 : FKey.Length) != 64) {
				FKey = new System.UInt16[64];
			}

			// Derives the schedule from the key bytes stored by SetKeyMaterial, whatever their
			// length within 1 to 16.
			SBRC2.__Global.ExpandKey(FKeyMaterial.Value, out FKey);
		}

		protected override void ExpandKeyForDecryption()
		{
			if (((FKey == null) ? 0 : FKey.Length) != 64) {
				FKey = new System.UInt16[64];
			}

			// Uses the same schedule for decryption; only the block routine differs.
			SBRC2.__Global.ExpandKey(FKeyMaterial.Value, out FKey);
		}

		public TElBuiltInRC2SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			// Only the RC2_40_CBC ID is accepted, and only the block size is set; any other ID
			// throws, with the number in the message.
			switch (AlgID) {
				case (int)(TSBSymmetricAlgorithm.RC2_40_CBC):
					
					FBlockSize = 8;
					
					break;
				default:
					throw new EElSymmetricCryptoError(
						string.Format("Unsupported algorithm ({0})", AlgID));
			}
		}
		
		public TElBuiltInRC2SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(AlgOID, Mode)
		{
			// Rejects any OID other than RC2-CBC, then any mode other than the default or CBC,
			// before storing FOID.
			if (!(SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC2_CBC))) {
				throw (new EElSymmetricCryptoError(
					string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID))));
			}
			
			if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault && Mode != TSBBuiltInSymmetricCryptoMode.cmCBC) {
				throw (new EElSymmetricCryptoError("Invalid cipher mode of operation"));
			}
			
			FOID = AlgOID;
			
			FBlockSize = 8;
		}
		
		/// <summary>
		/// With no algorithm given, the object is built through the AlgID constructor using
		/// RC2_40_CBC.
		/// </summary>
		public TElBuiltInRC2SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this((int)(TSBSymmetricAlgorithm.RC2_40_CBC), Mode)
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

			public static TElBuiltInRC2SymmetricCrypto.MetaClass Instance
			{
				get { return instance; }
			}
			
			internal static readonly TElBuiltInRC2SymmetricCrypto.MetaClass instance = 
				new TElBuiltInRC2SymmetricCrypto.MetaClass();
			
			public override System.Type ActualType
			{
				get { return typeof(TElBuiltInRC2SymmetricCrypto); }
			}
			
			public override object @new(
				TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC2SymmetricCrypto(Mode);
			}

			public override object @new(
				byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC2SymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(
				int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC2SymmetricCrypto(AlgID, Mode);
			}
			
			/// <summary>
			/// Returns 16 and 8 for any input, including unsupported IDs or OIDs; the key length
			/// here is only a default, since SetKeyMaterial accepts 1 to 16 bytes.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC2_CBC);
			}

			/// <summary>
			/// Only the RC2_40_CBC ID returns true.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				switch (AlgID) {
					case (int)TSBSymmetricAlgorithm.RC2_40_CBC:
						return true;
				}

				return false;
			}
		}
	}
}
