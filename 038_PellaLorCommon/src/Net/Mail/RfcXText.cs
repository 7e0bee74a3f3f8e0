using System;
using System.Globalization;
using System.Text;

namespace PellaLor.Common.Net.Mail
{
	/// <summary>
	/// The "xtext" of RFC 3461 (the values of ESMTP parameters such as XCLIENT's): a character is written as itself or,
	/// if it is "+", "=" or outside the printable ASCII range, as "+" and its two upper-case hex digits
	/// </summary>
	public static class RfcXText
	{
		/// <summary>
		/// Decodes an xtext; a "+" not followed by two hex digits stays as it is
		/// </summary>
		public static string Decode(string xtext)
		{
			if (xtext == null || xtext.IndexOf('+') == -1)
			{
				return xtext;
			}

			StringBuilder result = new StringBuilder(xtext.Length);
			for (int index = 0, length = xtext.Length; index < length; index++)
			{
				char chr = xtext[index];
				int value;
				if (chr == '+' && index + 2 < length
					&& Int32.TryParse(xtext.Substring(index + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
				{
					result.Append((char)value);
					index += 2;
				}
				else
				{
					result.Append(chr);
				}
			}
			return result.ToString();
		}
	}
}
