/*
 * Declares the parameter set passed to providers, a distinguished-name attribute list with nothing
 * added, and the abstract base for a provider's working context. Each public property of the
 * context forwards to an abstract getter or setter, so each concrete context decides how values
 * are stored and checked.
 */
using SBUtils;
using SBConstants;
using SBRDN;

namespace SBCryptoProv
{
	#region TElCPParameters
	public class TElCPParameters : TElRelativeDistinguishedName
	{

		public TElCPParameters()
		{
		}
	}
	#endregion
	
	#region TElCustomCryptoContext
	public abstract class TElCustomCryptoContext : TSBDisposableBase
	{
		/// <summary>
		/// Returned by CryptoProvider; being protected internal, it can be assigned from within
		/// this assembly as well as by subclasses.
		/// </summary>
		protected internal TElCustomCryptoProvider FProvider;
		
		protected internal abstract int GetAlgorithm();
		
		protected internal abstract int GetAlgorithmClass();
		
		protected internal abstract int GetKeySize();
		protected internal abstract void SetKeySize(int Value);
		
		protected internal abstract int GetBlockSize();
		protected internal abstract void SetBlockSize(int Value);
		
		protected internal abstract int GetDigestSize();
		protected internal abstract void SetDigestSize(int Value);
		
		protected internal abstract int GetMode();
		protected internal abstract void SetMode(int Value);
		
		protected internal abstract int GetPadding();
		protected internal abstract void SetPadding(int Value);
		
		public abstract byte[] GetContextProp(byte[] PropID, byte[] Default = null);
		
		public abstract void SetContextProp(byte[] PropID, byte[] Value);
		
		public abstract TElCustomCryptoContext Clone(TElCPParameters Params = null);
		
		public abstract long EstimateOutputSize(long InSize);

		protected TElCustomCryptoContext()
		{
		}

		/// <summary>
		/// Algorithm and AlgorithmClass have getters only; the other properties can also be set.
		/// </summary>
		public int Algorithm
		{
			get { return GetAlgorithm(); }
		}
		
		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FProvider; }
		}
		
		public int KeySize
		{
			get { return GetKeySize(); }
			set { SetKeySize(value); }
		}
		
		public int BlockSize
		{
			get { return GetBlockSize(); }
			set { SetBlockSize(value); }
		}
		
		public int DigestSize
		{
			get { return GetDigestSize(); }
			set { SetDigestSize(value); }
		}
		
		public int Mode
		{
			get { return GetMode(); }
			set { SetMode(value); }
		}
		
		public int Padding
		{
			get { return GetPadding(); }
			set { SetPadding(value); }
		}
		
		public int AlgorithmClass
		{
			get { return GetAlgorithmClass(); }
		}
	}
	#endregion
}
