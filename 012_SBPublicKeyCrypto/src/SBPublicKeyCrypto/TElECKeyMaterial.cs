/*
 * Wraps an elliptic-curve key object obtained from a crypto provider and exposes its curve
 * parameters, point coordinates and private value as properties. Almost every getter reads a key
 * property by identifier from FKey, and integer and boolean properties are stored there as byte
 * buffers that are decoded on read. Every Set method writes back through SetKeyProp, but when
 * FBusy is set the write is dropped silently. LoadParameters and SaveParameters copy values
 * between the key and an algorithm identifier and choose the implicit, specified or named-curve
 * form. The two curve-form flags live only in this object, not in the key, so Assign copies them
 * separately.
 */
using SBCryptoProv;
using SBCryptoProvUtils;
using SBAlgorithmIdentifier;
using SBCustomCrypto;
using SBUtils;

namespace SBPublicKeyCrypto
{
	using System;

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElECKeyMaterial : TElPublicKeyMaterial
	{
		public TElECKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
		{
			// Asks the provider for a new key of algorithm 29701 with no parameters. Every
			// accessor below reads or writes this object, so it has to exist before any property
			// is touched.
			this.FKey =  this.FProvider.CreateKey(29701, 0, (SBCryptoProv.TElCPParameters)null);
			// Neither curve-form flag is set at first, so SaveParameters writes the named-curve
			// form until LoadParameters or a caller sets one.
			this.FSpecifiedCurve = false;
			this.FImplicitCurve = false;
		}

		/// <summary>
		/// Builds the same empty key as the provider-only constructor; the manager is only handed
		/// to the base class.
		/// </summary>
		public TElECKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			this.FKey =  this.FProvider.CreateKey(29701, 0, (SBCryptoProv.TElCPParameters)null);
			this.FSpecifiedCurve = false;
			this.FImplicitCurve = false;
		}
		/// <summary>
		/// Marks that the curve is given by explicit parameters. It is held here rather than in
		/// FKey, so only LoadParameters, Assign and the SpecifiedCurve property change it.
		/// SaveParameters reads it, but ImplicitCurve takes precedence there.
		/// </summary>
		protected internal bool FSpecifiedCurve;

		/// <summary>
		/// Marks that the curve is implicit. SaveParameters checks it before FSpecifiedCurve, so
		/// when both are true the implicit form is written.
		/// </summary>
		protected internal bool FImplicitCurve;

		protected override bool GetValid()
		{
			return  this.FKey.IsValid;
		}

		protected override int GetBits()
		{
			return  this.FKey.Bits;
		}

		protected internal int GetFieldBits()
		{
			// The field size is stored as an integer encoded in a buffer. H, Curve, FieldType, M
			// and K1 to K3 are read the same way.
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_BITS, null), 0);
		}

		protected internal int GetHashAlgorithm()
		{
			// The key stores the hash as an OID. GetAlgorithmByOID turns it back into the integer
			// constant, and SetHashAlgorithm does the reverse with GetOIDByHashAlgorithm.
			return SBUtils.__Global.GetAlgorithmByOID( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, null), false);
		}

		protected internal int GetRecommendedHashAlgorithm()
		{
			// With no order N there is nothing to size the choice by, so 32767 is returned without
			// counting bits.
			if (SBBase.Length( this.N) == 0)
			{
				return 32767;
			}

			// Picks the hash constant from the bit length of N using fixed thresholds. For a
			// 256-bit N, VL is 256, which fails the tests for less than 224 and less than 256 and
			// passes the test for less than 384, so 28932 is returned. For a 200-bit N the result
			// is 28929, and for 512 bits or more it is 28934.
			int VL =  SBUtils.__Global.BufferBitCount( this.N, 0, SBBase.Length( this.N));
			if (VL < 224)
			{
				return 28929;
			}
			else if (VL < 256)
			{
				return 28935;
			}
			else if (VL < 384)
			{
				return 28932;
			}
			else if (VL < 512)
			{
				return 28933;
			}
			else
			{
				return 28934;
			}
		}

		protected internal void SetHashAlgorithm(int Value)
		{
			// While FBusy is set the new value is discarded without an error, so callers can't
			// tell that nothing was stored. Every other Set method behaves the same way.
			if ( this.FBusy)
			{
				return;
			}

		    this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(Value));
		}

		protected internal byte[] GetA()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
		}

		protected internal void SetA(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, Value);
		}

		protected internal byte[] GetB()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
		}

		protected internal void SetB(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, Value);
		}

		protected internal byte[] GetP()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
		}

		protected internal void SetP(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			// Setting P also writes field type 24577 before storing P, so assigning P alone
			// switches the key to that field type. LoadParameters relies on this pairing for case
			// 24577.
			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, SBCryptoProvUtils.__Global.GetBufferFromInteger(24577));
		    this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, Value);
		}

		protected internal byte[] GetN()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
		}

		protected internal void SetN(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, Value);
		}

		protected internal int GetH()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_H, null), 0);
		}

		protected internal void SetH(int Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			// H is an integer, so it is encoded into a buffer before being stored as a key
			// property.
			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_H, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal byte[] GetX()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, null);
		}

		protected internal void SetX(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

		    this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, Value);
		}

		protected internal byte[] GetY()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, null);
		}

		protected internal void SetY(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

		    this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, Value);
		}

		protected internal byte[] GetQX()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, null);
		}

		protected internal void SetQX(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, Value);
		}

		protected internal byte[] GetQY()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, null);
		}

		protected internal void SetQY(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, Value);
		}

		protected internal byte[] GetQ()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, null);
		}

		protected internal void SetQ(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, Value);
		}

		protected internal byte[] GetD()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
		}

		protected internal void SetD(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, Value);
		}

		protected internal byte[] GetBase()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_BP, null);
		}

		protected internal void SetBase(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_BP, Value);
		}

		protected internal int GetCurve()
		{
			// Curve is an integer property separate from CurveOID. Only CurveOID takes part in
			// LoadParameters, SaveParameters and Equals.
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT, null), 0);
		}

		protected internal void SetCurve(int Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal byte[] GetCurveOID()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE, null);
		}

		protected internal void SetCurveOID(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE, Value);
		}

		protected internal byte[] GetSeed()
		{
			return  this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_SEED, null);
		}

		protected internal void SetSeed(byte[] Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_SEED, Value);
		}

		protected internal int GetFieldType()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);
		}

		protected internal void SetFieldType(int Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal int GetM()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_M, null), 0);
		}

		protected internal void SetM(int Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_M, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal int GetK1()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K1, null), 0);
		}

		protected internal void SetK1(int Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K1, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal int GetK2()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K2, null), 0);
		}

		protected internal void SetK2(int Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K2, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal int GetK3()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K3, null), 0);
		}

		protected internal void SetK3(int Value)
		{
			if ( this.FBusy)
			{
				return;
			}

			this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K3, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal bool GetCompressPoints()
		{
			// Boolean properties are decoded from buffers; GetBoolFromBuffer is given false as its
			// second argument.
			return SBCryptoProvUtils.__Global.GetBoolFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_COMPRESS_POINTS, null), false);
		}

		protected internal void SetCompressPoints(bool Value)
		{
			if ( this.FBusy)
			{
				return;
			}

		    this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_COMPRESS_POINTS, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}

		protected internal bool GetHybridPoints()
		{
			return SBCryptoProvUtils.__Global.GetBoolFromBuffer( this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_HYBRID_POINTS, null), false);
		}

		protected internal void SetHybridPoints(bool Value)
		{
			if ( this.FBusy)
			{
				return;
			}

		    this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_HYBRID_POINTS, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}

		protected internal override void InternalGenerate(int Bits)
		{
			// Bits is not passed on. Generate receives 0 and null arguments, so the curve has to
			// be set on FKey through the properties before generating.
			this.FKey.Generate(0, null, null, null);
		}

		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		public override void Assign(SBCustomCrypto.TElKeyMaterial Source)
		{
			// Only another EC key material can be copied; any other type raises an exception
			// before anything changes.
			if (!(Source is TElECKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Invalid key material type");
			}

			// This object's own key is released first, then replaced by a clone of the source key.
			this.FProvider.ReleaseKey(ref this.FKey);
			// The clone is made by the source key's own CryptoProvider, not by this object's
			// provider.
			this.FKey = (Source as TElECKeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElECKeyMaterial).FKey);
			this.FSpecifiedCurve = (Source as TElECKeyMaterial).SpecifiedCurve;
			this.FImplicitCurve = (Source as TElECKeyMaterial).ImplicitCurve;
			// FProvider and FProviderManager are taken from Source, so afterwards this object is
			// tied to Source's provider rather than the one it was built with.
			this.FProvider = (Source as TElECKeyMaterial).FProvider;
			this.FProviderManager = (Source as TElECKeyMaterial).FProviderManager;
		}

		public virtual void Generate()
		{
			if ( this.FBusy)
			{
				return;
			}

			// Delegates to InternalGenerate, which ignores its argument, so 0 is passed.
			this.InternalGenerate(0);
		}

		public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElECAlgorithmIdentifier)
			{
				SBAlgorithmIdentifier.TElECAlgorithmIdentifier ECAlgorithmIdentifier = AlgorithmIdentifier as SBAlgorithmIdentifier.TElECAlgorithmIdentifier;
				// Both flags are cleared first so that a flag left over from an earlier load can't
				// survive into a named-curve or implicit load.
				this.ImplicitCurve = false;
				this.SpecifiedCurve = false;
				// The hash algorithm is copied for every EC identifier, whatever curve form it
				// uses.
				this.HashAlgorithm = ECAlgorithmIdentifier.HashAlgorithm;

				if (ECAlgorithmIdentifier.ImplicitCurve)
				{
					this.ImplicitCurve = true;
				}
				else if (ECAlgorithmIdentifier.SpecifiedCurve)
				{
					this.SpecifiedCurve = true;
					this.CompressPoints = ECAlgorithmIdentifier.CompressPoints;
					this.HybridPoints = ECAlgorithmIdentifier.HybridPoints;

					// FieldType is written before the switch. For 24577, SetP writes the same
					// field type again.
					this.FieldType = ECAlgorithmIdentifier.FieldType;

					switch (ECAlgorithmIdentifier.FieldType)
					{
						case 24577: 
						{
							this.P = ECAlgorithmIdentifier.P;
							break;
						}
						case 24578: 
						{
							this.M = ECAlgorithmIdentifier.M;
							this.K1 = ECAlgorithmIdentifier.K1;
							this.K2 = ECAlgorithmIdentifier.K2;
							this.K3 = ECAlgorithmIdentifier.K3;
							break;
						}
						default: 
						{
							// An unknown field type throws after the flags, hash, point options
							// and FieldType have already been written, so the key keeps those
							// values.
							throw new EElPublicKeyCryptoError("Invalid key parameters");
						}
					}

					// N, H, A, B, Base and Seed are copied only for the specified form, after the
					// field-specific values.
					this.N = ECAlgorithmIdentifier.N;
					this.H = ECAlgorithmIdentifier.H;

					this.A = ECAlgorithmIdentifier.A;
					this.B = ECAlgorithmIdentifier.B;

					this.Base = ECAlgorithmIdentifier.Base;
					this.Seed = ECAlgorithmIdentifier.Seed;
				}
				else
				{
					// Named-curve form: only the curve OID is stored, and no explicit parameters
					// are copied.
					this.CurveOID = ECAlgorithmIdentifier.Curve;
				}
			}
			else if (AlgorithmIdentifier.Algorithm == 24)
			{
				// An identifier with algorithm 24 is read as a GOST 3410 identifier, and its
				// PublicKeyParamSet becomes the curve OID. The flags are left false and no hash is
				// copied.
				this.CurveOID = (AlgorithmIdentifier as SBAlgorithmIdentifier.TElGOST3410AlgorithmIdentifier).PublicKeyParamSet;
			}
			else
			{
				// Any other identifier type is rejected.
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			}
		}

		public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			// This branch is tested first. An ECDSA identifier only receives a hash algorithm, and
			// only when its Algorithm is 16. The value comes from the size of N through
			// RecommendedHashAlgorithm, and no curve data is written.
			if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElECDSAAlgorithmIdentifier)
			{
				if (AlgorithmIdentifier.Algorithm == 16)
				{
					(AlgorithmIdentifier as SBAlgorithmIdentifier.TElECDSAAlgorithmIdentifier).HashAlgorithm = this.RecommendedHashAlgorithm;
				}
			}
			else if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElECAlgorithmIdentifier)
			{
				// Every curve value is written regardless of form. Only the two flags set near the
				// end tell the identifier which form applies.
				SBAlgorithmIdentifier.TElECAlgorithmIdentifier ECAlgorithmIdentifier = AlgorithmIdentifier as SBAlgorithmIdentifier.TElECAlgorithmIdentifier;
				ECAlgorithmIdentifier.CompressPoints = this.CompressPoints;
				ECAlgorithmIdentifier.HybridPoints = this.HybridPoints;

				ECAlgorithmIdentifier.FieldType = this.FieldType;

				// A field type other than 24577 or 24578 aborts the save with an exception. By
				// then CompressPoints, HybridPoints and FieldType have already been written to the
				// identifier.
				switch (this.FieldType)
				{
					case 24577: 
					{
						ECAlgorithmIdentifier.P = this.P;
						break;
					}
					case 24578: 
					{
						ECAlgorithmIdentifier.M = this.M;
						ECAlgorithmIdentifier.K1 = this.K1;
						ECAlgorithmIdentifier.K2 = this.K2;
						ECAlgorithmIdentifier.K3 = this.K3;
						break;
					}
					default: 
					{
						throw new EElPublicKeyCryptoError("Invalid key parameters");
					}
				}

				ECAlgorithmIdentifier.Curve = this.CurveOID;

				ECAlgorithmIdentifier.Base = this.Base;
				ECAlgorithmIdentifier.X = this.X;
				ECAlgorithmIdentifier.Y = this.Y;

				ECAlgorithmIdentifier.A = this.A;
				ECAlgorithmIdentifier.B = this.B;

				ECAlgorithmIdentifier.N = this.N;
				ECAlgorithmIdentifier.H = this.H;

				ECAlgorithmIdentifier.Seed = this.Seed;

				// ImplicitCurve wins when both flags are true: implicit is written as true and
				// specified as false. With neither flag set, both are written as false, which
				// selects the named-curve form.
				if (this.ImplicitCurve)
				{
					ECAlgorithmIdentifier.ImplicitCurve = true;
					ECAlgorithmIdentifier.SpecifiedCurve = false;
				}
				else if (this.SpecifiedCurve)
				{
					ECAlgorithmIdentifier.SpecifiedCurve = true;
					ECAlgorithmIdentifier.ImplicitCurve = false;
				}
				else
				{
					ECAlgorithmIdentifier.ImplicitCurve = false;
					ECAlgorithmIdentifier.SpecifiedCurve = false;
				}

				// The hash algorithm is read back from the key's OID property last.
				ECAlgorithmIdentifier.HashAlgorithm = this.HashAlgorithm;
			}
			else
			{
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			}
		}

		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			// Parsing of the secret encoding is left entirely to the provider key.
			this.FKey.ImportSecret(Buffer, Index, Size, null);
		}

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			// Buffer and Size are passed by reference so the provider can report the required size
			// or return its output.
			this.FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			this.FKey.ImportPublic(Buffer, Index, Size, null);
		}

		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			this.FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		/// <summary>
		/// Copies the requested slices into new arrays of QXSize and QYSize bytes before storing
		/// them, so the key receives exactly those bytes rather than the whole caller buffers.
		/// Unlike SetQX and SetQY, it writes even while FBusy is set.
		/// </summary>
		public void ImportPublicKey(byte[] QX, int QXIndex, int QXSize, byte[] QY, int QYIndex, int QYSize)
		{
			byte[] TempQX = null;
			SBUtils.__Global.SetLength(ref TempQX, QXSize);
			byte[] TempQY = null;
			SBUtils.__Global.SetLength(ref TempQY, QYSize);
			
			SBUtils.__Global.Move(QX, QXIndex, TempQX, 0, QXSize);
		    SBUtils.__Global.Move(QY, QYIndex, TempQY, 0, QYSize);

		    this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, TempQX);
		    this.FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, TempQY);
		}

		public void ExportPublicKey(ref byte[] QX, int QXIndex, ref int QXSize, ref byte[] QY, int QYIndex, ref int QYSize)
		{
			byte[] TempQX = this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, null);
			byte[] TempQY = this.FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, null);
			
			// Works as a size probe. If QXSize is 32 but the stored QX has 33 bytes, both sizes
			// are set to the stored lengths and nothing is copied, so the caller can retry with
			// larger buffers.
			if ((SBBase.Length(TempQX) > QXSize) || (SBBase.Length(TempQY) > QYSize))
			{
				QXSize = SBBase.Length(TempQX);
				QYSize = SBBase.Length(TempQY);
				return;
			}

			// On success the sizes are updated to the actual lengths, which may be smaller than
			// the space the caller supplied.
			QXSize = SBBase.Length(TempQX);
			QYSize = SBBase.Length(TempQY);
			SBUtils.__Global.Move(TempQX, 0, QX, QXIndex, QXSize);
		    SBUtils.__Global.Move(TempQY, 0, QY, QYIndex, QYSize);
		}

		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			// The copy starts with this object's provider, but Assign then clones the key and
			// takes over the provider, manager and curve flags.
			SBCustomCrypto.TElKeyMaterial Result = new TElECKeyMaterial(this.FProvider);
			Result.Assign(this);
			return Result;
		}

		public override bool Equals(SBCustomCrypto.TElKeyMaterial Source, bool PublicOnly)
		{
			byte[] V = null, LV = null;

			bool Result = false;

			SBUtils.__Global.SetLength(ref V, 0);
			SBUtils.__Global.SetLength(ref LV, 0);
			
			// Key material of another type is never equal; Result is still false here.
			if (!(Source is TElECKeyMaterial))
			{
				return Result;
			}

			// A public key and one that is not public never compare equal.
			if (this.Key.IsPublic != Source.Key.IsPublic)
			{
				return Result;
			}

			// When both keys hold secrets and a full comparison is requested, the provider key's
			// own Equals decides, and none of the parameter checks below run.
			if (this.Key.IsSecret && Source.Key.IsSecret && !PublicOnly)
			{
				Result = this.Key.Equals(Source.Key, true, null);
				return Result;
			}

			// The named-curve path is chosen from this object's CurveOID only. Then just the OID
			// content and, below, the public point coordinates are compared.
			if (SBBase.Length(this.CurveOID) > 0)
			{
				Result = SBUtils.__Global.CompareContent(this.CurveOID, (Source as TElECKeyMaterial).CurveOID);
			}
			else
			{
				// Explicit parameters: each byte array must match in length before CompareMem
				// compares that many bytes, and the && chain stops checking once Result is false.
				Result = this.FieldType == (Source as TElECKeyMaterial).FieldType;

				if (this.FieldType == 24577)
				{
					V = (Source as TElECKeyMaterial).P;
					LV = this.P;
					Result = Result && (SBBase.Length(V) == SBBase.Length(LV)) && SBUtils.__Global.CompareMem(LV, 0, V, 0, SBBase.Length(LV));
				}
				else
				{
					// Any field type other than 24577 lands here. M and K1 are always compared,
					// while K2 and K3 are compared only when this key's K2 is above 0. For
					// example, if K2 is 0, a source with different K2 or K3 can still match.
					Result = Result && (this.M == (Source as TElECKeyMaterial).M);
					Result = Result && (this.K1 == (Source as TElECKeyMaterial).K1);
					if (this.K2 > 0)
					{
						Result = Result && (this.K2 == (Source as TElECKeyMaterial).K2);
						Result = Result && (this.K3 == (Source as TElECKeyMaterial).K3);
					}
				}
				
			    V = (Source as TElECKeyMaterial).A;
			    LV = this.A;
			    Result = Result && (SBBase.Length(V) == SBBase.Length(LV)) && SBUtils.__Global.CompareMem(LV, 0, V, 0, SBBase.Length(LV));
				
				V = (Source as TElECKeyMaterial).B;
				LV = this.B;
				Result = Result && (SBBase.Length(V) == SBBase.Length(LV)) && SBUtils.__Global.CompareMem(LV, 0, V, 0, SBBase.Length(LV));

				V = (Source as TElECKeyMaterial).N;
				LV = this.N;
				Result = Result && (SBBase.Length(V) == SBBase.Length(LV)) && SBUtils.__Global.CompareMem(LV, 0, V, 0, SBBase.Length(LV));

				V = (Source as TElECKeyMaterial).X;
				LV = this.X;
				Result = Result && (SBBase.Length(V) == SBBase.Length(LV)) && SBUtils.__Global.CompareMem(LV, 0, V, 0, SBBase.Length(LV));

				V = (Source as TElECKeyMaterial).Y;
				LV = this.Y;
				Result = Result && (SBBase.Length(V) == SBBase.Length(LV)) && SBUtils.__Global.CompareMem(LV, 0, V, 0, SBBase.Length(LV));

				Result = Result && (this.H == (Source as TElECKeyMaterial).H);
			}

			// The public point coordinates QX and QY are compared in both the named-curve and
			// explicit-parameter paths.
			V = (Source as TElECKeyMaterial).QX;
			LV = this.QX;
			Result = Result && (SBBase.Length(V) == SBBase.Length(LV)) && SBUtils.__Global.CompareMem(LV, 0, V, 0, SBBase.Length(LV));

			V = (Source as TElECKeyMaterial).QY;
			LV = this.QY;
			Result = Result && (SBBase.Length(V) == SBBase.Length(LV)) && SBUtils.__Global.CompareMem(LV, 0, V, 0, SBBase.Length(LV));

			return Result;
		}

		public override void ClearSecret()
		{
			// Both clear calls are passed straight to the provider key.
			this.FKey.ClearSecret();
		}

		public override void ClearPublic()
		{
			this.FKey.ClearPublic();
		}

		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			// Returns the single shared MetaClass instance, the same one MetaClass.Instance
			// returns.
			return TElECKeyMaterial.MetaClass.instance;
		}

		public bool CompressPoints
		{
			get
			{
				return GetCompressPoints();
			}

			set
			{
				SetCompressPoints(value);
			}
		}

		public bool HybridPoints
		{
			get
			{
				return GetHybridPoints();
			}

			set
			{
				SetHybridPoints(value);
			}
		}

		public int FieldType
		{
			get
			{
				return GetFieldType();
			}

			set
			{
				SetFieldType(value);
			}
		}

		public int FieldBits
		{
			get
			{
				return GetFieldBits();
			}
		}

		public int M
		{
			get
			{
				return GetM();
			}

			set
			{
				SetM(value);
			}
		}

		public int K1
		{
			get
			{
				return GetK1();
			}

			set
			{
				SetK1(value);
			}
		}

		public int K2
		{
			get
			{
				return GetK2();
			}

			set
			{
				SetK2(value);
			}
		}

		public int K3
		{
			get
			{
				return GetK3();
			}

			set
			{
				SetK3(value);
			}
		}

		public int HashAlgorithm
		{
			get
			{
				return GetHashAlgorithm();
			}

			set
			{
				SetHashAlgorithm(value);
			}
		}

		/// <summary>
		/// Read-only; the value is recomputed from N on every read.
		/// </summary>
		public int RecommendedHashAlgorithm
		{
			get
			{
				return GetRecommendedHashAlgorithm();
			}
		}

		public byte[] D
		{
			get
			{
				return GetD();
			}

			set
			{
				SetD(value);
			}
		}

		public byte[] N
		{
			get
			{
				return GetN();
			}

			set
			{
				SetN(value);
			}
		}

		public int H
		{
			get
			{
				return GetH();
			}

			set
			{
				SetH(value);
			}
		}

		public byte[] A
		{
			get
			{
				return GetA();
			}

			set
			{
				SetA(value);
			}
		}

		public byte[] B
		{
			get
			{
				return GetB();
			}

			set
			{
				SetB(value);
			}
		}

		public byte[] X
		{
			get
			{
				return GetX();
			}

			set
			{
				SetX(value);
			}
		}

		public byte[] Y
		{
			get
			{
				return GetY();
			}

			set
			{
				SetY(value);
			}
		}

		public byte[] Q
		{
			get
			{
				return GetQ();
			}

			set
			{
				SetQ(value);
			}
		}

		public byte[] QX
		{
			get
			{
				return GetQX();
			}

			set
			{
				SetQX(value);
			}
		}

		public byte[] QY
		{
			get
			{
				return GetQY();
			}

			set
			{
				SetQY(value);
			}
		}

		public byte[] Base
		{
			get
			{
				return GetBase();
			}

			set
			{
				SetBase(value);
			}
		}

		/// <summary>
		/// Assigning P also sets FieldType to 24577; see SetP.
		/// </summary>
		public byte[] P
		{
			get
			{
				return GetP();
			}

			set
			{
				SetP(value);
			}
		}

		public int Curve
		{
			get
			{
				return GetCurve();
			}

			set
			{
				SetCurve(value);
			}
		}

		public byte[] CurveOID
		{
			get
			{
				return GetCurveOID();
			}

			set
			{
				SetCurveOID(value);
			}
		}

		/// <summary>
		/// Backed only by FSpecifiedCurve: not stored in the key and, unlike the key-property
		/// setters, not blocked by FBusy.
		/// </summary>
		public bool SpecifiedCurve
		{
			get
			{
				return this.FSpecifiedCurve;
			}

			set
			{
				this.FSpecifiedCurve = value;
			}
		}

		public bool ImplicitCurve
		{
			get
			{
				return this.FImplicitCurve;
			}

			set
			{
				this.FImplicitCurve = value;
			}
		}

		public byte[] Seed
		{
			get
			{
				return GetSeed();
			}

			set
			{
				SetSeed(value);
			}
		}

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

            public static TElECKeyMaterial.MetaClass Instance
            {
                get
                {
                    return TElECKeyMaterial.MetaClass.instance;
                }
            }

            /// <summary>
            /// Created once, statically; GetMetaClass and Instance both return this object.
            /// </summary>
            internal static readonly TElECKeyMaterial.MetaClass instance = new TElECKeyMaterial.MetaClass();
			
			public override Type ActualType
			{
				get {return typeof(TElECKeyMaterial);}
			}

			public override System.Object @new()
			{
				return new TElECKeyMaterial();
			}

			public override System.Object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElECKeyMaterial(Manager, Prov);
			}

			public override System.Object @new(SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElECKeyMaterial(Prov);
			}
		}
	}
}
