/*
 * Helpers for the built-in public-key provider: strip leading zero bytes from big-number
 * parameters, turn a TLInt into bytes through LIntToPointer, and name the RSA key formats PKCS#1,
 * OAEP and PSS.
 */
using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltInPKI
{
    [StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public sealed class __Global
	{	
		private __Global()
		{
		}

		/// <summary>
		/// The result never has leading zeros and never has zero length: {0,0,5,1} stops at pos 2
		/// and returns {5,1}, while an all-zero or empty input leaves nothing to copy and so yields
		/// {0}.
		/// </summary>
		internal static byte[] TrimParam(byte[] Par)
		{
			int pos = 0;
			while ((pos < (Par != null ? Par.Length : 0)) && (Par[pos] == 0))
				pos++;
			byte[] ret = SBUtils.__Global.Copy(Par, pos, (Par != null ? Par.Length : 0) - pos);
			if ((ret != null ? ret.Length : 0) == 0)
			{
				SBUtils.__Global.SetLength(ref ret, 1);
				ret[0] = 0;
			}
			return ret;
		}

		internal static void LIntToByteArray(SBMath.TLInt V, ref byte[] Arr)
		{
			SBUtils.__Global.LIntToPointer(V, ref Arr);
		}

		internal static readonly SBUtils.TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_PKCS1 = (SBUtils.TBufferTypeConst)"pkcs#1";
		internal static readonly SBUtils.TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_OAEP = (SBUtils.TBufferTypeConst)"oaep";
		internal static readonly SBUtils.TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_PSS = (SBUtils.TBufferTypeConst)"pss";
	}
}
