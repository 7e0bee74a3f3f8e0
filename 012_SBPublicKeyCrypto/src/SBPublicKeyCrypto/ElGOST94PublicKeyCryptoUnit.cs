/*
 * Wraps a provider-held GOST R 34.10-1994 key object and uses it to sign and verify data. The key
 * material class keeps every key value (P, Q, A, Y, X and the three parameter sets) as named
 * properties of FKey rather than in its own fields. It moves them in and out through raw buffers,
 * separate value buffers, XML and algorithm identifiers. The signing class gets a crypto context
 * from a suitable provider and must be driven in order: SignInit or VerifyInit, then any number of
 * updates, then SignFinal or VerifyFinal. Provider output collects in FSpool along the way. Each
 * class has a MetaClass singleton that serves as its factory and, for the crypto class, answers
 * which algorithms are supported.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCustomCrypto;
using SBCryptoProv;
using SBAlgorithmIdentifier;

namespace SBPublicKeyCrypto
{
	#region TElGOST94KeyMaterial

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElGOST94KeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// Only the store format is reset here; both constructors call this before they create the
		/// provider key.
		/// </summary>
		protected internal void Reset()
		{
        	FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}

		/// <summary>
		/// Validity and bit size are read straight from the provider key object, so they reflect
		/// whatever was last loaded or generated into FKey.
		/// </summary>
		protected override bool GetValid()
		{
        	return FKey.IsValid;
		}

		protected override int GetBits()
		{
        	return FKey.Bits;
		}

		protected internal byte[] GetP()
		{
			return GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P);
		}

		protected internal byte[] GetQ()
		{
			return GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q);
		}

		protected internal byte[] GetA()
		{
			return GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A);
		}

		protected internal byte[] GetX()
		{
			return(GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X));
		}

		protected internal void SetX(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X, Value);
		}

		protected internal byte[] GetY()
		{
			return(GetProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y));
		}

		protected internal void SetY(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y, Value);
		}

		/// <summary>
		/// Every property getter in this class routes through here or calls GetKeyProp directly,
		/// always passing null as the extra argument.
		/// </summary>
		protected internal byte[] GetProp(byte[] PropID)
		{
			return FKey.GetKeyProp(PropID, null);
		}

		protected internal byte[] GetParamSet()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_PARAMSET, null);
		}

		protected internal void SetParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_PARAMSET, Value);
		}

		protected internal byte[] GetDigestParamSet()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, null);
		}

		protected internal void SetDigestParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, Value);
		}

		protected internal byte[] GetEncryptionParamSet()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET, null);
		}

		protected internal void SetEncryptionParamSet(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET, Value);
		}

		/// <summary>
		/// Progress is reported only when a working thread is attached; its ProgressHandler is
		/// handed to the provider's Generate, and otherwise generation runs with no progress
		/// callback.
		/// </summary>
		protected internal override void InternalGenerate(int Bits)
		{
			SBUtils.TSBProgressFunc ProgressFunc;
        	if (FWorkingThread != null)
				ProgressFunc = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
			else
				ProgressFunc = null;
			FKey.Generate(Bits, null, ProgressFunc, null);
		}

		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		public TElGOST94KeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			this.Reset();
			// The key is created for algorithm 29700, the same identifier SignInit and VerifyInit
			// later pass to the provider.
			FKey = FProvider.CreateKey(29700, 0, null);
		}

		public TElGOST94KeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : 
			base(Manager, Prov)
		{
			this.Reset();
			FKey = FProvider.CreateKey(29700, 0, null);
		}

		/// <summary>
		/// Only another GOST94 key material is accepted. The current key is released while
		/// FProvider still refers to its own provider. The source key is then cloned through the
		/// source key's provider, and this instance takes the source's provider and manager.
		/// </summary>
		public override void Assign(TElKeyMaterial Source)
		{
			if (!(Source is TElGOST94KeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			// This release must come before FProvider is overwritten below, because the old key
			// belongs to the old provider.
			FProvider.ReleaseKey(ref FKey);
			FKey = ((Source as TElGOST94KeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElGOST94KeyMaterial).FKey));
			FProvider = (Source as TElGOST94KeyMaterial).FProvider;
			FProviderManager =(Source as TElGOST94KeyMaterial).FProviderManager;
		}

		/// <summary>
		/// The constructor first creates a fresh key on the same provider, and Assign then releases
		/// it and replaces it with a clone of this key.
		/// </summary>
		public override TElKeyMaterial Clone()
		{
			TElKeyMaterial Result;
			Result = new TElGOST94KeyMaterial(FProvider);
			Result.Assign(this);
			return Result;
		}

		/// <summary>
		/// The four buffer load and save overrides pass straight through to FKey's import and
		/// export of the secret or public form.
		/// </summary>
		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportSecret(Buffer, Index, Size, null);
		}

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportPublic(Buffer, Index, Size, null);
		}

		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		/// <summary>
		/// Each slice is stored as the matching key property, and X is set to the empty buffer so
		/// any secret value held before is replaced.
		/// </summary>
		public void LoadPublic(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] A, int AIndex, int ASize, 
			byte[] Y, int YIndex, int YSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P, SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q, SBUtils.__Global.CloneBuffer(Q, QIndex, QSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A, SBUtils.__Global.CloneBuffer(A, AIndex, ASize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y, SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X, SBUtils.__Global.EmptyBuffer);
		}

		/// <summary>
		/// Same as the public overload, but X is taken from the given slice instead of being
		/// emptied.
		/// </summary>
		public void LoadSecret(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] A, int AIndex, int ASize, 
			byte[] Y, int YIndex, int YSize, byte[] X, int XIndex, int XSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P, SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q, SBUtils.__Global.CloneBuffer(Q, QIndex, QSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A, SBUtils.__Global.CloneBuffer(A, AIndex, ASize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y, SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X, SBUtils.__Global.CloneBuffer(X, XIndex, XSize));
		}

		/// <summary>
		/// Null counts as length 0, so the XML checks below treat a missing value and an empty one
		/// the same way.
		/// </summary>
		private static int BufferLength(byte[] Buffer)
		{
			return (Buffer != null ? Buffer.Length : 0);
		}

		/// <summary>
		/// The key is cleared first, then the GOSTKeyValue element is parsed with the ElGamal
		/// parameter names. Exactly five values are expected, in the order P, Q, A, Y, X, and the
		/// first four must be non-empty. The fifth picks the path: for example, XML with P, Q, A
		/// and Y but no X leaves Values[4] empty, so LoadPublic runs and X is stored empty.
		/// </summary>
		public override void LoadFromXML(string Str)
		{
			Clear();
			byte[][] Values = __Global.ParseXmlString(Str, "GOSTKeyValue", __Global.xmlElGamalParamNames);
			if (Values == null || Values.Length != 5 || BufferLength(Values[0])==0 || BufferLength(Values[1])==0 || BufferLength(Values[2])==0 || BufferLength(Values[3])==0)
				throw new EElPublicKeyCryptoError("Invalid XML string");
			if (BufferLength(Values[4]) > 0)
				LoadSecret(Values[0], 0, BufferLength(Values[0]), Values[1], 0, BufferLength(Values[1]), Values[2], 0, BufferLength(Values[2]), Values[3], 0, BufferLength(Values[3]), 
					Values[4], 0, BufferLength(Values[4]));
			else
				LoadPublic(Values[0], 0, BufferLength(Values[0]), Values[1], 0, BufferLength(Values[1]), Values[2], 0, BufferLength(Values[2]), 
					Values[3], 0, BufferLength(Values[3]));
		}

		/// <summary>
		/// All five values are written only when IncludePrivateKey is true and a secret part
		/// exists; otherwise the four public values are written if a public part exists. A key with
		/// neither part yields the empty string. For example, IncludePrivateKey true on a
		/// public-only key falls through to the four-value form.
		/// </summary>
		public override string SaveToXML([Optional, DefaultParameterValue(false)]  bool IncludePrivateKey)
		{
        	string Result = "";
			if (IncludePrivateKey && SecretKey)
				Result = string.Format(
					"<GOSTKeyValue><P>{0}</P><Q>{1}</Q><A>{2}</A><Y>{3}</Y><X>{4}</X></GOSTKeyValue>",
					__Global.ConvertToBase64String(P), __Global.ConvertToBase64String(Q), __Global.ConvertToBase64String(A), __Global.ConvertToBase64String(Y),
					__Global.ConvertToBase64String(X));
			else if (PublicKey)
				Result = string.Format(
					"<GOSTKeyValue><P>{0}</P><Q>{1}</Q><A>{2}</A><Y>{3}</Y></GOSTKeyValue>",
					__Global.ConvertToBase64String(P), __Global.ConvertToBase64String(Q), __Global.ConvertToBase64String(A), __Global.ConvertToBase64String(Y));
			return Result;
		}

		/// <summary>
		/// Comparison is left to the provider key, which gets Source.Key and the PublicOnly flag
		/// unchanged.
		/// </summary>
		public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
        	return FKey.Equals(Source.Key, PublicOnly, null);
		}

		/// <summary>
		/// P, Q and A can only be read here, while Y, X and the parameter sets can also be written;
		/// each access goes to FKey and is not cached.
		/// </summary>
		public /*property*/ byte[] P { get { return GetP(); } }

		public /*property*/ byte[] Q { get { return GetQ(); } }

		public /*property*/ byte[] A { get { return GetA(); } }

		public /*property*/ byte[] Y
		{
			get { return GetY(); }
			set { SetY(value); }
		}

		public /*property*/ byte[] X
		{
			get { return GetX(); }
			set { SetX(value); }
		}

		/// <summary>
		/// These three parameter sets are what LoadParameters and SaveParameters exchange with
		/// algorithm identifiers.
		/// </summary>
		public /*property*/ byte[] ParamSet
		{
			get { return GetParamSet(); }
			set { SetParamSet(value); }
		}

		public /*property*/ byte[] DigestParamSet
		{
			get { return GetDigestParamSet(); }
			set { SetDigestParamSet(value); }
		}

		public /*property*/ byte[] EncryptionParamSet
		{
			get { return GetEncryptionParamSet(); }
			set { SetEncryptionParamSet(value); }
		}

		public override void ClearSecret()
		{
			FKey.ClearSecret();
		}

		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}

		/// <summary>
		/// A combined GOST 34.11 with 34.10 identifier is accepted but changes nothing. Any
		/// identifier that is not a GOST 34.10 one throws, and a GOST 34.10 identifier overwrites
		/// all three parameter sets.
		/// </summary>
		public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElGOST3411WithGOST3410AlgorithmIdentifier)
				return;
			else if (!(AlgorithmIdentifier is TElGOST3410AlgorithmIdentifier))
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			this.ParamSet = (AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).PublicKeyParamSet;
			this.DigestParamSet = (AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).DigestParamSet;
			this.EncryptionParamSet = (AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).EncryptionParamSet;
		}

		/// <summary>
		/// Only a GOST 34.10 identifier is accepted, and its three parameter sets are overwritten
		/// with this key's values.
		/// </summary>
		public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (!(AlgorithmIdentifier is TElGOST3410AlgorithmIdentifier))
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			(AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).PublicKeyParamSet = this.ParamSet;
			(AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).DigestParamSet = this.DigestParamSet;
			(AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).EncryptionParamSet = this.EncryptionParamSet;
		}

		#region MetaClass
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			protected internal MetaClass()
			{ }

			public static /*property*/ TElGOST94KeyMaterial.MetaClass Instance
			{
				get { return TElGOST94KeyMaterial.MetaClass.instance; }
			}

			/// <summary>
			/// One shared instance created at type initialization; GetMetaClass and Instance both
			/// return it.
			/// </summary>
			internal static readonly TElGOST94KeyMaterial.MetaClass instance = new TElGOST94KeyMaterial.MetaClass();

			public override Type ActualType { get { return typeof(TElGOST94KeyMaterial); } }

			/// <summary>
			/// Each factory overload maps to the constructor with the same arguments.
			/// </summary>
			public override object @new()
			{
				return new TElGOST94KeyMaterial();
			}

			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElGOST94KeyMaterial(Manager, Prov);
			}

			public override object @new(TElCustomCryptoProvider Prov)
			{
				return new TElGOST94KeyMaterial(Prov);
			}
		}
		#endregion MetaClass

		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElGOST94KeyMaterial.MetaClass.instance;
		}
	}
	#endregion TElGOST94KeyMaterial



	#region TElGOST94PublicKeyCrypto

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElGOST94PublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Collects provider output across update and final calls. SignInit and VerifyInit empty
		/// it, and SignFinal writes all of it to the output.
		/// </summary>
		protected internal byte[] FSpool;

		/// <summary>
		/// Base context properties come first, then the OID of FHashAlg is added; both init methods
		/// call this so the provider context knows the hash algorithm.
		/// </summary>
		protected internal override void AdjustContextProps(TElCPParameters Params)
		{
			base.AdjustContextProps(Params);
        	Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlg), 0);
		}

		/// <summary>
		/// This class reports signing support only, never encryption.
		/// </summary>
		protected internal override bool GetSupportsEncryption()
		{
			return false;
		}

		protected internal override bool GetSupportsSigning()
		{
			return true;
		}

		/// <summary>
		/// While an operation is busy, a new key material is silently ignored so the key cannot
		/// change mid-operation; otherwise only GOST94 key material is accepted.
		/// </summary>
		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
				return;
			if (!(Material is TElGOST94KeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			FKeyMaterial = Material;
		}

		protected internal override void SignInit(bool Detached)
		{
			// Signing needs the secret part of the key; VerifyInit checks for the public part.
			if (FKeyMaterial == null || (!FKeyMaterial.SecretKey))
				throw new EElPublicKeyCryptoError("Bad key material");
        	// Emptying the spool keeps output from an earlier operation from being prepended to
        	// this signature.
        	SBUtils.__Global.SetLength(ref FSpool, 0);
        	TElCPParameters Params = new TElCPParameters();
			try
			{
				AdjustContextProps(Params);
				TSBPublicKeyOperation Operation;
				if (Detached)
					Operation = TSBPublicKeyOperation.pkoSignDetached;
				else
					Operation = TSBPublicKeyOperation.pkoSign;
				// The provider is picked for this operation kind, algorithm 29700 and the prepared
				// parameters, and its new context is kept in FContext for the update and final
				// calls.
				FContext = GetSuitableCryptoProvider(Operation, 29700, Params).SignInit(
					29700, FKeyMaterial.FKey, Detached, Params, null, null);
			}
			finally
			{
                // Params is freed whether or not the provider call throws; it passes through an
                // object variable because FreeAndNil takes an object by reference.
                object ParamsObj = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsObj);
                Params = ParamsObj as TElCPParameters;
			}
		}

		/// <summary>
		/// Two passes: the first call, with a null buffer and OutSize 0, learns how much output
		/// this chunk produces. The spool grows by that amount, the second call writes at the old
		/// end, and the spool is cut to what the second call reports. For example, a spool of 10
		/// bytes with 4 reported becomes 14, and 3 actually written trims it to 13.
		/// </summary>
		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int OldSize, OutSize;
			byte[] Dummy = null;
			TElCustomCryptoProvider Prov = FContext.CryptoProvider;
			OutSize = 0;
			Prov.SignUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref OutSize, null, null, null);
			OldSize = ((FSpool)!=null ? (FSpool).Length : 0);
			SBUtils.__Global.SetLength(ref FSpool, OldSize + OutSize);
			Prov.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, OldSize, ref OutSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OldSize + OutSize);
		}

		/// <summary>
		/// Uses the same two-pass pattern as SignUpdate for the last output, then writes the whole
		/// spool to the output. The context is released afterwards, so a new SignInit is needed
		/// before signing again.
		/// </summary>
		protected internal override void SignFinal()
		{
			int OldSize, OutSize;
			byte[] Dummy = null;
			TElCustomCryptoProvider Prov = FContext.CryptoProvider;
			OutSize = 0;
			Prov.SignFinal(FContext, ref Dummy, 0, ref OutSize, null, null, null);
			OldSize = ((FSpool)!=null ? (FSpool).Length : 0);
			SBUtils.__Global.SetLength(ref FSpool, OldSize + OutSize);
			Prov.SignFinal(FContext, ref FSpool, OldSize, ref OutSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OldSize + OutSize);
			WriteToOutput(FSpool, 0, ((FSpool)!=null ? (FSpool).Length : 0));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}

		/// <summary>
		/// Needs the public part of the key, and takes the signature slice at init, so the later
		/// updates carry only the signed data.
		/// </summary>
		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null || (!FKeyMaterial.PublicKey))
				throw new EElPublicKeyCryptoError("Bad key material");
        	SBUtils.__Global.SetLength(ref FSpool, 0);
        	TElCPParameters Params = new TElCPParameters();
			try
			{
				AdjustContextProps(Params);
				TSBPublicKeyOperation Operation;
				if (Detached)
					Operation = TSBPublicKeyOperation.pkoVerifyDetached;
				else
					Operation = TSBPublicKeyOperation.pkoVerify;
				FContext = GetSuitableCryptoProvider(Operation, 29700, Params).VerifyInit(
					29700, FKeyMaterial.FKey, Signature, Index, SigSize, Params, null, null);
			}
			finally
			{
                object ParamsObj = Params;
                SBUtils.__Global.FreeAndNil(ref ParamsObj);
                Params = ParamsObj as TElCPParameters;
			}
		}

		/// <summary>
		/// Follows the same size-then-write pattern as SignUpdate, adding any provider output to
		/// the spool.
		/// </summary>
		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int OldSize, OutSize;
			byte[] Dummy = null;
			TElCustomCryptoProvider Prov = FContext.CryptoProvider;
			OutSize = 0;
			Prov.VerifyUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref OutSize, null, null, null);
			OldSize = ((FSpool)!=null ? (FSpool).Length : 0);
			SBUtils.__Global.SetLength(ref FSpool, OldSize + OutSize);
			Prov.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, OldSize, ref OutSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OldSize + OutSize);
		}

		/// <summary>
		/// The provider code maps as follows: 0 is success, 1 an invalid signature, 2 key not
		/// found, and any other value failure. The context is released before returning, so each
		/// verification needs its own VerifyInit.
		/// </summary>
		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			int OutSize, OldSize, Res;
			byte[] Dummy = null;
			TElCustomCryptoProvider Prov = FContext.CryptoProvider;
        	OutSize = 0;
        	Prov.VerifyFinal(FContext, ref Dummy, 0, ref OutSize, null, null, null);
			OldSize = ((FSpool)!=null ? (FSpool).Length : 0);
			SBUtils.__Global.SetLength(ref FSpool, OldSize + OutSize);
			Res = Prov.VerifyFinal(FContext, ref FSpool, OldSize, ref OutSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OldSize + OutSize);
			TSBPublicKeyVerificationResult Result;
			switch (Res)
			{
				case 0:		Result = TSBPublicKeyVerificationResult.pkvrSuccess; break;
				case 1:		Result = TSBPublicKeyVerificationResult.pkvrInvalidSignature; break;
				case 2:		Result = TSBPublicKeyVerificationResult.pkvrKeyNotFound; break;
				default:	Result = TSBPublicKeyVerificationResult.pkvrFailure; break;
			}
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			return Result;
		}

		/// <summary>
		/// Only GOST94 key material is accepted, and a null P counts as empty. A detached signature
		/// is estimated at twice P's length plus 16, so a 128-byte P gives 272 and a missing P
		/// gives 16. Verify needs no output and gives 0, and every other operation throws.
		/// </summary>
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
        	if (!(KeyMaterial is TElGOST94KeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			if ((Operation == TSBPublicKeyOperation.pkoEncrypt) && (InSize > ((KeyMaterial as TElGOST94KeyMaterial).P != null ? (KeyMaterial as TElGOST94KeyMaterial).P : SBUtils.__Global.EmptyBuffer).Length))
				throw new EElPublicKeyCryptoError("Input is too long");
        	int Result;
            if (Operation == TSBPublicKeyOperation.pkoSignDetached)
                Result = ((KeyMaterial as TElGOST94KeyMaterial).P != null ? (KeyMaterial as TElGOST94KeyMaterial).P : SBUtils.__Global.EmptyBuffer).Length * 2 + 16;
            else if (Operation == TSBPublicKeyOperation.pkoVerify)
                Result = 0;
            else
				throw new EElPublicKeyCryptoError("Unsupported operation");
			return Result;
		}

		/// <summary>
		/// Input is treated as an already computed hash, both encodings are binary, and the hash
		/// algorithm is 28940, the same value the constructors set.
		/// </summary>
		protected internal void Reset()
		{
        	FInputIsHash = true;
        	FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
        	FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
        	FHashAlg = 28940;
		}

		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		/// <summary>
		/// The OID is checked through the MetaClass, so only OIDs that map to algorithm 25 or 29700
		/// pass; any other OID throws before the hash algorithm is set.
		/// </summary>
		public TElGOST94PublicKeyCrypto(byte[] OID, [Optional, DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			if (!(GetMetaClass() as TElGOST94PublicKeyCrypto.MetaClass).IsAlgorithmSupported(OID))
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			this.FHashAlg = 28940;
		}

		/// <summary>
		/// Only algorithm numbers 25 and 29700 pass; any other number throws.
		/// </summary>
		public TElGOST94PublicKeyCrypto(int Alg, [Optional, DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			if (!(GetMetaClass() as TElGOST94PublicKeyCrypto.MetaClass).IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			this.FHashAlg = 28940;
		}

		/// <summary>
		/// This constructor uses algorithm 29700, which must pass IsAlgorithmSupported for
		/// construction to succeed.
		/// </summary>
		public TElGOST94PublicKeyCrypto(TElCustomCryptoProvider CryptoProvider)
			: this(29700, CryptoProvider)
		{
		}

		/// <summary>
		/// These run the same support check and hash setup as the overloads without a manager,
		/// passing only CryptoProvider to the base.
		/// </summary>
		public TElGOST94PublicKeyCrypto(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : 
			base(CryptoProvider)
		{
			if (!(GetMetaClass() as TElGOST94PublicKeyCrypto.MetaClass).IsAlgorithmSupported(OID))
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			this.FHashAlg = 28940;
		}

		public TElGOST94PublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : 
			base(CryptoProvider)
		{
			if (!(GetMetaClass() as TElGOST94PublicKeyCrypto.MetaClass).IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			this.FHashAlg = 28940;
		}

		/// <summary>
		/// Delegates to the single-provider constructor, so the algorithm is 29700.
		/// </summary>
		public TElGOST94PublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : 
			this(CryptoProvider)
		{
		}

		#region MetaClass
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			protected internal MetaClass()
			{ }

			public static /*property*/ TElGOST94PublicKeyCrypto.MetaClass Instance
			{
				get { return TElGOST94PublicKeyCrypto.MetaClass.instance; }
			}

			internal static readonly TElGOST94PublicKeyCrypto.MetaClass instance = new TElGOST94PublicKeyCrypto.MetaClass();

			public override Type ActualType { get { return typeof(TElGOST94PublicKeyCrypto); } }

			public override object @new()
			{
				return new TElGOST94PublicKeyCrypto();
			}

			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST94PublicKeyCrypto(Manager, CryptoProvider);
			}

			public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST94PublicKeyCrypto(Alg, Manager, CryptoProvider);
			}

			public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST94PublicKeyCrypto(OID, Manager, CryptoProvider);
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST94PublicKeyCrypto(CryptoProvider);
			}

			public override object @new(int Alg, [Optional, DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST94PublicKeyCrypto(Alg, CryptoProvider);
			}

			public override object @new(byte[] OID, [Optional, DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST94PublicKeyCrypto(OID, CryptoProvider);
			}

			/// <summary>
			/// Description and name are fixed strings, also reachable through the static helpers
			/// below.
			/// </summary>
			protected internal override string GetDescription()
			{
				return "Implements GOST 34.10-94 digital signature operations.";
			}

			protected internal override string GetName()
			{
				return "GOST R 34.10-1994";
			}

			/// <summary>
			/// The OID is first turned into an algorithm number, calling GetAlgorithmByOID with
			/// false, and that number gets the integer check below.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return IsAlgorithmSupported(SBUtils.__Global.GetAlgorithmByOID(OID, false));
			}

			/// <summary>
			/// Exactly two algorithm numbers are supported: 25 and 29700.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return ((Alg == 25)
					||	(Alg == 29700));
			}
		}
		#endregion MetaClass

		/// <summary>
		/// Constructors call this during construction to check the algorithm; it returns the shared
		/// singleton.
		/// </summary>
		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElGOST94PublicKeyCrypto.MetaClass.instance;
		}

		/// <summary>
		/// These static helpers forward to the singleton MetaClass, so they answer the same as its
		/// instance methods.
		/// </summary>
		protected internal static string GetDescription()
		{
			return TElGOST94PublicKeyCrypto.MetaClass.instance.GetDescription();
		}

		protected internal static string GetName()
		{
			return TElGOST94PublicKeyCrypto.MetaClass.instance.GetName();
		}

		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElGOST94PublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElGOST94PublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}
	}
	#endregion TElGOST94PublicKeyCrypto
}
