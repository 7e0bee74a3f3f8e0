using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common
{
	[ComVisible(false)]
	public static class Conversion
	{
		/// <summary>
		/// Reads an ISO 8601 date or date and time (2024-05-31, 2024-05-31T12:00:00, with or without a zone) as the licence
		/// server writes them; a value that cannot be read gives DateTime.MinValue when ignoreErrors is set.
		/// </summary>
		static public DateTime ConvertFromISODate(string value, bool ignoreErrors)
		{
			DateTime result;
			if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result))
			{
				return result;
			}
			if (ignoreErrors)
			{
				return DateTime.MinValue;
			}
			throw new FormatException("Not an ISO date: " + value);
		}

		/// <summary>
		/// ASCII digit table indexed by a 4-bit nibble, for upper-case hex output.
		/// </summary>
		private static readonly byte[] NibbleToHex = Encoding.ASCII.GetBytes("0123456789ABCDEF");
		
		private static readonly String[] IntStringCache = InitializeIntStringCache();
		/// <summary>
		/// Two-digit table covers 0–59 for month, day, hour, minute and second; the three-digit one
		/// covers milliseconds 0–999.
		/// </summary>
		private static readonly String[] DateTimeTwoDigitStringCache = InitializeDateTimeStringCache(60, 2);
		private static readonly String[] DateTimeThreeDigitStringCache = InitializeDateTimeStringCache(1000, 3);

		private static String[] InitializeIntStringCache()
		{
			String [] stringCache = new String[101];

			for (int i = 0; i <= 100; ++i)
			{
				stringCache[i] = i.ToString(CultureInfo.InvariantCulture);
			}

			return stringCache;
		}

		private static String[] InitializeDateTimeStringCache(Int32 max, Int32 digitCount)
		{
			String[] stringCache = new String[max];

			for (int i = 0; i != max; ++i)
			{
				stringCache[i] = i.ToString(CultureInfo.InvariantCulture).PadLeft(digitCount, '0');
			}

			return stringCache;
		}

		/// <summary>
		/// The number that a hexadecimal text gives (digits 0-9, a-f, A-F, without a 0x prefix),
		/// e.g. "e630" gives 58928.
		/// </summary>
		public static int ConvertHexToInt32(string hex)
		{
			return Convert.ToInt32(hex, 16);
		}

		/// <summary>
		/// The number of a hexadecimal text as MAPI property tags are written ("0x4076" or "4076"); false when the
		/// text is no such number.
		/// </summary>
		public static bool TryConvertHexToInt32(string hex, out int value)
		{
			value = 0;
			if (string.IsNullOrEmpty(hex))
				return false;
			if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				hex = hex.Substring(2);
			return int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// A copy of bytes stored in network order (big-endian) in the order BitConverter reads on this machine; e.g.
		/// 00 00 01 02 read as an Int32 then gives 258.
		/// </summary>
		public static byte[] ConvertToLittleEndian(this byte[] bytes)
		{
			byte[] result = (byte[])bytes.Clone();
			if (BitConverter.IsLittleEndian)
				Array.Reverse(result);
			return result;
		}

		/// <summary>
		/// Produces "yyyyMMdd HH:mm:ss.fff" without culture formatting, e.g. 2020-03-07
		/// 04:05:06.007 gives "20200307 04:05:06.007".
		/// </summary>
		public static string ToStringWithMilliseconds(DateTime dt)
		{
			return
				dt.Year.ToString(CultureInfo.InvariantCulture)
				+ DateTimeTwoDigitStringCache[dt.Month]
				+ DateTimeTwoDigitStringCache[dt.Day]
				+ " "
				+ DateTimeTwoDigitStringCache[dt.Hour]
				+ ":"
				+ DateTimeTwoDigitStringCache[dt.Minute]
				+ ":"
				+ DateTimeTwoDigitStringCache[dt.Second]
				+ "."
				+ DateTimeThreeDigitStringCache[dt.Millisecond];
		}

		/// <summary>
		/// The text of an unsigned value, from the cache for 0 to 100.
		/// </summary>
		public static String ToStringLookup(UInt32 value)
		{
			return value <= 100 ? IntStringCache[value] : value.ToString(CultureInfo.InvariantCulture);
		}

		public static String ToStringLookup(Int32 value)
		{
			if (value >= 0 && value <= 100)
			{
				return IntStringCache[value];
			}
			else
			{
				return value.ToString(CultureInfo.InvariantCulture);
			}
		}

		public static string ConvertToUnsecureString(this SecureString secString)
		{
			if (secString == null)
				return null;
			else
			{
				IntPtr pStr = IntPtr.Zero;

				try
				{
					// The unmanaged copy is zeroed and freed in finally even if the managed string
					// conversion throws.
					pStr = Marshal.SecureStringToGlobalAllocUnicode(secString);

					return Marshal.PtrToStringUni(pStr);
				}
				finally
				{
					if (pStr != IntPtr.Zero)
						Marshal.ZeroFreeGlobalAllocUnicode(pStr);
				}
			}
		}

		public unsafe static SecureString ConvertToSecureString(String str)
		{
			if (str == null)
				return null;

			fixed (char* value = str)
			{
				SecureString secString = new SecureString(value, str.Length);
				secString.MakeReadOnly();

				return secString;
			}
		}

		/// <summary>
		/// Writes a whole number with the digit grouping of the language's culture (LCID), e.g.
		/// 8,755,724 in English and 8.755.724 in German; an unknown language takes the invariant
		/// culture.
		/// </summary>
		public static string ConvertToCultureNumberFormat(long value, int languageID)
		{
			return value.ToString("N0", GetLanguageCulture(languageID));
		}

		/// <summary>
		/// Writes a number with two decimals in the format of the language's culture.
		/// </summary>
		public static string ConvertToCultureNumberFormat(double value, int languageID)
		{
			return ConvertToCultureNumberFormat(value, 2, languageID);
		}

		/// <summary>
		/// Writes a number with the given count of decimals in the format of the language's culture.
		/// </summary>
		public static string ConvertToCultureNumberFormat(double value, int decimals, int languageID)
		{
			return value.ToString("N" + decimals.ToString(CultureInfo.InvariantCulture), GetLanguageCulture(languageID));
		}

		private static CultureInfo GetLanguageCulture(int languageID)
		{
			try
			{
				return CultureInfo.GetCultureInfo(languageID);
			}
			catch (ArgumentException)
			{
				return CultureInfo.InvariantCulture;
			}
		}

		/// <summary>
		/// Each part keeps its low 16 bits and is packed into its own 16-bit field, e.g. "1.2.3"
		/// gives (1&lt;&lt;32)|(2&lt;&lt;16)|3. Empty parts are skipped, and more than four parts
		/// shift the first ones out.
		/// </summary>
		public static string ConvertLongToVersionNumber(Int64 versionNumber)
		{
			// the inverse of ConvertVersionNumberToLong: four parts of 16 bits, e.g. (1<<32)|(2<<16)|3 gives "0.1.2.3"
			return ((versionNumber >> 48) & 0xFFFF) + "." + ((versionNumber >> 32) & 0xFFFF) + "." + ((versionNumber >> 16) & 0xFFFF) + "." + (versionNumber & 0xFFFF);
		}

		public static Int64 ConvertVersionNumberToLong(string versionNumber)
		{
			Int64 result = 0;
			string[] parts = versionNumber.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0, parts_n = parts.Length; i != parts_n; ++i)
			{
				result += (Convert.ToInt64(parts[i]) & 0xFFFFL);

				if (i != (parts_n - 1))
				{
					result <<= 16;
				}
			}

			return result;
		}

		/// <summary>
		/// The items converted one by one, in order, into a new list.
		/// </summary>
		public static System.Collections.Generic.List<TTo> ConvertToList<TFrom, TTo>(System.Collections.Generic.IEnumerable<TFrom> items, Func<TFrom, TTo> convert)
		{
			System.Collections.Generic.List<TTo> result = new System.Collections.Generic.List<TTo>();
			foreach (TFrom item in items)
			{
				result.Add(convert(item));
			}
			return result;
		}

		/// <summary>
		/// The items converted one by one, in order, into a new array.
		/// Callable on the items too (policyList.ConvertToArray(settings => new PolicyData(settings))).
		/// </summary>
		public static TTo[] ConvertToArray<TFrom, TTo>(this System.Collections.Generic.IEnumerable<TFrom> items, Func<TFrom, TTo> convert)
		{
			return ConvertToList(items, convert).ToArray();
		}

		/// <summary>
		/// The row and column in a two-dimensional array of the given number of columns of the
		/// index into the same items laid out row by row in one dimension (index 30 of 24 columns is
		/// row 1, column 6).
		/// </summary>
		public static void ConvertSZArrayIndexToMDAArrayIndex(int index, int columns, out int row, out int column)
		{
			row = index / columns;
			column = index % columns;
		}

		/// <summary>
		/// Bytes are taken in machine order, so on little-endian 0x12345678 gives "78563412".
		/// </summary>
		public static String ConvertToHexString(UInt32 ui)
		{
			byte[] b = BitConverter.GetBytes(ui);
			return ConvertToHexString(b, b.Length);
		}

		public static String ConvertToHexString(this byte[] b)
		{
			return ConvertToHexString(b, b.Length);
		}

		/// <summary>
		/// Only the first length bytes are encoded; length beyond the array throws.
		/// </summary>
		public static String ConvertToHexString(this byte[] b, Int32 length)
		{
			byte[] hex = new byte[length * 2];

			int idx = -1;

			for (int i = 0; i != length; ++i)
			{
				hex[++idx] = NibbleToHex[b[i] >> 4];
				hex[++idx] = NibbleToHex[b[i] & 0x0F];
			}

			return Encoding.ASCII.GetString(hex);
		}

		/// <summary>
		/// Each character is taken as one ASCII byte, so characters outside ASCII become '?'. "Hi"
		/// gives "4869".
		/// </summary>
		public static String ConvertStringToHexString(String str)
		{
			return ConvertToHexString(Encoding.ASCII.GetBytes(str));
		}

		/// <summary>
		/// Reverses ConvertStringToHexString.
		/// </summary>
		public static String ConvertHexToString(String hex)
		{
			return Encoding.ASCII.GetString(ConvertHexToBytes(hex));
		}

		public static byte[] ConvertHexToBytes(this string hex)
		{
			int hexLength = hex.Length;
			// An odd-length string throws on the final Substring instead of ignoring the last
			// character.
			byte[] buffer = new byte[hexLength / 2];

			int bufferLocation = 0;

			for (int i = 0; i < hexLength; i = i + 2)
			{
				buffer[bufferLocation] = Convert.ToByte(hex.Substring(i, 2), 16);
				++bufferLocation;
			}

			return buffer;
		}

		/// <summary>
		/// The time as a UTC file time (100-nanosecond ticks since 1601), the form the databases
		/// and transaction files store; a time before 1601, such as DateTime.MinValue, gives 0.
		/// </summary>
		public static long ToFileTimeUtc(DateTime time)
		{
			DateTime utc = time.ToUniversalTime();
			return utc.Ticks < FileTimeOriginTicks ? 0 : utc.ToFileTimeUtc();
		}

		/// <summary>
		/// The UTC time of a file time written by ToFileTimeUtc.
		/// </summary>
		public static DateTime FromFileTimeUtc(this long fileTime)
		{
			return DateTime.FromFileTimeUtc(fileTime);
		}

		private static readonly long FileTimeOriginTicks = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
	}
}
