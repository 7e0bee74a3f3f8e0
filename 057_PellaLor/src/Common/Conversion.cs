/*
 * Formats timestamps, version numbers and bytes as text. Two lookup tables are built once in the
 * static initializer and hold zero-padded strings, so a timestamp is assembled by indexing arrays
 * instead of formatting each field. A dotted version number is packed into one long so that
 * versions can be compared as numbers.
 */
using System;
using System.Text;
using System.Globalization;

namespace PellaLor.Common
{
	static public class Conversion
	{
		static private readonly String[] IntStringCache = InitializeIntStringCache();
		/// <summary>
		/// Sixty two-digit entries cover every month, day, hour, minute and second; the 1000
		/// three-digit entries cover every millisecond.
		/// </summary>
		static private readonly String[] DateTimeTwoDigitStringCache = InitializeDateTimeStringCache(60, 2);
		static private readonly String[] DateTimeThreeDigitStringCache = InitializeDateTimeStringCache(1000, 3);

		static private String[] InitializeIntStringCache()
		{
			String[] intStringCache = new String[101];
			for (int i = 0; i <= 100; i++)
			{
				intStringCache[i] = i.ToString(CultureInfo.InvariantCulture);
			}
			return intStringCache;
		}
		static private String[] InitializeDateTimeStringCache(int max, int digitCount)
		{
			String[] cache = new String[max];
			for (int i = 0; i != max; i++)
			{
				cache[i] = i.ToString(CultureInfo.InvariantCulture).PadLeft(digitCount, '0');
			}
			return cache;
		}

		static public String ToStringWithMilliseconds(DateTime dt)
		{
			// The year is left unpadded, followed by MMdd HH:mm:ss.fff: the 5th of March at
			// 7:08:09.045 gives the year followed by "0305 07:08:09.045".
			return dt.Year.ToString(CultureInfo.InvariantCulture) + DateTimeTwoDigitStringCache[dt.Month] + DateTimeTwoDigitStringCache[dt.Day] + " " + DateTimeTwoDigitStringCache[dt.Hour] + ":" + DateTimeTwoDigitStringCache[dt.Minute] + ":" + DateTimeTwoDigitStringCache[dt.Second] + "." + DateTimeThreeDigitStringCache[dt.Millisecond];
		}

		static public long ConvertVersionNumberToLong(String versionNumber)
		{
			long versionCount = 0;
			String[] versions = versionNumber.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			for (int versionIndex = 0, count = versions.Length; versionIndex != count; versionIndex++)
			{
				// Each part is masked to 16 bits and then shifted up before the next part is
				// added, so "7.0.6000.0" gives 7<<48 + 6000<<16; a part that is not a number makes
				// Convert throw.
				versionCount += Convert.ToInt64(versions[versionIndex]) & 0xFFFF;
				if (versionIndex != count - 1)
				{
					versionCount = versionCount << 16;
				}
			}
			return versionCount;
		}

		static private readonly byte[] NibbleToHex = Encoding.ASCII.GetBytes("0123456789ABCDEF");
		static public String ConvertToHexString(UInt32 ui)
		{
			// BitConverter returns the bytes in machine order, so on a little-endian machine
			// 0x12345678 becomes "78563412".
			byte[] currentTagNoFull = BitConverter.GetBytes(ui);
			return ConvertToHexString(currentTagNoFull, currentTagNoFull.Length);
		}

		static public string ConvertToHexString(byte[] b, int length)
		{
			byte[] hex = new byte[length * 2];
			int hexindex = -1;
			for (int i = 0; i != length; i++)
			{
				hex[++hexindex] = NibbleToHex[b[i] >> 4];
				hex[++hexindex] = NibbleToHex[b[i] & 0x0F];
			}
			return Encoding.ASCII.GetString(hex);
		}
	}
}
