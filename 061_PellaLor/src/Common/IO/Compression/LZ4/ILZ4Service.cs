using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Compression.LZ4
{
	/// <summary>
	/// Interface for LZ4 wrapping service.
	/// </summary>
	[ComVisible(false)]
	internal interface ILZ4Service
	{
		/// <summary>
		/// Calls the service API method to encode a block using lz4.
		/// </summary>
		int Encode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength);

		/// <summary>
		/// Calls the service API method to encode a block using lz4HC algorithm.
		/// </summary>
		int EncodeHC(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength);

		/// <summary>
		/// Calls the service API method to decode a block encoded using lz4 algorithm.
		/// </summary>
		int Decode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength);
	}
}
