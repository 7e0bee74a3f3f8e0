/*
 * Holds the state of one asynchronous public-key computation, which runs on a
 * TElPublicKeyComputationThread created with the token. The constructor registers the token with
 * its owning calculator and creates eight big integers. The Elgamal, prime, RSA and DSA field
 * names are all aliases into those eight slots. Begin* methods copy inputs into the token or the
 * thread and must run while the thread still exists. Start or Resume then runs it. When it ends,
 * OnThreadTerminate clears FThread, which is the signal that Finished, Wait, Cancel and Dispose
 * rely on.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPKIAsync
{
	[StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPublicKeyComputationToken : System.IDisposable
	{
		/// <summary>
		/// Non-null from construction until OnThreadTerminate runs; every control method checks it
		/// first.
		/// </summary>
		internal SBThreading.TElThread FThread;
		/// <summary>
		/// Copied from the thread's own FFinished flag at termination, so it records the thread's
		/// outcome, whereas Finished only reports that the thread is gone.
		/// </summary>
		internal bool FThreadFinished;
		internal TElPublicKeyAsyncCalculator FOwner;
		internal SBPKIAsync.TSBPublicKeyComputationTokenType FTokenType;
		/// <summary>
		/// Eight slots created in the constructor and destroyed in Dispose; the named TLInt fields
		/// below point into them.
		/// </summary>
		internal SBMath.TLInt[] FLIntArray;
		internal SBMath.TLInt FElgA;
		internal SBMath.TLInt FElgP;
		internal SBMath.TLInt FElgQ;
		internal SBMath.TLInt FElgR;
		internal SBMath.TLInt FElgT1;
		internal SBMath.TLInt FElgT2;
		internal SBMath.TLInt FElgT3;
		internal SBMath.TLInt FElgKInv;
		internal SBMath.TLInt FPrime;
		internal SBMath.TLInt FRSAM;
		internal SBMath.TLInt FRSAPrivExp;
		internal SBMath.TLInt FRSAPubExp;
		internal SBMath.TLInt FRSAPrime1;
		internal SBMath.TLInt FRSAPrime2;
		internal SBMath.TLInt FRSAExp1;
		internal SBMath.TLInt FRSAExp2;
		internal SBMath.TLInt FRSACoeff;
		internal SBMath.TLInt FDSAP;
		internal SBMath.TLInt FDSAQ;
		internal SBMath.TLInt FDSAG;
		internal SBMath.TLInt FDSAY;
		internal SBMath.TLInt FDSAX;
		internal SBMath.TLInt FDSAT1;
		internal SBMath.TLInt FDSAR;
		internal SBMath.TLInt FDSAK;
		internal byte[] FKeyBlob;

		/// <summary>
		/// User data
		/// </summary>
		internal object FData;

		/// <summary>
		/// Indicates whether Dispose has already been called
		/// </summary>
		internal bool FDisposed;

		internal void OnThreadTerminate(object Sender)
		{
			// Sender must be a TElPublicKeyComputationThread; for any other type the as-cast
			// yields null and reading FFinished throws.
			FThreadFinished = (Sender as TElPublicKeyComputationThread).FFinished;
			FThread = null;
		}

		internal bool GetFinished()
		{
			return (FThread == null);
		}

		protected internal void BeginElgamalEncryption(SBMath.TLInt P, SBMath.TLInt G, SBMath.TLInt Y)
		{
			// Only P goes into the token; G and Y go into the thread's fields. If the thread has
			// already terminated, FThread is null and the cast dereference throws.
			SBMath.__Global.LCopy(ref FElgP, P);

			SBMath.__Global.LCopy2((FThread as TElPublicKeyComputationThread).FElgG, G);
			SBMath.__Global.LCopy2((FThread as TElPublicKeyComputationThread).FElgY, Y);
		}

		protected internal void BeginElgamalSigning(SBMath.TLInt P, SBMath.TLInt G)
		{
			SBMath.__Global.LCopy(ref FElgP, P);

			SBMath.__Global.LCopy2((FThread as TElPublicKeyComputationThread).FElgG, G);
		}

		/// <summary>
		/// The bit length is stored on the thread, so this must be called before Start while
		/// FThread is still set.
		/// </summary>
		protected internal void BeginPrimeGeneration(int Bits)
		{
			(FThread as TElPublicKeyComputationThread).FBits = Bits;
		}

		protected internal void BeginDSASigning(SBMath.TLInt P, SBMath.TLInt Q, SBMath.TLInt G)
		{
			// These slots are shared: FDSAP and FDSAQ are FLIntArray[0] and [1], the same objects
			// as FRSAM and FRSAPrivExp.
			SBMath.__Global.LCopy(ref FDSAP, P);
			SBMath.__Global.LCopy(ref FDSAQ, Q);

			SBMath.__Global.LCopy2((FThread as TElPublicKeyComputationThread).FElgG, G);
		}

		protected internal void BeginRSAGeneration(int Bits)
		{
			(FThread as TElPublicKeyComputationThread).FBits = Bits;
		}

		protected internal void BeginDSAGeneration(int Bits)
		{
			(FThread as TElPublicKeyComputationThread).FBits = Bits;
		}

		protected internal void BeginElgamalGeneration(int Bits)
		{
			(FThread as TElPublicKeyComputationThread).FBits = Bits;
		}

		/// <summary>
		/// This does the same as Resume. It applies the owner's current Priority before resuming
		/// and does nothing once the thread is gone.
		/// </summary>
		protected internal void Start()
		{
			if (FThread != null)
			{
				FThread.Priority = FOwner.Priority;
				FThread.Resume();
			}
		}

		protected internal void Resume()
		{
			if (FThread != null)
			{
				FThread.Priority = FOwner.Priority;
				FThread.Resume();
			}
		}

		protected internal void Stop()
		{
			// This only asks the thread to terminate and returns without waiting for it.
			if (FThread != null)
				FThread.Terminate();
		}

		protected internal void Wait()
		{
			// Returns only after OnThreadTerminate has cleared FThread, polling every 50 ms.
			while (FThread != null)
				System.Threading.Thread.Sleep(50);
		}

		protected internal void Dispose(bool Disposing)
		{
			// A repeated call returns here. FDisposed is also set when Disposing is false, so a
			// later Dispose(true) skips all cleanup.
			if (FDisposed)
				return;
			try
			{
				if (Disposing)
				{
					// Make sure that the thread was terminated or destroyed by any other reason
					if (FThread != null)
					{
						Stop();

						// Stop does not block, so this polls every 100 ms until the terminate
						// callback clears FThread.
						while (FThread != null)
							System.Threading.Thread.Sleep(100);
					}
					// Remove token from list.
					FOwner.Release(this);
					int tempVar = ((FLIntArray != null ? FLIntArray.Length : 0) - 1);
					for (int i = 0; i <= tempVar; i++)
						SBMath.__Global.LDestroy(ref FLIntArray[i]);
					System.GC.SuppressFinalize(this);
				}
				// Set last, so an exception earlier in cleanup leaves the token still marked as
				// not disposed.
				FDisposed = true;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Constructs a new TElPublicKeyComputationToken component
		/// </summary>
		/// <param name="TokenType">token type</param>
		/// <param name="Owner">token container</param>
		public TElPublicKeyComputationToken(SBPKIAsync.TSBPublicKeyComputationTokenType TokenType, TElPublicKeyAsyncCalculator Owner)
		{
			// The array must exist before the alias assignments below.
			FLIntArray = new SBMath.TLInt[8];
			FThread = new TElPublicKeyComputationThread(this);
			FThread.FreeOnTerminate = true;
			FTokenType = TokenType;
			FOwner = Owner;
			// The token is added to the owner's list before its big integers exist.
			FOwner.AddTokenToList(this);
			int tempVar = ((FLIntArray != null ? FLIntArray.Length : 0) - 1);
			for (int i = 0; i <= tempVar; i++)
				SBMath.__Global.LCreate(out FLIntArray[i]);
			// Each algorithm maps its names onto the same eight slots. For example, FElgP,
			// FRSAPrivExp and FDSAQ are all FLIntArray[1], so a token holds values for only one
			// algorithm at a time.
			FElgA = FLIntArray[0];
			FElgP = FLIntArray[1];
			FElgQ = FLIntArray[2];
			FElgR = FLIntArray[3];
			FElgT1 = FLIntArray[4];
			FElgT2 = FLIntArray[5];
			FElgT3 = FLIntArray[6];
			FElgKInv = FLIntArray[7];

			FPrime = FLIntArray[0];

			FRSAM = FLIntArray[0];
			FRSAPrivExp = FLIntArray[1];
			FRSAPubExp = FLIntArray[2];
			FRSAPrime1 = FLIntArray[3];
			FRSAPrime2 = FLIntArray[4];
			FRSAExp1 = FLIntArray[5];
			FRSAExp2 = FLIntArray[6];
			FRSACoeff = FLIntArray[7];

			FDSAP = FLIntArray[0];
			FDSAQ = FLIntArray[1];
			FDSAG = FLIntArray[2];
			FDSAY = FLIntArray[3];
			FDSAX = FLIntArray[4];
			FDSAT1 = FLIntArray[5];
			FDSAR = FLIntArray[6];
			FDSAK = FLIntArray[7];
			FDisposed = false;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Cancels the computation.
		/// </summary>
		public void Cancel()
		{
			if (FThread != null)
			{
				// Unlike Stop, this blocks until the thread has cleared itself.
				FThread.Terminate();
				Wait();
			}
		}

		/// <summary>
		/// Gets the token type.
		/// </summary>
		public SBPKIAsync.TSBPublicKeyComputationTokenType TokenType
		{
			get
			{
				return FTokenType;
			}
		}

		/// <summary>
		/// Indicates whether the computation is completed.
		/// Read-only.
		/// Value: computation status.
		/// </summary>
		public bool Finished
		{
			get
			{
				// True once the thread has ended for any reason, including cancellation.
				return GetFinished();
			}
		}

		/// <summary>
		/// Used by a developer to link the token to any user-defined data class.
		/// </summary>
		public object Data
		{
			get
			{
				return FData;
			}
			set
			{
				FData = value;
			}
		}
	}
}
