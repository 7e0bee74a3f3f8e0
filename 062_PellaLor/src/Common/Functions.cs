using System;
using System.Runtime.InteropServices;


namespace PellaLor.Common
{
	/// <summary>
	/// Common functions used in whole PellaLor.Common namespace.
	/// </summary>
    [ComVisible(false)]
	public static class Functions
    {
		private static readonly string[] _selectorVariants = InitializeSelectorVariants();

		private static readonly System.Globalization.CultureInfo _invariantCultureInfo = System.Globalization.CultureInfo.InvariantCulture;
		private static readonly System.Globalization.CompareInfo _invariantCompareInfo = _invariantCultureInfo.CompareInfo;

		/// <summary>
		/// Decode a percent-encoded string.
		/// </summary>
		public static string UrlDecode(string url)
		{
			return System.Web.HttpUtility.UrlDecode(url);
		}

		/// <summary>
		/// Percent-encode a string for a URL's query.
		/// </summary>
		public static string UrlEncode(this string url)
		{
			return System.Web.HttpUtility.UrlEncode(url);
		}

		public static string StringJoin(string separator, string s1, string s2, string s3, string s4)
		{
			return string.Join(separator, new string[] {s1, s2, s3, s4});
		}

		public static string StringJoin(string separator, string s1, string s2, string s3, string s4, string s5, string s6, string s7)
		{
			return string.Join(separator, new string[] {s1, s2, s3, s4, s5, s6, s7});
		}

		/// <summary>
		/// True when the two ranges (count bytes each, from the given offsets) hold the same bytes; false when either
		/// range runs past its array.
		/// </summary>
		public static bool ByteArrayCompare(byte[] a1, int offset1, int count1, byte[] a2, int offset2, int count2)
		{
			if (a1 == null || a2 == null || count1 != count2 || offset1 < 0 || offset2 < 0 ||
				offset1 + count1 > a1.Length || offset2 + count2 > a2.Length)
				return false;
			for (int i = 0; i < count1; i++)
			{
				if (a1[offset1 + i] != a2[offset2 + i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// True when both arrays hold the same bytes (or both are null).
		/// </summary>
		public static bool ByteArrayCompare(byte[] a1, byte[] a2)
		{
			if (a1 == null || a2 == null)
				return a1 == a2;
			if (a1.Length != a2.Length)
				return false;
			for (int i = 0; i < a1.Length; i++)
			{
				if (a1[i] != a2[i])
					return false;
			}
			return true;
		}

		public static bool StringCompareIgnoreCase(this string s1, string s2)
		{
			// Culture-invariant and case-insensitive; e.g. "HTML" and "html" are equal.
			return _invariantCompareInfo.Compare(s1, s2, System.Globalization.CompareOptions.IgnoreCase) == 0;
		}

		/// <summary>
		/// The first position in s at which any of the values occurs (ordinal, or ignoring case),
		/// with the index and the length of the value found there; -1 (and length 0) when none occurs.
		/// </summary>
		public static int StringIndexOfAny(string s, string[] values, bool ignoreCase, out int index, out int length)
		{
			StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			index = -1;
			length = 0;
			for (int i = 0; i < values.Length; i++)
			{
				int found = s.IndexOf(values[i], comparison);
				if (found != -1 && (index == -1 || found < index || found == index && values[i].Length > length))
				{
					index = found;
					length = values[i].Length;
				}
			}
			return index;
		}

		/// <summary>
		/// True when a value read from a database is missing: null or DBNull.
		/// </summary>
		public static bool IsDbNull(object value)
		{
			return value == null || value is DBNull;
		}

		/// <summary>
		/// True when value is null.
		/// </summary>
		public static bool IsNull<T>(this T value)
		{
			return value == null;
		}

		public static bool StringStartsWith(string s, string value, bool ignoreCase)
		{
			return s.StartsWith(value, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.Ordinal);
		}

		/// <summary>
		/// Whether s ends with value; ignoreCase compares in the invariant culture, else ordinally.
		/// </summary>
		public static bool StringEndsWith(string s, string value, bool ignoreCase)
		{
			return s.EndsWith(value, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.Ordinal);
		}

		/// <summary>
		/// Replaces every First of the pairs by its Second in one pass, so a replacement is not
		/// replaced again; where several Firsts match at one place, the first pair given wins.
		/// </summary>
		public static string Replace(string data, params PellaLor.Common.Datatypes.IPair<string, string>[] pairs)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder(data.Length);
			int i = 0;
			while (i < data.Length)
			{
				PellaLor.Common.Datatypes.IPair<string, string> match = null;
				foreach (PellaLor.Common.Datatypes.IPair<string, string> pair in pairs)
				{
					if (!string.IsNullOrEmpty(pair.First) && string.CompareOrdinal(data, i, pair.First, 0, pair.First.Length) == 0)
					{
						match = pair;
						break;
					}
				}
				if (match != null)
				{
					result.Append(match.Second);
					i += match.First.Length;
				}
				else
				{
					result.Append(data[i++]);
				}
			}
			return result.ToString();
		}

		public static string[] Split(string data, string separator)
		{
			// Null or empty input yields no elements rather than one empty string.
			if (string.IsNullOrEmpty(data))
				return new string[0];

			System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
			int len = separator.Length;
			int pos = 0;
			int pos2 = 0;
			// Consecutive or trailing separators yield empty elements: "a,,b" gives a, "", b and
			// "a," gives a, "".
			while ((pos = data.IndexOf(separator, pos2, StringComparison.InvariantCulture)) != -1)
			{
				result.Add(data.Substring(pos2, pos - pos2));
				pos2 = pos + len;
			}

			result.Add(data.Substring(pos2));
			return result.ToArray();
		}

		/// <summary>
		/// True when the two byte arrays have the same length and content.
		/// </summary>
		public static bool BlockCompare(byte[] block1, byte[] block2)
		{
			return block1.Length == block2.Length && BlockCompare(block1, 0, block1.Length, block2, 0);
		}

		/// <summary>
		/// True when length bytes of block1 from offset1 equal those of block2 from offset2.
		/// </summary>
		public static bool BlockCompare(byte[] block1, int offset1, int length, byte[] block2, int offset2)
		{
			if (offset1 + length > block1.Length || offset2 + length > block2.Length)
				return false;

			for (int i = 0; i < length; i++)
			{
				if (block1[offset1 + i] != block2[offset2 + i])
					return false;
			}

			return true;
		}

		public static void StreamCopy(System.IO.Stream src, System.IO.Stream dst)
		{
			src.CopyTo(dst);
		}

		/// <summary>
		/// Disposes the underlying object (if it works)
		/// </summary>
		/// <param name="obj"></param>
		public static void DisposeObject<T>(ref T obj)
		{
			// Values that do not implement IDisposable, including null, are ignored.
			System.IDisposable disp = obj as System.IDisposable;
			if (disp != null)
				disp.Dispose();

			disp = null;
		}

		/// <summary>
		/// A new GUID as text; with braces "{...}" when requested, else the plain "D" form.
		/// </summary>
		public static string GenerateGUID(bool withBraces)
		{
			return Guid.NewGuid().ToString(withBraces ? "B" : "D");
		}

		/// <summary>
		/// True when value occurs in text; ignoreCase compares culture-invariant.
		/// </summary>
		public static bool StringContains(string text, string value, bool ignoreCase)
		{
			return _invariantCompareInfo.IndexOf(text, value, ignoreCase ? System.Globalization.CompareOptions.IgnoreCase : System.Globalization.CompareOptions.Ordinal) != -1;
		}

		/// <summary>
		/// The text HTML-encoded for a mail body or a page (&lt;, &gt;, &amp;, quotes); null stays null.
		/// </summary>
		public static string HtmlEncode(this string text)
		{
			return text == null ? null : System.Web.HttpUtility.HtmlEncode(text);
		}

		/// <summary>
		/// The text an HTML-encoded text stands for (entities decoded); null stays null.
		/// </summary>
		public static string HtmlDecode(this string text)
		{
			return text == null ? null : System.Web.HttpUtility.HtmlDecode(text);
		}

		/// <summary>
		/// The three strings joined by the separator.
		/// </summary>
		public static string StringJoin(string separator, string s1, string s2, string s3)
		{
			return string.Join(separator, new string[] {s1, s2, s3});
		}

		/// <summary>
		/// The values as text, joined with the separator.
		/// </summary>
		public static string StringJoin<T>(string separator, params T[] values)
		{
			return string.Join(separator, values);
		}

		/// <summary>
		/// The GUID as text in the "D" form (no braces), the form the databases store it in.
		/// </summary>
		public static string GuidToString(Guid guid)
		{
			return guid.ToString("D");
		}

		/// <summary>
		/// True when the arrays are both null, or have the same length and equal items in order.
		/// </summary>
		public static bool ArrayCompare<T>(this T[] array1, params T[] array2)
		{
			if (array1 == null || array2 == null)
				return array1 == array2;
			if (array1.Length != array2.Length)
				return false;

			System.Collections.Generic.EqualityComparer<T> comparer = System.Collections.Generic.EqualityComparer<T>.Default;
			for (int i = 0; i < array1.Length; i++)
			{
				if (!comparer.Equals(array1[i], array2[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true if any pattern matches; an empty array gives false.
		/// </summary>
		public static bool WildcardMatch(string[] patterns, string s, bool caseSensitive)
		{
			foreach (string pattern in patterns)
			{
				if (WildcardMatch(pattern, s, caseSensitive))
					return true;
			}
			return false;
		}

		/// <summary>
		/// '*' matches any run of characters, including none, and '?' matches exactly one. Case
		/// folding uses ToLower with the current culture.
		/// </summary>
		public static bool WildcardMatch(string pattern, string s, bool caseSensitive)
		{
			char[] wildCards = new char[] {'*', '?'};

			if (!caseSensitive)
			{
				pattern = pattern.ToLower();
				s = s.ToLower();
			}

			// Without wildcards this is a plain equality test.
			if (pattern.IndexOfAny(wildCards) == -1)
				return s == pattern;

			int sIndex = 0, patternIndex = 0;

			// Match the start of the pattern with no wildcards
			for (; sIndex < s.Length && patternIndex < pattern.Length && pattern[patternIndex] != '*'; sIndex++, patternIndex++)
				if (pattern[patternIndex] != s[sIndex] && pattern[patternIndex] != '?')
					return false;

			// Check to make sure we didn't match everything before the for loop exited.
			if (patternIndex == pattern.Length)
				return s.Length == pattern.Length;

			int back2StarPatternIndex = 0;
			int back2StarSourceIndex = 0;
			while (sIndex < s.Length)
			{
				if (patternIndex < pattern.Length && pattern[patternIndex] == '*')
				{
					if (patternIndex++ >= pattern.Length)
						return true;

					// keep track of back to star incase the back to star match fails
					back2StarPatternIndex = patternIndex;
					back2StarSourceIndex = sIndex + 1;
					continue;
				}
				else if (patternIndex >= pattern.Length || (pattern[patternIndex] != s[sIndex] && pattern[patternIndex] != '?'))
				{
					// On a mismatch, restart the pattern just after the last '*' and let the star
					// absorb one more source character.
					patternIndex = back2StarPatternIndex;
					sIndex = back2StarSourceIndex++;
					continue;
				}
				patternIndex++;
				sIndex++;
			}

			// Characters of the pattern left after the source ended match only if they are all '*'.
			while (patternIndex < pattern.Length && pattern[patternIndex] == '*')
			{
				patternIndex++;
			}

			return patternIndex >= pattern.Length;
		}

		/// <summary>
		/// The text that an HTML document shows, for searching it: script and style blocks and
		/// comments are dropped, tags become spaces (block tags line breaks), entities are decoded.
		/// </summary>
		public static string SanitizeHtmlString(string html)
		{
			if (string.IsNullOrEmpty(html))
				return html;

			const System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline;
			string text = System.Text.RegularExpressions.Regex.Replace(html, @"<!--.*?-->|<(script|style)\b[^>]*>.*?</\1\s*>", " ", options);
			text = System.Text.RegularExpressions.Regex.Replace(text, @"<(br|p|div|tr|li|h[1-6])\b[^>]*>|</(p|div|tr|li|h[1-6])\s*>", "\n", options);
			text = System.Text.RegularExpressions.Regex.Replace(text, @"<[^>]*>", " ", options);
			return System.Web.HttpUtility.HtmlDecode(text);
		}

		/// <summary>
		/// The HTML of a mail made fit to show inside the page's element of the given ID: its scripts,
		/// event attributes, frames and document frame (html, head, body, title and meta tags) are dropped,
		/// each selector of its style sheets is put under that element (a selector of the document's own
		/// elements - body, html, a, div, span, td, tr, table - in any case, "body" as the element itself),
		/// and with replaceImageSources the source of each image is what imageSource gives for it, so that
		/// nothing outside the mail is loaded. Null stays null.
		/// </summary>
		public static string PrepareHtmlForDisplay(string html, string containerID, Func<string, string> imageSource, bool replaceImageSources)
		{
			if (html == null)
				return null;

			const System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline;
			string result = System.Text.RegularExpressions.Regex.Replace(html, @"<(script|iframe|frameset|object|embed)\b[^>]*>.*?</\1\s*>|<(script|iframe|frame|object|embed)\b[^>]*/?>", string.Empty, options);
			result = System.Text.RegularExpressions.Regex.Replace(result, @"</?(html|head|body|title|meta|base)\b[^>]*>", string.Empty, options);
			result = System.Text.RegularExpressions.Regex.Replace(result, @"\s+on\w+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", string.Empty, options);

			string scope = "#" + containerID;
			result = System.Text.RegularExpressions.Regex.Replace(result, @"(<style\b[^>]*>)(.*?)(</style\s*>)", style =>
				style.Groups[1].Value + System.Text.RegularExpressions.Regex.Replace(style.Groups[2].Value, @"([^{}]+)\{", rule =>
				{
					string[] selectors = rule.Groups[1].Value.Split(',');
					for (int i = 0; i != selectors.Length; i++)
					{
						string selector = selectors[i].Trim();
						string element = selector.Split(' ', '.', ':', '#', '[', '>')[0];
						if (Array.IndexOf(_selectorVariants, element) != -1 && (element.Equals("body", StringComparison.OrdinalIgnoreCase) || element.Equals("html", StringComparison.OrdinalIgnoreCase)))
							selector = scope + selector.Substring(element.Length);
						else if (selector.Length != 0 && selector[0] != '@')
							selector = scope + " " + selector;
						selectors[i] = selector;
					}
					return string.Join(", ", selectors) + " {";
				}) + style.Groups[3].Value, options);

			if (replaceImageSources && imageSource != null)
			{
				result = System.Text.RegularExpressions.Regex.Replace(result, @"(<img\b[^>]*\bsrc\s*=\s*)(""[^""]*""|'[^']*'|[^\s>]+)", image =>
					image.Groups[1].Value + "\"" + HtmlEncode(imageSource(image.Groups[2].Value.Trim('"', '\''))) + "\"", options);
			}

			return result;
		}

		/// <summary>
		/// The text HTML-encoded for display in a browser page; null stays null. Encoding is not
		/// undone first, so text given twice is encoded twice.
		/// </summary>
		public static string EnsureTextFormattingForBrowserDisplay(string text)
		{
			return text == null ? null : System.Web.HttpUtility.HtmlEncode(text);
		}

		/// <summary>
		/// For internal use in this class
		/// </summary>
		private static string[] InitializeSelectorVariants()
		{
			string[] simpleTagNames = new string[] {"body", "html", "a", "div", "span", "td", "tr", "table"
            };
			System.Collections.Generic.HashSet<string> selVars = new System.Collections.Generic.HashSet<string>();
			for (int i = 0; i < simpleTagNames.Length; i++) {
				string s = simpleTagNames[i];
				// Builds every variant with one contiguous run in upper case and the rest lower;
				// e.g. "td" gives td, Td, TD and tD, duplicates collapsed by the set.
				for (int j = 0, s_len = s.Length; j != s_len; j++) {
					for (int k = j; k != s_len + 1; k++) {
						string ss = s.Substring(0, j).ToLowerInvariant() + s.Substring(j, k - j).ToUpperInvariant() + s.Substring(k, s_len - k).ToLowerInvariant();
						if (!selVars.Contains(ss))
							selVars.Add(ss);
					}
				}
			}

			string[] selVarsNameList = new string[selVars.Count];
			int counter = 0;
			foreach (string selVar in selVars)
				selVarsNameList[counter++] = selVar;

			return selVarsNameList;
		}
	

		/// <summary>
		/// Whether two streams hold the same bytes from their current positions to their ends.
		/// </summary>
		public static bool StreamCompare(System.IO.Stream stream1, System.IO.Stream stream2)
		{
			byte[] buffer1 = new byte[4096];
			byte[] buffer2 = new byte[4096];
			while (true)
			{
				int count1 = ReadFully(stream1, buffer1);
				int count2 = ReadFully(stream2, buffer2);
				if (count1 != count2)
				{
					return false;
				}
				for (int i = 0; i != count1; i++)
				{
					if (buffer1[i] != buffer2[i])
					{
						return false;
					}
				}
				if (count1 == 0)
				{
					return true;
				}
			}
		}

		private static int ReadFully(System.IO.Stream stream, byte[] buffer)
		{
			int count = 0;
			int read;
			while (count != buffer.Length && (read = stream.Read(buffer, count, buffer.Length - count)) != 0)
			{
				count += read;
			}
			return count;
		}

		/// <summary>
		/// Identifiers of fixed values that texts are looked up by.
		/// </summary>
		public static class IdAndValueFields
		{
			/// <summary>
			/// The languages of the texts, by their LCID; English (2057, en-GB) is the language the web
			/// administration falls back to.
			/// </summary>
			public enum Language
			{
				English = 2057
			}
		}
	}
}
