/*
 * Digest values of four or five 32-bit words, laid out in sequence with no padding, so they occupy
 * 16 and 20 bytes. The constructors store the words in the order given.
 */
using System.Runtime.InteropServices;

namespace SBUtils
{
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct TMessageDigest128
	{
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		
		public TMessageDigest128(uint VA, uint VB, uint VC, uint VD)
		{
			A = VA;
			B = VB;
			C = VC;
			D = VD;
		}
	}
	
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct TMessageDigest160
	{
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		public uint E;
		
		public TMessageDigest160(uint VA, uint VB, uint VC, uint VD, uint VE)
		{
			A = VA;
			B = VB;
			C = VC;
			D = VD;
			E = VE;
		}
	}
}
