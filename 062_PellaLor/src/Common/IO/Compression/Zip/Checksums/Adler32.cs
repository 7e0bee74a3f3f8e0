using System;

namespace PellaLor.Common.IO.Compression.Zip.Checksums
{
	/// <summary>
	/// Computes Adler32 checksum for a stream of data. An Adler32 
	/// checksum is not as reliable as a CRC32 checksum, but a lot faster to 
	/// compute.
	/// 
	/// The specification for Adler32 may be found in RFC 1950.
	/// ZLIB Compressed Data Format Specification version 3.3)
	/// 
	/// 
	/// From that document:
	///  
	///      "ADLER32 (Adler-32 checksum)
	///       This contains a checksum value of the uncompressed data
	///       (excluding any dictionary data) computed according to Adler-32
	///       algorithm. This algorithm is a 32-bit extension and improvement
	///       of the Fletcher algorithm, used in the ITU-T X.224 / ISO 8073
	///       standard.
	/// 
	///       Adler-32 is composed of two sums accumulated per byte: s1 is
	///       the sum of all bytes, s2 is the sum of all s1 values. Both sums
	///       are done modulo 65521. s1 is initialized to 1, s2 to zero.  The
	///       Adler-32 checksum is stored as s2*65536 + s1 in most-
	///       significant-byte first (network) order."
	///  
	///  "8.2. The Adler-32 algorithm
	///  
	///    The Adler-32 algorithm is much faster than the CRC32 algorithm yet
	///    still provides an extremely low probability of undetected errors.
	///    
	///    The modulo on unsigned long accumulators can be delayed for 5552
	///    bytes, so the modulo operation time is negligible."
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
	public sealed class Adler32 : IChecksum
	{
		#region Instance Fields
		/// <summary>
		/// largest prime number less than 65536
		/// </summary>
	    const uint BASE = 65521;
		
		uint checksum;		
		#endregion
				
		/// <summary>
		/// Creates a new instance of the Adler32 class.
		/// The checksum starts off with a value of 1.
		/// </summary>
		public Adler32() {
			Reset();
		}
		
		/// <summary>
		/// Returns the Adler32 data checksum computed so far.
		/// </summary>
		public long Value {
			get {
				// The uint is widened, so Value is never negative.
				return checksum;
			}
		}

		/// <summary>
		/// Resets the Adler32 checksum to the initial value.
		/// </summary>
		public void Reset()
		{
			checksum = 1;
		}
		
		/// <summary>
		/// Updates the checksum with the bytes taken from the array.
		/// </summary>
		/// <param name="buf">
		/// Buffer an array of bytes
		/// </param>
		public void Update(byte[] buf, int off, int len)
		{
			if (buf == null) {
				throw new ArgumentNullException("buf");
			}
			
			// A zero len is accepted and leaves the checksum unchanged.
			if (off < 0 || len < 0 || off + len > buf.Length) {
				throw new ArgumentOutOfRangeException();
			}
			
			// checksum holds s2 in the high 16 bits and s1 in the low 16 bits, so the initial 1
			// means s1 = 1, s2 = 0.
			uint s1 = checksum & 0xFFFF; 
			uint s2 = checksum >> 16;

			while (len > 0) {
				// We can defer the modulo operation:
				// s1 maximally grows from 65521 to 65521 + 255 * 3800
				// s2 maximally grows by 3800 * median(s1) = 2090079800 < 2^31
				int n = 3800;
				if (n > len) {
					n = len;
				}
				len -= n;
				while (--n >= 0) { 
					s1 = s1 + (uint)(buf[off++] & 0xff);
					s2 = s2 + s1;
				}	
				// Reducing after each chunk keeps both sums below 65521, so each fits the 16 bits
				// it gets when repacked.
				s1 %= BASE;
				s2 %= BASE;
			}
			
			// Example: one byte 97 gives s1 = 98, s2 = 98, checksum = 98 * 65536 + 98 =
			// 0x00620062.
			checksum = (s2 << 16) | s1;
		}
	}
}
