/*
 * Holds a DSA key (domain values P, Q, G, public Y and private X) inside a provider-created key
 * object, FKey, and moves it between in-memory form and byte, PEM, PKCS#8, ASN.1 and XML
 * encodings. Most getters and setters read or write FKey key properties directly, so the provider
 * key is the single store of key values while this class keeps only format flags and the
 * passphrase. Generation runs either inline or on a worker thread started by BeginGenerate; while
 * FBusy is set, Generate, BeginGenerate and the passphrase, PEM and strict-validation setters
 * return without doing anything. Save methods follow a size-probe convention: passing Size 0
 * returns the needed length instead of writing.
 */
namespace SBPublicKeyCrypto
{
	using System;
	
	using System.Runtime.InteropServices;
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElDSAKeyMaterial : TElPublicKeyMaterial
	{
		
		/// <summary>
		/// Reset, LoadSecret, LoadPublic and the constructors set this to dsaFIPS, and Assign
		/// copies it from the source; it is exposed read-only through KeyFormat.
		/// </summary>
		protected internal TSBDSAKeyFormat FKeyFormat;
		
		/// <summary>
		/// Used to decrypt PEM input in LoadSecret and to protect PKCS#8 and PEM output in
		/// SaveSecret; a non-empty value turns on PEM encryption.
		/// </summary>
		protected internal string FPassphrase;
		
		/// <summary>
		/// When true, SaveSecret wraps the exported key in a PEM block labelled DSA PRIVATE KEY.
		/// </summary>
		protected internal bool FPEMEncode;
		
		
		/// <summary>
		/// Returns the format flags to their defaults before a load; the passphrase is left
		/// untouched so that LoadSecret can still use it to decrypt PEM input.
		/// </summary>
		protected internal void Reset()
		{
			FPEMEncode = false;
			FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}
		
		protected override bool GetValid()
		{
			return FKey.IsValid;
		}
		
		protected override int GetBits()
		{
			return FKey.Bits;
		}
		
		/// <summary>
		/// Not cached here: each read asks FKey for its Q-size property and converts the returned
		/// buffer to an integer.
		/// </summary>
		protected internal int GetQBits()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS, null), 0);
		}

		/// <summary>
		/// The hash algorithm is stored on the key as an OID buffer; this getter maps it back to an
		/// algorithm code and the setter below does the reverse mapping.
		/// </summary>
		protected internal int GetHashAlgorithm()
		{
			return SBUtils.__Global.GetAlgorithmByOID(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, null), false);
		}

		protected internal void SetHashAlgorithm(int Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(Value));
		}
		
		/// <summary>
		/// Ignored while a background generation is running (FBusy), so the value cannot change
		/// under the worker thread.
		/// </summary>
		protected internal void SetPassphrase(string Value)
		{
			if (FBusy)
				return ;
			FPassphrase = Value;
		}
		
		protected internal void SetPEMEncode(bool Value)
		{
			if (FBusy)
				return ;
			FPEMEncode = Value;
		}
		
		/// <summary>
		/// Stored on the key as a boolean buffer, so the setting stays with FKey when it is cloned
		/// by Assign; ignored while FBusy is set.
		/// </summary>
		protected internal void SetStrictKeyValidation(bool Value)
		{
			if (FBusy)
				return ;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}
		
		protected internal bool GetStrictKeyValidation()
		{
			return SBCryptoProvUtils.__Global.GetBoolFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, null), false);
		}
		
		/// <summary>
		/// Each domain or key value getter returns the key property buffer as FKey reports it;
		/// nothing is cached on this object.
		/// </summary>
		protected internal byte[] GetP()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
		}
		
		protected internal byte[] GetQ()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
		}
		
		protected internal byte[] GetG()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
		}
		
		protected internal byte[] GetX()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
		}
		
		protected internal byte[] GetY()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
		}
		
		/// <summary>
		/// Unlike the passphrase and PEM setters, these value setters are not blocked by FBusy.
		/// </summary>
		protected internal void SetP(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, Value);
		}
		
		protected internal void SetQ(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, Value);
		}
		
		protected internal void SetG(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, Value);
		}
		
		protected internal void SetY(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, Value);
		}
		
		protected internal void SetX(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, Value);
		}
		
		/// <summary>
		/// Single-size generation passes QBits 0, so the Q size is left for the provider to choose
		/// from its own handling of a zero value.
		/// </summary>
		protected internal override void InternalGenerate(int Bits)
		{
			InternalGenerate(Bits, 0);
		}
		
		/// <summary>
		/// Builds a parameter list holding the requested Q size and asks FKey to generate a key
		/// with PBits as the main size.
		/// </summary>
		protected internal virtual void InternalGenerate(int PBits, int QBits)
		{
			SBCryptoProv.TElCPParameters Params = null;
			SBUtils.TSBProgressFunc Progress = null;
			
			// A working thread exists only when BeginGenerate started this call, so progress
			// reports are routed to it; synchronous Generate runs with no progress callback.
			if (FWorkingThread != null)
				Progress = new SBUtils.TSBProgressFunc(((TElPublicKeyMaterialWorkingThread) FWorkingThread).ProgressHandler);
			else
				Progress = null;
			Params = new SBCryptoProv.TElCPParameters();
			try
			{
				Params.Add(SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS, SBCryptoProvUtils.__Global.GetBufferFromInteger(QBits), 0);
				FKey.Generate(PBits, Params, Progress, null);
			}
			finally
			{
				// The parameter list is freed in finally so it is released even when FKey.Generate
				// throws.
				object TempObj = Params;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Params = (SBCryptoProv.TElCPParameters) TempObj;
			}
		}
		
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		
		
		
		/// <summary>
		/// Creates the provider key with a fixed algorithm code, leaves strict validation off and
		/// starts with an empty passphrase; the key format is set explicitly because Reset is not
		/// called here.
		/// </summary>
		public TElDSAKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
		{
			FKey = FProvider.CreateKey(29698, 0, null);
			FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, SBCryptoProvUtils.__Global.GetBufferFromBool(false));
			FPassphrase = "";
		}
		
		/// <summary>
		/// Same setup as the single-provider constructor, also recording the provider manager
		/// through the base constructor.
		/// </summary>
		public TElDSAKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			FKey = FProvider.CreateKey(29698, 0, null);
			FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, SBCryptoProvUtils.__Global.GetBufferFromBool(false));
			FPassphrase = "";
		}
		
		
		/// <summary>
		/// Copies format flags and passphrase, releases this object's current key, then clones the
		/// source key through the source key's own provider and adopts the source's provider and
		/// manager, so the clone and its provider stay matched. A source of any other key material
		/// type throws.
		/// </summary>
		public override void  Assign(SBCustomCrypto.TElKeyMaterial Source)
		{
			if (!(Source is TElDSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			
			FKeyFormat = ((TElDSAKeyMaterial) Source).FKeyFormat;
			FPassphrase = ((TElDSAKeyMaterial) Source).FPassphrase;
			FPEMEncode = ((TElDSAKeyMaterial) Source).FPEMEncode;
			FProvider.ReleaseKey(ref FKey);
			FKey = ((TElDSAKeyMaterial) Source).FKey.CryptoProvider.CloneKey(((TElDSAKeyMaterial) Source).FKey);
			FProvider = ((TElDSAKeyMaterial) Source).FProvider;
			FProviderManager = ((TElDSAKeyMaterial) Source).FProviderManager;
		}
		
		/// <summary>
		/// Reads P, Q and G from a DSA algorithm identifier only when its Algorithm equals 4; a DSA
		/// identifier with any other Algorithm value is accepted and leaves the key unchanged,
		/// while a non-DSA identifier throws.
		/// </summary>
		public override void  LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier)
			{
				if (AlgorithmIdentifier.Algorithm == 4)
				{
					this.P = ((SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier) AlgorithmIdentifier).P;
					this.Q = ((SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier) AlgorithmIdentifier).Q;
					this.G = ((SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier) AlgorithmIdentifier).G;
				}
			}
			else
				throw new EElPublicKeyCryptoError("Invalid key parameters");
		}
		
		/// <summary>
		/// Mirror of LoadParameters: writes this key's P, Q and G into the identifier under the
		/// same type and Algorithm checks.
		/// </summary>
		public override void  SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier)
			{
				if (AlgorithmIdentifier.Algorithm == 4)
				{
					((SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier) AlgorithmIdentifier).P = this.P;
					((SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier) AlgorithmIdentifier).Q = this.Q;
					((SBAlgorithmIdentifier.TElDSAAlgorithmIdentifier) AlgorithmIdentifier).G = this.G;
				}
			}
			else
				throw new EElPublicKeyCryptoError("Invalid key parameters");
		}
		
		public override void  Generate(int Bits)
		{
			if (FBusy)
				return ;
			InternalGenerate(Bits);
		}
		
		/// <summary>
		/// Synchronous generation with an explicit Q size; returns silently when a background
		/// generation is already running.
		/// </summary>
		public virtual void Generate(int PBits, int QBits)
		{
			if (FBusy)
				return ;
			InternalGenerate(PBits, QBits);
		}
		
		/// <summary>
		/// Marks the object busy, then starts a self-freeing worker thread carrying both sizes; the
		/// flags are reset first so a caller polling them does not see the result of an earlier
		/// run.
		/// </summary>
		public virtual void  BeginGenerate(int PBits, int QBits)
		{
			if (FBusy)
				return ;
			
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FBusy = true;
			FWorkingThread = new TElPublicKeyMaterialWorkingThread(this);
			((TElPublicKeyMaterialWorkingThread) FWorkingThread).Bits = PBits;
			((TElPublicKeyMaterialWorkingThread) FWorkingThread).QBits = QBits;
			FWorkingThread.FreeOnTerminate = true;
			FWorkingThread.Resume();
		}
		
		/// <summary>
		/// Accepts either PEM text or raw key bytes and imports the result into FKey as a secret
		/// key; the format flags are reset to dsaFIPS and ksfRaw before anything is parsed.
		/// </summary>
		public override void  LoadSecret(byte[] Buffer, int Index, int Size)
		{
			byte[] FKeyMaterial = null;
			byte[] ProcessedBuffer = null;
			int i = 0;
			string Header = null;
			
			Reset();
			
			FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
			
			if (IsPEM(Buffer, Index, Size))
			{
				i = 0;
				SBUtils.__Global.SetLength(ref ProcessedBuffer, Size);
				SBUtils.__Global.Move(Buffer, Index, ProcessedBuffer, 0, Size);
				// First decode pass: it fills i with the decoded length, which then sizes
				// FKeyMaterial for the second pass whose status is checked.
				SBPEM.__Global.Decode(ProcessedBuffer, ref FKeyMaterial, FPassphrase, ref i, ref Header);
				SBUtils.__Global.SetLength(ref FKeyMaterial, i);
				
				int status;
				status = SBPEM.__Global.Decode(ProcessedBuffer, ref FKeyMaterial, FPassphrase, ref i, ref Header);
				
				// Status 7426 is reported as a wrong passphrase, 0 means success and any other
				// value is treated as malformed PEM.
				switch (status)
				{									
					case 7426: 
						throw new EElPublicKeyCryptoError("Invalid passphrase");

					case 0: 
						break;

					default: 
						throw new EElPublicKeyCryptoError("Invalid PEM data");

				}
			}
			else
			{
				// Raw input is copied out of the caller's slice, so i becomes the full Size and
				// the whole slice is imported.
				SBUtils.__Global.SetLength(ref FKeyMaterial, Size);
				SBUtils.__Global.Move(Buffer, Index, FKeyMaterial, 0, Size);
				i = Size;
			}
			
			// Only the first i bytes are imported, i.e. the decoded PEM length or the raw Size.
			FKey.ImportSecret(FKeyMaterial, 0, i, null);
		}
		
		/// <summary>
		/// Produces the secret key bytes in the current store format, optionally wraps them in PEM,
		/// then copies them to Buffer at Index. With Size 0 nothing is written and Size returns the
		/// needed length; a nonzero Size smaller than needed throws.
		/// </summary>
		public override void  SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			int SizeNeeded = 0;
			bool PEM;
			byte[] FKeyMaterial = null;
			byte[] OutBuffer = null;
			
			byte[] Params = null;
			SBPKCS8.TElPKCS8PrivateKey PrivateKey = null;
			byte[][] Arr = null;
			
			// PKCS#8 output is built only when the key actually holds a secret part; the algorithm
			// parameters are an ASN.1 sequence of P, Q and G integers.
			if (FStoreFormat == TSBKeyStoreFormat.ksfPKCS8 && SecretKey)
			{
				PrivateKey = new SBPKCS8.TElPKCS8PrivateKey();
				PrivateKey.UseNewFeatures = true;
				PrivateKey.SymmetricAlgorithm = 28675;
				
				SBUtils.__Global.SetLength(ref Arr, 3);
				Arr[0] = SBASN1.__Global.WriteInteger(P, 2);
				Arr[1] = SBASN1.__Global.WriteInteger(Q, 2);
				Arr[2] = SBASN1.__Global.WriteInteger(G, 2);
				
				Params = SBASN1.__Global.WriteSequence(Arr);
				
				PrivateKey.KeyAlgorithm = SBConstants.__Global.SB_OID_DSA.Data;
				PrivateKey.KeyAlgorithmParams = Params;
				
				// The private key payload is X written as an ASN.1 integer; P, Q and G travel in
				// KeyAlgorithmParams instead.
				PrivateKey.KeyMaterial = SBASN1.__Global.WriteInteger(X, 2);
				
				SizeNeeded = 0;
				// The first SaveToBuffer call with SizeNeeded 0 reports the required size, the
				// array is sized to it, and the second call writes the encoding, encrypted with
				// FPassphrase.
				PrivateKey.SaveToBuffer(FKeyMaterial, 0, ref SizeNeeded, FPassphrase, false);
				SBUtils.__Global.SetLength(ref FKeyMaterial, SizeNeeded);
				
				PrivateKey.SaveToBuffer(FKeyMaterial, 0, ref SizeNeeded, FPassphrase, false);
				SBUtils.__Global.SetLength(ref FKeyMaterial, SizeNeeded);
			}
			
			// Raw format uses the provider's own secret export, again with a size query first and
			// the real export second.
			if (FStoreFormat == TSBKeyStoreFormat.ksfRaw)
			{
				FKey.ExportSecret(ref OutBuffer, 0, ref SizeNeeded, null);
				SBUtils.__Global.SetLength(ref FKeyMaterial, SizeNeeded);
				FKey.ExportSecret(ref FKeyMaterial, 0, ref SizeNeeded, null);
				SBUtils.__Global.SetLength(ref FKeyMaterial, SizeNeeded);
			}
			
			if (PEMEncode)
			{
				SizeNeeded = 0;
				// PEM encryption is requested only when the passphrase is non-empty; a null or
				// empty passphrase yields an unencrypted PEM block.
				PEM = ((FPassphrase != null?FPassphrase.Length:0) > 0);
				SBPEM.__Global.Encode(FKeyMaterial, ref OutBuffer, ref SizeNeeded, "DSA PRIVATE KEY", PEM, FPassphrase);
				
				// SizeNeeded comes from a probing Encode call; for example SizeNeeded 900 with
				// Size 1024 re-encodes into a 1024-byte scratch buffer, Encode sets Size to the
				// real length and that many bytes are copied to Buffer at Index.
				if (SizeNeeded <= Size)
				{
					SBUtils.__Global.SetLength(ref OutBuffer, Size);
					if (!SBPEM.__Global.Encode(FKeyMaterial, ref OutBuffer, ref Size, "DSA PRIVATE KEY", PEM, FPassphrase))
						throw new EElPublicKeyCryptoError("PEM write error");
					
					SBUtils.__Global.Move(OutBuffer, 0, Buffer, Index, Size);
				}
				else
				{
					// Size 0 is the size query: SizeNeeded is returned and nothing is written.
					if (Size == 0)
						Size = SizeNeeded;
					else
						throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
			}
			else
			{
				// Non-PEM path: Size 0 returns the material length; otherwise the material is
				// copied only when it fits, and Size is set to the bytes written.
				if (Size == 0)
					Size = (FKeyMaterial != null?FKeyMaterial.Length:0);
				else
				{
					if (Size < (FKeyMaterial != null?FKeyMaterial.Length:0))
						throw new EElPublicKeyCryptoError("Output buffer is too small");
					else
					{
						Size = (FKeyMaterial != null?FKeyMaterial.Length:0);
						SBUtils.__Global.Move(FKeyMaterial, 0, Buffer, Index, Size);
					}
				}
			}
		}
		
		/// <summary>
		/// Loads only the public value Y from a DER buffer containing exactly one ASN.1 INTEGER; P,
		/// Q and G already on the key are left as they are, and the format flags are reset to
		/// dsaFIPS and ksfRaw.
		/// </summary>
		public override void  LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
			SBASN1Tree.TElASN1ConstrainedTag Result = new SBASN1Tree.TElASN1ConstrainedTag();
			byte[] tmpBuf = null;
			try
			{
				SBUtils.__Global.SetLength(ref tmpBuf, Size);
				SBUtils.__Global.Move(Buffer, Index, tmpBuf, 0, Size);
				// The caller's slice is copied out first because the tree parser reads a whole
				// array from its start.
				if (!Result.LoadFromBuffer(tmpBuf))
					throw new EElPublicKeyCryptoError("Invalid public key");
				
				// Anything other than a single top-level INTEGER, such as a SEQUENCE or two
				// integers, is rejected.
				if (Result.Count != 1 || !Result.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false))
					throw new EElPublicKeyCryptoError("Invalid public key");
				
				FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, ((SBASN1Tree.TElASN1SimpleTag) Result.GetField(0)).Content);
			}
			finally
			{
				// The parse tree is freed in finally on both the success and the exception path.
				object tmpObject = Result;
				SBUtils.__Global.FreeAndNil(ref tmpObject);
				Result = (SBASN1Tree.TElASN1ConstrainedTag) tmpObject;
			}
		}
		
		/// <summary>
		/// Writes Y as a single ASN.1 INTEGER, the same shape LoadPublic reads. Size 0 or a null
		/// Buffer is the size query; otherwise the encoding must fit in Size or the method throws.
		/// </summary>
		public override void  SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			SBASN1Tree.TElASN1SimpleTag TmpASN1 = new SBASN1Tree.TElASN1SimpleTag();
			byte[] PublicKey = null;
			int Length = 0;
			byte[] FBuf = null;
			try
			{
				TmpASN1.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
				PublicKey = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
				TmpASN1.Content = PublicKey;
				Length = 0;
				TmpASN1.SaveToBuffer(ref FBuf, ref Length);
				// The SaveToBuffer call above, with Length 0, only measures the encoding.
				if (Size == 0 || Buffer == null)
					Size = Length;
				else
				{
					if (Length <= Size)
					{
						// With a nonzero Index the encoding is built in a scratch array and moved
						// to Buffer at Index; with Index 0 it is written straight into Buffer and
						// Size is updated by that call.
						if (Index != 0)
						{
							SBUtils.__Global.SetLength(ref FBuf, Length);
							TmpASN1.SaveToBuffer(ref FBuf, ref Length);
							if (Length <= Size)
								SBUtils.__Global.Move(FBuf, 0, Buffer, Index, Length);
							
							Size = Length;
						}
						else
							TmpASN1.SaveToBuffer(ref Buffer, ref Size);
					}
					else
						throw new EElPublicKeyCryptoError("Output buffer is too small");
				}
			}
			finally
			{
				object tmpObject = TmpASN1;
				SBUtils.__Global.FreeAndNil(ref tmpObject);
				TmpASN1 = (SBASN1Tree.TElASN1SimpleTag) tmpObject;
			}
		}
		
		/// <summary>
		/// Sets P, Q, G and Y from slices of the caller's arrays, each copied with CloneBuffer.
		/// </summary>
		public void  ImportPublicKey(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, SBUtils.__Global.CloneBuffer(Q, QIndex, QSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, SBUtils.__Global.CloneBuffer(G, GIndex, GSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
			// X is overwritten so that no earlier private value stays paired with the newly
			// imported public values.
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, SBUtils.__Global.EmptyBuffer);
		}
		
		/// <summary>
		/// Size-probe export of P, Q, G and Y; a missing property counts as length 0.
		/// </summary>
		public void  ExportPublicKey(ref byte[] P, int PIndex, ref int PSize, ref byte[] Q, int QIndex, ref int QSize, ref byte[] G, int GIndex, ref int GSize, ref byte[] Y, int YIndex, ref int YSize)
		{
			byte[] LocalP = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
			byte[] LocalQ = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
			byte[] LocalG = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
			byte[] LocalY = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
			
			// Only PSize is tested for the probe: when it is 0, all four sizes are set to the
			// needed lengths and nothing is copied.
			if (PSize == 0)
			{
				PSize = (LocalP != null?LocalP.Length:0);
				QSize = (LocalQ != null?LocalQ.Length:0);
				GSize = (LocalG != null?LocalG.Length:0);
				YSize = (LocalY != null?LocalY.Length:0);
			}
			else
			{
				// If any one value is longer than its buffer the call throws before anything is
				// copied, so the outputs are never partly written.
				if ((LocalP != null?LocalP.Length:0) > PSize || (LocalQ != null?LocalQ.Length:0) > QSize || (LocalG != null?LocalG.Length:0) > GSize || (LocalY != null?LocalY.Length:0) > YSize)
					throw new EElPublicKeyCryptoError("Output buffer is too small");
				
				PSize = (LocalP != null?LocalP.Length:0);
				QSize = (LocalQ != null?LocalQ.Length:0);
				GSize = (LocalG != null?LocalG.Length:0);
				YSize = (LocalY != null?LocalY.Length:0);
				
				SBUtils.__Global.Move(LocalP, 0, P, PIndex, PSize);
				SBUtils.__Global.Move(LocalQ, 0, Q, QIndex, QSize);
				SBUtils.__Global.Move(LocalG, 0, G, GIndex, GSize);
				SBUtils.__Global.Move(LocalY, 0, Y, YIndex, YSize);
			}
		}
		
		/// <summary>
		/// Parses a DSAKeyValue element into five values in P, Q, G, Y, X order after clearing the
		/// key; P, Q, G and Y must all be non-empty, while X is optional.
		/// </summary>
		public override void  LoadFromXML(string Str)
		{
			byte[][] Arr = null;
			
			Clear();
			
			Arr = __Global.ParseXmlString(Str, "DSAKeyValue", __Global.xmlDSAParamNames);
			
			if ((Arr != null?Arr.Length:0) != 5 || (Arr[0] != null?Arr[0].Length:0) == 0 || (Arr[1] != null?Arr[1].Length:0) == 0 || (Arr[2] != null?Arr[2].Length:0) == 0 || (Arr[3] != null?Arr[3].Length:0) == 0)
				throw new EElPublicKeyCryptoError("Invalid XML string");
			
			byte[] DSABlob = null;
			int BlobSize = 0;
			
			// A non-empty X makes this a private key: the five values are packed into a DSA blob,
			// with a sizing call first and a checked second call, and imported as a secret key.
			if ((Arr[4] != null?Arr[4].Length:0) > 0)
			{
				SBDSA.__Global.EncodePrivateKey(Arr[0], Arr[1], Arr[2], Arr[3], Arr[4], ref DSABlob, ref BlobSize);
				SBUtils.__Global.SetLength(ref DSABlob, BlobSize);
				
				if (!SBDSA.__Global.EncodePrivateKey(Arr[0], Arr[1], Arr[2], Arr[3], Arr[4], ref DSABlob, ref BlobSize))
					throw new EElPublicKeyCryptoError("Invalid secret key");
				
				FKey.ImportSecret(DSABlob, 0, BlobSize, null);
			}
			else
				ImportPublicKey(Arr[0], 0, (Arr[0] != null?Arr[0].Length:0), Arr[1], 0, (Arr[1] != null?Arr[1].Length:0), Arr[2], 0, (Arr[2] != null?Arr[2].Length:0), Arr[3], 0, (Arr[3] != null?Arr[3].Length:0));
		}
		
		/// <summary>
		/// Serialises to a DSAKeyValue element with base64 values; X is included only when it is
		/// requested and a secret part is present.
		/// </summary>
		public override string SaveToXML([System.Runtime.InteropServices.DefaultParameterValue(false)] bool IncludePrivateKey)
		{
			string Result = "";
			if (IncludePrivateKey && SecretKey)
			{
				Result = String.Format("<DSAKeyValue><P>{0}</P><Q>{1}</Q><G>{2}</G><Y>{3}</Y><X>{4}</X></DSAKeyValue>", __Global.ConvertToBase64String(P), __Global.ConvertToBase64String(Q), __Global.ConvertToBase64String(G), __Global.ConvertToBase64String(Y), __Global.ConvertToBase64String(X));
			}
			else if (PublicKey)
			{
				Result = String.Format("<DSAKeyValue><P>{0}</P><Q>{1}</Q><G>{2}</G><Y>{3}</Y></DSAKeyValue>", __Global.ConvertToBase64String(P), __Global.ConvertToBase64String(Q), __Global.ConvertToBase64String(G), __Global.ConvertToBase64String(Y));
			}
			// Returns an empty string when neither the private form nor a public key is available.
			return Result;
		}
		
		/// <summary>
		/// Copies the five input slices, asks the DSA encoder to pack them into a blob of at most
		/// OutSize bytes and, on success, moves OutSize bytes to OutBuffer at OutIndex. On failure
		/// nothing is written and false is returned; the value left in OutSize then comes from the
		/// encoder.
		/// </summary>
		public bool EncodePrivateKey(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize, byte[] X, int XIndex, int XSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			byte[] TmpP = SBUtils.__Global.Copy(P, PIndex, PSize);
			byte[] TmpQ = SBUtils.__Global.Copy(Q, QIndex, QSize);
			byte[] TmpG = SBUtils.__Global.Copy(G, GIndex, GSize);
			byte[] TmpY = SBUtils.__Global.Copy(Y, YIndex, YSize);
			byte[] TmpX = SBUtils.__Global.Copy(X, XIndex, XSize);
			
			byte[] DSABlob = null;
			SBUtils.__Global.SetLength(ref DSABlob, OutSize);
			bool tempbool;
			if ((tempbool = SBDSA.__Global.EncodePrivateKey(TmpP, TmpQ, TmpG, TmpY, TmpX, ref DSABlob, ref OutSize)))
			{
				SBUtils.__Global.Move(DSABlob, 0, OutBuffer, OutIndex, OutSize);
				return true;
			}
			else
				return false;
		}
		
		/// <summary>
		/// Reverse of EncodePrivateKey: each incoming size limits its scratch array, the decoder
		/// updates the sizes, and on success each value is moved to its caller array at its index.
		/// </summary>
		public bool DecodePrivateKey(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] P, int PIndex, ref int PSize, ref byte[] Q, int QIndex, ref int QSize, ref byte[] G, int GIndex, ref int GSize, ref byte[] Y, int YIndex, ref int YSize, ref byte[] X, int XIndex, ref int XSize)
		{
			byte[] TmpP = null;
			byte[] TmpQ = null;
			byte[] TmpG = null;
			byte[] TmpY = null;
			byte[] TmpX = null;
			
			byte[] Buffer = SBUtils.__Global.Copy(Blob, BlobIndex, BlobSize);
			
			SBUtils.__Global.SetLength(ref TmpP, PSize);
			SBUtils.__Global.SetLength(ref TmpQ, QSize);
			SBUtils.__Global.SetLength(ref TmpG, GSize);
			SBUtils.__Global.SetLength(ref TmpY, YSize);
			SBUtils.__Global.SetLength(ref TmpX, XSize);
			
			bool tempbool;
			if ((tempbool = SBDSA.__Global.DecodePrivateKey(Buffer, TmpP, ref PSize, ref TmpQ, ref QSize, ref TmpG, ref GSize, ref TmpY, ref YSize, ref TmpX, ref XSize)))
			{
				SBUtils.__Global.Move(TmpP, 0, P, PIndex, PSize);
				SBUtils.__Global.Move(TmpQ, 0, Q, QIndex, QSize);
				SBUtils.__Global.Move(TmpG, 0, G, GIndex, GSize);
				SBUtils.__Global.Move(TmpY, 0, Y, YIndex, YSize);
				SBUtils.__Global.Move(TmpX, 0, X, XIndex, XSize);
				
				return true;
			}
			else
				return false;
		}
		
		/// <summary>
		/// Creates a new instance on the same provider and then Assign replaces its key with a
		/// clone of this one.
		/// </summary>
		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			SBCustomCrypto.TElKeyMaterial Result = new TElDSAKeyMaterial(FProvider);
			Result.Assign(this);
			return Result;
		}

		/// <summary>
		/// Returns false for a different material type or when only one side holds a public part.
		/// When both keys are secret and PublicOnly is false, the comparison goes to the provider
		/// key's Equals; otherwise P, Q, G and Y are compared byte by byte.
		/// </summary>
		public override bool Equals(SBCustomCrypto.TElKeyMaterial Source, bool PublicOnly)
		{
			byte[] ThisMember = null;
			byte[] OtherMember = null;
			bool Result = false;
			
			SBUtils.__Global.SetLength(ref ThisMember, 0);
			SBUtils.__Global.SetLength(ref OtherMember, 0);
			
			if (!(Source is TElDSAKeyMaterial))
				return Result;
			
			if (this.Key.IsPublic != Source.Key.IsPublic)
				return Result;
			
			if (((Key.IsSecret && Source.Key.IsSecret) && (!PublicOnly)))
			{
				Result = Key.Equals(Source.Key, false, null);
				return Result;
			}
			
			Result = true;
			
			OtherMember = ((TElDSAKeyMaterial) Source).GetP();
			ThisMember = GetP();
			// Lengths are compared before contents, so a 128-byte P and a 129-byte P differ even
			// when their shared prefix matches; an absent value counts as length 0.
			Result = Result && (((OtherMember != null?OtherMember.Length:0) == (ThisMember != null?ThisMember.Length:0)) && SBUtils.__Global.CompareMem(ThisMember, 0, OtherMember, 0, (ThisMember != null?ThisMember.Length:0)));
			
			OtherMember = ((TElDSAKeyMaterial) Source).GetQ();
			ThisMember = GetQ();
			Result = Result && (((OtherMember != null?OtherMember.Length:0) == (ThisMember != null?ThisMember.Length:0)) && SBUtils.__Global.CompareMem(ThisMember, 0, OtherMember, 0, (ThisMember != null?ThisMember.Length:0)));
			
			OtherMember = ((TElDSAKeyMaterial) Source).GetG();
			ThisMember = GetG();
			Result = Result && (((OtherMember != null?OtherMember.Length:0) == (ThisMember != null?ThisMember.Length:0)) && SBUtils.__Global.CompareMem(ThisMember, 0, OtherMember, 0, (ThisMember != null?ThisMember.Length:0)));
			
			OtherMember = ((TElDSAKeyMaterial) Source).GetY();
			ThisMember = GetY();
			Result = Result && (((OtherMember != null?OtherMember.Length:0) == (ThisMember != null?ThisMember.Length:0)) && SBUtils.__Global.CompareMem(ThisMember, 0, OtherMember, 0, (ThisMember != null?ThisMember.Length:0)));
			
			return Result;
		}
		
		/// <summary>
		/// Both clear methods act on FKey only; format flags and the passphrase are kept.
		/// </summary>
		public override void  ClearSecret()
		{
			FKey.ClearSecret();
		}

		public override void  ClearPublic()
		{
			FKey.ClearPublic();
		}

		/// <summary>
		/// Returns the shared singleton so callers can create DSA key material without naming the
		/// type.
		/// </summary>
		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElDSAKeyMaterial.MetaClass.instance;
		}

		/// <summary>
		/// Read-only here; it changes only through loading, Reset and Assign.
		/// </summary>
		public TSBDSAKeyFormat KeyFormat
		{
			get
			{
				return FKeyFormat;
			}
			
		}
		
		/// <summary>
		/// Read-only: the Q size is fixed by generation or by the loaded values, not set directly.
		/// </summary>
		public int QBits
		{
			get
			{
				return GetQBits();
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
		/// Setting is ignored while a background generation is running.
		/// </summary>
		public string Passphrase
		{
			get
			{
				return FPassphrase;
			}
			set
			{
				SetPassphrase(value);
			}
			
		}
		
		public bool PEMEncode
		{
			get
			{
				return FPEMEncode;
			}
			set
			{
				SetPEMEncode(value);
			}
			
		}
		
		/// <summary>
		/// Reads and writes the flag on FKey, so it does not survive a later Assign from a
		/// different source key.
		/// </summary>
		public bool StrictKeyValidation
		{
			get
			{
				return GetStrictKeyValidation();
			}
			set
			{
				SetStrictKeyValidation(value);
			}
			
		}
		
		/// <summary>
		/// P, Q, G, Y and X read and write FKey properties on every access.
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
		
		public byte[] G
		{
			get
			{
				return GetG();
			}
			set
			{
				SetG(value);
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
		
		/// <summary>
		/// Factory descriptor that maps key material creation onto the three constructors of this
		/// class.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass:TElPublicKeyMaterial.MetaClass
		{
			
			protected internal MetaClass()
			{
			}
			
			public static TElDSAKeyMaterial.MetaClass Instance
			{
				get
				{
					return instance;
				}
				
			}
			/// <summary>
			/// Created once at type initialisation and returned by both Instance and GetMetaClass.
			/// </summary>
			internal static readonly TElDSAKeyMaterial.MetaClass instance = new TElDSAKeyMaterial.MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TElDSAKeyMaterial);
				}
				
			}
			/// <summary>
			/// Each overload forwards to the matching constructor, so a manager and provider pair
			/// or a single provider is passed on unchanged.
			/// </summary>
			public override object @new()
			{
				return new TElDSAKeyMaterial();
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElDSAKeyMaterial(Manager, Prov);
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElDSAKeyMaterial(Prov);
			}
		}
	}
}
