/*
 * Holds a symmetric cipher key made of a numeric algorithm ID, key bytes, an IV and a mode. The
 * key and IV come from random bytes in Generate and GenerateIV, from an OID and parameters in the
 * constructor, or from a blob parsed by ImportPublic. That blob holds a 2-byte algorithm, a 2-byte
 * key length, the key, a 2-byte IV length, the IV, and a 32-byte SHA-256 over everything before
 * it. ExportPublic writes the same layout and hash, so an exported blob can be imported again, and
 * the secret variants call the public ones. Clone copies algorithm, mode, IV and value, while
 * Equals compares algorithm, value and IV.
 */
using System;
using SBCryptoProv;
using SBUtils;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvBuiltInSym
{
	public class TElBuiltInSymmetricCryptoKey : TElBuiltInCryptoKey
	{
		internal int FAlgorithm;

		public TElBuiltInSymmetricCryptoKey(TElCustomCryptoProvider CryptoProvider): base(CryptoProvider)
		{
			FAlgorithm = 0;
		}

		public TElBuiltInSymmetricCryptoKey(TElCustomCryptoProvider CryptoProvider, byte[] AlgOID, byte[] AlgParams):
			base(CryptoProvider)
		{
			// The algorithm comes from the OID; the IV is set only when
			// ExtractSymmetricCipherParams succeeds, and the P32 it fills is discarded.
			FAlgorithm = (int)SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
            int P32 = 0;
            byte[] IV = null;
			if (SBCryptoProvUtils.__Global.ExtractSymmetricCipherParams(AlgOID, AlgParams, ref P32, ref IV))
			{
				this.IV = IV;
            }
		}

		protected override int GetBits()
		{
			// Key length times 8, e.g. a 24-byte key gives 192.
			return (this.Value != null ? this.Value.Length : 0) * 8;
		}

		protected override int GetAlgorithm()
		{
			return FAlgorithm;
		}

		public override void Generate(int Bits, TElCPParameters Params,
			TSBProgressFunc ProgressFunc, object ProgressData)
		{
			// Bits must be whole bytes: 128 gives 16 random bytes, while 100 raises.
			if (Bits % 8 != 0)
				throw new EElSymmetricCryptoError("Invalid input block size");
			byte[] buf = null;
			SBUtils.__Global.SetLength(ref buf, Bits >> 3);
			SBUtils.__Global.SBRndGenerate(buf, 0, Bits >> 3);
			Value = buf;
		}

		/// <summary>
		/// Same whole-byte rule as Generate; the IV length is not checked against any block size
		/// here.
		/// </summary>
		public virtual void GenerateIV(int Bits)
		{
			if (Bits % 8 != 0)
				throw new EElSymmetricCryptoError("Invalid input block size");
			byte[] buf = null;
			SBUtils.__Global.SetLength(ref buf, Bits >> 3);
			SBUtils.__Global.SBRndGenerate(buf, 0, Bits >> 3);
			IV = buf;
		}

		protected override bool GetIsPublic()
		{
			return true;
		}

		protected override bool GetIsSecret()
		{
			return true;
		}

		protected override bool GetIsExportable()
		{
			return true;
		}

		protected override bool GetIsPersistent()
		{
			return false;
		}

		protected override bool GetIsValid()
		{
			return true;
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params)
		{
			// 38 is the fixed overhead of 2 + 2 + 2 length and ID bytes plus the 32-byte hash, so
			// even an empty key and IV need 38 bytes; this is checked before any header byte is
			// read.
			if (Size < 38)
				throw new EElSymmetricCryptoError("Invalid key material");
			// Algorithm and key length are big-endian 16-bit values in the first four bytes.
			var Alg = (uint)((Buffer[StartIndex+0] << 8) + Buffer[StartIndex+1]);
    		var KeyLen = (Buffer[StartIndex+2] << 8) + Buffer[StartIndex+3];
			// With KeyLen known, this keeps the IV length bytes at 4 + KeyLen and 5 + KeyLen
			// inside the given size.
			if (Size < 38 + KeyLen)
                throw new EElSymmetricCryptoError("Invalid key material");

            int MinKeyLen, MaxKeyLen, BlockSize;
			// Each known ID fixes an allowed key length range and the only nonzero IV length; any
			// other ID allows 1 to 56 key bytes, and its BlockSize of 0 forces an empty IV.
			switch (Alg)
			{
				case 0x7001:
					MinKeyLen = 1;
					MaxKeyLen = 32;
					BlockSize = 0;
					break;
				case 0x7002:
					MinKeyLen = 8;
					MaxKeyLen = 8;
					BlockSize = 8;
					break;
				case 0x7003:
					MinKeyLen = 24;
					MaxKeyLen = 24;
					BlockSize = 8;
					break;
				case 0x7004:
					MinKeyLen = 1;
					MaxKeyLen = 16;
					BlockSize = 8;
					break;
				case 0x7005:
					MinKeyLen = 16;
					MaxKeyLen = 16;
					BlockSize = 16;
					break;
				case 0x7006:
					MinKeyLen = 24;
					MaxKeyLen = 24;
					BlockSize = 16;
					break;
				case 0x7007:
					MinKeyLen = 32;
					MaxKeyLen = 32;
					BlockSize = 16;
					break;
				case 0x7010:
					MinKeyLen = 4;
					MaxKeyLen = 56;
					BlockSize = 8;
					break;
				case 0x7011:
				case 0x7012:
				case 0x7015:
					MinKeyLen = 16;
					MaxKeyLen = 32;
					BlockSize = 16;
					break;
				case 0x7013:
				case 0x7014:
					MinKeyLen = 16;
					MaxKeyLen = 16;
					BlockSize = 8;
					break;
				default:
					MinKeyLen = 1;
					MaxKeyLen = 56;
					BlockSize = 0;
					break;
			}

            // For example, ID 0x7002 accepts only an 8-byte key, so KeyLen 16 is rejected.
            if ((KeyLen < MinKeyLen) || (KeyLen > MaxKeyLen))
                throw new EElSymmetricCryptoError("Invalid key material");

            Int32 IVLen = (Buffer[StartIndex + 4 + KeyLen] << 8) + Buffer[StartIndex + 5 + KeyLen];
            // The IV must be empty or exactly BlockSize bytes (0 or 16 when BlockSize is 16), and
            // the size check makes sure the trailing hash fits.
            if (((IVLen != BlockSize) && (IVLen != 0)) || (Size < 38 + KeyLen + IVLen))
                throw new EElSymmetricCryptoError("Invalid key material");

            // The stored hash sits right after the IV and must equal SHA-256 over the first 6 +
            // KeyLen + IVLen bytes.
            byte[] Hash = null;
            SBUtils.__Global.SetLength(ref Hash, 32);
            SBUtils.__Global.Move(
				Buffer, StartIndex + 6 + KeyLen + IVLen, Hash, 0, 32);
			byte[] ValidHash = SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA256(Buffer, StartIndex,
				(uint)(6 + KeyLen + IVLen)));
            if (SBUtils.__Global.CompareMem(Hash, 0, ValidHash, 0, 32) == false)
                throw new EElSymmetricCryptoError("Invalid key material");

            // No field changes until every check has passed, so a rejected blob leaves the key as
            // it was.
            this.FAlgorithm = (int)Alg;
            byte[] buf = null, buf1 = null;
            SBUtils.__Global.SetLength(ref buf, KeyLen);
            SBUtils.__Global.SetLength(ref buf1, IVLen);
            SBUtils.__Global.Move(Buffer, StartIndex + 4, buf, 0, KeyLen);
            SBUtils.__Global.Move(Buffer, StartIndex + 6 + KeyLen, buf1, 0, IVLen);

            Value = buf;
			// An IVLen of 0 still replaces any earlier IV with an empty array.
			IV = buf1;
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params)
		{
            // The secret form reads exactly the public layout.
            this.ImportPublic(Buffer, StartIndex, Size, Params);
			return;
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params)
		{
            // Size is both the buffer capacity on entry and the written length on return; for a
            // 16-byte key and 16-byte IV, 38 + 16 + 16 = 70 bytes are needed.
            int FullSize = Size;
            int Overhead = 38;
            Int32 KeyLen = Value != null ? Value.Length : 0;
            Int32 IVLen = IV != null ? IV.Length : 0;
            if (FullSize < Overhead + KeyLen + IVLen)
            {
                // A zero Size is a length query and returns the required length without writing;
                // any other Size that is too small raises.
                if (Size == 0)
                {
                    Size = Overhead + (Value != null ? Value.Length : 0) + (IV != null ? IV.Length : 0);
                    return;
                }
                else
                    throw new EElSymmetricCryptoError("Buffer too small");
            }
            // Size becomes the exact length even when the caller's buffer is larger.
            Size = Overhead + (Value != null ? Value.Length : 0) + (IV != null ? IV.Length : 0);

            KeyLen = (Value != null ? Value.Length : 0);
            IVLen = (IV != null ? IV.Length : 0);
            // Each 16-bit field is written high byte first, matching the reads in ImportPublic.
            Buffer[StartIndex] = (byte)(FAlgorithm >> 8);
            Buffer[StartIndex + 1] = (byte)(FAlgorithm & 0xFF);
            Buffer[StartIndex + 2] = (byte)(KeyLen >> 8);
            Buffer[StartIndex + 3] = (byte)KeyLen;
            SBUtils.__Global.Move(Value, 0, Buffer, StartIndex + 4, KeyLen);
            Buffer[StartIndex + 4 + KeyLen] = (byte)(IVLen >> 8);
            Buffer[StartIndex + 5 + KeyLen] = (byte)IVLen;
            // FIV is the same array that GetIV returns, so these are the IV bytes counted in
            // IVLen.
            SBUtils.__Global.Move(FIV, 0, Buffer, StartIndex + 6 + KeyLen, IVLen);
            // Hashes Size - 32 = 6 + KeyLen + IVLen bytes and stores the digest right after the
            // IV, the same span ImportPublic verifies.
            byte[] Hash = SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA256(Buffer, StartIndex,
                (uint)(Size - 32)));
            SBUtils.__Global.Move(Hash, 0, Buffer, StartIndex + 6 + KeyLen + IVLen, 32);
        }

        public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params)
		{
            // Secret export produces the same bytes as public export.
            this.ExportPublic(ref Buffer, StartIndex, ref Size, Params);
			return;
		}

		public override void ChangeAlgorithm(int Algorithm)
		{
            // Only the ID changes; the existing key and IV are not checked against the new
            // algorithm's lengths.
            FAlgorithm = Algorithm;
		}

        public override void Reset()
        {
            // Mode, IV and value are cleared, but the algorithm ID is kept.
            FMode = 0;
            SBUtils.__Global.SetLength(ref FIV, 0);
            SBUtils.__Global.SetLength(ref ne, 0);
		}

		public override TElCustomCryptoKey Clone(TElCPParameters Params)
		{
			TElCustomCryptoKey result;

			if (!(FCryptoProvider is TElBuiltInCryptoProvider))
				throw new EElBuiltInCryptoProviderError("Unsupported crypto provider");
			// The copy is made through the Mode, IV and Value setters, and FAlgorithm is set
			// directly.
			result = new TElBuiltInSymmetricCryptoKey(FCryptoProvider);
			((TElBuiltInSymmetricCryptoKey)result).FAlgorithm = FAlgorithm;
			((TElBuiltInSymmetricCryptoKey)result).Mode = this.Mode;
			((TElBuiltInSymmetricCryptoKey)result).IV = FIV;
			((TElBuiltInSymmetricCryptoKey)result).Value = ne;
			return result;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params)
		{
			return this.Clone(Params);
		}

        public override void ClearPublic()
        {
		}

        public override void ClearSecret()
        {
            // NOTHING
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default)
		{
			// Returns EmptyBuffer regardless of PropID and Default, unlike the MAC key, which
			// returns Default.
			return SBUtils.__Global.EmptyBuffer;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			// NOTHING
        }

		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params)
		{
			byte[] Value = null;
			bool result = false;
			SBUtils.__Global.SetLength(ref Value, 0);
			// Mode, PublicOnly and Params play no part; once the algorithms match, Source is cast
			// directly and must be a TElBuiltInSymmetricCryptoKey.
			if (this.Algorithm != Source.Algorithm)
				return result;
			result = true;
			Value = ((TElBuiltInSymmetricCryptoKey)Source).Value;
			// Lengths are compared before CompareMem, and null counts as length 0, for both the
			// key and the IV.
			result = result && ((Value != null ? Value.Length : 0) == (ne != null ? ne.Length : 0)) &&
				SBUtils.__Global.CompareMem(ne, 0, Value, 0, (ne != null ? ne.Length : 0));
			Value = ((TElBuiltInSymmetricCryptoKey)Source).IV;
			result = result && ((Value != null ? Value.Length : 0) == (FIV != null ? FIV.Length : 0)) &&
				SBUtils.__Global.CompareMem(FIV, 0, Value, 0, (FIV != null ? FIV.Length : 0));
			return result;
		}

		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInSymmetricCryptoKey.MetaClass.Instance;
		}

		protected override int GetMode()
		{
			return FMode;
		}

		protected override void SetMode(int Value)
		{
            FMode = Value;
		}

		protected override byte[] GetIV()
		{
			return FIV;
		}

		protected override void SetIV(byte[] Value)
		{
			FIV = SBUtils.__Global.CloneArray(Value);
		}

		protected override byte[] GetValue()
		{
			return ne;
		}

		protected override void SetValue(byte[] Value)
		{
			ne = SBUtils.__Global.CloneArray(Value);
		}

		protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}

		public new class MetaClass : TElBuiltInCryptoKey.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static TElBuiltInSymmetricCryptoKey.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly TElBuiltInSymmetricCryptoKey.MetaClass instance = new TElBuiltInSymmetricCryptoKey.MetaClass();

			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInSymmetricCryptoKey);
				}
			}

			public object @new(TElCustomCryptoProvider CryptoProvider, byte[] AlgOID, byte[] AlgParams)
			{
				return new TElBuiltInSymmetricCryptoKey(CryptoProvider, AlgOID, AlgParams);
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInSymmetricCryptoKey(CryptoProvider);
			}
		}
	}
}
