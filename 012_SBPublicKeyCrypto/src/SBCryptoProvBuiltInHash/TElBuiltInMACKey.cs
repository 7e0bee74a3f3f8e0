/*
 * Holds a MAC key as a raw byte array, with an optional nonce read and written through the IV
 * accessors. Generate fills the value with random bytes, and ImportPublic copies a slice of a
 * buffer in with no header or check. ExportPublic writes the value out unchanged, or reports its
 * length when Size is zero or the buffer is null. The key reports itself public and exportable but
 * not secret, so secret import, export and clearing do nothing. Equality compares the algorithm,
 * then the value and nonce byte for byte.
 */
using System;
using SBCryptoProv;
using SBUtils;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvBuiltInHash
{
	public class TElBuiltInMACKey : TElBuiltInCryptoKey
	{
		protected byte[] FValue = null;
		protected byte[] FNonce = null;

		public TElBuiltInMACKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{

		}

		protected override bool GetIsPublic()
		{
			return true;
		}

		protected override bool GetIsSecret()
		{
			return false;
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

		protected override int GetBits()
		{
			// The byte length shifted left by three: a 20-byte value gives 160 bits, and a null or
			// empty value gives 0.
			return (FValue != null ? FValue.Length : 0) << 3;
		}

		protected override int GetAlgorithm()
		{
			return 0;
		}

		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}

		protected override int GetMode()
		{
			return 0;
		}

		protected override void SetMode(int Value)
		{
			// NOTHING
		}

		protected override byte[] GetIV()
		{
			return FNonce;
		}

		protected override void SetIV(byte[] Value)
		{
			FNonce = SBUtils.__Global.CloneArray(Value);
		}

		protected override byte[] GetValue()
		{
			return FValue;
		}

		protected override void SetValue(byte[] Value)
		{
			FValue = SBUtils.__Global.CloneArray(Value);
		}

		public override void Reset()
		{
			// Only the value is truncated; the nonce survives a Reset.
			SBUtils.__Global.SetLength(ref FValue, 0);
		}

		public override void Generate(int Bits, TElCPParameters Params,
			SBUtils.TSBProgressFunc ProgressFunc, object ProgressData)
		{
			// Rounds up to whole bytes: 128 bits gives (127 >> 3) + 1 = 16 bytes, 129 gives 17,
			// and 0 gives (-1 >> 3) + 1 = 0.
			SBUtils.__Global.SetLength(ref FValue, ((Bits - 1) >> 3) + 1);
			SBUtils.__Global.SBRndGenerate(FValue, 0, (FValue != null ? FValue.Length : 0));
        }

        public override void ImportPublic(byte[] Buffer, int StartIndex,
			int Size, TElCPParameters Params)
		{
			// Takes Size bytes from StartIndex as the whole key; Params is ignored.
			SBUtils.__Global.SetLength(ref FValue, Size);
			SBUtils.__Global.Move(Buffer, StartIndex, FValue, 0, Size);
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params)
		{

		}

		public override void ExportPublic(ref byte[] Buffer,
			int StartIndex, ref int Size, TElCPParameters Params)
		{
			// A zero Size or a null buffer is a length query: Size receives the value length and
			// nothing is written.
			if (Size == 0 || Buffer == null)
				Size = (FValue != null ? FValue.Length : 0);
			else if (Size >= (FValue != null ? FValue.Length : 0))
			{
				// Size is lowered to the actual length before copying, e.g. Size 64 with a 32-byte
				// key returns 32.
				Size = (FValue != null ? FValue.Length : 0);
				SBUtils.__Global.Move(FValue, 0, Buffer, StartIndex, Size);
			}
			else
				throw new EElBuiltInCryptoProviderError("Buffer too small");
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex,
			ref int Size, TElCPParameters Params)
		{
			Size = 0;
		}

		public override TElCustomCryptoKey Clone(TElCPParameters Params)
		{
			TElCustomCryptoKey result;

			if (!(FCryptoProvider is TElBuiltInCryptoProvider))
				throw new EElBuiltInCryptoProviderError("Unsupported crypto provider");

			result = new TElBuiltInMACKey(FCryptoProvider);
			((TElBuiltInMACKey)result).Value = FValue;
			((TElBuiltInMACKey)result).FNonce = FNonce;
			return result;
		}

		public override TElCustomCryptoKey ClonePublic(TElCPParameters Params)
		{
			return this.Clone(Params);
		}

		public override void ClearPublic()
		{
			// Clearing the public part resets the value only, through Reset.
			this.Reset();
		}

		public override void ClearSecret()
		{
			// NOTHING
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default)
		{
			return Default;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			// NOTHING
		}

		public override void ChangeAlgorithm(int Algorithm)
		{
			// NOTHING
		}

		public override bool Equals(TElCustomCryptoKey Source,
			bool PublicOnly, TElCPParameters Params)
		{
			byte[] Value = null;
			bool result = false;
			// A differing Algorithm ends the check early; PublicOnly and Params play no part.
			if (Algorithm != Source.Algorithm)
				return result;

			SBUtils.__Global.SetLength(ref Value, 0);

			result = true;
			// Source is cast directly, so it must be a TElBuiltInMACKey once the algorithms match.
			Value = ((TElBuiltInMACKey)Source).Value;
			// Lengths are compared first, so CompareMem only runs over equal-length arrays, and
			// null counts as length 0.
			result = result && ((FValue != null ? FValue.Length : 0) == (Value != null ? Value.Length : 0)) &&
				SBUtils.__Global.CompareMem(FValue, 0, Value, 0, (FValue != null ? FValue.Length : 0));

			Value = ((TElBuiltInMACKey)Source).FNonce;
			result = result && ((FNonce != null ? FNonce.Length : 0) == (Value != null ? Value.Length : 0)) &&
				SBUtils.__Global.CompareMem(FNonce, 0, Value, 0, (FNonce != null ? FNonce.Length : 0));
            return result;
		}

		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInMACKey.MetaClass.Instance;
		}

		public new class MetaClass : TElBuiltInCryptoKey.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static TElBuiltInMACKey.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly TElBuiltInMACKey.MetaClass instance = new TElBuiltInMACKey.MetaClass();

			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInMACKey);
				}
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInMACKey(CryptoProvider);
			}
		}
	}
}
