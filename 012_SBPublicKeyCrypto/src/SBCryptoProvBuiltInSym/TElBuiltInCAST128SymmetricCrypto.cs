/*
 * Adapts the CAST-128 block cipher to the built-in symmetric crypto base class, with a fixed
 * 8-byte block and a 16-byte key. The constructors check the requested algorithm ID or OID and the
 * mode, then set the block and key sizes. SetKeyMaterial rejects bad IV or key lengths before the
 * base class stores the material. The expand methods fill FKey from the stored key bytes, and the
 * block methods read FKey, so expansion has to run before any block is processed. The nested
 * MetaClass singleton works as a factory and answers support and default-length queries without an
 * instance.
 */
using System.Runtime.InteropServices;

#pragma warning disable 1587

#region Using directives

#endregion

namespace SBCryptoProvBuiltInSym
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	internal class TElBuiltInCAST128SymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Expanded key schedule written by ExpandKey and read by Encrypt16/Decrypt16; it is null
		/// until one of the expand methods runs.
		/// </summary>
		protected uint[] FKey;

		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			// A null IV counts as length 0, so the IV may be absent or exactly one 8-byte block;
			// for example, a 16-byte IV throws.
			switch ((Material.IV == null) ? 0 : Material.IV.Length) {
				case 0:
				case 8:
					// NOP
					break;
				default:
					throw new EElSymmetricCryptoError("Invalid key material");
			}

			// The key must be exactly 16 bytes; a null, 5-byte or 32-byte key throws.
			if (((Material.Value == null) ? 0 : Material.Value.Length) != 16) {
				throw new EElSymmetricCryptoError("Invalid key material");
			}

			// The base class is reached only after both length checks pass.
			base.SetKeyMaterial(Material);
		}

		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			// Transforms the 8-byte block at Buffer[Index] into OutBuffer at OutIndex with the
			// current FKey.
			SBCAST128.__Global.Encrypt16(ref OutBuffer, OutIndex, Buffer, Index, ref FKey);
		}

		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			SBCAST128.__Global.Decrypt16(ref OutBuffer, OutIndex, Buffer, Index, ref FKey);
		}

		protected override void ExpandKeyForEncryption()
		{
			// Derives FKey from the raw key bytes stored by SetKeyMaterial.
			SBCAST128.__Global.ExpandKey(FKeyMaterial.Value, out FKey);
		}

		protected override void ExpandKeyForDecryption()
		{
			// Builds the same schedule as for encryption; the direction is chosen only by calling
			// Decrypt16 instead of Encrypt16.
			SBCAST128.__Global.ExpandKey(FKeyMaterial.Value, out FKey);
		}

		public TElBuiltInCAST128SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			// Only the CAST128 ID is accepted; any other ID throws, with the number in the
			// message.
			switch (AlgID) {
				case (int)(TSBSymmetricAlgorithm.CAST128):
					
					FBlockSize = 8;
					FKeySize = 16;
					
					break;
				default:
					throw new EElSymmetricCryptoError(
						string.Format("Unsupported algorithm ({0})", AlgID));
			}
		}
		
		public TElBuiltInCAST128SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(AlgOID, Mode)
		{
			// Accepts only the CAST5-CBC OID, and of the modes only the default or CBC; any other
			// OID or mode throws before FOID is set.
			if (!(SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAST5_CBC))) {
				throw (new EElSymmetricCryptoError(
					string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID))));
			}
			
			if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault && Mode != TSBBuiltInSymmetricCryptoMode.cmCBC) {
				throw (new EElSymmetricCryptoError("Invalid cipher mode of operation"));
			}
			
			FOID = AlgOID;
			
			FBlockSize = 8;
			FKeySize = 16;
		}
		
		/// <summary>
		/// With no algorithm given, the object is built through the AlgID constructor using
		/// CAST128.
		/// </summary>
		public TElBuiltInCAST128SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this((int)(TSBSymmetricAlgorithm.CAST128), Mode)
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

			public static TElBuiltInCAST128SymmetricCrypto.MetaClass Instance
			{
				get { return instance; }
			}
			
			internal static readonly TElBuiltInCAST128SymmetricCrypto.MetaClass instance = 
				new TElBuiltInCAST128SymmetricCrypto.MetaClass();
			
			public override System.Type ActualType
			{
				get { return typeof(TElBuiltInCAST128SymmetricCrypto); }
			}
			
			public override object @new(
				TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(Mode);
			}

			public override object @new(
				byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(
				int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(AlgID, Mode);
			}
			
			/// <summary>
			/// Both overloads return 16 and 8 for any input, including IDs or OIDs that
			/// IsAlgorithmSupported rejects.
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
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAST5_CBC);
			}

			/// <summary>
			/// Only the CAST128 ID returns true.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				switch (AlgID) {
					case (int)TSBSymmetricAlgorithm.CAST128:
						return true;
				}

				return false;
			}
		}
	}
}
