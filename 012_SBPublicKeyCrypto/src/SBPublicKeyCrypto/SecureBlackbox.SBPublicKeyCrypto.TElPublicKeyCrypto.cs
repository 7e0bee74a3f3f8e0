/*
 * Implements the shared engine for public-key encryption, decryption, signing and verification,
 * with concrete algorithms supplied by overriding the virtual Init/Update/Final hooks. Each public
 * operation has a buffer form, a stream form and an asynchronous Begin/End pair. The buffer forms
 * decode input into FInputSpool and run an Internal method that frames the hooks with Base64
 * encoding. The stream forms read input in chunks instead. Produced bytes go to FOutput or
 * FOutputStream through WriteToOutput. While FBusy is set, a worker thread owns the state: setters
 * are ignored, new operations throw, and the End methods poll until OnThreadTerminate publishes
 * the outcome.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using SBUtils;
using SBCryptoProvManager;
using SBCryptoProv;
using SBAlgorithmIdentifier;
using SBCustomCrypto;
using SBCryptoProvUtils;
using SBThreading;
using System.IO;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBCryptoProvManager.__Global;


namespace SBPublicKeyCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElPublicKeyCrypto : TElCustomCrypto
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			/// <summary>
			/// Returns the one shared MetaClass object created by the static initializer of the
			/// instance field; the same object backs GetMetaClass and the static forwarders on the
			/// outer class.
			/// </summary>
			public static TElPublicKeyCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
				
			}

			
			public virtual System.Type ActualType
			{
				get
				{
					return typeof(TElPublicKeyCrypto);
				}
				
			}
			
			public virtual Object @new()
			{
				return new TElPublicKeyCrypto();
			}
			public virtual Object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(Manager, CryptoProvider);
			}
			public virtual Object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			public virtual Object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			public virtual Object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(CryptoProvider);
			}
			public virtual Object @new(int Alg, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(Alg, CryptoProvider);
			}
			public virtual Object @new(byte[] OID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPublicKeyCrypto(OID, CryptoProvider);
			}

			/// <summary>
			/// These base answers describe a class that supports no algorithm: both
			/// IsAlgorithmSupported overloads return false for every OID and every integer id.
			/// </summary>
			protected internal virtual string GetDescription()
			{
				return "Base class for public key encryption. Do not instantiate.";
			}

			protected internal virtual string GetName()
			{
				return "Empty";
			}

			protected internal virtual bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}

			protected internal virtual bool IsAlgorithmSupported(int Alg)
			{
				return false;
			}


			/// <summary>
			/// Protected so that only this nested type and derived meta classes can be created; the
			/// shared object comes from the instance field below.
			/// </summary>
			protected internal MetaClass()

			{
			}
			
			internal static readonly MetaClass instance = new MetaClass();


		}
		
		
		/// <summary>
		/// Key used by every operation. The public methods check its PublicKey or SecretKey flag
		/// before work starts, and GetSuitableCryptoProvider reads its FKey and FProvider fields.
		/// </summary>
		protected internal TElPublicKeyMaterial FKeyMaterial;

		/// <summary>
		/// Output accumulator for the buffer forms. WriteToOutput appends to it when
		/// FOutputIsStream is false, and the Base64 finalization steps use it as scratch space for
		/// the encoder tail. The public buffer methods copy it into the caller's array.
		/// </summary>
		protected internal byte[] FOutput;

		/// <summary>
		/// Destination for produced bytes when FOutputIsStream is true; set by the stream Internal
		/// methods and cleared by Reset.
		/// </summary>
		protected internal System.IO.Stream FOutputStream;

		protected internal bool FOutputIsStream;

		/// <summary>
		/// When true, the detached sign and verify paths pass input through without Base64
		/// decoding, and the flag is also sent to the crypto context as SB_CTXPROP_INPUT_IS_HASH.
		/// </summary>
		protected internal bool FInputIsHash;

		protected internal TSBPublicKeyCryptoEncoding FInputEncoding;

		protected internal TSBPublicKeyCryptoEncoding FOutputEncoding;

		/// <summary>
		/// Decoder and encoder state kept across chunk calls, so a Base64 quantum split between two
		/// 4096-byte reads still decodes correctly. Each operation reinitializes it before use.
		/// </summary>
		protected internal TSBBase64Context FInB64Ctx;

		protected internal TSBBase64Context FOutB64Ctx;

		/// <summary>
		/// Holds decoded input for the buffer forms. The detached verify paths reuse it: it first
		/// holds the decoded signature for VerifyInit and is then overwritten with the data to
		/// verify.
		/// </summary>
		protected internal byte[] FInputSpool;

		/// <summary>
		/// Set by every Begin method and cleared by the End methods or by CancelAsyncOperation.
		/// While it is set, property setters return without effect and every synchronous or Begin
		/// call throws "Async operation pending".
		/// </summary>
		protected internal bool FBusy;

		/// <summary>
		/// Written by OnThreadTerminate on the worker side and polled every 50 ms by the End
		/// methods and CancelAsyncOperation.
		/// </summary>
		protected internal bool FAsyncOperationFinished;

		protected internal TSBAsyncOperationFinishedEvent FOnAsyncOperationFinished;

		protected internal TElCustomCryptoProvider FCryptoProvider;

		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

		protected internal TElCustomCryptoContext FContext;

		protected internal bool FAsyncOperationSucceeded;

		protected internal string FAsyncOperationError;

		/// <summary>
		/// Records which Begin method started the pending work so that each End method can reject a
		/// mismatched call with "Incorrect function call".
		/// </summary>
		protected internal TSBPublicKeyOperation FAsyncOperation;
		protected internal TSBPublicKeyVerificationResult FVerificationResult;

		/// <summary>
		/// The worker created by each Begin method with FreeOnTerminate set; OnThreadTerminate
		/// reads its results and then sets this field to null.
		/// </summary>
		protected internal TElThread FWorkingThread;

		/// <summary>
		/// Hash algorithm kept locally while no crypto context exists; once FContext is present,
		/// the context property is the value that GetHashAlgorithm reads.
		/// </summary>
		protected internal int FHashAlg;

		/// <summary>
		/// Adds the input-is-hash flag to a parameter list that is being prepared for a provider.
		/// The trailing 0 is passed through unchanged.
		/// </summary>
		protected internal virtual void AdjustContextProps(TElCPParameters @Params)
		{
			Params.Add((byte[])SB_CTXPROP_INPUT_IS_HASH, GetBufferFromBool(FInputIsHash), (byte)0);
		}

		/// <summary>
		/// Turns caller input into raw bytes in FInputSpool. Binary input is copied as is. Base64
		/// input is decoded from a freshly initialized decoder, so any state left from an earlier
		/// call is discarded. Invalid Base64 throws EElPublicKeyCryptoError.
		/// </summary>
		protected internal void DecodeInput(byte[] InData, int InIndex, int InSize)
		{
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBinary)
			{
				// Binary path: the spool is resized to exactly InSize, so zero-length input leaves
				// an empty spool.
				SetLength(ref FInputSpool, InSize);
				Move(InData, InIndex, FInputSpool, 0, InSize);
			}
			else
			{
				// Every call starts a new decode; the decoder state is not carried over between
				// separate DecodeInput calls.
				B64InitializeDecoding(ref FInB64Ctx);
				
				int OutSize = 0;
				// Two-pass sizing: the first call, made with OutSize 0, is used to learn the
				// decoded length. The spool is then resized and the second call decodes into it,
				// and only that second call's return value is checked.
				B64Decode(ref FInB64Ctx, InData, InIndex, InSize, ref FInputSpool, 0, ref OutSize);
				SetLength(ref FInputSpool, OutSize);
				if (!B64Decode(ref FInB64Ctx, InData, InIndex, InSize, ref FInputSpool, 0, ref OutSize))
				{
					throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
				}
				
				// Finalization can produce trailing bytes. The same query-then-fill pattern
				// extends the spool by xOutSize, placing the tail after the OutSize bytes already
				// decoded.
				int xOutSize = 0;
				bool x0 = B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, OutSize, ref xOutSize);
				if (xOutSize > 0)
				{
					SetLength(ref FInputSpool, OutSize + xOutSize);
					x0 = B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, OutSize, ref xOutSize);
				}
				
				if (!x0)
				{
					throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
				}
				
			}
		}

		/// <summary>
		/// Runs when the worker ends. It copies Success, ErrorMessage and VerificationResult from
		/// the worker into fields, so the results outlive the thread, which frees itself on
		/// termination. The End methods only read these fields after FAsyncOperationFinished
		/// becomes true, which is why that flag is set last before the event.
		/// </summary>
		protected internal void OnThreadTerminate(System.Object Sender)
		{
			FAsyncOperationSucceeded = (FWorkingThread as TElPublicKeyCryptoWorkingThread).Success;
			FAsyncOperationError = (FWorkingThread as TElPublicKeyCryptoWorkingThread).ErrorMessage;
			FVerificationResult = (FWorkingThread as TElPublicKeyCryptoWorkingThread).VerificationResult;
			
			// The finished flag is set before the event handler runs, so a handler may call an
			// End method here to collect the result.
			FWorkingThread = null;
			FAsyncOperationFinished = true;
			
			if (FOnAsyncOperationFinished != null)
			{
				FOnAsyncOperationFinished(this, FAsyncOperationSucceeded);
			}
		}

		/// <summary>
		/// Base versions throw, so reading SupportsEncryption or SupportsSigning throws on a class
		/// that does not override them, and every public operation checks one of these first.
		/// </summary>
		protected internal virtual bool GetSupportsEncryption()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual bool GetSupportsSigning()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		/// <summary>
		/// Like the other setters guarded by FBusy, it silently keeps the old value while an async
		/// operation runs rather than throwing.
		/// </summary>
		protected internal virtual void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
			{
				return;
			}
			
			FKeyMaterial = Material;
		}

		protected internal void SetInputIsHash(bool Value)
		{
			if (FBusy)
			{
				return;
			}
			
			FInputIsHash = Value;
			// If a context already exists it is updated immediately, so a change made between
			// operations reaches the provider without waiting for a new context.
			if (FContext != null)
			{
				FContext.SetContextProp((byte[])SB_CTXPROP_INPUT_IS_HASH, GetBufferFromBool(Value));
			}
			
		}

		protected internal void SetInputEncoding(TSBPublicKeyCryptoEncoding Value)
		{
			if (FBusy)
			{
				return;
			}
			
			FInputEncoding = Value;
		}

		protected internal void SetOutputEncoding(TSBPublicKeyCryptoEncoding Value)
		{
			if (FBusy)
			{
				return;
			}
			
			FOutputEncoding = Value;
		}

		protected internal void SetOnAsyncOperationFinished(TSBAsyncOperationFinishedEvent Value)
		{
			if (FBusy)
			{
				return;
			}
			
			FOnAsyncOperationFinished = Value;
		}

		/// <summary>
		/// Runs one complete buffer encryption over FInputSpool. Output from the hooks arrives
		/// through WriteToOutput; in Base64 mode it passes through FOutB64Ctx, which is initialized
		/// here first. The sign, decrypt and verify variants below follow the same shape.
		/// </summary>
		protected internal void InternalEncrypt()
		{
			SetLength(ref FOutput, 0);
			// The encoder must be reset before EncryptInit, because WriteToOutput may already be
			// called from the hooks and would otherwise continue an old encoder state.
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			}
			EncryptInit();
			try
			{
				// A null spool is passed with length 0, so empty input still runs Init, Update and
				// Final.
				EncryptUpdate(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));
			}
			finally
			{
				// EncryptFinal runs even when EncryptUpdate throws, so the hook can end its
				// provider state; the exception still propagates and skips the Base64 tail below.
				EncryptFinal();
			}
			
			// The encoded text written so far has been appended to FOutput by WriteToOutput.
			// Finalizing flushes the last partial group: the first call reports the tail size in
			// SpareSize, FOutput grows by that much, and the second call writes the tail at
			// OutIndex.
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				int SpareSize = 0;
				int OutIndex = (FOutput == null ? 0 : FOutput.Length);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				SetLength(ref FOutput, OutIndex + SpareSize);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				// Only reached in Base64 mode: in stream mode WriteToOutput already wrote the
				// encoded body to the stream, so FOutput holds just the tail. It is written and
				// then emptied so the buffer caller sees no leftover output.
				if (FOutputIsStream)
				{
					FOutputStream.Write(FOutput, 0, (FOutput == null ? 0 : FOutput.Length));
					SetLength(ref FOutput, 0);
				}
				
			}
			
		}

		/// <summary>
		/// Decryption counterpart of InternalEncrypt with identical framing: reset the encoder, run
		/// DecryptInit/Update/Final over FInputSpool with Final always called, then flush the
		/// Base64 tail to FOutput or to the stream.
		/// </summary>
		protected internal void InternalDecrypt()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			}
			DecryptInit();
			try
			{
				DecryptUpdate(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));
			}
			finally
			{
				DecryptFinal();
			}
			
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				int SpareSize = 0;
				int OutIndex = (FOutput == null ? 0 : FOutput.Length);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				SetLength(ref FOutput, OutIndex + SpareSize);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				if (FOutputIsStream)
				{
					FOutputStream.Write(FOutput, 0, (FOutput == null ? 0 : FOutput.Length));
					SetLength(ref FOutput, 0);
				}
				
			}
			
		}

		/// <summary>
		/// Attached signing with the same framing; SignInit(false) selects the non-detached mode,
		/// so the hooks decide what goes to output besides the signature.
		/// </summary>
		protected internal void InternalSign()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			}
			SignInit(false);
			try
			{
				SignUpdate(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));
			}
			finally
			{
				SignFinal();
			}
			
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				int SpareSize = 0;
				int OutIndex = (FOutput == null ? 0 : FOutput.Length);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				SetLength(ref FOutput, OutIndex + SpareSize);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				if (FOutputIsStream)
				{
					FOutputStream.Write(FOutput, 0, (FOutput == null ? 0 : FOutput.Length));
					SetLength(ref FOutput, 0);
				}
				
			}
			
		}

		/// <summary>
		/// Same as InternalSign except that SignInit receives true, selecting detached mode.
		/// </summary>
		protected internal void InternalSignDetached()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			}
			SignInit(true);
			try
			{
				SignUpdate(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));
			}
			finally
			{
				SignFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				int SpareSize = 0;
				int OutIndex = (FOutput == null ? 0 : FOutput.Length);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				SetLength(ref FOutput, OutIndex + SpareSize);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				if (FOutputIsStream)
				{
					FOutputStream.Write(FOutput, 0, (FOutput == null ? 0 : FOutput.Length));
					SetLength(ref FOutput, 0);
				}
				
			}
			
		}

		/// <summary>
		/// Verifies FInputSpool in attached mode and returns the VerifyFinal result. Output written
		/// by the hooks is collected and Base64-finalized like the other operations, so Verify can
		/// return both a result and output bytes.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerify()
		{
			SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			}
			VerifyInit(false, null, 0, 0);
			
			TSBPublicKeyVerificationResult result;
			try
			{
				VerifyUpdate(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));
			}
			finally
			{
				// The result is captured inside finally, so VerifyFinal runs even if VerifyUpdate
				// throws; in that case the exception propagates and this result is never returned.
				result = VerifyFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				int SpareSize = 0;
				int OutIndex = (FOutput == null ? 0 : FOutput.Length);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				SetLength(ref FOutput, OutIndex + SpareSize);
				B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, OutIndex, ref SpareSize);
				if (FOutputIsStream)
				{
					FOutputStream.Write(FOutput, 0, (FOutput == null ? 0 : FOutput.Length));
					SetLength(ref FOutput, 0);
				}
				
			}
			
			return result;
		}

		/// <summary>
		/// Relies on the caller having already called VerifyInit(true, signature) and put the data
		/// into FInputSpool. This method only feeds the data and finishes, and it writes no encoded
		/// output.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerifyDetached()
		{
			TSBPublicKeyVerificationResult result;
			try
			{
				VerifyUpdate(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));
			}
			finally
			{
				result = VerifyFinal();
			}
			
			return result;
		}

		/// <summary>
		/// Stream encryption is not chunked: the whole input is read into one buffer, decoded, and
		/// then run through the buffer path with FOutputIsStream set, so WriteToOutput sends
		/// results to OutStream.
		/// </summary>
		protected internal void InternalEncrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			FOutputStream = OutStream;
			FOutputIsStream = true;
			
			// Count 0 means the rest of the stream, computed from Length minus Position, so this
			// form needs a stream that reports its length. The long difference is cast to int.
			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}
			
			int ReadCount;
			
			byte[] Buffer = null;
			SetLength(ref Buffer, Count);
			
			
			// A single Read call is made, and only the ReadCount bytes it returns are decoded.
			ReadCount = InStream.Read(Buffer, 0, Count);
			DecodeInput(Buffer, 0, ReadCount);
			InternalEncrypt();
		}

		/// <summary>
		/// Decryption mirror of the stream encryption above: one read of Count bytes, decode, then
		/// InternalDecrypt writing to OutStream.
		/// </summary>
		protected internal void InternalDecrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			FOutputStream = OutStream;
			FOutputIsStream = true;
			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}
			
			int ReadCount;
			
			byte[] Buffer = null;
			SetLength(ref Buffer, Count);
			
			
			ReadCount = InStream.Read(Buffer, 0, Count);
			DecodeInput(Buffer, 0, ReadCount);
			InternalDecrypt();
		}

		/// <summary>
		/// Streamed signing. Input is read in 4096-byte chunks, decoded from Base64 incrementally
		/// if needed, and passed to SignUpdate chunk by chunk. This differs from stream encryption,
		/// which reads everything first.
		/// </summary>
		protected internal void InternalSign(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}
			// The estimate's value is discarded; the call only lets the override check or prepare
			// for Count bytes, and the base version throws, so an unsupported class fails before
			// any stream state changes.
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSign);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			// Unlike DecodeInput, the decoder is initialized once here and then fed chunk by
			// chunk, so a Base64 group split across two reads is carried in FInB64Ctx.
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeDecoding(ref FInB64Ctx);
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			}
			SignInit(false);
			
			int ReadCount;
			int lDecSize;
			
			byte[] Buffer = null;
			SetLength(ref Buffer, 4096);
			try
			{
				while (Count > 0)
				{
					// Each read asks for at most the buffer size or the remaining Count, whichever
					// is smaller: with Count 10000, the reads request 4096, 4096, then 1808.
					ReadCount = InStream.Read(Buffer, 0, (int)Min((Buffer == null ? 0 : Buffer.Length), Count));
					if (ReadCount <= 0)
					{
						break;
					}
					if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
					{
						lDecSize = 0;
						// Same query-then-decode pattern as DecodeInput, but per chunk. lDecSize
						// may be 0 when a chunk holds only part of a group, and SignUpdate then
						// gets an empty slice.
						B64Decode(ref FInB64Ctx, Buffer, 0, ReadCount, ref FInputSpool, 0, ref lDecSize);
						SetLength(ref FInputSpool, lDecSize);
						if (!B64Decode(ref FInB64Ctx, Buffer, 0, ReadCount, ref FInputSpool, 0, ref lDecSize))
						{
							throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						}
						
						SignUpdate(FInputSpool, 0, lDecSize);
					}
					else
					{
						SignUpdate(Buffer, 0, ReadCount);
					}
					
					// If the stream ends early and Read returns 0, the loop stops with the bytes
					// read so far.
					Count -= ReadCount;
				}
				
				// After the last chunk, any bytes still held in the decoder are flushed and
				// signed, and an invalid trailing group is reported here.
				if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				{
					lDecSize = 0;
					B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref lDecSize);
					SetLength(ref FInputSpool, lDecSize);
					if (!B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref lDecSize))
					{
						throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					}
					
					if (lDecSize > 0)
					{
						SignUpdate(FInputSpool, 0, lDecSize);
					}
					
				}
				
			}
			finally
			{
				// SignFinal runs even after a read or decode failure. The Base64 tail is then
				// written starting at index 0 of FOutput, because in stream mode the body already
				// went to OutStream through WriteToOutput.
				SignFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				{
					lDecSize = 0;
					B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref lDecSize);
					SetLength(ref FOutput, lDecSize);
					if (lDecSize > 0)
					{
						SetLength(ref FOutput, lDecSize);
						B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref lDecSize);
						FOutputStream.Write(FOutput, 0, lDecSize);
					}
					
				}
				
			}
			
		}

		/// <summary>
		/// Detached-signature version of the streamed signing. When FInputIsHash is true, Base64
		/// decoding is skipped for the input even if InputEncoding is Base64, so the bytes from the
		/// stream go to SignUpdate unchanged.
		/// </summary>
		protected internal void InternalSignDetached(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSignDetached);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			// This condition is repeated at initialization, in the loop, and at finalization, and
			// all three must stay in step; otherwise the decoder would be finalized without having
			// been started, or the reverse.
			if (!FInputIsHash && FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeDecoding(ref FInB64Ctx);
			}
			
			// Cleared here so the finally block starts from an empty FOutput when it writes the
			// Base64 tail.
			SetLength(ref FOutput, 0);
			
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			}
			SignInit(true);
			
			int ReadCount, lDecSize;
			
			byte[] Buffer = null;
			SetLength(ref Buffer, 4096);
			try
			{
				while (Count > 0)
				{
					ReadCount = InStream.Read(Buffer, 0, (int)Min((Buffer == null ? 0 : Buffer.Length), Count));
					if (ReadCount <= 0)
					{
						break;
					}
					if (!FInputIsHash && FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
					{
						lDecSize = 0;
						B64Decode(ref FInB64Ctx, Buffer, 0, ReadCount, ref FInputSpool, 0, ref lDecSize);
						SetLength(ref FInputSpool, lDecSize);
						if (!B64Decode(ref FInB64Ctx, Buffer, 0, ReadCount, ref FInputSpool, 0, ref lDecSize))
						{
							throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						}
						
						SignUpdate(FInputSpool, 0, lDecSize);
					}
					else
					{
						SignUpdate(Buffer, 0, ReadCount);
					}
					
					Count -= ReadCount;
				}
				if (!FInputIsHash && FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				{
					lDecSize = 0;
					B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref lDecSize);
					SetLength(ref FInputSpool, lDecSize);
					if (!B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref lDecSize))
					{
						throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					}
					
					if (lDecSize > 0)
					{
						SignUpdate(FInputSpool, 0, lDecSize);
					}
					
				}
				
			}
			finally
			{
				SignFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				{
					lDecSize = 0;
					B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref lDecSize);
					if (lDecSize > 0)
					{
						SetLength(ref FOutput, lDecSize);
						B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref lDecSize);
						FOutputStream.Write(FOutput, 0, lDecSize);
					}
					
				}
				
			}
			
		}

		/// <summary>
		/// Streamed attached verification: chunked reads and incremental Base64 decoding as in
		/// InternalSign, with the verify hooks instead. The result comes from VerifyFinal in the
		/// finally block, and output from the hooks goes to OutStream.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerify(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}
			FOutputStream = OutStream;
			FOutputIsStream = true;
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeDecoding(ref FInB64Ctx);
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeEncoding(ref FOutB64Ctx, 0, TSBEOLMarker.emNone, false);
			}
			VerifyInit(false, null, 0, 0);
			
			int ReadCount, lDecSize;

			byte[] Buffer = null;
			SetLength(ref Buffer, 4096);
			
			TSBPublicKeyVerificationResult result;
			try
			{
				while (Count > 0)
				{
					ReadCount = InStream.Read(Buffer, 0, (int)Min((Buffer == null ? 0 : Buffer.Length), Count));
					if (ReadCount <= 0)
					{
						break;
					}
					if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
					{
						lDecSize = 0;
						B64Decode(ref FInB64Ctx, Buffer, 0, ReadCount, ref FInputSpool, 0, ref lDecSize);
						SetLength(ref FInputSpool, lDecSize);
						if (!B64Decode(ref FInB64Ctx, Buffer, 0, ReadCount, ref FInputSpool, 0, ref lDecSize))
						{
							throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						}
						
						VerifyUpdate(FInputSpool, 0, lDecSize);
					}
					else
					{
						VerifyUpdate(Buffer, 0, ReadCount);
					}
					
					Count -= ReadCount;
				}
				
				if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				{
					lDecSize = 0;
					B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref lDecSize);
					SetLength(ref FInputSpool, lDecSize);
					if (!B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref lDecSize))
					{
						throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					}
					
					if (lDecSize > 0)
					{
						VerifyUpdate(FInputSpool, 0, lDecSize);
					}
					
				}
				
			}
			finally
			{
				result = VerifyFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				{
					lDecSize = 0;
					B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref lDecSize);
					if (lDecSize > 0)
					{
						SetLength(ref FOutput, lDecSize);
						B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref lDecSize);
						FOutputStream.Write(FOutput, 0, lDecSize);
					}
					
				}
			}
			
			return result;
		}

		/// <summary>
		/// Streamed detached verification. The signature stream is read whole and decoded first,
		/// then handed to VerifyInit. After that the data stream is read in 4096-byte chunks.
		/// Either count may be 0 to mean the rest of its stream.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerifyDetached(Stream InStream, Stream SigStream, [DefaultParameterValue(0)] int InCount, [DefaultParameterValue(0)] int SigCount)
		{
			if (InCount == 0)
			{
				InCount = (int)(InStream.Length - InStream.Position);
			}
			if (SigCount == 0)
			{
				SigCount = (int)(SigStream.Length - SigStream.Position);
			}

			int ReadCount, lDecSize;
			
			byte[] Buffer = null;

			// The signature gets one Read of SigCount bytes, and all SigCount bytes of the buffer
			// are decoded regardless of how many that Read returned.
			SetLength(ref Buffer, SigCount);
			SigStream.Read(Buffer, 0, SigCount);
			DecodeInput(Buffer, 0, SigCount);
			
			// DecodeInput already started and used the decoder for the signature, so it is started
			// again here for the data stream. This is skipped when the data is a hash, which is
			// read raw.
			if (!FInputIsHash && FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				B64InitializeDecoding(ref FInB64Ctx);
			}
			
			// The decoded signature is passed to VerifyInit before the loop, because the loop's
			// Base64 path overwrites FInputSpool with data chunks.
			VerifyInit(true, FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));

			SetLength(ref Buffer, 4096);

			TSBPublicKeyVerificationResult result;
			try
			{
				while (InCount > 0)
				{
					ReadCount = InStream.Read(Buffer, 0, (int)Min((Buffer == null ? 0 : Buffer.Length), InCount));
					if (ReadCount <= 0)
					{
						break;
					}
					if (!FInputIsHash && FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
					{
						lDecSize = 0;
						B64Decode(ref FInB64Ctx, Buffer, 0, ReadCount, ref FInputSpool, 0, ref lDecSize);
						SetLength(ref FInputSpool, lDecSize);
						if (!B64Decode(ref FInB64Ctx, Buffer, 0, ReadCount, ref FInputSpool, 0, ref lDecSize))
						{
							throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						}
						
						VerifyUpdate(FInputSpool, 0, lDecSize);
					}
					else
					{
						VerifyUpdate(Buffer, 0, ReadCount);
					}
					
					InCount -= ReadCount;
				}
				
				if (!FInputIsHash && FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
				{
					lDecSize = 0;
					B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref lDecSize);
					SetLength(ref FInputSpool, lDecSize);
					if (!B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref lDecSize))
					{
						throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					}
					
					if (lDecSize > 0)
					{
						VerifyUpdate(FInputSpool, 0, lDecSize);
					}
					
				}
				
			}
			finally
			{
				result = VerifyFinal();
			}
			
			return result;
		}

		/// <summary>
		/// Algorithm hooks. Subclasses override the Init/Update/Final triples for the operations
		/// they support. Each Internal method calls Init once, Update once or per chunk, and Final
		/// once. The base versions all throw "Unsupported operation".
		/// </summary>
		protected internal virtual void SignInit(bool Detached)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void SignFinal()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void EncryptInit()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void EncryptFinal()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void DecryptInit()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void DecryptFinal()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		protected internal virtual TSBPublicKeyVerificationResult VerifyFinal()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		/// <summary>
		/// Called before every operation with the input that is about to be processed, or with null
		/// and a byte count in the stream forms. The buffer methods use the returned size for the
		/// caller's output-size check.
		/// </summary>
		protected internal virtual int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		/// <summary>
		/// Sink for bytes produced by the hooks. In Base64 mode the bytes are encoded through
		/// FOutB64Ctx, the encoder the Internal methods initialize and later finalize, and the
		/// encoded text goes to the stream or is appended to FOutput. In binary mode the bytes are
		/// written or appended unchanged.
		/// </summary>
		protected internal virtual void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			int OutIndex;
			
			byte[] TempBuf = null;
			// Same query-then-fill sizing as the decoder: the first B64Encode call gives OutSize,
			// TempBuf is sized to it, and the second call encodes. OutSize may be smaller than
			// Size while the encoder holds back a partial group.
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				int OutSize = 0;
				B64Encode(ref FOutB64Ctx, Buffer, Index, Size, ref TempBuf, 0, ref OutSize);
				SetLength(ref TempBuf, OutSize);
				B64Encode(ref FOutB64Ctx, Buffer, Index, Size, ref TempBuf, 0, ref OutSize);
				if (FOutputIsStream)
				{
					FOutputStream.Write(TempBuf, 0, OutSize);
				}
				else
				{
					OutIndex = (FOutput == null ? 0 : FOutput.Length);
					SetLength(ref FOutput, OutIndex + OutSize);
					Move(TempBuf, 0, FOutput, OutIndex, OutSize);
				}
				
			}
			else if (FOutputIsStream)
			{
				FOutputStream.Write(Buffer, Index, Size);
			}
			else
			{
				OutIndex = (FOutput == null ? 0 : FOutput.Length);
				SetLength(ref FOutput, OutIndex + Size);
				Move(Buffer, Index, FOutput, OutIndex, Size);
			}
		}

		/// <summary>
		/// Returns the object to buffer-output mode and gives the crypto context back to its
		/// provider. Properties such as FInputIsHash and FHashAlg are kept, so a new context built
		/// later can receive them again.
		/// </summary>
		protected internal void Reset()
		{
			SetLength(ref FOutput, 0);
			FOutputStream = null;
			FOutputIsStream = false;

			if (FContext != null && FContext.CryptoProvider != null)
			{
				FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			}
		}

		/// <summary>
		/// Releases the context only when disposing managed state and ju is false. base.Dispose
		/// runs in finally so it is reached even if the release throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				try
				{
					if (!ju)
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
		}

		/// <summary>
		/// Chooses the provider for an operation in a fixed order. First FCryptoProvider, if it
		/// supports the operation. Then, when a manager is set, the key's own provider only if the
		/// manager allows it, else the manager's pick. With no manager, the key's provider, and
		/// finally the default manager. Example: no FCryptoProvider and no manager, and a key whose
		/// provider supports the operation, so that provider is returned.
		/// </summary>
		protected internal virtual TElCustomCryptoProvider GetSuitableCryptoProvider(TSBPublicKeyOperation Operation, int Algorithm, TElCPParameters Pars)
		{
			TElCustomCryptoProvider result;
			int CTXType = OperationToContextType(Operation);

			TElCustomCryptoKey Key = null;
			
			if (FKeyMaterial != null)
			{
				Key = FKeyMaterial.FKey;
			}
			// The operation is translated to a context type number first because providers are
			// queried by that number, the algorithm and the key, with 0 in the third slot for
			// every query here.
			if (FCryptoProvider != null && FCryptoProvider.IsOperationSupported(CTXType, Algorithm, 0, Key, Pars))
			{
				result = FCryptoProvider;
			}
			else if (FCryptoProviderManager != null)
			{
				// With a manager present, the key's provider must also pass IsProviderAllowed; a
				// provider the manager does not allow falls through to the manager's own choice
				// even when it could do the work.
				if (FKeyMaterial != null && FKeyMaterial.FProvider != null &&
				    FCryptoProviderManager.IsProviderAllowed(FKeyMaterial.FProvider) &&
				    FKeyMaterial.FProvider.IsOperationSupported(CTXType, Algorithm, 0, Key, Pars))
				{
					result = FKeyMaterial.FProvider;
				}
				else
				{
					result = FCryptoProviderManager.GetSuitableProvider(CTXType, Algorithm, 0, Key, Pars);
				}
			}
			else if (FKeyMaterial != null && FKeyMaterial.FProvider != null &&
				FKeyMaterial.FProvider.IsOperationSupported(CTXType, Algorithm, 0, Key, Pars))
			{
				result = FKeyMaterial.FProvider;
			}
			else
			{
				result = DefaultCryptoProviderManager().GetSuitableProvider(
					CTXType, Algorithm, 0, Key, Pars);
			}
			return result;
		}

		/// <summary>
		/// While busy this returns the fixed value 32767 without touching the context, which the
		/// worker thread may be using. Otherwise the context's hash OID is converted back to an
		/// algorithm id, or FHashAlg is used when no context exists.
		/// </summary>
		protected internal int GetHashAlgorithm()
		{
			int result;
			if (FBusy)
			{
				result = 32767;
				return result;
			}
			
			if (FContext != null)
			{
				result = GetAlgorithmByOID(FContext.GetContextProp((byte[])SB_CTXPROP_HASH_ALGORITHM, null), false);
			}
			else
			{
				result = FHashAlg;
			}
			
			return result;
		}

		/// <summary>
		/// Stores the id locally and, if a context exists, converts it to an OID and updates the
		/// context right away; ignored while busy.
		/// </summary>
		protected internal void SetHashAlgorithm(int Value)
		{
			if (FBusy)
			{
				return;
			}
			
			FHashAlg = Value;
			if (FContext != null)
			{
				FContext.SetContextProp((byte[])SB_CTXPROP_HASH_ALGORITHM, GetOIDByHashAlgorithm(Value));
			}
			
		}



		public TElPublicKeyCrypto(byte[] OID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider)
		{
		}

		public TElPublicKeyCrypto(int Alg, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider)
		{
		}

		/// <summary>
		/// Sets every state field to its idle value: binary encodings, not busy, no pending result,
		/// and an empty error string, which the End methods treat as no message. No manager is set,
		/// so provider selection may fall back to the default manager.
		/// </summary>
		public TElPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider)
		{
			FKeyMaterial = null;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FBusy = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FOnAsyncOperationFinished = null;
			FWorkingThread = null;
			FAsyncOperationError = "";
			FCryptoProvider = CryptoProvider;
		}

		public TElPublicKeyCrypto(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(Manager, CryptoProvider)
		{
		}

		public TElPublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Same initialization as the provider-only constructor, plus a manager that
		/// GetSuitableCryptoProvider consults and that restricts use of the key's own provider.
		/// </summary>
		public TElPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			FKeyMaterial = null;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FBusy = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FOnAsyncOperationFinished = null;
			FWorkingThread = null;
			FAsyncOperationError = "";
			FCryptoProvider = CryptoProvider;
			FCryptoProviderManager = Manager;
		}


		public virtual void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
		}

		public virtual void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
		}

		/// <summary>
		/// Buffer encryption with the two-step size protocol. With OutSize 0, only the needed size
		/// is stored in OutSize and nothing is encrypted. A nonzero OutSize below the estimate
		/// throws. Otherwise the result is copied to OutBuffer at OutIndex and OutSize is set to
		/// its real length.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}
			
			int ExpSize;
			
			// The input is decoded before estimating, so the estimate is based on raw bytes, not
			// on Base64 text length.
			DecodeInput(InBuffer, InIndex, InSize);
			ExpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoEncrypt);
			SetLength(ref FOutput, 0);
			
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				// Converts a binary size to the Base64 length with no line breaks, rounding up to
				// whole 4-character groups. Example: 256 bytes gives (256 + 2) / 3 = 86 groups,
				// times 4 is 344 characters; 1 byte gives 4.
				ExpSize = (ExpSize + 2) / 3 * 4;
			}
			// OutSize 0 acts as a size query: the estimate is returned in OutSize and the method
			// exits before the key is used.
			if (ExpSize > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = ExpSize;
					return;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			InternalEncrypt();
			// The real output must fit within OutSize. If an estimate was too low for the actual
			// result, this reports an internal error instead of copying past the caller's limit.
			if ((FOutput == null ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElPublicKeyCryptoError("Internal error");
			}
			
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}

		/// <summary>
		/// Decryption with the same size protocol as Encrypt, but it requires the secret key part
		/// and estimates with pkoDecrypt.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}
			
			int ExpSize;
			
			DecodeInput(InBuffer, InIndex, InSize);
			ExpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoDecrypt);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				ExpSize = (ExpSize + 2) / 3 * 4;
			}
			if (ExpSize > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = ExpSize;
					return;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			InternalDecrypt();
			if ((FOutput == null ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElPublicKeyCryptoError("Internal error");
			}
			
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}

		/// <summary>
		/// Attached signing with the Encrypt size protocol. It needs SupportsSigning and a secret
		/// key.
		/// </summary>
		public void Sign(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}

			int ExpSize;
			
			DecodeInput(InBuffer, InIndex, InSize);
			ExpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoSign);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				ExpSize = (ExpSize + 2) / 3 * 4;
			}
			if (ExpSize > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = ExpSize;
					return;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			InternalSign();
			if ((FOutput == null ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElPublicKeyCryptoError("Internal error");
			}
			
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}

		/// <summary>
		/// Detached signing. When InputIsHash is true, the input is copied as raw bytes and never
		/// Base64-decoded, so a hash must always be given in binary form whatever InputEncoding
		/// says.
		/// </summary>
		public void SignDetached(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}

			int ExpSize;
			
			if (!FInputIsHash)
			{
				DecodeInput(InBuffer, InIndex, InSize);
			}
			else
			{
				SetLength(ref FInputSpool, InSize);
				Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			
			ExpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoSignDetached);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				ExpSize = (ExpSize + 2) / 3 * 4;
			}
			if (ExpSize > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = ExpSize;
					return;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			InternalSignDetached();
			if ((FOutput == null ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElPublicKeyCryptoError("Internal error");
			}
			
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}

		/// <summary>
		/// Attached verification that can also return output bytes. In the size-query case (OutSize
		/// 0 and the estimate larger) it returns pkvrFailure together with the needed size, so
		/// callers must look at OutSize before trusting that result.
		/// </summary>
		public TSBPublicKeyVerificationResult Verify(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}

			int ExpSize;
			
			DecodeInput(InBuffer, InIndex, InSize);
			ExpSize = EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoSignDetached);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)
			{
				ExpSize = (ExpSize + 2) / 3 * 4;
			}
			if (ExpSize > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = ExpSize;
					return TSBPublicKeyVerificationResult.pkvrFailure;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			FOutputIsStream = false;
			TSBPublicKeyVerificationResult result = InternalVerify();
			if ((FOutput == null ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElPublicKeyCryptoError("Internal error");
			}
			
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
			return result;
		}

		/// <summary>
		/// Detached verification from two buffers. It produces no output, so there is no size
		/// query, and the result is returned straight from InternalVerifyDetached.
		/// </summary>
		public TSBPublicKeyVerificationResult VerifyDetached(byte[] InBuffer, int InIndex, int InSize, byte[] SigBuffer, int SigIndex, int SigSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}

			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}

			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}

			// The signature is always decoded with InputEncoding, even when InputIsHash is true;
			// only the data side honours InputIsHash.
			DecodeInput(SigBuffer, SigIndex, SigSize);
			VerifyInit(true, FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));
			// This must come after VerifyInit, because it overwrites the spool that held the
			// signature.
			if (!FInputIsHash)
			{
				DecodeInput(InBuffer, InIndex, InSize);
			}
			else
			{
				SetLength(ref FInputSpool, InSize);
				Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			
			return InternalVerifyDetached();
		}

		/// <summary>
		/// Stream encryption: the same precondition checks as the buffer form, then one read of the
		/// input and output written to OutStream.
		/// </summary>
		public void Encrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}
			
			// Called with the Count given by the caller, before InternalEncrypt turns a 0 into the
			// remaining stream length, so the override sees 0 for "rest of stream".
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoEncrypt);
			InternalEncrypt(InStream, OutStream, Count);
		}

		public void Decrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}
			
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoDecrypt);
			InternalDecrypt(InStream, OutStream, Count);
		}

		/// <summary>
		/// Stream signing does no estimate of its own here; InternalSign makes the call after
		/// resolving Count.
		/// </summary>
		public void Sign(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}
			
			InternalSign(InStream, OutStream, Count);
		}

		public void SignDetached(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}
			
			InternalSignDetached(InStream, OutStream, Count);
		}

		public TSBPublicKeyVerificationResult Verify(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}

			return InternalVerify(InStream, OutStream, Count);
		}

		public TSBPublicKeyVerificationResult VerifyDetached(Stream InStream, Stream SigStream, [DefaultParameterValue(0)] int InCount, [DefaultParameterValue(0)] int SigCount)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}

			return InternalVerifyDetached(InStream, SigStream, InCount, SigCount);
		}

		public virtual TElKeyMaterial DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}





		/// <summary>
		/// Starts encryption on a worker thread. Decoding and the size estimate run on the calling
		/// thread first, so bad input or an unsupported operation throws here, before FBusy is set.
		/// After that the object belongs to the worker until an End call or a cancel.
		/// </summary>
		public void BeginEncrypt(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}
			
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoEncrypt);
			// Once FBusy is set, all setters and new operations are blocked until EndEncrypt or
			// CancelAsyncOperation clears it.
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoEncrypt;
			// The worker is told this is a buffer operation, so it works on the decoded
			// FInputSpool. FreeOnTerminate means its results must be read in OnThreadTerminate,
			// not from the thread object later.
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = false;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoEncrypt;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Waits for the worker and collects the buffer result. On failure FBusy is cleared and an
		/// async error is thrown with the worker's message. A size query (OutSize 0 and output
		/// present) returns false but leaves FBusy set, so the caller can call again with a large
		/// enough buffer and get the same output.
		/// </summary>
		public bool EndEncrypt(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			if (FOutputIsStream || !(FAsyncOperation == TSBPublicKeyOperation.pkoEncrypt))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			// Polling in 50 ms steps blocks the caller until OnThreadTerminate sets the flag. An
			// event handler can therefore call this method from the worker's terminate path
			// without blocking, since the flag is already set.
			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			bool result = false;
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			// The check is against the real output length, not an estimate, because the work is
			// already done.
			if (OutSize < (FOutput == null ? 0 : FOutput.Length))
			{
				if (OutSize == 0)
				{
					OutSize = (FOutput == null ? 0 : FOutput.Length);
					return result;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null ? 0 : FOutput.Length));
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			FBusy = false;
			result = true;
			return result;
		}

		/// <summary>
		/// Decryption counterpart of BeginEncrypt; it requires the secret key part and records
		/// pkoDecrypt for the End check.
		/// </summary>
		public void BeginDecrypt(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}

			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoDecrypt);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = false;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Collects the result of BeginDecrypt. It has the same wait, error and size-query
		/// behaviour as EndEncrypt, including leaving FBusy set after a size query.
		/// </summary>
		public bool EndDecrypt(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			if (FOutputIsStream || !(FAsyncOperation == TSBPublicKeyOperation.pkoDecrypt))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			bool result = false;
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			if (OutSize < (FOutput == null ? 0 : FOutput.Length))
			{
				if (OutSize == 0)
				{
					OutSize = (FOutput == null ? 0 : FOutput.Length);
					return result;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null ? 0 : FOutput.Length));
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			FBusy = false;
			result = true;
			return result;
		}

		/// <summary>
		/// Starts attached signing on the worker after decoding and estimating on the calling
		/// thread.
		/// </summary>
		public void BeginSign(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}

			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoSign);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = false;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Collects the signature from BeginSign, with the same rules as the other buffer End
		/// methods.
		/// </summary>
		public bool EndSign(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			if (FOutputIsStream || !(FAsyncOperation == TSBPublicKeyOperation.pkoSign))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			bool result = false;
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			if (OutSize < (FOutput == null ? 0 : FOutput.Length))
			{
				if (OutSize == 0)
				{
					OutSize = (FOutput == null ? 0 : FOutput.Length);
					return result;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null ? 0 : FOutput.Length));
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			FBusy = false;
			result = true;
			return result;
		}

		/// <summary>
		/// Starts detached signing; hash input skips Base64 decoding, as in SignDetached.
		/// </summary>
		public void BeginSignDetached(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}
			
			if (!FInputIsHash)
			{
				DecodeInput(InBuffer, InIndex, InSize);
			}
			else
			{
				SetLength(ref FInputSpool, InSize);
				Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoSignDetached);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = false;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Collects the detached signature started by the buffer BeginSignDetached.
		/// </summary>
		public bool EndSignDetached(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			if (FOutputIsStream || !(FAsyncOperation == TSBPublicKeyOperation.pkoSignDetached))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			bool result = false;
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			if (OutSize < (FOutput == null ? 0 : FOutput.Length))
			{
				if (OutSize == 0)
				{
					OutSize = (FOutput == null ? 0 : FOutput.Length);
					return result;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null ? 0 : FOutput.Length));
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			FBusy = false;
			result = true;
			return result;
		}

		/// <summary>
		/// Starts attached verification on the worker; the verdict and any output are collected
		/// together by EndVerify.
		/// </summary>
		public void BeginVerify(byte[] InBuffer, int InIndex, int InSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}
			
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length), TSBPublicKeyOperation.pkoVerify);
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = false;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Besides copying output, it hands back the worker's verification verdict through
		/// VerificationResult. That happens only on the full path; after a size query it stays
		/// unchanged and the method returns false.
		/// </summary>
		public bool EndVerify(ref byte[] OutBuffer, int OutIndex, ref int OutSize, ref TSBPublicKeyVerificationResult VerificationResult)
		{
			bool result;
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			if (FOutputIsStream || !(FAsyncOperation == TSBPublicKeyOperation.pkoVerify))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			result = false;
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			if (OutSize < (FOutput == null ? 0 : FOutput.Length))
			{
				if (OutSize == 0)
				{
					OutSize = (FOutput == null ? 0 : FOutput.Length);
					return result;
				}
				
				throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			
			Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null ? 0 : FOutput.Length));
			OutSize = (FOutput == null ? 0 : FOutput.Length);
			VerificationResult = FVerificationResult;
			FBusy = false;
			result = true;
			
			return result;
		}

		/// <summary>
		/// VerifyInit is called here on the calling thread with the decoded signature. The worker
		/// then only has to feed the data prepared in FInputSpool and finish. No output-size
		/// estimate is made for this operation.
		/// </summary>
		public void BeginVerifyDetached(byte[] InBuffer, int InIndex, int InSize, byte[] SigBuffer, int SigIndex, int SigSize)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}
			
			// Same ordering as VerifyDetached: the signature goes to VerifyInit before the data
			// replaces it in FInputSpool.
			DecodeInput(SigBuffer, SigIndex, SigSize);
			VerifyInit(true, FInputSpool, 0, (FInputSpool == null ? 0 : FInputSpool.Length));
			if (!FInputIsHash)
			{
				DecodeInput(InBuffer, InIndex, InSize);
			}
			else
			{
				SetLength(ref FInputSpool, InSize);
				Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			
			FBusy = true;
			FOutputIsStream = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = false;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Stream version of the asynchronous encryption: the streams and Count are handed to the
		/// worker, which does the reading and writing. The caller must not use either stream until
		/// EndEncrypt returns.
		/// </summary>
		public void BeginEncrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}
			
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoEncrypt);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoEncrypt;
			
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).InStream = InStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).OutStream = OutStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Count = Count;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoEncrypt;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Waits for a stream-based encryption and returns normally once the worker reports
		/// success. There is nothing to copy, because the output already went to OutStream.
		/// </summary>
		public void EndEncrypt()
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			// Rejects both a pending operation of another kind and a buffer-based BeginEncrypt,
			// which must be finished with the overload that takes an output buffer.
			if (!FOutputIsStream || (FAsyncOperation != TSBPublicKeyOperation.pkoEncrypt))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			FBusy = false;
		}

		/// <summary>
		/// Starts asynchronous stream decryption; the pattern is the same as the stream
		/// BeginEncrypt, with the secret-key check.
		/// </summary>
		public void BeginDecrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}

			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoDecrypt);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoDecrypt;

			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).InStream = InStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).OutStream = OutStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Count = Count;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Waits for stream decryption and rethrows any worker error as
		/// EElPublicKeyCryptoAsyncError.
		/// </summary>
		public void EndDecrypt()
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			if (!FOutputIsStream || (FAsyncOperation != TSBPublicKeyOperation.pkoDecrypt))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}

			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			FBusy = false;
		}

		/// <summary>
		/// Starts asynchronous streamed signing; the worker runs the chunked signing path with the
		/// given streams and count.
		/// </summary>
		public void BeginSign(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}

			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSign);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoSign;

			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).InStream = InStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).OutStream = OutStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Count = Count;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Waits for streamed signing to finish; the signature has already been written to
		/// OutStream.
		/// </summary>
		public void EndSign()
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			if (!FOutputIsStream || (FAsyncOperation != TSBPublicKeyOperation.pkoSign))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			FBusy = false;
		}

		/// <summary>
		/// Starts asynchronous detached signing from a stream, with the signature written to
		/// OutStream.
		/// </summary>
		public void BeginSignDetached(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Secret key not found");
			}
			
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSignDetached);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoSignDetached;

			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).InStream = InStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).OutStream = OutStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Count = Count;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Waits for the stream detached signing to finish and clears FBusy.
		/// </summary>
		public void EndSignDetached()
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}
			
			if (!FOutputIsStream || (FAsyncOperation != TSBPublicKeyOperation.pkoSignDetached))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}
			
			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			FBusy = false;
		}

		/// <summary>
		/// Starts asynchronous streamed attached verification; the verdict is returned later by
		/// EndVerify().
		/// </summary>
		public void BeginVerify(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] int Count)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}
			
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoVerify);
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoVerify;

			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).InStream = InStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).OutStream = OutStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Count = Count;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Waits for streamed verification and returns the verdict the worker stored through
		/// OnThreadTerminate.
		/// </summary>
		public TSBPublicKeyVerificationResult EndVerify()
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}

			if (!FOutputIsStream || (FAsyncOperation != TSBPublicKeyOperation.pkoVerify))
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}

			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			FBusy = false;
			return FVerificationResult;
		}

		/// <summary>
		/// Hands both streams and both counts to the worker. Unlike the buffer form, reading and
		/// decoding the signature happen on the worker thread. No estimate is made here.
		/// </summary>
		public void BeginVerifyDetached(Stream InStream, Stream SigStream, [DefaultParameterValue(0)] int InCount, [DefaultParameterValue(0)] int SigCount)
		{
			if (FBusy)
			{
				throw new EElPublicKeyCryptoError("Async operation pending");
			}
			if (!SupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Public key not found");
			}
			
			FBusy = true;
			FOutputIsStream = true;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FAsyncOperationError = "";
			FAsyncOperation = TSBPublicKeyOperation.pkoVerifyDetached;

			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).StreamInput = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).InStream = InStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).SigStream = SigStream;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Count = InCount;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).SigCount = SigCount;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Operation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread.FreeOnTerminate = true;
			(FWorkingThread as TElPublicKeyCryptoWorkingThread).Resume();
		}

		/// <summary>
		/// Serves both detached Begin forms: only the operation kind is checked, not
		/// FOutputIsStream, so a buffer or stream BeginVerifyDetached can be finished here.
		/// </summary>
		public TSBPublicKeyVerificationResult EndVerifyDetached()
		{
			if (!FBusy)
			{
				throw new EElPublicKeyCryptoError("No async operation pending");
			}
			
			if (FAsyncOperation != TSBPublicKeyOperation.pkoVerifyDetached)
			{
				throw new EElPublicKeyCryptoError("Incorrect function call");
			}
			
			while (true)
			{
				if (FAsyncOperationFinished)
				{
					break;
				}
				
				Thread.Sleep(50);
			}
			
			if (!FAsyncOperationSucceeded)
			{
				FBusy = false;
				if ((FAsyncOperationError == null ? 0 : FAsyncOperationError.Length) > 0)
				{
					throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				}
				
				throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			
			TSBPublicKeyVerificationResult result = FVerificationResult;
			FBusy = false;
			
			return result;
		}

		/// <summary>
		/// Requests termination and then waits, like the End methods, for OnThreadTerminate to set
		/// the finished flag. FBusy is cleared even when nothing was pending, so calling this while
		/// idle has no effect beyond that.
		/// </summary>
		public void CancelAsyncOperation()
		{
			if (FBusy && FWorkingThread != null)
			{
				FWorkingThread.Terminate();
				while (true)
				{
					if (FAsyncOperationFinished)
					{
						break;
					}
					
					Thread.Sleep(50);
				}
				
			}
			
			FBusy = false;
		}

		/// <summary>
		/// Each instance reports the shared TElPublicKeyCrypto meta object; a subclass would
		/// override this to return its own.
		/// </summary>
		public virtual TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElPublicKeyCrypto.MetaClass.instance;
		}

		/// <summary>
		/// These static forwarders always use the base meta object, never an override chosen
		/// through an instance.
		/// </summary>
		protected internal static string GetDescription()
		{
			return TElPublicKeyCrypto.MetaClass.instance.GetDescription();
		}

		protected internal static string GetName()
		{
			return TElPublicKeyCrypto.MetaClass.instance.GetName();
		}

		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}

		/// <summary>
		/// Assignment goes through SetKeyMaterial, so it is ignored while an async operation is
		/// running.
		/// </summary>
		public TElPublicKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
			set { SetKeyMaterial(value); }
		}

		/// <summary>
		/// Reads the virtual capability check, so on the base class reading this property throws.
		/// </summary>
		public bool SupportsEncryption
		{
			get
			{
				return GetSupportsEncryption();
			}
			
		}

		public bool SupportsSigning
		{
			get
			{
				return GetSupportsSigning();
			}
			
		}

		public bool InputIsHash
		{
			get { return FInputIsHash; }
			set { SetInputIsHash(value); }
		}

		public TSBPublicKeyCryptoEncoding InputEncoding
		{
			get { return FInputEncoding; }
			set { SetInputEncoding(value); }
		}

		public TSBPublicKeyCryptoEncoding OutputEncoding
		{
			get { return FOutputEncoding; }
			set { SetOutputEncoding(value); }
		}

		public bool Busy
		{
			get
			{
				return FBusy;
			}
			
		}

		/// <summary>
		/// Reading while busy gives the fixed busy value from GetHashAlgorithm; writing while busy
		/// is ignored.
		/// </summary>
		public int HashAlgorithm
		{
			get { return GetHashAlgorithm(); }
			set { SetHashAlgorithm(value); }
		}

		public bool AsyncOperationFinished
		{
			get
			{
				return FAsyncOperationFinished;
			}
			
		}

		/// <summary>
		/// These accessors combine delegates directly and do not check FBusy, unlike
		/// SetOnAsyncOperationFinished, so handlers can be added or removed during an operation.
		/// </summary>
		public event TSBAsyncOperationFinishedEvent OnAsyncOperationFinished
		{
			add
			{
				FOnAsyncOperationFinished += value;
			}
			remove
			{
				FOnAsyncOperationFinished -= value;
			}
		}

		/// <summary>
		/// Maps each operation to the integer context type that providers are queried with. Both
		/// sign forms and both verify forms get distinct numbers, key agreement gets 9, and any
		/// other value gives 0.
		/// </summary>
		private int OperationToContextType(TSBPublicKeyOperation OpType)
		{
			int result;
			switch (OpType)
			{
				
				case TSBPublicKeyOperation.pkoEncrypt: 
					result = 1;
					break;
				
				case TSBPublicKeyOperation.pkoDecrypt: 
					result = 2;
					break;
				
				case TSBPublicKeyOperation.pkoSign: 
					result = 3;
					break;
				
				case TSBPublicKeyOperation.pkoSignDetached: 
					result = 4;
					break;
				
				case TSBPublicKeyOperation.pkoVerify: 
					result = 5;
					break;
				
				case TSBPublicKeyOperation.pkoVerifyDetached: 
					result = 6;
					break;
				
				case TSBPublicKeyOperation.pkoKeyAgreement: 
					result = 9;
					break;
				
				default: 
					result = 0;
					break;
				
			}
			return result;
		}
	}
}
