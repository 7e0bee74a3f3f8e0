/*
 * Value-type contexts holding 64-byte key arrays, a 64-byte block buffer with its fill count, a
 * byte count and four or five 32-bit chaining words. In each context, oKey is 16 or 20 bytes
 * longer than the other key arrays.
 */
using SBUtils;

namespace SBHMAC
{
	public struct TMACMD5Context
	{
		public byte[] NKey;
		public byte[] iKey;
		public byte[] oKey;
		public uint Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		
		/// <summary>
		/// Allocates the arrays, which are null in a default struct. The other fields are left
		/// unchanged.
		/// </summary>
		public void  Initialize()
		{
			NKey = new byte[64];
			iKey = new byte[64];
			oKey = new byte[80];
			Buffer = new byte[64];
		}
	}
	
	public struct TMACSHA1Context
	{
		public byte[] NKey;
		public byte[] iKey;
		public byte[] oKey;
		public uint Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		public uint E;
		
		public void  Initialize()
		{
			NKey = new byte[64];
			iKey = new byte[64];
			oKey = new byte[84];
			Buffer = new byte[64];
		}
	}
}
