namespace SBCryptoProvBuiltIn
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;
	using SBCryptoProv;
	using SBUtils;
	using SBCryptoProvBuiltInHash;
	using SBCryptoProvBuiltInSym;
	using SBCryptoProvBuiltInPKI;
	using SBRandom;
	using SBSharedResource;
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInCryptoProvider : TElBlackboxCryptoProvider
	{
		private ArrayList FKeys;
		private ArrayList FContexts;
		private TElRandom FRandom;
		private TElSharedResource FRandomAccess;
		private TElSharedResource FLock;

		/// <summary>
		/// Announces each tracked key as destroyed via DoDestroyObject and empties the list under
		/// the write lock.
		/// </summary>
		private void  ClearKeys()
		{
			FLock.WaitToWrite();
			try
			{
				for (int i = 0; i < FKeys.Count; i++)
					DoDestroyObject(FKeys[i]);
				FKeys.Clear();
			}
			finally
			{
				FLock.Done();
			}
		}

		private void  ClearContexts()
		{
			FLock.WaitToWrite();
			try
			{
				for (int i = 0; i < FContexts.Count; i++)
					DoDestroyObject(FContexts[i]);
				FContexts.Clear();
			}
			finally
			{
				FLock.Done();
			}
		}

		private TElCustomCryptoKey  InternalCreateKey(
			int Algorithm, 
			int Mode, 
			byte[] AlgOID, 
			byte[] AlgParams, 
			TElCPParameters Params = null)
		{
			// 32767 means no numeric algorithm was given, so the algorithm is resolved from
			// AlgOID. This is the path CreateKey(byte[], ...) takes.
			if (Algorithm == 32767)
				Algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);

			TElCustomCryptoKey key;
			if (Algorithm == 29697)
				key = new TElBuiltInRSACryptoKey(this);
			else if (Algorithm == 29698)
				key = new TElBuiltInDSACryptoKey(this);
			else if (Algorithm == 29699)
				key = new TElBuiltInElgamalCryptoKey(this);
			else if (Algorithm == 29703)
				key = new TElBuiltInDHCryptoKey(this);
			else if (Algorithm == 29701)
				key = new TElBuiltInECCryptoKey(this);
			else if (Algorithm == 29700)
				key = new TElBuiltInGOST341094CryptoKey(this);
			else if (Algorithm == 29706)
				key = new TElBuiltInGOST34102001CryptoKey(this);
			else if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
			{
				byte[] oid;
				// A caller-supplied OID takes precedence. Otherwise the OID is derived from the
				// numeric algorithm so that the symmetric key always has one.
				if (AlgOID != null && AlgOID.Length > 0)
					oid = AlgOID;
				else
					oid = SBUtils.__Global.GetOIDByAlgorithm(Algorithm);
				key = new TElBuiltInSymmetricCryptoKey((TElCustomCryptoProvider)this, oid, AlgParams);
			}
			else if (SBUtils.__Global.IsMACAlgorithm(Algorithm))
				key = new TElBuiltInMACKey(this);
			else
				throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));

			((object)key as TElBuiltInCryptoKey).Mode = Mode;
			// Key properties are applied before the key is registered, so the object created and
			// announced via DoCreateObject already carries them.
			if (Params != null)
			{
				for (int i = 0; i < Params.Count; i++)
					key.SetKeyProp(Params.get_OIDs(i), Params[i]);
			}

			// Any key created here is tracked in FKeys under the write lock until ReleaseKey or
			// Deinit destroys it.
			FLock.WaitToWrite();
			try
			{
				FKeys.Add(key);
				DoCreateObject(key);
			}
			finally
			{
				FLock.Done();
			}
			return key;
		}

		private void  InternalEncryptInit(TElCustomCryptoContext Context)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			// Public-key encryption only resets the spool here, because that data is buffered
			// until the final call. Symmetric ciphers are initialised directly.
			if (ctx.FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				ctx.FSymCrypto.InitializeEncryption();
			else if (ctx.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
				SBUtils.__Global.SetLength(ref ctx.FSpool, 0);
			else
				throw new EElBuiltInCryptoProviderError("Invalid algorithm");
			// FOperation is set only after initialisation succeeds. If it throws, the caller frees
			// the context unregistered.
			ctx.FOperation = TSBBuiltInCryptoContextOperation.ccoEncrypt;
		}

		private void  InternalDecryptInit(TElCustomCryptoContext Context)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx.FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				ctx.FSymCrypto.InitializeDecryption();
			else if (ctx.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
				SBUtils.__Global.SetLength(ref ctx.FSpool, 0);
			else
				throw new EElBuiltInCryptoProviderError("Invalid algorithm");
			ctx.FOperation = TSBBuiltInCryptoContextOperation.ccoDecrypt;
		}

		private void  InternalSignInit(TElCustomCryptoContext Context, bool Detached)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
				ctx.FPKICrypto.SignInit(Detached);
			else
				throw new EElBuiltInCryptoProviderError("Invalid algorithm");
			// Detached selects a different operation code, which later stages use to tell the two
			// sign modes apart.
			if (Detached)
				ctx.FOperation = TSBBuiltInCryptoContextOperation.ccoSignDetached;
			else
				ctx.FOperation = TSBBuiltInCryptoContextOperation.ccoSign;
		}

		private void  InternalVerifyInit(
			TElCustomCryptoContext Context, 
			byte[] SigBuffer, 
			int SigStartIndex, 
			int SigSize)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
				ctx.FPKICrypto.VerifyInit(SigSize != 0, SigBuffer, SigStartIndex, SigSize);
			else
				throw new EElBuiltInCryptoProviderError("Invalid algorithm");
			// A SigSize of 0 means no signature is given up front and the operation is recorded as
			// ccoVerify. A nonzero size records ccoVerifyDetached with the signature passed to
			// VerifyInit.
			if (SigSize == 0)
				ctx.FOperation = TSBBuiltInCryptoContextOperation.ccoVerify;
			else
				ctx.FOperation = TSBBuiltInCryptoContextOperation.ccoVerifyDetached;
		}

		private void  RandomSeedTime()
		{
			// The 48-byte seed is four 12-byte copies of the same pair: 4 bytes of tick count at
			// offsets 0, 12, 24, 36 and 8 bytes of the OLE date at offsets 4, 16, 28, 40.
			byte[] seed = new byte[48];
			byte[] tickBytes = BitConverter.GetBytes((uint)Environment.TickCount);
			byte[] timeBytes = BitConverter.GetBytes(DateTime.Now.ToOADate());
			for (int offset = 0; offset < 48; offset += 12)
			{
				SBUtils.__Global.Move(tickBytes, 0, seed, offset, 4);
				SBUtils.__Global.Move(timeBytes, 0, seed, offset + 4, 8);
			}
			RandomSeed(seed, 0, seed.Length);
		}

		/// <summary>
		/// Adds a context to the tracked list and announces it, under the write lock.
		/// </summary>
		private void  RegisterContext(TElCustomCryptoContext Context)
		{
			FLock.WaitToWrite();
			try
			{
				FContexts.Add(Context);
				DoCreateObject(Context);
			}
			finally
			{
				FLock.Done();
			}
		}

		private static void  FreeContext(TElCustomCryptoContext Context)
		{
			object obj = Context;
			SBUtils.__Global.FreeAndNil(ref obj);
		}

		protected internal virtual object  CreateSymmetricCryptoFactory()
		{
			return new TElBuiltInSymmetricCryptoFactory();
		}

		public override void  Init()
		{
			FKeys = new ArrayList();
			FContexts = new ArrayList();
			FRandom = new TElRandom();
			FRandomAccess = new TElSharedResource();
			FLock = new TElSharedResource();
		}

		public override void  Deinit()
		{
			// Tracked keys and contexts are destroyed before the lists and locks they depend on
			// are freed.
			ClearKeys();
			ClearContexts();
			object obj = FKeys;
			SBUtils.__Global.FreeAndNil(ref obj);
			FKeys = obj as ArrayList;
			obj = FContexts;
			SBUtils.__Global.FreeAndNil(ref obj);
			FContexts = obj as ArrayList;
			obj = FRandom;
			SBUtils.__Global.FreeAndNil(ref obj);
			FRandom = obj as TElRandom;
			obj = FRandomAccess;
			SBUtils.__Global.FreeAndNil(ref obj);
			FRandomAccess = obj as TElSharedResource;
			obj = FLock;
			SBUtils.__Global.FreeAndNil(ref obj);
			FLock = obj as TElSharedResource;
		}

		public override bool  IsAlgorithmSupported(int Algorithm, int Mode)
		{
			bool result;
			if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
			{
				// 28706 and 29448 count as supported without asking the factory or the hash class.
				if (Algorithm == 28706)
					result = true;
				else
				{
					TElBuiltInSymmetricCryptoFactory factory = CreateSymmetricCryptoFactory() as TElBuiltInSymmetricCryptoFactory;
					try
					{
						result = factory.IsAlgorithmSupported(Algorithm);
					}
					finally
					{
						object obj = factory;
						SBUtils.__Global.FreeAndNil(ref obj);
					}
				}
			}
			else if (SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm))
			{
				if (Algorithm == 29448)
					result = true;
				else
					result = TElBuiltInHashFunction.IsAlgorithmSupported(Algorithm);
			}
			else if (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm))
			{
				// Only these public-key codes are supported, a wider set than InternalCreateKey
				// can build keys for.
				result = Algorithm == 29697 || Algorithm == 29698 || Algorithm == 29699 ||
					Algorithm == 29703 || Algorithm == 29702 || Algorithm == 29705 ||
					Algorithm == 29701 || Algorithm == 29700 || Algorithm == 29706;
			}
			else
				result = false;
			return result;
		}

		public override bool  IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			int algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
			// 32767 is the value for an unknown OID. It is reported as unsupported instead of
			// being passed on.
			if (algorithm != 32767)
				return IsAlgorithmSupported(algorithm, Mode);
			return false;
		}

		public override bool  IsOperationSupported(
			int Operation, 
			int Algorithm, 
			int Mode, 
			TElCustomCryptoKey Key, 
			TElCPParameters Params)
		{
			bool result;
			// Algorithm-independent operations are supported except operation 12. Operations 3 and
			// 5 are never supported.
			if (SBCryptoProvUtils.__Global.IsAlgorithmIndependentOperation(Operation))
				result = Operation != 12;
			else if (Operation == 3 || Operation == 5)
				result = false;
			else if (IsAlgorithmSupported(Algorithm, Mode))
			{
				if (SBCryptoProvUtils.__Global.IsKeyDrivenOperation(Operation))
				{
					if (Key != null)
					{
						// Secret-key operations require the key to be both secret and exportable.
						if (SBCryptoProvUtils.__Global.IsSecretKeyOperation(Operation))
							result = Key.IsSecret && Key.IsExportable;
						else
							result = true;
						// Operations 1 and 2 are excluded for algorithms 29698 and 29702 even when
						// the key qualifies.
						if (result && (Operation == 1 || Operation == 2))
							result = Algorithm != 29698 && Algorithm != 29702;
					}
					else
						result = false;
				}
				else
					result = true;
			}
			else
				result = false;
			return result;
		}

		public override bool  IsOperationSupported(
			int Operation, 
			byte[] AlgOID, 
			byte[] AlgParams, 
			int Mode, 
			TElCustomCryptoKey Key, 
			TElCPParameters Params)
		{
			int algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
			return IsOperationSupported(Operation, algorithm, Mode, Key, Params);
		}

		public override byte[]  GetAlgorithmProperty(
			int Algorithm, 
			int Mode, 
			byte[] PropID)
		{
			byte[] result = null;
			if (SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm))
			{
				if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE))
					result = SBCryptoProvUtils.__Global.GetBufferFromInteger(SBUtils.__Global.GetDigestSizeBits(Algorithm));
				else
					throw new EElCryptoProviderError(string.Format("Unknown algorithm property ({0})", new object[] { PropID }));
			}
			else if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
			{
				int keyLen = 0, blockLen = 0;
				TElBuiltInSymmetricCryptoFactory factory = CreateSymmetricCryptoFactory() as TElBuiltInSymmetricCryptoFactory;
				try
				{
					// Symmetric algorithms answer only the default key size and block size. Any
					// other property returns null without throwing.
					if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE))
					{
						factory.GetDefaultKeyAndBlockLengths(Algorithm, ref keyLen, ref blockLen);
						result = SBCryptoProvUtils.__Global.GetBufferFromInteger(keyLen);
					}
					else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))
					{
						factory.GetDefaultKeyAndBlockLengths(Algorithm, ref keyLen, ref blockLen);
						result = SBCryptoProvUtils.__Global.GetBufferFromInteger(blockLen);
					}
				}
				finally
				{
					object obj = factory;
					SBUtils.__Global.FreeAndNil(ref obj);
				}
			}
			else
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
			return result;
		}

		public override byte[]  GetAlgorithmProperty(
			byte[] AlgOID, 
			byte[] AlgParams, 
			int Mode, 
			byte[] PropID)
		{
			int algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
			if (algorithm != 32767)
				return GetAlgorithmProperty(algorithm, Mode, PropID);
			throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
		}

		public override int  GetAlgorithmClass(int Algorithm)
		{
			if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
			{
				// Within the symmetric algorithms, 28673 and 28682 are class 2 and all others
				// class 1.
				if (Algorithm == 28673 || Algorithm == 28682)
					return 2;
				return 1;
			}
			if (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm))
				return 3;
			if (SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm))
				return 4;
			return 0;
		}

		public override int  GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
		{
			int algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
			if (algorithm != 32767)
				return GetAlgorithmClass(algorithm);
			return 0;
		}

		public override TElCustomCryptoProvider  GetDefaultInstance()
		{
			// Lazily creates one shared provider and registers it as a global object, so later
			// calls return the same instance.
			if (__Global.BuiltInCryptoProv == null)
			{
				__Global.BuiltInCryptoProv = new TElBuiltInCryptoProvider();
				SBUtils.__Global.RegisterGlobalObject(__Global.BuiltInCryptoProv);
			}
			return __Global.BuiltInCryptoProv;
		}

		public override TElCustomCryptoKey  CreateKey(
			int Algorithm, 
			int Mode, 
			TElCPParameters Params = null)
		{
			return InternalCreateKey(Algorithm, Mode, SBUtils.__Global.EmptyBuffer, SBUtils.__Global.EmptyBuffer, Params);
		}

		public override TElCustomCryptoKey  CreateKey(
			byte[] AlgOID, 
			byte[] AlgParams, 
			TElCPParameters Params = null)
		{
			return InternalCreateKey(32767, 0, AlgOID, AlgParams, Params);
		}

		public override TElCustomCryptoKey  CloneKey(TElCustomCryptoKey Key)
		{
			int index;
			FLock.WaitToRead();
			try
			{
				// Only keys created by this provider can be cloned. The lookup uses a read lock,
				// and the clone is made outside the lock.
				index = FKeys.IndexOf(Key);
			}
			finally
			{
				FLock.Done();
			}
			if (index < 0)
				throw new EElBuiltInCryptoProviderError("Invalid key material");

			TElCustomCryptoKey clone = Key.Clone(null);
			FLock.WaitToWrite();
			try
			{
				// The IndexOf check keeps FKeys from holding the same object twice, should Clone
				// return an already tracked instance.
				if (FKeys.IndexOf(clone) < 0)
					FKeys.Add(clone);
				DoCreateObject(clone);
			}
			finally
			{
				FLock.Done();
			}
			return clone;
		}

		public override void  ReleaseKey(ref TElCustomCryptoKey Key)
		{
			FLock.WaitToWrite();
			try
			{
				// Keys not tracked by this provider are left untouched, and Key keeps its value.
				// Tracked keys are announced destroyed, removed and freed, and Key becomes null.
				int index = FKeys.IndexOf(Key);
				if (index >= 0)
				{
					DoDestroyObject(Key);
					FKeys.RemoveAt(index);
					object obj = Key;
					SBUtils.__Global.FreeAndNil(ref obj);
					Key = obj as TElCustomCryptoKey;
				}
			}
			finally
			{
				FLock.Done();
			}
		}

		public override void  DeleteKey(ref TElCustomCryptoKey Key)
		{
			// There is no persistent storage here, so deleting a key is the same as releasing it.
			ReleaseKey(ref Key);
		}

		public override TElCustomCryptoKey  DecryptKey(
			byte[] EncKey, 
			int EncKeyStartIndex, 
			int EncKeySize, 
			byte[] EncKeyAlgOID, 
			byte[] EncKeyAlgParams, 
			TElCustomCryptoKey Key, 
			byte[] KeyAlgOID, 
			byte[] KeyAlgParams, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			// Operation 9 is checked against the key-encryption algorithm and the supplied key
			// before any decryption is attempted.
			if (!IsOperationSupported(9, KeyAlgOID, KeyAlgParams, 0, Key, Params))
				throw new EElBuiltInCryptoProviderError("Decryption failed");

			byte[] keyValue = null;
			int keySize = 0;
			// The first Decrypt call passes a null progress callback and serves only to learn
			// keySize. The buffer is then sized and the real decryption runs with progress
			// reporting. The result is trimmed again because the actual length can be smaller than
			// the estimate.
			Decrypt(KeyAlgOID, KeyAlgParams, 0, Key, EncKey, EncKeyStartIndex, EncKeySize, ref keyValue, 0, ref keySize, Params, null, null);
			SBUtils.__Global.SetLength(ref keyValue, keySize);
			Decrypt(KeyAlgOID, KeyAlgParams, 0, Key, EncKey, EncKeyStartIndex, EncKeySize, ref keyValue, 0, ref keySize, Params, ProgressFunc, ProgressData);
			SBUtils.__Global.SetLength(ref keyValue, keySize);
			// The decrypted bytes become the value of a new key of the EncKeyAlgOID algorithm,
			// registered with this provider like any CreateKey result.
			TElCustomCryptoKey result = CreateKey(EncKeyAlgOID, EncKeyAlgParams, Params);
			result.Value = keyValue;
			return result;
		}

		public override TElCustomCryptoContext  EncryptInit(
			int Algorithm, 
			int Mode, 
			TElCustomCryptoKey Key, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(Algorithm, Mode))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
			// The context is registered only after Init succeeds. On failure it is freed and the
			// exception rethrown, so FContexts never holds a half-initialised context.
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(Algorithm, Mode, Key, (TElCustomCryptoProvider)this, Params);
			try
			{
				InternalEncryptInit(context);
			}
			catch
			{
				FreeContext(context);
				throw;
			}
			RegisterContext(context);
			return context;
		}

		public override TElCustomCryptoContext  EncryptInit(
			byte[] AlgOID, 
			byte[] AlgParams, 
			int Mode, 
			TElCustomCryptoKey Key, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(AlgOID, AlgParams, Mode))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(AlgOID, AlgParams, Mode, Key, (TElCustomCryptoProvider)this, Params);
			try
			{
				InternalEncryptInit(context);
			}
			catch
			{
				FreeContext(context);
				throw;
			}
			RegisterContext(context);
			return context;
		}

		public override TElCustomCryptoContext  DecryptInit(
			int Algorithm, 
			int Mode, 
			TElCustomCryptoKey Key, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(Algorithm, Mode))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(Algorithm, Mode, Key, (TElCustomCryptoProvider)this, Params);
			try
			{
				InternalDecryptInit(context);
			}
			catch
			{
				FreeContext(context);
				throw;
			}
			RegisterContext(context);
			return context;
		}

		public override TElCustomCryptoContext  DecryptInit(
			byte[] AlgOID, 
			byte[] AlgParams, 
			int Mode, 
			TElCustomCryptoKey Key, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(AlgOID, AlgParams, Mode))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(AlgOID, AlgParams, Mode, Key, (TElCustomCryptoProvider)this, Params);
			try
			{
				InternalDecryptInit(context);
			}
			catch
			{
				FreeContext(context);
				throw;
			}
			RegisterContext(context);
			return context;
		}

		public override TElCustomCryptoContext  SignInit(
			int Algorithm, 
			TElCustomCryptoKey Key, 
			bool Detached, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(Algorithm, 0))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(Algorithm, 0, Key, (TElCustomCryptoProvider)this, Params);
			try
			{
				InternalSignInit(context, Detached);
			}
			catch
			{
				FreeContext(context);
				throw;
			}
			RegisterContext(context);
			return context;
		}

		public override TElCustomCryptoContext  SignInit(
			byte[] AlgOID, 
			byte[] AlgParams, 
			TElCustomCryptoKey Key, 
			bool Detached, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(AlgOID, AlgParams, 0))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(AlgOID, AlgParams, 0, Key, (TElCustomCryptoProvider)this, Params);
			try
			{
				InternalSignInit(context, Detached);
			}
			catch
			{
				FreeContext(context);
				throw;
			}
			RegisterContext(context);
			return context;
		}

		public override TElCustomCryptoContext  VerifyInit(
			int Algorithm, 
			TElCustomCryptoKey Key, 
			byte[] SigBuffer, 
			int SigStartIndex, 
			int SigSize, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(Algorithm, 0))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(Algorithm, 0, Key, (TElCustomCryptoProvider)this, Params);
			try
			{
				InternalVerifyInit(context, SigBuffer, SigStartIndex, SigSize);
			}
			catch
			{
				FreeContext(context);
				throw;
			}
			RegisterContext(context);
			return context;
		}

		public override TElCustomCryptoContext  VerifyInit(
			byte[] AlgOID, 
			byte[] AlgParams, 
			TElCustomCryptoKey Key, 
			byte[] SigBuffer, 
			int SigStartIndex, 
			int SigSize, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(AlgOID, AlgParams, 0))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(AlgOID, AlgParams, 0, Key, (TElCustomCryptoProvider)this, Params);
			try
			{
				InternalVerifyInit(context, SigBuffer, SigStartIndex, SigSize);
			}
			catch
			{
				FreeContext(context);
				throw;
			}
			RegisterContext(context);
			return context;
		}

		public override void  EncryptUpdate(
			TElCustomCryptoContext Context, 
			byte[] InBuffer, 
			int InStartIndex, 
			int InSize, 
			ref byte[] OutBuffer, 
			int OutStartIndex, 
			ref int OutSize, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			if (ctx.FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				ctx.FSymCrypto.EncryptUpdate(InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize);
			else if (ctx.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
			{
				// Public-key input is only spooled here; nothing is produced until EncryptFinal. A
				// null OutBuffer is a size probe that answers 1 and spools nothing.
				if (OutBuffer != null)
				{
					int oldLen = ctx.FSpool != null ? ctx.FSpool.Length : 0;
					SBUtils.__Global.SetLength(ref ctx.FSpool, oldLen + InSize);
					SBUtils.__Global.Move(InBuffer, InStartIndex, ctx.FSpool, oldLen, InSize);
					OutSize = 0;
				}
				else
					OutSize = 1;
			}
			else
				throw new EElBuiltInCryptoProviderError("Invalid context");
		}

		public override void  DecryptUpdate(
			TElCustomCryptoContext Context, 
			byte[] InBuffer, 
			int InStartIndex, 
			int InSize, 
			ref byte[] OutBuffer, 
			int OutStartIndex, 
			ref int OutSize, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			if (ctx.FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				ctx.FSymCrypto.DecryptUpdate(InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize);
			else if (ctx.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
			{
				// Same spooling as EncryptUpdate: data is kept in FSpool and decrypted as one
				// block in DecryptFinal. A null OutBuffer only asks for a size.
				if (OutBuffer != null)
				{
					int oldLen = ctx.FSpool != null ? ctx.FSpool.Length : 0;
					SBUtils.__Global.SetLength(ref ctx.FSpool, oldLen + InSize);
					SBUtils.__Global.Move(InBuffer, InStartIndex, ctx.FSpool, oldLen, InSize);
					OutSize = 0;
				}
				else
					OutSize = 1;
			}
			else
				throw new EElBuiltInCryptoProviderError("Invalid context");
		}

		public override void  SignUpdate(
			TElCustomCryptoContext Context, 
			byte[] InBuffer, 
			int InStartIndex, 
			int InSize, 
			ref byte[] OutBuffer, 
			int OutStartIndex, 
			ref int OutSize, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null || ctx.FContextType != TSBBuiltInCryptoContextType.cctPKICrypto)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			// A null OutBuffer is a size probe and must not feed data to the signer, or the probed
			// bytes would be hashed twice.
			if (OutBuffer != null)
			{
				ctx.FPKICrypto.SignUpdate(InBuffer, InStartIndex, InSize);
				OutSize = 0;
			}
			else
				OutSize = 1;
		}

		public override void  VerifyUpdate(
			TElCustomCryptoContext Context, 
			byte[] InBuffer, 
			int InStartIndex, 
			int InSize, 
			ref byte[] OutBuffer, 
			int OutStartIndex, 
			ref int OutSize, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null || ctx.FContextType != TSBBuiltInCryptoContextType.cctPKICrypto)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			// As in SignUpdate, a null OutBuffer only probes and must not pass data to the
			// verifier.
			if (OutBuffer != null)
			{
				ctx.FPKICrypto.VerifyUpdate(InBuffer, InStartIndex, InSize);
				OutSize = 0;
			}
			else
				OutSize = 1;
		}

		public override void  EncryptFinal(
			TElCustomCryptoContext Context, 
			ref byte[] Buffer, 
			int StartIndex, 
			ref int Size, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			if (ctx.FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				ctx.FSymCrypto.FinalizeEncryption(ref Buffer, StartIndex, ref Size);
			else if (ctx.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
			{
				// The first Encrypt call writes to a null buffer only to learn the required output
				// size, so callers can probe with a null Buffer before allocating.
				byte[] probe = null;
				int needed = 0;
				int spoolLen = ctx.FSpool != null ? ctx.FSpool.Length : 0;
				ctx.FPKICrypto.Encrypt(ctx.FSpool, 0, spoolLen, ref probe, 0, ref needed);
				if (Buffer == null)
				{
					Size = needed;
					// A size of 0 is reported as 1, so a size probe never returns zero.
					if (Size == 0)
						Size = 1;
				}
				else
				{
					if (Size < needed)
						throw new EElBuiltInCryptoProviderError("Buffer too small");
					ctx.FPKICrypto.Encrypt(ctx.FSpool, 0, spoolLen, ref Buffer, StartIndex, ref Size);
				}
			}
			else
				throw new EElBuiltInCryptoProviderError("Invalid context");
		}

		public override void  DecryptFinal(
			TElCustomCryptoContext Context, 
			ref byte[] Buffer, 
			int StartIndex, 
			ref int Size, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			if (ctx.FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
				ctx.FSymCrypto.FinalizeDecryption(ref Buffer, StartIndex, ref Size);
			else if (ctx.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
			{
				byte[] probe = null;
				int needed = 0;
				int spoolLen = ctx.FSpool != null ? ctx.FSpool.Length : 0;
				ctx.FPKICrypto.Decrypt(ctx.FSpool, 0, spoolLen, ref probe, 0, ref needed);
				if (Buffer == null)
				{
					Size = needed;
					if (Size == 0)
						Size = 1;
				}
				else
				{
					if (Size < needed)
						throw new EElBuiltInCryptoProviderError("Buffer too small");
					ctx.FPKICrypto.Decrypt(ctx.FSpool, 0, spoolLen, ref Buffer, StartIndex, ref Size);
				}
			}
			else
				throw new EElBuiltInCryptoProviderError("Invalid context");
		}

		public override void  SignFinal(
			TElCustomCryptoContext Context, 
			ref byte[] Buffer, 
			int StartIndex, 
			ref int Size, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null || ctx.FContextType != TSBBuiltInCryptoContextType.cctPKICrypto)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			byte[] probe = null;
			int needed = 0;
			ctx.FPKICrypto.SignFinal(ref probe, 0, ref needed);
			if (Buffer == null)
			{
				Size = needed;
				if (Size == 0)
					Size = 1;
			}
			else
			{
				if (Size < needed)
					throw new EElBuiltInCryptoProviderError("Buffer too small");
				ctx.FPKICrypto.SignFinal(ref Buffer, StartIndex, ref Size);
			}
		}

		public override int  VerifyFinal(
			TElCustomCryptoContext Context, 
			ref byte[] Buffer, 
			int StartIndex, 
			ref int Size, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null || ctx.FContextType != TSBBuiltInCryptoContextType.cctPKICrypto)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			int result;
			// With a null Buffer this is a size probe: it returns 3 and sets Size to 1 without
			// finishing verification.
			if (Buffer != null)
			{
				result = ctx.FPKICrypto.VerifyFinal();
				Size = 0;
			}
			else
			{
				result = 3;
				Size = 1;
			}
			return result;
		}

		public override TElCustomCryptoContext  HashInit(
			int Algorithm, 
			TElCustomCryptoKey Key, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(Algorithm, 0))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
			if (!SBUtils.__Global.IsHashAlgorithm(Algorithm) && !SBUtils.__Global.IsMACAlgorithm(Algorithm))
				throw new EElBuiltInCryptoProviderError(string.Format("Unsupported hash algorithm ({0})", Algorithm));
			// Hash contexts need no Init step and are registered at once.
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(Algorithm, 0, Key, (TElCustomCryptoProvider)this, Params);
			RegisterContext(context);
			return context;
		}

		public override TElCustomCryptoContext  HashInit(
			byte[] AlgOID, 
			byte[] AlgParams, 
			TElCustomCryptoKey Key, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			if (!IsAlgorithmSupported(AlgOID, AlgParams, 0))
				throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
			int algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
			// 32767 is let through here, so an OID-based context may be created even when the
			// numeric lookup does not resolve.
			if (!SBUtils.__Global.IsHashAlgorithm(algorithm) && !SBUtils.__Global.IsMACAlgorithm(algorithm) && algorithm != 32767)
				throw new EElBuiltInCryptoProviderError(string.Format("Unsupported hash algorithm ({0})", algorithm));
			TElCustomCryptoContext context = new TElBuiltInCryptoContext(AlgOID, AlgParams, 0, Key, (TElCustomCryptoProvider)this, Params);
			RegisterContext(context);
			return context;
		}

		public override void  HashUpdate(
			TElCustomCryptoContext Context, 
			byte[] Buffer, 
			int StartIndex, 
			int Size, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null || ctx.FContextType != TSBBuiltInCryptoContextType.cctHash)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			ctx.FHashFunction.Update(Buffer, StartIndex, Size);
		}

		public override byte[]  HashFinal(
			TElCustomCryptoContext Context, 
			TElCPParameters Params = null, 
			TSBProgressFunc ProgressFunc = null, 
			object ProgressData = null)
		{
			TElBuiltInCryptoContext ctx = (object)Context as TElBuiltInCryptoContext;
			if (ctx == null || ctx.FContextType != TSBBuiltInCryptoContextType.cctHash)
				throw new EElBuiltInCryptoProviderError("Invalid context");
			return ctx.FHashFunction.Finish();
		}

		public override void  ReleaseCryptoContext(ref TElCustomCryptoContext Context)
		{
			// Contexts of other providers raise an error. Unknown built-in contexts are silently
			// ignored.
			if (!((object)Context is TElBuiltInCryptoContext))
				throw new EElBuiltInCryptoProviderError("Invalid context");
			FLock.WaitToWrite();
			try
			{
				int index = FContexts.IndexOf(Context);
				if (index >= 0)
				{
					DoDestroyObject(Context);
					FContexts.RemoveAt(index);
					object obj = Context;
					SBUtils.__Global.FreeAndNil(ref obj);
					Context = obj as TElCustomCryptoContext;
				}
			}
			finally
			{
				FLock.Done();
			}
		}

		/// <summary>
		/// This provider offers no key storage: creation returns null and release/delete do
		/// nothing.
		/// </summary>
		public override TElCustomCryptoKeyStorage  CreateKeyStorage(
			bool Persistent, 
			TElCPParameters Params = null)
		{
			return null;
		}

		public override void  ReleaseKeyStorage(
			ref TElCustomCryptoKeyStorage KeyStorage)
		{
		}

		public override void  DeleteKeyStorage(
			ref TElCustomCryptoKeyStorage KeyStorage)
		{
		}

		public override void  RandomInit(
			byte[] BaseData, 
			int BaseStartIndex, 
			int BaseDataSize, 
			TElCPParameters Params = null)
		{
			// Replaces the generator with a fresh one, seeded first with the caller's data and
			// then with the clock.
			FRandomAccess.WaitToWrite();
			try
			{
				object obj = FRandom;
				SBUtils.__Global.FreeAndNil(ref obj);
				FRandom = new TElRandom();
				RandomSeed(BaseData, BaseStartIndex, BaseDataSize);
				RandomSeedTime();
			}
			finally
			{
				FRandomAccess.Done();
			}
		}

		public override void  RandomSeed(byte[] Data, int DataStartIndex, int DataSize)
		{
			FRandomAccess.WaitToWrite();
			try
			{
				// The seed is copied out of the caller's buffer, so only the given range is used.
				FRandom.Seed(SBUtils.__Global.CloneBuffer(Data, DataStartIndex, DataSize));
			}
			finally
			{
				FRandomAccess.Done();
			}
		}

		public override void  RandomGenerate(
			ref byte[] Buffer, 
			int StartIndex, 
			int Size)
		{
			// Generation takes the write lock because it advances the shared generator's state.
			FRandomAccess.WaitToWrite();
			try
			{
				byte[] tmp = new byte[Size];
				FRandom.Generate(ref tmp, Size);
				SBUtils.__Global.Move(tmp, 0, Buffer, StartIndex, Size);
			}
			finally
			{
				FRandomAccess.Done();
			}
		}

		public override int  RandomGenerate(int MaxValue)
		{
			int result;
			FRandomAccess.WaitToWrite();
			try
			{
				byte[] buf = new byte[4];
				FRandom.Generate(ref buf, 4);
				uint value = BitConverter.ToUInt32(buf, 0);
				// Positive MaxValue yields 0 to MaxValue-1 from an unsigned modulo. Zero returns
				// the raw 32-bit value reinterpreted as int, which may be negative. Negative
				// MaxValue takes a signed remainder, so the result's sign follows the raw value.
				if (MaxValue > 0)
					result = (int)(value % (uint)MaxValue);
				else
				{
					result = (int)value;
					if (MaxValue != 0)
						result %= MaxValue;
				}
			}
			finally
			{
				FRandomAccess.Done();
			}
			return result;
		}

		public override TElCustomCryptoProvider.MetaClass  GetMetaClass()
		{
			return TElBuiltInCryptoProvider.MetaClass.instance;
		}

		public static void  SetAsDefault()
		{
			TElBuiltInCryptoProvider.MetaClass.instance.SetAsDefault();
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElBlackboxCryptoProvider.MetaClass
		{
			internal static readonly TElBuiltInCryptoProvider.MetaClass
				instance = new TElBuiltInCryptoProvider.MetaClass();
			protected internal MetaClass()
			{
			}
			public static TElBuiltInCryptoProvider.MetaClass  Instance
			{
				get { return instance; }
			}
			public override Type  ActualType
			{
				get { return typeof(TElBuiltInCryptoProvider); }
			}
			public override void  SetAsDefault()
			{
				DoSetAsDefault(instance);
			}
			public override object  @new()
			{
				return new TElBuiltInCryptoProvider();
			}
		}

	}
}
