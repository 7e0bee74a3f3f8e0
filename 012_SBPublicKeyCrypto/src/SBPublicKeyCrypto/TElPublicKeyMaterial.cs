using System;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;

using SBAlgorithmIdentifier;
using SBCryptoProv;
using SBCustomCrypto;
using SBThreading;
using SBUtils;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Base class for public key cryptographic materials. Descendant classes
	/// implement the algorithm-specific operations.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElPublicKeyMaterial : TElKeyMaterial
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			protected internal MetaClass()
			{}

			public static SBPublicKeyCrypto.TElPublicKeyMaterial.MetaClass Instance
			{
				get
				{
					return TElPublicKeyMaterial.MetaClass.instance;
				}
			}

			internal static readonly TElPublicKeyMaterial.MetaClass instance =
				new MetaClass();

			/// <summary>
			/// Stores the type of the current class/component.
			/// </summary>
			public virtual System.Type ActualType
			{
				get
				{
					return typeof(TElPublicKeyMaterial);
				}
			}
			
			/// <summary>
			/// Returns the recommended maximum key size
			/// for a public key object.
			/// </summary>
			/// 
			/// <param name="Prov">
			/// Cryptographic provider for the operations upon the
			/// key.
			/// </param>
			/// 
			/// <returns>
			/// Provider-recommended maximum key size for the public
			/// key object.
			/// </returns>
			public int GetMaxPublicKeySize(TElCustomCryptoProvider Prov)
			{
				// A null provider falls back to the default provider of the default manager.
				if (Prov == null)
					Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;

				return Prov.Options.MaxPublicKeySize;
			}
			
			public virtual object @new()
			{
				return new TElPublicKeyMaterial();				
			}

			public virtual object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElPublicKeyMaterial(Manager, Prov);				
			}

			public virtual object @new(TElCustomCryptoProvider Prov)
			{
				return new TElPublicKeyMaterial(Prov);				
			}

		} // class MetaClass

		protected internal bool FBusy;
		protected internal TElCustomCryptoProvider FProvider;
		protected internal TElCustomCryptoProviderManager FProviderManager;
		protected internal TSBKeyStoreFormat FStoreFormat;
		protected internal bool FAsyncOperationFinished;
		protected internal bool FAsyncOperationSucceeded;
		protected internal string FAsyncOperationError;
		protected internal TSBAsyncOperationFinishedEvent FOnAsyncOperationFinished;
		protected internal TElThread FWorkingThread;

		protected internal IntPtr GetCertHandle()
		{
			return SBCryptoProvUtils.__Global.GetPointerFromBuffer(
				FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_WIN32_CERTCONTEXT, SBUtils.__Global.EmptyBuffer));
		}

		protected internal void SetCertHandle(IntPtr Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_WIN32_CERTCONTEXT,
				SBCryptoProvUtils.__Global.GetBufferFromPointer(Value));
		}

		protected internal uint GetKeyHandle()
		{
			// A missing property reads as the empty buffer, and the 0 passed here is the value
			// returned in that case.
			return (uint)SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(
				FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, SBUtils.__Global.EmptyBuffer),
				0);
		}

		protected internal void SetKeyHandle(uint Value)
		{
			// The unsigned handle is stored as a signed int; values above 2^31 - 1 round-trip
			// through the cast unchanged in bits.
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE,
				SBCryptoProvUtils.__Global.GetBufferFromInteger((int)(Value)));
		}

		protected internal uint GetSessionHandle()
		{
			return (uint)SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(
				FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SESSION_HANDLE, SBUtils.__Global.EmptyBuffer),
				0);
		}

		protected internal void SetSessionHandle(uint Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SESSION_HANDLE,
				SBCryptoProvUtils.__Global.GetBufferFromInteger((int)(Value)));
		}

		/// <summary>
		/// The base material is never valid; descendants report validity for their algorithm.
		/// </summary>
		protected override bool GetValid()
		{
			return false;
		}
		
		protected internal bool GetIsPublicKey()
		{
			if (FKey != null)
				return FKey.IsPublic;
			else
				return false;
		}

		protected internal bool GetIsSecretKey()
		{
			if (FKey != null)
				return FKey.IsSecret;
			else
				return false;
		}

		protected override bool GetExportable()
		{
			if (FKey != null)
				return FKey.IsExportable;
			else
				return false;
		}

		protected internal bool IsPEM(byte[] Buffer, int Start, int Size)
		{
			// skipping the leading whitespace before checking for the PEM header
			int i = Start;
			// Skips tab, LF, CR and space from Start; i stops at Start + Size, so a
			// whitespace-only range leaves nothing to compare.
			while (i < Start + Size && (Buffer[i] == 0x09 || Buffer[i] == 0x0A || Buffer[i] == 0x0D ||
				Buffer[i] == 0x20))
			{
				i++;
			}
			const string PEMHeader = "-----BEGIN";
			// The header must fit strictly inside the range: ten bytes of "-----BEGIN" starting at
			// i need i + 10 < Start + Size, so a range ending exactly after the header is not
			// taken as PEM.
			if (i + PEMHeader.Length < Start + Size)
				return SBUtils.__Global.CompareMem(SBUtils.__Global.BytesOfString(PEMHeader), 0, Buffer, i, PEMHeader.Length);
			else
				return false;
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			    try
			    {
				    // The key is released only on explicit disposal and not during destruction;
				    // the base disposal runs even if release throws.
				    if (!Destroying && FKey != null)
                        FProvider.ReleaseKey(ref FKey);				    
			    }
			    finally
			    {
				    base.Dispose(Disposing);
			    }
		}

		protected internal void SetOnAsyncOperationFinished(TSBAsyncOperationFinishedEvent Value)
		{
			// The handler cannot be replaced while an operation runs, so the thread's completion
			// callback keeps the handler it started with.
			if (FBusy)
                return;
			FOnAsyncOperationFinished = Value;
		}

        protected internal virtual void InternalGenerate(int Bits)
        {
        	throw new EElPublicKeyCryptoError("Unsupported operation");
        }
        
		/// <summary>
		/// Runs when the working thread terminates; reads the thread's outcome before dropping the
		/// reference, since the thread frees itself.
		/// </summary>
		protected internal void OnThreadTerminate(Object Sender)
		{
			FAsyncOperationSucceeded = (FWorkingThread as TElPublicKeyMaterialWorkingThread).Success;
			FAsyncOperationError = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ErrorMessage;
			// Set before the handler runs, so a handler may call EndGenerate to collect the
			// result, or start a new generation.
			FWorkingThread = null;
			FAsyncOperationFinished = true;
			if (FOnAsyncOperationFinished != null)
				FOnAsyncOperationFinished(this, FAsyncOperationSucceeded);
		}

		protected internal virtual bool GetAsyncOperationFinished()
		{
			bool Result = FAsyncOperationFinished;
			// When no working thread has reported completion, the provider key is asked, which
			// covers operations run by the key itself.
			if (!Result)
				Result = FKey.AsyncOperationFinished();
			return Result;
		}

		/// <summary>
		/// Creates the material bound to the given cryptographic provider.
		/// </summary>
		/// <param name="Prov">
		/// Cryptographic provider instance to work with
		/// </param>
		public TElPublicKeyMaterial(TElCustomCryptoProvider Prov)
		{
			if (Prov == null)
				Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;
			FProvider = Prov;
			FKey = null;
			FBusy = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FOnAsyncOperationFinished = null;
			FAsyncOperationError = "";
			FWorkingThread = null;
		}

        public TElPublicKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
        {
	        // The manager is consulted only when no provider is given; with a provider supplied, a
	        // null Manager is stored as is.
	        if (Prov == null)
	        {
		        if (Manager == null) Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
		        Prov = Manager.DefaultCryptoProvider;
	        }
	        FProvider = Prov;
	        FProviderManager = Manager;
	        FKey = null;
	        FBusy = false;

	        FAsyncOperationFinished = false;
	        FAsyncOperationSucceeded = false;
	        FOnAsyncOperationFinished = null;
	        FAsyncOperationError = "";
	        FWorkingThread = null;
        }
		
		/// <summary>
		/// Loads this key object with the cryptographic material specified.
		/// </summary>
		/// <param name="Key">
		/// provider-specific cryptographic material.
		/// </param>
		public override void AssignCryptoKey(TElCustomCryptoKey Key)
		{
			// The old key is released through the provider that created it, before FProvider is
			// switched to the new key's provider.
			if (FProvider != null && FKey != null)
				FProvider.ReleaseKey(ref FKey);

			// The clone occurs in the very same provider instance as the source material
			FKey = Key.CryptoProvider.CloneKey(Key);
			
			// Thereafer the material's provider instance is adjusted, if necessary
			FProvider = Key.CryptoProvider;
		}
		
		/// <summary>
		/// Generates a PKC (public-key crypto) key. This is a synchronous method, which 
		/// does not return until the operation completes.
		/// </summary>
		/// 
		/// <param name="Bits">
		/// A length of the keys to be generated in bits.
		/// </param>
		public override void Generate(int Bits)
		{
			// A generation started by BeginGenerate is still running; a synchronous request
			// raises an error.
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			InternalGenerate(Bits);
		}
		
		/// <summary>
		/// Loads the public part of the key from the buffer.
		/// </summary>
		/// 
		/// <param name="Buffer">
		/// A buffer containing the Encoded public key.
		/// </param>
		public virtual void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Loads the private part of the key from the buffer.
		/// </summary>
		/// 
		/// <param name="Buffer">
		/// A buffer containing the Encoded private key.
		/// </param>
		public virtual void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Saves the public part of the key to the buffer.
		/// </summary>
		/// 
		/// <param name="Buffer">
		/// A buffer receiving the encoded public key.
		/// </param>
		public virtual void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		/// <summary>
		/// Saves the private part of the key to the buffer.
		/// </summary>
		/// 
		/// <param name="Buffer">
		/// A buffer receiving the encoded private key.
		/// </param>
		public virtual void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		/// <summary>
		/// Loads the parameters of a PKC key from an algorithm identifier.
		/// </summary>
		/// 
		/// <param name="AlgorithmIdentifier">
		/// An AlgorithmIDentifier containing the ASN.1-structured parameters.
		/// </param>
		public virtual void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		/// <summary>
		/// Saves the parameters of a PKC key to an algorithm identifier.
		/// </summary>
		/// 
		/// <param name="AlgorithmIdentifier">
		/// An empty AlgorithmIDentifier which is going to receive the parameters.
		/// </param>
		public virtual void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Loads the public part of the key from a stream.
		/// </summary>
		/// <param name="Stream">
		/// A stream containing the encoded public key.
		/// </param>
		/// <param name="Count">
		/// The number of bytes to load; 0 means up to the end of the stream.
		/// </param>		
		public void LoadPublic(System.IO.Stream Stream, [Optional, DefaultParameterValue(0)]int Count)
		{
			byte [] Buf = null;

			// Count 0 means "the rest of the stream"; for a stream already at its end this yields
			// 0 and an empty buffer is passed on.
			if (Count == 0)
				Count = (int)((ulong)Stream.Length - (ulong)Stream.Position);
			SBUtils.__Global.SetLength(ref Buf, Count);
			// Read may return fewer bytes than requested, so only the bytes actually read are
			// handed to the buffer overload.
			Count = Stream.Read(Buf, 0, Count);
			LoadPublic(Buf, 0, Count);
		}

		/// <summary>
		/// Loads the private part of the key from a stream.
		/// </summary>
		/// <param name="Stream">
		/// A stream containing the encoded private key.
		/// </param>
		/// <param name="Count">
		/// The number of bytes to load; 0 means up to the end of the stream.
		/// </param>		
		public  void LoadSecret(System.IO.Stream Stream, [Optional, DefaultParameterValue(0)]int Count)
		{
			byte [] Buf = null;
			// Same rule as LoadPublic: 0 reads from the current position to the end.
			if (Count == 0)
				Count = (int)((ulong)Stream.Length - (ulong)Stream.Position);
			SBUtils.__Global.SetLength(ref Buf, Count);
			Count = Stream.Read(Buf, 0, Count);
			LoadSecret(Buf, 0, Count);
		}

		/// <summary>
		/// Saves the public part of the key to the stream.
		/// </summary>
		/// 
		/// <param name="Stream">
		/// A stream accepting the encoded public key.
		/// </param>
		public virtual void SavePublic(System.IO.Stream Stream)
		{
			int i;
			byte [] tmpBuffer = null;
			i = 0;
			// First call with Size 0 is a size query; the override is expected to set i to the
			// required length without writing.
			SavePublic(ref tmpBuffer, 0, ref i);
			// Allocates exactly the reported length, then the second call fills it; i may shrink
			// to the bytes actually written, which is what gets written to the stream.
			SBUtils.__Global.SetLength(ref tmpBuffer, i);
			SavePublic(ref tmpBuffer, 0, ref i);
			Stream.Write(tmpBuffer, 0, i);
		}
		
		/// <summary>
		/// Saves the private part of the key to the stream.
		/// </summary>
		/// <param name="Stream">
		/// A stream accepting the encoded private key.
		/// </param>
		public virtual void SaveSecret(System.IO.Stream Stream)
		{
			int i;
			byte [] tmpBuffer = null;
			i = 0;
			// Same two-pass pattern as SavePublic: query the length with 0, allocate, then encode.
			SaveSecret(ref tmpBuffer, 0, ref i);
			SBUtils.__Global.SetLength(ref tmpBuffer, i);
			SaveSecret(ref tmpBuffer, 0, ref i);
			Stream.Write(tmpBuffer, 0, i);
		}
		
		/// <summary>
		/// Saves the key to the stream: the private key if present, otherwise
		/// the public key.
		/// </summary>		
		/// <param name="Stream">
		/// A stream accepting the encoded key.
		/// </param>		
		public override void Save(System.IO.Stream Stream)
		{
			if (SecretKey)
				SaveSecret(Stream);
			else
				SavePublic(Stream);			
		}
		
		/// <summary>
		/// Reads the key from the stream, trying the private key first and
		/// the public key after that.
		/// </summary>
		/// <param name="Stream">
		/// A stream containing the encoded key.
		/// </param>		
		/// <param name="Count">
		/// The number of bytes to load; 0 means up to the end of the stream.
		/// </param>		
		public override void Load(System.IO.Stream Stream, [Optional, DefaultParameterValue(0)]int Count)
		{
			// Remembered so the stream can be rewound after a failed private-key attempt; the cast
			// limits this to positions below 2 GB.
			int pos = (int)Stream.Position;
			bool err = true;
			// Any exception from LoadSecret is swallowed here; only an exception from the
			// following LoadPublic reaches the caller.
			try
			{
				LoadSecret(Stream, Count);
			}
			catch
			{
				// Despite its name, err is false when the private-key load failed, which is the
				// case that triggers the public-key retry.
				err = false;
			}
			if (!err)
			{
				Stream.Position = pos;
				LoadPublic(Stream, Count);
			}
		}
		
		/// <summary>
		/// Loads the key from its XML representation.
		/// </summary>
		/// <param name="Str">
		/// XML-encoded key.
		/// </param>
		public virtual void LoadFromXML(string Str)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		/// <summary>
		/// Saves the key to its XML representation.
		/// </summary>
		/// <param name="IncludePrivateKey">
		/// Specify whether the private key, if present, should be included in
		/// the XML output
		/// </param>
		public virtual string SaveToXML([Optional, DefaultParameterValue(false)]bool IncludePrivateKey)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		/// <summary>
		/// Creates a copy of the key.
		/// </summary>
		/// <returns>
		/// A clone of the initial material.
		/// </returns>
		public override TElKeyMaterial Clone()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Checks if the key is identical to another key.
		/// </summary>
		/// <param name="Source">
		/// Another instance of a key for comparison.
		/// </param>
		/// <param name="PublicOnly">
		/// Specify true to restrict the comparison to the public key.
		/// </param>
		/// <returns>
		/// True if the keys are equal, and False otherwise.
		/// </returns>
		public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		public virtual void ClearSecret()
		{
		}

		public virtual void ClearPublic()
		{
		}
		
		/// <summary>
		/// Clears both public and private parts of the key.
		/// </summary>
		public void Clear()
		{
			ClearPublic();
			ClearSecret();
		}
		
		/// <summary>
		/// Commences an asynchronous generation of a key in a working thread.
		/// When the thread finishes, the OnAsyncOperationFinished event is fired.
		/// </summary>
		/// <param name="Bits">
		/// The desired key length in bits.
		/// </param>
		public void BeginGenerate(int Bits)
		{
			// Only one asynchronous operation per instance; a second BeginGenerate while busy
			// throws.
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FBusy = true;
			FWorkingThread = new TElPublicKeyMaterialWorkingThread(this);
			(FWorkingThread as TElPublicKeyMaterialWorkingThread).Bits = Bits;
			// The thread frees itself; OnThreadTerminate clears FWorkingThread so no stale
			// reference remains.
			FWorkingThread.FreeOnTerminate = true;
			FWorkingThread.Resume();
		}
		
		/// <summary>
		/// Finalizes an asynchronous generation of a key, waiting until the
		/// operation completes.
		/// </summary>
		public void EndGenerate()
		{
			if (!FBusy)
				throw new EElPublicKeyCryptoError("No async operation pending");
			// Polls every 50 ms with no timeout; returns only after OnThreadTerminate has set the
			// finished flag.
			while (true)
			{
				if (FAsyncOperationFinished)
					break;
				System.Threading.Thread.Sleep(50);
			}
			// Busy is cleared before the failure check, so a failed generation still lets a new
			// one start.
			FBusy = false;
			if (!FAsyncOperationSucceeded)
				throw new EElPublicKeyCryptoError("Async operation failed");
		}
		
		/// <summary>
		/// Cancels an ongoing asynchronous operation.
		/// </summary>
		public void CancelAsyncOperation()
		{
			// With no working thread, the cancel is forwarded to the key, which requires FKey to
			// be non-null.
			if (FBusy && FWorkingThread != null)
			{
				FWorkingThread.Terminate();
				// Terminate only requests a stop; waiting for the finished flag ensures the
				// callback has run before Busy is cleared.
				while (true)
				{
					if (FAsyncOperationFinished)
						break;
					System.Threading.Thread.Sleep(50);
				}
			}
			else
				FKey.CancelPreparation();
			FBusy = false;
		}
		
		/// <summary>
		/// Prepares the key for encryption.
		/// </summary>
		/// <param name="MultiUse">
		/// Specifies whether the prepared instance may be used for several
		/// operations.
		/// </param>
		public virtual void PrepareForEncryption([Optional, DefaultParameterValue(false)]bool MultiUse)
		{
			// Preparation while a generation is pending would act on a key that is still being
			// produced.
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FKey.PrepareForEncryption(MultiUse);
		}
		
		/// <summary>
		/// Prepares the key for signing.
		/// </summary>
		/// <param name="MultiUse">
		/// Specifies whether the prepared instance may be used for several
		/// operations.
		/// </param>
		public virtual void PrepareForSigning([Optional, DefaultParameterValue(false)]bool MultiUse)
		{
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FKey.PrepareForSigning(MultiUse);
		}

		public virtual TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElPublicKeyMaterial.MetaClass.instance;
		}
		
		public static int GetMaxPublicKeySize(TElCustomCryptoProvider Prov)
		{
			return TElPublicKeyMaterial.MetaClass.instance.GetMaxPublicKeySize(Prov);
		}

		public bool PublicKey
		{
			get
			{
				return GetIsPublicKey();
			}
		}

		public bool SecretKey
		{
			get
			{
				return GetIsSecretKey();
			}
		}

		public IntPtr CertHandle
		{
			get
			{
				return GetCertHandle();
			}
			set
			{
				SetCertHandle(value);
			}
		}
		
		public uint KeyHandle
		{
			get
			{
				return GetKeyHandle();
			}
			set
			{
				SetKeyHandle(value);
			}
		}

		public uint SessionHandle
		{
			get
			{
				return GetSessionHandle();
			}
			set
			{
				SetSessionHandle(value);
			}
		}

		public bool Busy
		{
			get
			{
				return FBusy;
			}
		}

		public TSBKeyStoreFormat StoreFormat
		{
			get
			{
				return FStoreFormat;
			}
			set
			{
			    FStoreFormat = value;
			}
		}

		public bool AsyncOperationFinished
		{
			get
			{
				return GetAsyncOperationFinished();
			}
		}

		/// <summary>
		/// Fired when an asynchronous operation finishes.
		/// </summary>
		public event TSBAsyncOperationFinishedEvent OnAsyncOperationFinished
		{
            add
            {
                FOnAsyncOperationFinished = Delegate.Combine(FOnAsyncOperationFinished, value) as TSBAsyncOperationFinishedEvent;
            }
            remove
            {
                FOnAsyncOperationFinished = Delegate.Remove(FOnAsyncOperationFinished, value) as TSBAsyncOperationFinishedEvent; 
            }
		}
	}
}
