/*
 * Produces and checks DSA signatures through the generic built-in public-key crypto interface. A
 * caller sets key material, then runs SignInit, SignUpdate and SignFinal, or VerifyInit,
 * VerifyUpdate and VerifyFinal. Update calls either feed a hash object or, when FInputIsHash is
 * set, collect a ready digest in FSpool. The final step turns the digest into r and s, either
 * locally from the key's p, q, g and x or through a precomputed token given to the global async
 * calculator, and packs them with the SBDSA encoder. The nested MetaClass singleton reports the
 * supported identifiers and creates instances.
 */
namespace SBCryptoProvBuiltInPKI
{
	using System;
	using SBUtils;
	using SBConstants;
	using SBCryptoProvTypes;
	using SBMath;
	using SBPKIAsync;
	using System.Runtime.InteropServices;
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInDSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
	
		/// <summary>
		/// Algorithm identifier set by the constructors, which throw unless it names a supported
		/// algorithm.
		/// </summary>
		protected internal byte[] FOID;
		
		/// <summary>
		/// Raw digest bytes gathered by SignUpdate or VerifyUpdate when FInputIsHash is set;
		/// SignInit and VerifyInit empty it first.
		/// </summary>
		protected internal byte[] FSpool;
		
		/// <summary>
		/// Running hash for message mode; created in SignInit or VerifyInit with the algorithm from
		/// GetUsedHashFunction, and freed right after Finish in the final step.
		/// </summary>
		protected internal SBCryptoProvBuiltInHash.TElBuiltInHashFunction FHashFunction;
		
		/// <summary>
		/// Copy of the encoded signature taken by VerifyInit and decoded in VerifyFinal.
		/// </summary>
		protected internal byte[] FSignature;
		
        /// <summary>
        /// Picks the digest algorithm from the key's hash-algorithm property. An OID that
        /// GetHashAlgorithmByOID cannot map falls back to SHA-1, and with no key material the
        /// result is SB_ALGORITHM_UNKNOWN.
        /// </summary>
        protected internal int GetUsedHashFunction() 
        {
            byte[] Alg;
            int Result;
            
            if (FKeyMaterial != null) 
            {
                Alg = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer) ;
                Result = SBUtils.__Global.GetHashAlgorithmByOID(Alg);
                if (Result == SBConstants.__Global.SB_ALGORITHM_UNKNOWN)
                	Result = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
            }
            else
            {
            	Result = SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
            }
            return Result;
		}
		protected override bool GetSupportsEncryption() { return false;}
		protected override bool GetSupportsSigning() { return true;}
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			
				// Only key objects whose Algorithm equals this value are accepted; any other value
				// is rejected before FKeyMaterial changes, so the previous key stays in place.
				if (Material.Algorithm != 29698)
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
				FKeyMaterial = Material;
			
		}
		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			
				base.WriteToOutput(Buffer , Index , Size);
			
		}
		protected override void Reset()
		{
			
				base.Reset();
				// Clearing FInputIsHash puts the next operation back into message mode, where
				// input is hashed rather than taken as a ready digest.
				FInputIsHash = false;
			
		}
		public TElBuiltInDSAPublicKeyCrypto(byte[] OID)
		{
			FOID = OID;
			if (!GetMetaClass().IsAlgorithmSupported(OID))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError
					(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)) );
		}
		
		/// <summary>
		/// Resolves the number to an OID, trying the public-key algorithm table first and the
		/// signature algorithm table second; if the number is unsupported or neither lookup gives
		/// an OID, FOID stays empty and the constructor throws.
		/// </summary>
		public TElBuiltInDSAPublicKeyCrypto(int Alg)
		{
			FOID = SBUtils.__Global.EmptyBuffer;
			if (GetMetaClass().IsAlgorithmSupported(Alg))
			{
				FOID = SBUtils.__Global.GetOIDByPKAlgorithm(Alg);
				if (FOID == null || FOID.Length == 0)
					FOID = SBUtils.__Global.GetOIDBySigAlgorithm(Alg);
			}
			if (SBUtils.__Global.CompareContent(FOID, SBUtils.__Global.EmptyBuffer))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError
					(string.Format("Unsupported algorithm ({0})", Alg));
		}

        public TElBuiltInDSAPublicKeyCrypto() : this(SBConstants.__Global.SB_OID_DSA)
        {
        }

		/// <summary>
		/// Packs r and s with SBDSA.EncodeSignature into a scratch buffer of SigSize bytes. SigSize
		/// comes back as the length the encoder reported, and bytes are copied into Sig only when
		/// that length fits, so a caller can pass a small SigSize, read the needed size and call
		/// again.
		/// </summary>
		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize)
		{
			
				byte[] C, D, E = default(byte[]);
				int F;
				C = SBUtils.__Global.Copy(R , RIndex , RSize );
				D = SBUtils.__Global.Copy(S , SIndex , SSize );
				SBUtils.__Global.SetLength(ref E , SigSize ) ;
				F = SigSize ;
				SBDSA.__Global.EncodeSignature(C , D , ref E , ref F );
				if (F <= SigSize)
					SBUtils.__Global.Move(E , 0 , Sig , SigIndex , F ) ;
				SigSize = F ;
			
		}
		/// <summary>
		/// Splits an encoded signature into r and s using scratch buffers of the caller's RSize and
		/// SSize. Both parts are copied out only if both reported lengths fit, while RSize and
		/// SSize are updated either way, so a caller can learn the needed sizes.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
			
				byte[] C = default(byte[]), D = default(byte[]), E;
				int F, G;
				E = SBUtils.__Global.Copy(Sig , SigIndex , SigSize );
				SBUtils.__Global.SetLength(ref C , RSize ) ;
				SBUtils.__Global.SetLength(ref D , SSize ) ;
				F = RSize ;
				G = SSize ;
				SBDSA.__Global.DecodeSignature(E , ref C , ref F , ref D , ref G );
				if (F <= RSize && G <= SSize)
				{
					SBUtils.__Global.Move(C , 0 , R , RIndex , F );
					SBUtils.__Global.Move(D , 0 , S , SIndex , G );
				}
				RSize = F ;
				SSize = G ;
			
		}
		public override void SignInit(bool Detached)
		{
			
				// Signing needs the secret part of the key.
				if (!FKeyMaterial.IsSecret)
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
				SBUtils.__Global.SetLength(ref FSpool , 0 );
				// In digest mode no hash object is built; SignUpdate appends to FSpool instead.
				if (!FInputIsHash)
					FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(GetUsedHashFunction() , null , null ) ;
			
		}
		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			
				if (FInputIsHash)
				{
					int A;
					// Grows FSpool by Size bytes and appends, so several calls concatenate their
					// pieces into one digest.
					A = SBUtils.__Global.GetArrayLength(FSpool );
					SBUtils.__Global.SetLength(ref FSpool , A + Size ) ;
					SBUtils.__Global.Move(Buffer , Index , FSpool , A , Size);
				}
				else
					FHashFunction.Update(Buffer , Index , Size);
			
		}
		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			
				byte[] B = default(byte[]);
				int D;
				byte[] E = default(byte[]), F = default(byte[]), G = default(byte[]);
				// FFinished makes the signing run once; later calls skip it and only hand out the
				// FOutput already written.
				if (!FFinished)
				{
					if (FInputIsHash)
					{
						SBUtils.__Global.SetLength(ref B , SBUtils.__Global.GetArrayLength(FSpool) ) ;
						SBUtils.__Global.Move(FSpool , 0 , B , 0 , SBUtils.__Global.GetArrayLength(B) );
					}
					else
					{
						B = FHashFunction.Finish();
						object TempObject0 = FHashFunction;
						SBUtils.__Global.FreeAndNil(ref TempObject0);
						FHashFunction = (SBCryptoProvBuiltInHash.TElBuiltInHashFunction) TempObject0;
					}
					// When the key is not a DSA key object of this provider, or holds no
					// precomputed token, the signature is computed here from p, q, g and x.
					if ((((FKeyMaterial as TElBuiltInDSACryptoKey) == null) || ((FKeyMaterial as TElBuiltInDSACryptoKey).FToken == null)))
					{
						int H = 0;
                        int I = 0;
						byte[] J, K, L, M;
						J = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
						K = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
						L = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
						M = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
						// The first SignEx call runs with zero sizes to learn the lengths of r and
						// s in H and I; the buffers are then sized, and the second call must
						// succeed or signing fails.
						SBDSA.__Global.SignEx(B, SBUtils.__Global.GetArrayLength(B), J, SBUtils.__Global.GetArrayLength(J), 
							K, SBUtils.__Global.GetArrayLength(K), L, SBUtils.__Global.GetArrayLength(L), M, SBUtils.__Global.GetArrayLength(M), ref E, ref H, ref F, ref I);
						SBUtils.__Global.SetLength(ref E, H);
						SBUtils.__Global.SetLength(ref F, I);
						if (!SBDSA.__Global.SignEx(B, SBUtils.__Global.GetArrayLength(B), J, SBUtils.__Global.GetArrayLength(J), 
							K, SBUtils.__Global.GetArrayLength(K), L, SBUtils.__Global.GetArrayLength(L), M, SBUtils.__Global.GetArrayLength(M), ref E, ref H, ref F, ref I))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
					}
					else
					{
						try
						{
							TLInt X;
							TLInt R;
							TLInt S;
							SBMath.__Global.LCreate(out X) ;
							try
							{
								SBMath.__Global.LCreate(out R);
								try
								{
									SBMath.__Global.LCreate(out S);
									try
									{
                                        // Token path: the private value x is loaded into a big
                                        // integer, and the global async calculator finishes the
                                        // signature started for that token, returning r and s.
                                        byte[] M = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
										SBUtils.__Global.PointerToLInt(ref X, M, 0, SBUtils.__Global.GetArrayLength(M) );
										TElPublicKeyAsyncCalculator asyncCalculator =
											SBPKIAsync.__Global.GetGlobalAsyncCalculator() ;
                                        asyncCalculator.EndDSASigning(
											(FKeyMaterial as TElBuiltInDSACryptoKey).FToken, 
											X, B, 0, SBUtils.__Global.GetArrayLength(B), R, S);
										int H = R.Length * 4;
										int I = S.Length * 4;
										SBUtils.__Global.SetLength(ref E, H );
										SBUtils.__Global.SetLength(ref F, I);
										SBUtils.__Global.LIntToPointer(R, ref E, 0, ref H);
										SBUtils.__Global.LIntToPointer(S, ref F, 0, ref I );
									}
									finally
									{
										SBMath.__Global.LDestroy(ref S);
									}
								}
								finally
								{
									SBMath.__Global.LDestroy(ref R) ;
								}
							}
							finally
							{
								SBMath.__Global.LDestroy(ref X);
							}
						}
						finally
						{
							// Runs even if async signing throws; the token is freed and cleared
							// from the key only when the key's FReleaseToken flag is set.
							TElBuiltInDSACryptoKey tk = 
								FKeyMaterial as TElBuiltInDSACryptoKey;
							if (tk.FReleaseToken)
							{
								object TempObject2 = tk.FToken;
								SBUtils.__Global.FreeAndNil(ref TempObject2) ;
								tk.FToken = (SBPKIAsync.TElPublicKeyComputationToken) TempObject2;
							}
						}
					}
					// Same two-pass pattern: a call with D = 0 reports the encoded length, then
					// the real call fills G and must succeed.
					D = 0;
					SBDSA.__Global.EncodeSignature( E , F , ref G , ref D ) ;
					SBUtils.__Global.SetLength(ref G , D ) ;
					if (!SBDSA.__Global.EncodeSignature(E , F , ref G , ref D ))
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
					WriteToOutput(G , 0 , D );
					FFinished = true;
				}
				// For buffer output, a null Buffer only asks for the size; otherwise Buffer must
				// hold the whole signature from StartIndex. Example: with a 46-byte signature,
				// Size 40 throws, and Size 64 copies 46 bytes and sets Size to 46.
				if (!FOutputIsStream)
				{
					if (Buffer == null)
						Size = SBUtils.__Global.GetArrayLength(FOutput);
					else if (Size >= SBUtils.__Global.GetArrayLength(FOutput))
					{
						Size = SBUtils.__Global.GetArrayLength(FOutput);
						SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
					}
					else
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
				}
			
		}
		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			
				byte[] C = default(byte[]);
				if (!FKeyMaterial.IsPublic)
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
				SBUtils.__Global.SetLength(ref FSpool , 0 );
				// The signature is copied in full before hashing starts, so the caller's Signature
				// array is not read again later.
				SBUtils.__Global.SetLength(ref C , SigSize ) ;
				SBUtils.__Global.Move(Signature , Index , C , 0 , SigSize );
				int D;
				D = SigSize ;
				SBUtils.__Global.SetLength(ref FSignature , D ) ;
				SBUtils.__Global.Move(C , 0 , FSignature , 0 , D );
				if (!FInputIsHash)
					FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(GetUsedHashFunction() , null , null ) ;
			
		}
		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			
				if (FInputIsHash)
				{
					int A;
					A = SBUtils.__Global.GetArrayLength(FSpool);
					SBUtils.__Global.SetLength(ref FSpool , A + Size ) ;
					SBUtils.__Global.Move(Buffer , Index , FSpool , A , Size);
				}
				else
					FHashFunction.Update(Buffer , Index , Size);
			
		}
		public override int VerifyFinal()
		{
			int Result;
			
				// VerifyFinal returns 0 for a valid signature and 1 for any mismatch, including
				// empty or undecodable signatures; it throws only for a key without a public part.
				if (!FKeyMaterial.IsPublic)
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
				byte[] A = default(byte[]), B = default(byte[]);
				int C, D;
				byte[] F = default(byte[]), G, H, J, K;
				int L;
				// The digest comes from the hash object, or from FSpool in digest mode, which is
				// emptied after copying.
				if (!FInputIsHash)
				{
					F = FHashFunction.Finish();
					object TempObject0 = FHashFunction;
					SBUtils.__Global.FreeAndNil(ref TempObject0);
					FHashFunction = (SBCryptoProvBuiltInHash.TElBuiltInHashFunction) TempObject0;
				}
				else
				{
					SBUtils.__Global.SetLength(ref F , SBUtils.__Global.GetArrayLength(FSpool) ) ;
					SBUtils.__Global.Move(FSpool , 0 , F , 0 , SBUtils.__Global.GetArrayLength(FSpool) );
					SBUtils.__Global.SetLength(ref FSpool , 0 ) ;
				}
				if (SBUtils.__Global.GetArrayLength(FSignature) <= 0)
				{
					
					Result = 1;
					return Result;
				}
				// Two-pass decode: zero sizes first ask for the lengths of r and s, and a zero
				// length on either side counts as an invalid signature.
				C = 0;
				D = 0;
				SBDSA.__Global.DecodeSignature(FSignature , ref A , ref C , ref B , ref D );
				if (C <= 0 || D <= 0)
				{
					
					Result = 1;
					return Result;
				}
				SBUtils.__Global.SetLength(ref A , C ) ;
				SBUtils.__Global.SetLength(ref B , D ) ;
				if (!SBDSA.__Global.DecodeSignature(FSignature , ref A , ref C , ref B , ref D ))
				{
					
					Result = 1;
					return Result;
				}
				// Trims r and s to the lengths the second decode reported before they go to
				// ValidateSignature with p, q, g and y.
				SBUtils.__Global.SetLength(ref A , C ) ;
				SBUtils.__Global.SetLength(ref B , D ) ;
				G = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
				H = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
				J = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
				K = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
				if (SBDSA.__Global.ValidateSignature(F , 
					G , 
					H , 
					J , K , 
					A , B ))
					L = 0;
				else
					L = 1;
				
				Result = L;
				return Result;
		}
		/// <summary>
		/// Encrypt, decrypt and verify throw here. The estimate is twice the byte length of q plus
		/// 16, with q's bit size defaulting to 160 when the key lacks it: 160 &gt;&gt; 3 = 20, and
		/// 20 * 2 + 16 = 56.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			long Result;
			
				int A;
				switch (Operation)
				{
					case TSBBuiltInPublicKeyOperation.pkoEncrypt: 
					case TSBBuiltInPublicKeyOperation.pkoDecrypt: 
					case TSBBuiltInPublicKeyOperation.pkoVerify: 
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
				}
				if (Operation == TSBBuiltInPublicKeyOperation.pkoSign && !FKeyMaterial.IsSecret)
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
				A = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.
					__Global.SB_KEYPROP_DSA_QBITS, null) , 160);
				Result = (A >> 3) * 2 + 16;
				
			
			return Result;
		}
		/// <summary>
		/// Returns the shared MetaClass singleton, which the constructors use to check the
		/// requested algorithm.
		/// </summary>
		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
	
		/// <summary>
		/// Static forwarders to the singleton, so class-level queries need no instance.
		/// </summary>
		protected static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}
		
		protected static string GetName()
		{
			return MetaClass.instance.GetName();
		}
		
		protected static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}
		
		protected static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		
		/// <summary>
		/// Class-level descriptor: its one instance, exposed through Instance, creates objects of
		/// this class through the three constructors and answers which identifiers the class
		/// handles.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
		
			protected internal MetaClass(){}	
			public static TElBuiltInDSAPublicKeyCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
				
			}

			internal static readonly TElBuiltInDSAPublicKeyCrypto.MetaClass instance = 
				new TElBuiltInDSAPublicKeyCrypto.MetaClass();

			public override object @new()
			{
				return new TElBuiltInDSAPublicKeyCrypto();
			}

			public override object @new(int Alg)
			{
				return new TElBuiltInDSAPublicKeyCrypto(Alg);
			}
			
			public override object @new(byte[] OID)
			{
				return new TElBuiltInDSAPublicKeyCrypto(OID);
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElBuiltInDSAPublicKeyCrypto);
				}
			}
		
			protected internal override string GetDescription()
			{
				return "Implements DSA signing functionality";
			}
			
			protected internal override string GetName()
			{
				return "DSA";
			}
			
			/// <summary>
			/// Accepts the plain DSA OID and the DSA-with-SHA1 OID; the default constructor uses
			/// the first.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1);
			}
			
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				// Accepts only the numeric identifiers 4 and 5.
				return Alg == 4 || Alg == 5;
			}
			
		}

    }
}
