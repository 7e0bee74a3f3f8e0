using SBJKS;

namespace SBJKS
{

/// <summary>
///  Principal global unit constants and variables.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class __Global
{
	/// <summary>
	/// The keystore does not have valid JKS format.
	/// </summary>
	public const int E_JKS_FORMAT_ERROR = 1;
	
	/// <summary>
	/// Read error: probably the file is corrupt.
	/// </summary>
	public const int E_JKS_READ_ERROR = 2;
	
	/// <summary>
	/// Write error: an unusual error occurred during writing data to a file or a stream.
	/// </summary>
	public const int E_JKS_WRITE_ERROR = 3;
	
	/// <summary>
	/// The keystore does not belong to one of supported versions.
	/// </summary>
	public const int E_JKS_VERSION_ERROR = 4;
	
	/// <summary>
	/// Private key options do not match expected values.
	/// </summary>
	public const int E_JKS_KEY_FORMAT_ERROR = 5;
	
	/// <summary>
	/// Certificate does not belong to supported types.
	/// </summary>
	public const int E_JKS_UNKNOWN_CERT = 6;
	
	/// <summary>
	/// The integrity check failed, the keystore may be corrupt.
	/// </summary>
	public const int E_JKS_CHECKSUM = 7;
	
	/// <summary>
	/// The signature does not match the data.
	/// </summary>
	public const int E_JKS_SIGNATURE = 8;
	
	/// <summary>
	/// Adding another key or certificate to the keystore will result in exceeding the limit.
	/// </summary>
	public const int E_JKS_NO_SPACE = 9;
	
	
	internal static System.DateTime IncDay(System.DateTime ADate, int Delta)
	{
		return ADate.AddDays(Delta);
	}
	
	internal static System.DateTime IncMilliSecond(System.DateTime ATime, int Delta)
	{
		return ATime.AddMilliseconds(Delta);
	}
	
	internal static int DaysBetween(System.DateTime ADate1, System.DateTime ADate2)
	{
		int Result = 0;
		System.TimeSpan TS;
		
		// TimeSpan.Days truncates, so 36 hours apart gives 1, in either order.
		TS = ADate1.Subtract(ADate2);
		Result = TS.Days;
		if ( Result < 0 )
			Result = -Result;
		
		return Result;
	}
	
	internal static int MilliSecondOfTheDay(System.DateTime ADate)
	{
		// Returns the milliseconds elapsed since midnight.
		return (int)(ADate.TimeOfDay.Ticks / System.TimeSpan.TicksPerMillisecond);
	}
	
	/// <summary>
	/// Implements Big Endian data retrieval.
	/// </summary>
	internal static uint BEData2Int( byte[] Buffer, int Len )
	{
		uint Result = 0;
		
		// Any length other than 1, 2 or 4 leaves the result at zero. Bytes are read from index 0,
		// so 0x01 0x02 with Len 2 gives 258.
		switch ( Len )
		{
			case 1:
				Result = Buffer[0];
				break;
			
			case 2:
				Result = (uint) (((uint)(Buffer[0])<<8)+Buffer[1]);
				break;
			
			case 3:
				break;
			
			case 4:
				Result = (uint) (((uint)(Buffer[0])<<24)+((uint)(Buffer[1])<<16)+((uint)(Buffer[2])<<8)+Buffer[3]);
				break;
		}
		
		return Result;
	}
	
	/// <summary>
	/// Implements Big Endian data storage.
	/// </summary>
	internal static void Int2BEData( uint Data, ref byte[] Buffer, int Len )
	{
		int Count;
		int I;
		
		Count = Len;
		// Fills the buffer from its last byte backwards, so bits above Len bytes are dropped:
		// 0x01020304 with Len 2 writes 0x03 0x04. Buffer must hold at least Len bytes, and any
		// byte past the fourth is written as zero.
		for ( I = Count; I >= 1; I -- )
		{
			Buffer[I - 1] = (byte) (Data & 0xFF);
			Data = Data >> 8;
		}
	}
	
	/// <summary>
	/// Converts an ASCII-string to Unicode.
	/// </summary>
	internal static byte[] StringToWide( string St )
	{
		byte[] S = SBUtils.__Global.BytesOfString(St);
		byte[] Res = new byte[(S != null ? S.Length : 0) * 2];
		int I;
		int Count;
		
		Count = (S != null ? S.Length : 0);
		for ( I = 1; I <= Count; I ++ )
		{
			// ASCII bytes are stored low byte first, so "A" gives 0x41 0x00, which StringToUniBe
			// later swaps.
			if ( S[I - 1] <= 127 )
			{
				Res[(I - 1) * 2] = S[I - 1];
				Res[(I - 1) * 2 + 1] = 0;
			}
			else
			{
				// Bytes above 127 are also stored low byte first with a zero high byte, so 0xE9
				// gives 0xE9 0x00.
				Res[(I - 1) * 2] = S[I - 1];
				Res[(I - 1) * 2 + 1] = 0;
			}
		}
		
		return Res;
	}
	
	/// <summary>
	/// Converts a string to Big Endian Unicode.
	/// </summary>
	internal static byte[] StringToUniBe( string St )
	{
		byte[] Result;
		int I;
		byte Tmp;
		byte[] R;
		
		// A null or empty string yields the shared empty array, not a new buffer.
		if ( (St != null && St.Length > 0) )
		{
			R = __Global.StringToWide(St);
			// Swapping each byte pair turns the low-byte-first output of StringToWide into
			// big-endian order, so "A" becomes 0x00 0x41.
			for ( I = 1; I <= St.Length; I ++ )
			{
				Tmp = R[(I - 1) * 2];
				R[(I - 1) * 2] = R[(I - 1) * 2 + 1];
				R[(I - 1) * 2 + 1] = Tmp;
			}
			
			Result = R;
		}
		else
			Result = SBUtils.__Global.EmptyArray;
		
		return Result;
	}
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class Unit : SBJKS.__Global
{
}

}
