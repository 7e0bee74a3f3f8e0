/*
 * Holds parallel lookup tables for three stream-cipher entries, the message templates used with
 * them, and a family of exception types. The five arrays in __Global are read together: position k
 * of each gives the OID, algorithm number, mode, block size and key size of the same entry. The
 * exception classes all derive from EElStreamCipherError, so one catch of that type also handles
 * each of the four specific failures.
 */
using System;
using SBUtils;

namespace SBStreamCipher
{
/// <summary>
/// Static-only holder: the private constructor blocks instances, and every member is static or
/// const.
/// </summary>
public sealed class __Global
{
	internal static readonly TBufferTypeConst[] SB_STREAM_CIPHER_OIDs = new TBufferTypeConst[] { (TBufferTypeConst)"", (TBufferTypeConst)"", (TBufferTypeConst)"" };

	/// <summary>
	/// Entry k here belongs with entry k of each neighbouring table, so these arrays must keep the
	/// same order and length.
	/// </summary>
	internal static readonly int[] SB_STREAM_CIPHER_ALGORITHMS = new int[] { 28674, 28675, 28676 };


	/// <summary>
	/// All three entries use CBC mode.
	/// </summary>
	internal static readonly TSBStreamCipherMode[] SB_STREAM_CIPHER_MODES = new TSBStreamCipherMode[] { TSBStreamCipherMode.scmCBC, TSBStreamCipherMode.scmCBC, TSBStreamCipherMode.scmCBC };

	/// <summary>
	/// Every entry has a block size of 8.
	/// </summary>
	internal static readonly int[] SB_STREAM_CIPHER_BLOCK_SIZES = new int[] { 8, 8, 8 };

	/// <summary>
	/// Key sizes differ per entry: 8 and 24 for the first two, -1 for the third.
	/// </summary>
	internal static readonly int[] SB_STREAM_CIPHER_KEY_SIZES = new int[] { 8, 24, -1 };


	/// <summary>
	/// {0} is a composite-format placeholder that is filled in with String.Format.
	/// </summary>
	internal const string SUnsupportedAlgorithm = "Unsupported algorithm: {0}";

	internal const string SUnsupportedAlgorithmOrMode = "Unsupported algorithm or mode";

	internal const string SInvalidKeyLength = "Invalid key length";

	internal const string SInvalidIVLength = "Invalid IV length";

	internal const string SInvalidBlockSize = "Invalid block size";

	internal const string SFinalBlockTooSmall = "Final block too small";

	internal const string SInvalidPadding = "Invalid padding";

	/// <summary>
	/// Must equal the length of each table above, which is 3 in every case.
	/// </summary>
	internal const int SB_STREAM_CIPHER_COUNT = 3;

	private __Global()
	{
	}
}

/// <summary>
/// Base of the error hierarchy; catching it also catches the internal, padding, unsupported and
/// parameter errors below.
/// </summary>
public class EElStreamCipherError : Exception
{
	public EElStreamCipherError() : 
		base()
	{
	}

	public EElStreamCipherError(string message) : 
		base(message)
	{
	}

	public EElStreamCipherError(string message, Exception innerException) : 
		base(message, innerException)
	{
	}

	/// <summary>
	/// Serialization constructor, which lets the exception be rebuilt from SerializationInfo.
	/// </summary>
	protected EElStreamCipherError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :  base(info, context)
	{
	}
}

#region EElStreamCipherInternalError
public class EElStreamCipherInternalError : EElStreamCipherError
{
	public EElStreamCipherInternalError() : 
		base()
	{
	}

	public EElStreamCipherInternalError(string message) : 
		base(message)
	{
	}

	public EElStreamCipherInternalError(string message, Exception innerException) : 
		base(message, innerException)
	{
	}

	protected EElStreamCipherInternalError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :  base(info, context)
	{
	}
}
#endregion
#region EElStreamCipherInvalidPaddingError
public class EElStreamCipherInvalidPaddingError : EElStreamCipherError
{
	public EElStreamCipherInvalidPaddingError() : 
		base()
	{
	}

	public EElStreamCipherInvalidPaddingError(string message) : 
		base(message)
	{
	}

	public EElStreamCipherInvalidPaddingError(string message, Exception innerException) : 
		base(message, innerException)
	{
	}

	protected EElStreamCipherInvalidPaddingError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :  base(info, context)
	{
	}
}
#endregion
#region EElStreamCipherUnsupportedError
public class EElStreamCipherUnsupportedError : EElStreamCipherError
{
	public EElStreamCipherUnsupportedError() : 
		base()
	{
	}

	public EElStreamCipherUnsupportedError(string message) : 
		base(message)
	{
	}

	public EElStreamCipherUnsupportedError(string message, Exception innerException) : 
		base(message, innerException)
	{
	}

	protected EElStreamCipherUnsupportedError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :  base(info, context)
	{
	}
}
#endregion
#region EElStreamCipherInvalidParameterError
public class EElStreamCipherInvalidParameterError : EElStreamCipherError
{
	public EElStreamCipherInvalidParameterError() : 
		base()
	{
	}

	public EElStreamCipherInvalidParameterError(string message) : 
		base(message)
	{
	}

	public EElStreamCipherInvalidParameterError(string message, Exception innerException) : 
		base(message, innerException)
	{
	}

	protected EElStreamCipherInvalidParameterError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :  base(info, context)
	{
	}
}
#endregion
} // namespace SBStreamCipher
