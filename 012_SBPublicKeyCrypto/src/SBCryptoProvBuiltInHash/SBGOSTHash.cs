/*
 * Defines the exception types for hash-function errors. The general error derives from the crypto
 * provider's error class, and the unsupported-operation error derives from that. Each constructor
 * passes its message, code and flags unchanged to its base.
 */
using SBUtils;

/* !!! DO NOT INSERT USINGS BELOW THIS LINE !!! SERIOUS ERRORS MIGHT OCCUR !!! */

namespace SBCryptoProvBuiltInHash
{
	/// <summary>
	/// Catching this type also catches EElHashFunctionUnsupportedError, which derives from it.
	/// </summary>
	public class EElHashFunctionError : SBCryptoProv.EElCryptoProviderError
	{
		public EElHashFunctionError(string Message) : base(Message)
		{
		}
		/// <summary>
		/// Fake defaults to 0 and is only forwarded to the base constructor.
		/// </summary>
		public EElHashFunctionError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}
		public EElHashFunctionError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	public class EElHashFunctionUnsupportedError : EElHashFunctionError
	{
		public EElHashFunctionUnsupportedError(string Message) : base(Message)
		{
		}
		public EElHashFunctionUnsupportedError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}
		public EElHashFunctionUnsupportedError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
