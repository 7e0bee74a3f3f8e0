/*
 * Derives a 20-byte value from a key: the key bytes are folded into an 8-byte seed, which keys an
 * SBRC4 context that then encrypts the first 20 key bytes, padded with zeros.
 */
using System;
using System.Runtime.InteropServices;
using SBRC4;
using SBRevokedKeys;
using SBRIPEMD;
using SBUtils;
namespace SBRevokedKeys
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		internal static byte[] CalculateHashNET([In] byte[] Key)
		{
			int I;
			byte A = 0;
			byte B = 0;
			byte C = 90;
			byte D = 12;
			byte E = 0xFF;
			byte F = 34;
			ushort G = 0;
			int H;
			// A null key counts as empty, so the seed comes from the starting values alone and the
			// encrypted input is all zeros.
			if (Key != null) {
				H = Key.Length;
			}
			else {
				H = 0;
			}
			var J = default(byte[]);
			var K = default(TRC4Context);
			byte[] L = null, M = null, N = null;
			{
				I = H - 1;
				for (int II = 0; II <= I; II++) {
					// Byte and ushort arithmetic wraps without error, and each step feeds on the
					// previous accumulators, so the order of key bytes changes the seed.
					A ^= Key[II];
					B += Key[II];
					C = (byte)(B ^ C);
					D = (byte)(A + D);
					E = (byte)(E - D + ~Key[II]);
					F = (byte)(B + F + A + C + E);
					G = (ushort)(G + (Key[II] << 8 | C));
				}
				SBUtils.__Global.SetLength(ref J, 8);
				J[0] = A;
				J[1] = B;
				J[2] = C;
				J[3] = D;
				J[4] = E;
				J[5] = (byte)(G >> 8);
				J[6] = (byte)(G & 0xFF);
				J[7] = F;
				SBRC4.__Global.Initialize(ref K, J);
				SBUtils.__Global.SetLength(ref L, 20);
				SBUtils.__Global.SetLength(ref M, 20);
				SBUtils.__Global.FillChar(L, 20, 0, 0);
				// Key bytes past the twentieth affect the result only through the seed.
				SBUtils.__Global.Move((Array)Key, 0, (Array)L, 0, Min(Key != null ? Key.Length : 0, 20));
				SBRC4.__Global.Encrypt(ref K, L, ref M, 20);
				SBUtils.__Global.SetLength(ref N, 20);
				SBUtils.__Global.Move((Array)M, 0, (Array)N, 0, N != null ? N.Length : 0);
			}
			return N;
		} 
		
		private static int Min(int A, int B)
		{
			int result;
			if (A < B) {
				result = A;
			}
			else {
				result = B;
			}
			return result;
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
