/*
 * Wraps a symmetric cipher behind a crypto provider and exposes buffer, stream and AEAD (CCM/GCM)
 * encryption and decryption over it. Until InitializeEncryption or InitializeDecryption runs,
 * settings such as padding, nonce, tag size and CTR byte order live in fields; once a provider
 * context exists, the property accessors read and write the context instead. Every operation picks
 * its provider through GetSuitableCryptoProvider, which prefers an explicit provider, then a
 * manager, then the key material's provider, then the global default. One-shot methods call
 * Initialize, feed data through the Update methods in chunks, then call the Finalize method,
 * reporting progress through OnProgress. A nested MetaClass singleton holds the factory and
 * capability queries that the static helpers at the end delegate to.
 */
using System;
using System.Collections.Generic;
using SBUtils;
using SBCustomCrypto;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCryptoProvManager;
using SBWinCrypt;
using System.Runtime.InteropServices;
using System.IO;


namespace SBSymmetricCrypto
{
	#region SBSymmetricCrypto types declaration
	#region TElSymmetricCrypto

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSymmetricCrypto : TElCustomCrypto
	{
		/// <summary>
		/// Singleton factory and query object for this class; the outer static helpers call through
		/// MetaClass.instance, so a derived MetaClass can override the virtual methods.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			protected internal MetaClass()
			{
			}

			/// <summary>
			/// Returns the single shared MetaClass built once by the static initializer below.
			/// </summary>
			public static TElSymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly
				TElSymmetricCrypto.MetaClass instance = new TElSymmetricCrypto.MetaClass();

			public virtual System.Type ActualType
			{
				get
				{
					return typeof(TElSymmetricCrypto);
				}
			}

			/// <summary>
			/// Factory overloads that forward their arguments unchanged to the matching
			/// constructors; the parameterless one reaches the constructor that always throws.
			/// </summary>
			public virtual
			object @new(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(Mode, Manager, CryptoProvider);
			}

			public virtual
			object @new(byte [] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}

			public virtual
			object @new(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}

			public virtual
			object @new()
			{
				return new TElSymmetricCrypto();
			}

			public virtual
			object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(Mode, CryptoProvider);
			}

			public virtual
			object @new(byte [] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

			public virtual
			object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			/// <summary>
			/// Fills KeyLen and BlockLen from the provider's default-key-size and block-size
			/// properties for the OID. With no provider it asks the given manager, or the global
			/// default manager if that is null too, for a suitable one; mode 0 is passed
			/// throughout.
			/// </summary>
			protected internal
			virtual void GetDefaultKeyAndBlockLengths(byte [] OID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				if (CryptoProvider == null)
				{
					if (Manager == null)
					{
						Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
					}
					// The empty buffer passed with the OID stands for no algorithm parameters; the
					// same pattern appears in every OID-based call in this class.
					CryptoProvider = Manager.GetSuitableProvider(OID, SBUtils.__Global.EmptyBuffer, 0);
				}
				// GetIntegerPropFromBuffer decodes the property buffer, with 0 as the fallback
				// passed in.
				KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE)), 0);
				BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE)), 0);
			}

			/// <summary>
			/// Numeric-ID twin of the overload above: same provider resolution, same two
			/// properties.
			/// </summary>
			protected internal
			virtual void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				if (CryptoProvider == null)
				{
					if (Manager == null)
					{
						Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
					}
					CryptoProvider = Manager.GetSuitableProvider(AlgID, 0);
				}
				KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE)), 0);
				BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE)), 0);
			}

			/// <summary>
			/// Asks the explicit provider if there is one, otherwise the given manager, otherwise
			/// the global default manager, whether the OID is supported with mode 0.
			/// </summary>
			protected internal
			virtual bool IsAlgorithmSupported(byte [] AlgOID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				bool Result;
				if (CryptoProvider == null)
				{
					if (Manager != null)
					{
						Result = Manager.IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, 0);
					}
					else
					{
						Result = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, 0);
					}
				}
				else
				{
					Result = CryptoProvider.IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, 0);
				}
				return Result;
			}

			/// <summary>
			/// Numeric-ID version of the support check, with the same provider, manager, default
			/// order.
			/// </summary>
			protected internal
			virtual bool IsAlgorithmSupported(int AlgID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				bool Result;
				if (CryptoProvider == null)
				{
					if (Manager != null)
					{
						Result = Manager.IsAlgorithmSupported(AlgID, 0);
					}
					else
					{
						Result = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(AlgID, 0);
					}
				}
				else
				{
					Result = CryptoProvider.IsAlgorithmSupported(AlgID, 0);
				}
				return Result;
			}

			/// <summary>
			/// Shorter overloads without a manager: a null provider goes straight to the global
			/// default manager.
			/// </summary>
			protected internal
			virtual void GetDefaultKeyAndBlockLengths(byte [] OID, ref int KeyLen, ref int BlockLen, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				if (CryptoProvider == null)
				{
					CryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(OID, SBUtils.__Global.EmptyBuffer, 0);
				}
				KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE)), 0);
				BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE)), 0);
			}

			protected internal
			virtual void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				if (CryptoProvider == null)
				{
					CryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(AlgID, 0);
				}
				KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE)), 0);
				BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE)), 0);
			}

			protected internal
			virtual bool IsAlgorithmSupported(byte [] AlgOID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				bool Result;
				if (CryptoProvider == null)
				{
					Result = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, 0);
				}
				else
				{
					Result = CryptoProvider.IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, 0);
				}
				return Result;
			}

			protected internal
			virtual bool IsAlgorithmSupported(int AlgID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				bool Result;
				if (CryptoProvider == null)
				{
					Result = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(AlgID, 0);
				}
				else
				{
					Result = CryptoProvider.IsAlgorithmSupported(AlgID, 0);
				}
				return Result;
			}
		}

		/// <summary>
		/// Holds the key; InitializeEncryption and InitializeDecryption refuse to run while it is
		/// null, and its provider takes part in GetSuitableCryptoProvider.
		/// </summary>
		internal TElSymmetricKeyMaterial  FKeyMaterial;

		/// <summary>
		/// Multicast delegate behind the OnProgress event; DoProgress calls it.
		/// </summary>
		internal TSBProgressEvent FOnProgress;

		internal TElCustomCryptoProvider  FCryptoProvider;

		internal TElCustomCryptoProviderManager  FCryptoProviderManager;

		/// <summary>
		/// Numeric algorithm ID; used only when FAlgOID is null or empty, since every branch tests
		/// the OID first.
		/// </summary>
		internal int  FAlgID;

		internal byte[] FAlgOID;

		internal TSBSymmetricCryptoMode  FMode;

		/// <summary>
		/// Live provider context, null until an Initialize call; while it is set, the accessors
		/// below go to it instead of the cached fields.
		/// </summary>
		internal TElCustomCryptoContext  FContext;

		/// <summary>
		/// The following fields cache settings before a context exists and are copied into each new
		/// context by InitializeEncryption or InitializeDecryption.
		/// </summary>
		internal TSBSymmetricCipherPadding  FPadding;

		internal bool  FCTRLittleEndian;

		internal byte[] FNonce;

		/// <summary>
		/// AEAD tag length in bytes; the numeric-ID constructors set 16, and EncryptAEAD and
		/// DecryptAEAD use it to size output.
		/// </summary>
		internal int  FTagSize;

		/// <summary>
		/// CCM needs the associated data and payload lengths up front, so EncryptAEAD and
		/// DecryptAEAD store them here before initializing.
		/// </summary>
		internal int  FAssociatedDataSize;

		internal int  FPayloadSize;

		public int AlgID
		{
			get
			{
				return FAlgID;
			}
		}

		public TElSymmetricKeyMaterial KeyMaterial
		{
			get
			{
				return FKeyMaterial;
			}
			set
			{
				SetKeyMaterial(value);
			}
		}

		public TSBSymmetricCryptoMode Mode
		{
			get
			{
				return GetMode();
			}
		}

		public int BlockSize
		{
			get
			{
				return GetBlockSize();
			}
		}

		public int KeySize
		{
			get
			{
				return GetKeySize();
			}
		}

		public TSBSymmetricCipherPadding Padding
		{
			get
			{
				return GetPadding();
			}
			set
			{
				SetPadding(value);
			}
		}

		public bool CTRLittleEndian
		{
			get
			{
				return GetCTRLittleEndian();
			}
			set
			{
				SetCTRLittleEndian(value);
			}
		}

		public byte[] Nonce
		{
			get
			{
				return GetNonce();
			}
			set
			{
				SetNonce(value);
			}
		}

		public int TagSize
		{
			get
			{
				return GetTagSize();
			}
			set
			{
				SetTagSize(value);
			}
		}

		public int AssociatedDataSize
		{
			get
			{
				return GetAssociatedDataSize();
			}
			set
			{
				SetAssociatedDataSize(value);
			}
		}

		public int PayloadSize
		{
			get
			{
				return GetPayloadSize();
			}
			set
			{
				SetPayloadSize(value);
			}
		}

		public bool AssociatedData
		{
			get
			{
				return GetAssociatedData();
			}
			set
			{
				SetAssociatedData(value);
			}
		}

		/// <summary>
		/// True when the provider reports algorithm class 2, read from the context if one exists,
		/// otherwise from the provider's algorithm data.
		/// </summary>
		public bool IsStreamCipher
		{
			get
			{
				return GetNetIsStreamCipher();
			}
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}
			set
			{
				FCryptoProvider = value;
			}
		}

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				FCryptoProviderManager = value;
			}
		}

		/// <summary>
		/// Combines and removes handlers by hand on FOnProgress, so several handlers may be
		/// attached.
		/// </summary>
		public event TSBProgressEvent OnProgress
		{
			add
            {
				FOnProgress = Delegate.Combine(FOnProgress, value) as TSBProgressEvent;
            }
			remove
            {
				FOnProgress = Delegate.Remove(FOnProgress, value) as TSBProgressEvent;
            }
		}


		/// <summary>
		/// Returns the context's mode after conversion when a context exists, otherwise the mode
		/// chosen at construction.
		/// </summary>
		internal TSBSymmetricCryptoMode GetMode()
		{
			if (FContext == null)
			{
				return FMode;
			}
			return __Global.ConvertSymmetricCryptoMode(FContext.Mode);
		}

		/// <summary>
		/// The block size comes from the context if present; otherwise it is queried from the
		/// provider using the current mode, the OID path winning over the numeric ID.
		/// </summary>
		internal int GetBlockSize()
		{
			byte[] V;
			int Result;
			if (FContext != null)
			{
				Result = FContext.BlockSize;
			}
			else
			{
				if (FAlgOID != null && FAlgOID.Length > 0)
				{
					V = GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(FMode), (byte[])(SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE));
				}
				else
				{
					V = GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, __Global.ConvertSymmetricCryptoMode(FMode), (byte[])(SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE));
				}
				Result = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(V, 0);
			}
			return Result;
		}

		/// <summary>
		/// Same lookup order as GetBlockSize, but it reads the provider's default key size rather
		/// than the key actually in use until a context exists.
		/// </summary>
		internal int GetKeySize()
		{
			byte[] V;
			int Result;
			if (FContext != null)
			{
				Result = FContext.KeySize;
			}
			else
			{
				if (FAlgOID != null && FAlgOID.Length > 0)
				{
					V = GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(FMode), (byte[])(SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE));
				}
				else
				{
					V = GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, __Global.ConvertSymmetricCryptoMode(FMode), (byte[])(SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE));
				}
				Result = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(V, 0);
			}
			return Result;
		}

		internal TSBSymmetricCipherPadding GetPadding()
		{
			TSBSymmetricCipherPadding Result;
			if (FContext != null)
			{
				Result = __Global.ConvertSymmetricCipherPadding(FContext.Padding);
			}
			else
			{
				Result = FPadding;
			}
			return Result;
		}

		/// <summary>
		/// While a context exists the value is written only to the context, so FPadding keeps its
		/// older value and the next Initialize call applies FPadding again.
		/// </summary>
		internal void SetPadding(TSBSymmetricCipherPadding Value)
		{
			if (FContext != null)
			{
				FContext.Padding = __Global.ConvertSymmetricCipherPadding(Value);
			}
			else
			{
				FPadding = Value;
			}
		}

		internal bool GetCTRLittleEndian()
		{
			bool Result;
			if (FContext != null)
			{
				// Reads the CTR byte-order flag from the context, treating a missing property as
				// false.
				Result = SBCryptoProvUtils.__Global.GetBoolFromBuffer(FContext.GetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CTR_LITTLE_ENDIAN), null), false);
			}
			else
			{
				Result = FCTRLittleEndian;
			}
			return Result;
		}

		/// <summary>
		/// Like SetPadding, this writes to the context or to the field, never both.
		/// </summary>
		internal void SetCTRLittleEndian(bool Value)
		{
			if (FContext != null)
			{
				FContext.SetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CTR_LITTLE_ENDIAN), SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
			}
			else
			{
				FCTRLittleEndian = Value;
			}
		}

		internal byte[] GetNonce()
		{
			byte[] Result;
			if (FContext != null)
			{
				Result = FContext.GetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_NONCE), null);
			}
			else
			{
				Result = FNonce;
			}
			return Result;
		}

		/// <summary>
		/// The nonce is copied when cached, so later changes to the caller's array do not reach the
		/// field; with a context, the array goes straight to the context property.
		/// </summary>
		internal void SetNonce(byte[] Value)
		{
			if (FContext != null)
			{
				FContext.SetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_NONCE), Value);
			}
			else
			{
				FNonce = SBUtils.__Global.CloneArray(Value);
			}
		}

		internal int GetTagSize()
		{
			int Result;
			if (FContext != null)
			{
				// A missing or unreadable tag-size property decodes as 0.
				Result = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_TAG_SIZE), null), 0);
			}
			else
			{
				Result = FTagSize;
			}
			return Result;
		}

		/// <summary>
		/// Setters from here to SetPayloadSize follow one rule: context property when a context
		/// exists, cached field otherwise.
		/// </summary>
		internal void SetTagSize(int Value)
		{
			if (FContext != null)
			{
				FContext.SetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_TAG_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
			}
			else
			{
				FTagSize = Value;
			}
		}

		internal int GetAssociatedDataSize()
		{
			int Result;
			if (FContext != null)
			{
				Result = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE), null), 0);
			}
			else
			{
				Result = FAssociatedDataSize;
			}
			return Result;
		}

		internal void SetAssociatedDataSize(int Value)
		{
			if (FContext != null)
			{
				FContext.SetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
			}
			else
			{
				FAssociatedDataSize = Value;
			}
		}

		internal int GetPayloadSize()
		{
			int Result;
			if (FContext != null)
			{
				Result = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CCM_PAYLOAD_SIZE), null), 0);
			}
			else
			{
				Result = FPayloadSize;
			}
			return Result;
		}

		internal void SetPayloadSize(int Value)
		{
			if (FContext != null)
			{
				FContext.SetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CCM_PAYLOAD_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
			}
			else
			{
				FPayloadSize = Value;
			}
		}

		/// <summary>
		/// No field backs this flag, so it reads false before initialization and SetAssociatedData
		/// does nothing then.
		/// </summary>
		internal bool GetAssociatedData()
		{
			bool Result;
			if (FContext != null)
			{
				Result = SBCryptoProvUtils.__Global.GetBoolFromBuffer(FContext.GetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_ASSOCIATED_DATA), null), false);
			}
			else
			{
				Result = false;
			}
			return Result;
		}

		internal void SetAssociatedData(bool Value)
		{
			if (FContext != null)
			{
				FContext.SetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_ASSOCIATED_DATA), SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
			}
		}

		/// <summary>
		/// Returns true to continue; a handler cancels by setting its ref flag, and callers then
		/// throw "Interrupted by user".
		/// </summary>
		protected bool DoProgress(long Total, long Current)
		{
			bool cancel = false;
			if (FOnProgress != null)
			{
				FOnProgress(this, Total, Current, ref cancel);
			}
			return !cancel;
		}

		/// <summary>
		/// Only stores the reference; the key is handed to the provider at the next Initialize
		/// call.
		/// </summary>
		protected virtual void SetKeyMaterial(TElSymmetricKeyMaterial Material)
		{
			FKeyMaterial = Material;
		}

		protected virtual bool GetNetIsStreamCipher()
		{
			bool Result;
			if (FContext != null)
			{
				Result = FContext.AlgorithmClass == 2;
			}
			else
			{
				if (FAlgOID != null && FAlgOID.Length > 0)
				{
					Result = GetSuitableCryptoProvider().GetAlgorithmClass(FAlgOID, SBUtils.__Global.EmptyBuffer)
==
						2;
				}
				else
				{
					Result = GetSuitableCryptoProvider().GetAlgorithmClass(FAlgID)
==
						2;
				}
			}
			return Result;
		}

		/// <summary>
		/// Predicts the output length used by the buffer Encrypt and Decrypt to check the caller's
		/// buffer. Stream ciphers and the CFB8 and CTR modes keep the input length; block modes
		/// depend on padding, and padding values other than PKCS5 and None throw.
		/// </summary>
		protected int EstimatedOutputSize(int InputSize, bool Encrypt)
		{
			int BlockSize;
			int Result;
			if (IsStreamCipher)
			{
				Result = InputSize;
				return Result;
			}

			if (FMode == TSBSymmetricCryptoMode.cmCFB8 || FMode == TSBSymmetricCryptoMode.cmCTR)
			{
				Result = InputSize;
				return Result;
			}

			if (FContext != null)
			{
				BlockSize = FContext.BlockSize;
			}
			else
			{
				if (FAlgOID != null && FAlgOID.Length > 0)
				{
					// Without a context the block size is queried with mode 0, unlike
					// GetBlockSize, which passes the current mode.
					BlockSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, SBUtils.__Global.EmptyBuffer, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE)), 0);
				}
				else
				{
					BlockSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, 0, (byte[])(SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE)), 0);
				}
			}
			if (Encrypt)
			{
				if (Padding == TSBSymmetricCipherPadding.cpPKCS5)
				{
					// PKCS5 always adds between 1 and BlockSize bytes: with a 16-byte block, 20
					// bytes become 20 + (16 - 4) = 32, and 32 bytes become 32 + (16 - 0) = 48, a
					// whole extra block.
					Result = (int)((long)InputSize + ((long)BlockSize - (long)InputSize % (long)BlockSize));
				}
				else
					if (Padding == TSBSymmetricCipherPadding.cpNone)
					{
						Result = InputSize;
					}
					else
					{
						throw new EElSymmetricCryptoError("Internal exception");
					}
			}
			else
			{
				// For decryption both paddings give the input length as an upper bound, since
				// padding removal can only shrink the output.
				if (Padding == TSBSymmetricCipherPadding.cpPKCS5)
				{
					Result = InputSize;
				}
				else
					if (Padding == TSBSymmetricCipherPadding.cpNone)
					{
						Result = InputSize;
					}
					else
					{
						throw new EElSymmetricCryptoError("Internal exception");
					}
			}
			return Result;
		}

		/// <summary>
		/// Shared default settings for every constructor: PKCS5 padding and big-endian CTR
		/// counters, since the flag is false.
		/// </summary>
		protected virtual void Init()
		{
			FPadding = TSBSymmetricCipherPadding.cpPKCS5;
			FCTRLittleEndian = false;
		}

		/// <summary>
		/// Releases the provider context only on explicit disposal and only if the context knows
		/// its provider; base.Dispose always runs through the finally.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (this.FDisposed)
			{
				return;
			}
			try
			{
				if (Disposing)
				{
					if (FContext != null && FContext.CryptoProvider != null)
					{
						FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
					}
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		/// <summary>
		/// Provider precedence: an explicit FCryptoProvider first; then, with a manager, the key
		/// material's provider if the manager allows it, else the manager's default; without a
		/// manager, the key material's provider, else the global default manager's default
		/// provider.
		/// </summary>
		protected virtual TElCustomCryptoProvider GetSuitableCryptoProvider()
		{
			TElCustomCryptoProvider Result;
			if (FCryptoProvider != null)
			{
				Result = FCryptoProvider;
			}
			else
				if (FCryptoProviderManager != null)
				{
					if ((FKeyMaterial != null && FKeyMaterial.FProvider != null) && FCryptoProviderManager.IsProviderAllowed(FKeyMaterial.FProvider))
					{
						Result = FKeyMaterial.FProvider;
					}
					else
					{
						Result = FCryptoProviderManager.DefaultCryptoProvider;
					}
				}
				else
					if (FKeyMaterial != null && FKeyMaterial.FProvider != null)
					{
						Result = FKeyMaterial.FProvider;
					}
					else
					{
						Result = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;
					}
			return Result;
		}

		/// <summary>
		/// Checks support for the numeric ID and mode before touching any other state, so an
		/// unsupported pair throws with only FCryptoProvider assigned.
		/// </summary>
		public TElSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgID, __Global.ConvertSymmetricCryptoMode(Mode)))
			{
				throw new EElSymmetricCryptoError("Unsupported algorithm " + AlgID);
			}
			FContext = null;
			FAlgID = AlgID;
			FMode = Mode;
			FAlgOID = SBUtils.__Global.EmptyBuffer;
			FNonce = SBUtils.__Global.EmptyArray;
			// AEAD defaults: a 16-byte tag, an empty nonce and zero CCM lengths.
			FTagSize = 16;
			FPayloadSize = 0;
			FAssociatedDataSize = 0;
			Init();
		}

		/// <summary>
		/// OID-based constructor; FAlgID gets the fixed value 32767, and the non-empty FAlgOID
		/// makes every later branch take the OID path.
		/// </summary>
		public TElSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(Mode)))
			{
				throw new EElSymmetricCryptoError("Unsupported algorithm (" + SBUtils.__Global.OIDToStr(AlgOID) + ")");
			}
			FContext = null;
			FAlgID = 32767;
			FMode = Mode;
			FAlgOID = AlgOID;
			Init();
		}

		/// <summary>
		/// Algorithm-less constructor for derived classes: IsStreamCipher is evaluated before
		/// FAlgOID and FAlgID are assigned, so it sees their defaults unless a derived class
		/// overrides GetNetIsStreamCipher.
		/// </summary>
		public TElSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			if (IsStreamCipher)
			{
				// Stream ciphers get cmDefault whatever mode was asked for, while block ciphers
				// map cmDefault to CBC.
				FMode = TSBSymmetricCryptoMode.cmDefault;
			}
			else
			{
				if (Mode == TSBSymmetricCryptoMode.cmDefault)
				{
					Mode = TSBSymmetricCryptoMode.cmCBC;
				}
				FMode = Mode;
			}
			FContext = null;
			FKeyMaterial = null;
			FAlgOID = SBUtils.__Global.EmptyBuffer;
			FAlgID = 32767;
			Init();
		}

		/// <summary>
		/// Always throws, so this class cannot be created without a mode or algorithm.
		/// </summary>
		public TElSymmetricCrypto() : base()
		{
			throw new EElSymmetricCryptoError("This constructor is pure virtual, please use another one");
		}

		/// <summary>
		/// Same as the numeric-ID constructor above, but a manager is stored before the support
		/// check, so GetSuitableCryptoProvider can consult it. Nonce and tag size are not
		/// initialized here.
		/// </summary>
		public TElSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base()
		{
			FCryptoProvider = CryptoProvider;
			FCryptoProviderManager = Manager;
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgID, __Global.ConvertSymmetricCryptoMode(Mode)))
			{
				throw new EElSymmetricCryptoError("Unsupported algorithm " + AlgID);
			}
			FContext = null;
			FAlgID = AlgID;
			FMode = Mode;
			FAlgOID = SBUtils.__Global.EmptyBuffer;
			Init();
		}

		public TElSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base()
		{
			FCryptoProvider = CryptoProvider;
			FCryptoProviderManager = Manager;
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(Mode)))
			{
				throw new EElSymmetricCryptoError("Unsupported algorithm (" + SBUtils.__Global.OIDToStr(AlgOID) + ")");
			}
			FContext = null;
			FAlgID = 32767;
			FMode = Mode;
			FAlgOID = AlgOID;
			Init();
		}

		/// <summary>
		/// Manager-aware version of the algorithm-less constructor, with the same stream-cipher and
		/// CBC rules.
		/// </summary>
		public TElSymmetricCrypto(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base()
		{
			FCryptoProvider = CryptoProvider;
			FCryptoProviderManager = Manager;
			if (IsStreamCipher)
			{
				FMode = TSBSymmetricCryptoMode.cmDefault;
			}
			else
			{
				if (Mode == TSBSymmetricCryptoMode.cmDefault)
				{
					Mode = TSBSymmetricCryptoMode.cmCBC;
				}
				FMode = Mode;
			}
			FContext = null;
			FKeyMaterial = null;
			FAlgOID = SBUtils.__Global.EmptyBuffer;
			FAlgID = 32767;
			Init();
		}

		/// <summary>
		/// Replaces any existing context with a fresh encryption context built from the cached
		/// fields, so calling it again restarts the cipher state. Throws if no key material is set.
		/// </summary>
		public virtual void InitializeEncryption()
		{
			if (FContext != null && FContext.CryptoProvider != null)
			{
				FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			}
			if (FKeyMaterial == null)
			{
				throw new EElSymmetricCryptoError("Key material is not set");
			}
			TElCPParameters cpParams = new TElCPParameters();
			try
			{
				// Only CCM and GCM receive nonce and tag size as creation parameters, and only CCM
				// also receives the two lengths, because its setup needs them before any data.
				if (FMode == TSBSymmetricCryptoMode.cmCCM || FMode == TSBSymmetricCryptoMode.cmGCM)
				{
					cpParams.Add((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_NONCE), FNonce, 0);
					cpParams.Add((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_TAG_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(FTagSize), 0);
					if (FMode == TSBSymmetricCryptoMode.cmCCM)
					{
						cpParams.Add((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(FAssociatedDataSize), 0);
						cpParams.Add((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CCM_PAYLOAD_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(FPayloadSize), 0);
					}
				}
				// An empty or null OID selects the numeric-ID call; this matches the OID-first
				// test used in the size and class queries.
				if (FAlgOID == null || FAlgOID.Length == 0)
				{
					FContext = GetSuitableCryptoProvider().EncryptInit(FAlgID, __Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, cpParams, null, null);
				}
				else
				{
					FContext = GetSuitableCryptoProvider().EncryptInit(FAlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, cpParams, null, null);
				}
			}
			finally
			{
				{
					// The parameter list is freed in the finally even when EncryptInit throws,
					// through an object-typed temporary because FreeAndNil takes a ref object.
					object _input = cpParams;
					SBUtils.__Global.FreeAndNil(ref _input);
					cpParams = _input as TElCPParameters;
				}
			}
			// Padding and CTR byte order are applied after the context is created, because the
			// setters only reach a context that already exists.
			FContext.Padding = __Global.ConvertSymmetricCipherPadding(FPadding);
			FContext.SetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CTR_LITTLE_ENDIAN), SBCryptoProvUtils.__Global.GetBufferFromBool(FCTRLittleEndian));
		}

		/// <summary>
		/// Mirror of InitializeEncryption that builds a decryption context with the same parameters
		/// and post-creation settings.
		/// </summary>
		public virtual void InitializeDecryption()
		{
			if (FContext != null && FContext.CryptoProvider != null)
			{
				FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			}
			if (FKeyMaterial == null)
			{
				throw new EElSymmetricCryptoError("Key material is not set");
			}
			TElCPParameters cpParams = new TElCPParameters();
			try
			{
				if (FMode == TSBSymmetricCryptoMode.cmCCM || FMode == TSBSymmetricCryptoMode.cmGCM)
				{
					cpParams.Add((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_NONCE), FNonce, 0);
					cpParams.Add((byte[])(SBCryptoProv.__Global.SB_CTXPROP_AEAD_TAG_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(FTagSize), 0);
					if (FMode == TSBSymmetricCryptoMode.cmCCM)
					{
						cpParams.Add((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(FAssociatedDataSize), 0);
						cpParams.Add((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CCM_PAYLOAD_SIZE), SBCryptoProvUtils.__Global.GetBufferFromInteger(FPayloadSize), 0);
					}
				}
				if (FAlgOID == null || FAlgOID.Length == 0)
				{
					FContext = GetSuitableCryptoProvider().DecryptInit(FAlgID, __Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, cpParams, null, null);
				}
				else
				{
					FContext = GetSuitableCryptoProvider().DecryptInit(FAlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, cpParams, null, null);
				}
			}
			finally
			{
				{
					object _input = cpParams;
					SBUtils.__Global.FreeAndNil(ref _input);
					cpParams = _input as TElCPParameters;
				}
			}
			FContext.Padding = __Global.ConvertSymmetricCipherPadding(FPadding);
			FContext.SetContextProp((byte[])(SBCryptoProv.__Global.SB_CTXPROP_CTR_LITTLE_ENDIAN), SBCryptoProvUtils.__Global.GetBufferFromBool(FCTRLittleEndian));
		}

		/// <summary>
		/// One-shot buffer encryption. Calling with OutSize 0 only returns the needed size (100
		/// bytes, 16-byte block, PKCS5 gives 112) without encrypting. Otherwise it initializes,
		/// feeds the input in chunks of at most 65536 bytes and finalizes, setting OutSize to the
		/// total bytes written.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int i = EstimatedOutputSize(InSize, true);
			if (OutSize == 0)
			{
				OutSize = i;
				return;
			}

			if (OutSize < i)
			{
				throw new EElSymmetricCryptoError("Output buffer too small");
			}
			InitializeEncryption();
			int o, o1;
			int wp = InIndex, ws = OutIndex, ts = InSize;
			while (InSize > 0)
			{
				o = (int)SBUtils.__Global.Min(65536,InSize);
				// Each update may use all remaining output space; o1 comes back as the bytes
				// actually produced, which advance ws and shrink OutSize.
				o1 = OutSize;
				EncryptUpdate(InBuffer, wp, o, ref OutBuffer, ws, ref o1);
				wp = (int)((long)wp + o);
				ws = (int)((long)ws + o1);
				InSize = (int)((long)InSize - o);
				OutSize = (int)((long)OutSize - o1);
				if (!DoProgress(ts, ts - InSize))
				{
					throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
			// The final block goes right after the produced data; OutSize then holds the final
			// block's length, and the total is measured from OutIndex.
			FinalizeEncryption(ref OutBuffer, ws, ref OutSize);
			ws = (int)((long)ws + OutSize);

			OutSize = (int)((long)ws - OutIndex);
		}

		/// <summary>
		/// Encrypts from the stream's current position to its end in 16384-byte reads, writing each
		/// update's output at once. Progress is reported before the first read, after every chunk
		/// and once at the end; dr + tr stays equal to the starting length.
		/// </summary>
		public void Encrypt(Stream InStream, Stream OutStream)
		{
			int read, dummy;
			long dr, tr;
			dr = InStream.Length - InStream.Position;
			tr = 0;
			byte[] rBuffer = null, wcBuffer = null;

			SBUtils.__Global.SetLength(ref rBuffer, 16384);

			SBUtils.__Global.SetLength(ref wcBuffer, 16384);

			InitializeEncryption();

			if (!DoProgress(dr + tr, tr))
			{
				throw new EElSymmetricCryptoError("Interrupted by user");
			}
			while (dr > 0)
			{
				read = InStream.Read(rBuffer, 0, (int)SBUtils.__Global.Min(16384, dr));
				dr = dr - read;
				// Each update may write up to the full 16384-byte buffer and returns the produced
				// count in dummy.
				dummy = 16384;
				EncryptUpdate(rBuffer, 0, read, ref wcBuffer, 0, ref dummy);
				OutStream.Write(wcBuffer, 0, dummy);
				tr = tr + read;
				if (!DoProgress(dr + tr, tr))
				{
					throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
			// The finalization output, for example a padding block, is written only when
			// non-empty.
			dummy = 16384;
			FinalizeEncryption(ref wcBuffer, 0, ref dummy);
			if (dummy > 0)
			{
				OutStream.Write(wcBuffer, 0, dummy);
			}
			if (!DoProgress(tr, tr))
			{
				throw new EElSymmetricCryptoError("Interrupted by user");
			}
		}

		/// <summary>
		/// Thin pass-through to the provider with the current context; Initialize must have run
		/// first, since FContext is used as is.
		/// </summary>
		public void EncryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().EncryptUpdate(FContext, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}

		public virtual void FinalizeEncryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().EncryptFinal(FContext, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}

		/// <summary>
		/// One-shot AEAD encryption for CCM or GCM only. The output size is input plus tag (100
		/// bytes with a 16-byte tag gives 116), and OutSize 0 again only queries it. Associated
		/// data is fed first, then the payload, then finalization appends the rest.
		/// </summary>
		public virtual void EncryptAEAD(byte[] AssociatedData, int ADataIndex, int ADataSize, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FMode != TSBSymmetricCryptoMode.cmCCM && FMode != TSBSymmetricCryptoMode.cmGCM)
			{
				throw new EElSymmetricCryptoError("Invalid cipher mode of operation");

			}
			int i = InSize + FTagSize;
			if (OutSize == 0)
			{
				OutSize = i;
				return;
			}

			if (OutSize < i)
			{
				throw new EElSymmetricCryptoError("Output buffer too small");
			}
			// For CCM the lengths must be stored before InitializeEncryption, which reads them
			// from the fields into the new context's parameters.
			if (FMode == TSBSymmetricCryptoMode.cmCCM)
			{
				AssociatedDataSize = ADataSize;
				PayloadSize = InSize;
			}
			InitializeEncryption();
			int o, o1, rp, ws;
			int ts = ADataSize + InSize;
			if (ADataSize > 0)
			{
				rp = ADataIndex;
				ws = 0;
				// Associated-data updates get an output size of 0 at index 0, and ws set here is
				// overwritten before the payload loop.
				o1 = 0;
				while (ADataSize > 0)
				{
					o = (int)SBUtils.__Global.Min(65536, ADataSize);
					EncryptUpdate(AssociatedData, rp, o, ref OutBuffer, 0, ref o1);
					rp = (int)((long)rp + o);
					ADataSize = (int)((long)ADataSize - o);
					if (!DoProgress(ts, ts - ADataSize))
					{
						throw new EElSymmetricCryptoError("Interrupted by user");
					}
				}
			}
			// Clears the context's associated-data flag between the associated-data phase and the
			// payload phase.
			this.AssociatedData = false;
			rp = InIndex;
			ws = OutIndex;
			while (InSize > 0)
			{
				o = (int)SBUtils.__Global.Min(65536, InSize);
				o1 = OutSize;
				EncryptUpdate(InBuffer, rp, o, ref OutBuffer, ws, ref o1);
				rp = (int)((long)rp + o);
				ws = (int)((long)ws + o1);
				InSize = (int)((long)InSize - o);
				OutSize = (int)((long)OutSize - o1);
				if (!DoProgress(ts, ts - InSize))
				{
					throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
			FinalizeEncryption(ref OutBuffer, ws, ref OutSize);
			ws = (int)((long)ws + OutSize);

			OutSize = (int)((long)ws - OutIndex);
		}

		/// <summary>
		/// One-shot buffer decryption: the whole input goes through a single DecryptUpdate, then
		/// finalization writes after it. For example, with OutSize 64 and 48 bytes produced by the
		/// update, finalization gets index OutIndex+48 and 16 bytes of room, and its length plus 48
		/// becomes OutSize.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int i = EstimatedOutputSize(InSize, false);
			if (OutSize == 0)
			{
				OutSize = i;
				return;
			}

			if (OutSize < i)
			{
				throw new EElSymmetricCryptoError("Output buffer too small");
			}
			InitializeDecryption();
			int o = OutSize;
			DecryptUpdate(InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref o);
			OutSize = (int)((long)OutSize - o);
			FinalizeDecryption(ref OutBuffer, OutIndex + o, ref OutSize);
			OutSize = OutSize + o;
		}

		/// <summary>
		/// AEAD decryption for CCM or GCM; the input holds ciphertext plus tag, so with a 16-byte
		/// tag, 48 input bytes give 32 plaintext bytes. Same phases as EncryptAEAD, ending with
		/// DecryptFinal.
		/// </summary>
		public virtual void DecryptAEAD(byte[] AssociatedData, int ADataIndex, int ADataSize, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FMode != TSBSymmetricCryptoMode.cmCCM && FMode != TSBSymmetricCryptoMode.cmGCM)
			{
				throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
			}
			int i = InSize - FTagSize;
			if (OutSize == 0)
			{
				OutSize = i;
				return;
			}

			if (OutSize < i)
			{
				throw new EElSymmetricCryptoError("Output buffer too small");
			}
			if (FMode == TSBSymmetricCryptoMode.cmCCM)
			{
				AssociatedDataSize = ADataSize;
				// PayloadSize is set to the whole input length, tag included.
				PayloadSize = InSize;
			}
			InitializeDecryption();
			int o, o1, rp, ws;
			int ts = ADataSize + InSize;
			if (ADataSize > 0)
			{
				rp = ADataIndex;
				ws = 0;
				o1 = 0;
				while (ADataSize > 0)
				{
					o = (int)SBUtils.__Global.Min(65536, ADataSize);
					DecryptUpdate(AssociatedData, rp, o, ref OutBuffer, 0, ref o1);
					rp = (int)((long)rp + o);
					ADataSize = (int)((long)ADataSize - o);
					if (!DoProgress(ts, ts - ADataSize))
					{
						throw new EElSymmetricCryptoError("Interrupted by user");
					}
				}
			}
			// As in EncryptAEAD, the flag is cleared after the associated data and before the
			// payload.
			this.AssociatedData = false;
			rp = InIndex;
			ws = OutIndex;
			while (InSize > 0)
			{
				o = (int)SBUtils.__Global.Min(65536, InSize);
				o1 = OutSize;
				DecryptUpdate(InBuffer, rp, o, ref OutBuffer, ws, ref o1);
				rp = (int)((long)rp + o);
				ws = (int)((long)ws + o1);
				InSize = (int)((long)InSize - o);
				OutSize = (int)((long)OutSize - o1);
				if (!DoProgress(ts, ts - InSize))
				{
					throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
			FinalizeDecryption(ref OutBuffer, ws, ref OutSize);
			ws = (int)((long)ws + OutSize);

			OutSize = (int)((long)ws - OutIndex);
		}

		/// <summary>
		/// Decrypts from the current position, either to the end of the stream or, when InCount is
		/// non-zero, at most InCount bytes. Otherwise it follows the stream Encrypt pattern of
		/// 16384-byte chunks and progress calls.
		/// </summary>
		public void Decrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int InCount)
		{
			int read, dummy;
			long dr;
			if (InCount == 0)
			{
				dr = InStream.Length - InStream.Position;

			}
			else
			{
				// The count is clamped to what remains, so an InCount larger than the rest of the
				// stream reads only the rest.
				dr = SBUtils.__Global.Min((long)InCount, InStream.Length - InStream.Position);

			}
			long tr;
			byte[] rBuffer = null, wcBuffer = null;

			SBUtils.__Global.SetLength(ref rBuffer, 16384);

			SBUtils.__Global.SetLength(ref wcBuffer, 16384);

			tr = 0;
			InitializeDecryption();
			if (!DoProgress(dr + tr, tr))
			{
				throw new EElSymmetricCryptoError("Interrupted by user");
			}
			while (dr > 0)
			{
				read = InStream.Read(rBuffer, 0, (int)SBUtils.__Global.Min(16384, dr));
				dr = dr - read;
				dummy = 16384;
				DecryptUpdate(rBuffer, 0, read, ref wcBuffer, 0, ref dummy);
				OutStream.Write(wcBuffer, 0, dummy);
				tr = tr + read;
				if (!DoProgress(dr + tr, tr))
				{
					throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
			dummy = 16384;
			FinalizeDecryption(ref wcBuffer, 0, ref dummy);
			if (dummy > 0)
			{
				OutStream.Write(wcBuffer, 0, dummy);
			}
			if (!DoProgress(tr, tr))
			{
				throw new EElSymmetricCryptoError("Interrupted by user");
			}
		}

		/// <summary>
		/// Pass-through to the provider's DecryptUpdate on the current context.
		/// </summary>
		public void DecryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().DecryptUpdate(FContext, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}

		/// <summary>
		/// Decrypts through the Windows CryptDecrypt call on the key material's Win32 handle
		/// instead of the provider context. Decryption happens in place inside InBuffer, and the
		/// resulting bytes are then copied to OutBuffer.
		/// </summary>
		public void DecryptUpdateWin32(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			uint Dummy = (uint)InSize;
			GCHandle hIn;
			// The input array is pinned so its address stays valid during the native call; the
			// handle is freed in the finally even if the call throws.
			hIn = GCHandle.Alloc(InBuffer, GCHandleType.Pinned);
			uint SResult;
			try
			{
				SResult = SBWinCrypt.__Global.CryptDecrypt(FKeyMaterial.FWin32Handle, 0, 0, 0, Marshal.UnsafeAddrOfPinnedArrayElement(InBuffer, InIndex), ref Dummy);
			}
			finally
			{
				hIn.Free();
			}
			// A zero return from CryptDecrypt means failure and is reported with the last Win32
			// error; on success Dummy holds the decrypted length.
			if (SResult != 0)
			{
				SBUtils.__Global.Move(InBuffer, InIndex, OutBuffer, OutIndex, (int)Dummy);
				OutSize = (int)((long)Dummy);
			}
			else
			{
				throw new EElSymmetricCryptoError("Crypto provider error " + Marshal.GetLastWin32Error());
			}
		}

		/// <summary>
		/// Finishes decryption through the provider; OutSize goes in as the room available and
		/// comes back as the bytes written.
		/// </summary>
		public virtual void FinalizeDecryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().DecryptFinal(FContext, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}

		/// <summary>
		/// Returns the shared MetaClass; it is virtual so a derived class can return its own.
		/// </summary>
		public virtual
		TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		/// <summary>
		/// The static helpers below forward to MetaClass.instance so the per-class logic stays in
		/// the overridable MetaClass methods.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte [] OID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen, Manager, CryptoProvider);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen, Manager, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(byte [] AlgOID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgOID, Manager, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(int AlgID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgID, Manager, CryptoProvider);
		}

		protected static void GetDefaultKeyAndBlockLengths(byte [] OID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProvider CryptoProvider)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen, CryptoProvider);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProvider CryptoProvider)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(byte [] AlgOID, TElCustomCryptoProvider CryptoProvider)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgOID, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(int AlgID, TElCustomCryptoProvider CryptoProvider)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgID, CryptoProvider);
		}
	}
	#endregion

	#endregion

}
