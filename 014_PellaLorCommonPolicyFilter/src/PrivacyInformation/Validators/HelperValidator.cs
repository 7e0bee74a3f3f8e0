/*
 * Shared digit helpers for the identity-number validators: birth-date checks at fixed offsets,
 * digit-list extraction and a Luhn checksum. The date methods read two- or four-digit fields
 * through GetValue, which parses consecutive characters with GetDigit, and then let the DateTime
 * constructor reject impossible dates. LuhnCheck and GetDigitList take the same separator
 * predicate, which defaults to IsDefaultSeparator. Dashes and spaces are skipped, and any other
 * non-digit makes the digit list null. INVALID_VALUE (int.MinValue) is the common marker for a
 * non-digit.
 */
using System;
using System.Collections.Generic;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators
{
	internal static class HelperValidator
	{
		internal static bool ValidateBirthDate_YYYYMMDD(string match, int startIndex)
		{
			int year, month, day;
			return ValidateBirthDate_YYYYMMDD(match, startIndex, out year, out month, out day);
		}





		/// <summary>
		/// Reads a four-digit year at startIndex, then a two-digit month at +4 and a two-digit day
		/// at +6. Separators are not skipped, so these eight characters must be contiguous digits.
		/// Indexing past the end of match throws instead of returning false.
		/// </summary>
		internal static bool ValidateBirthDate_YYYYMMDD(string match, int startIndex, out int year, out int month, out int day)
		{
			month = 0;
			day = 0;

			bool result;

			if (GetValue(match, startIndex, 4, out year) &&
				GetValue(match, startIndex + 4, out month) &&
				GetValue(match, startIndex + 6, out day))
			{
				try
				{
					// DateTime throws for month 0 or 13, for 31 April, for 29 February in a
					// non-leap year and for year 0, and the catch turns that into false. A
					// constructed date never has Year equal to int.MinValue, so the comparison is
					// true whenever construction succeeds.
					result = (new DateTime(year, month, day).Year != INVALID_VALUE);
				}
				catch
				{
					result = false;
				}
			}
			else
			{
				return false;
			}

			return result;
		}

		internal static bool ValidateBirthDate_YYMM(string match, int startIndex)
		{
			int year, month;
			return ValidateBirthDate_YYMM(match, startIndex, out year, out month);
		}

		/// <summary>
		/// Only checks that the month is 1 to 12. Any two-digit year is accepted and no day is
		/// read.
		/// </summary>
		internal static bool ValidateBirthDate_YYMM(string match, int startIndex, out int year, out int month)
		{
			month = 0;

			return
				(
					GetValue(match, startIndex, out year) &&
					GetValue(match, startIndex + 2, out month) &&
					(month >= 1 && month <= 12)
				);
		}

		internal static bool ValidateBirthDate_DDMMYY(string match, int startIndex)
		{
			int year, month, day;
			return ValidateBirthDate_DDMMYY(match, startIndex, out year, out month, out day);
		}

		internal static bool ValidateBirthDate_DDMMYY(string match, int startIndex, out int year, out int month, out int day)
		{
			year = 0;
			month = 0;

			bool result;

			if (GetValue(match, startIndex, out day) &&
				GetValue(match, startIndex + 2, out month) &&
				GetValue(match, startIndex + 4, out year))
			{
				try
				{
					// 1900 is tried first and 2000 second. The two centuries differ only when the
					// year is 00, for example 290200 fails as 1900-02-29 but passes as 2000-02-29.
					result = (new DateTime(1900 + year, month, day).Year != INVALID_VALUE);
				}
				catch
				{
					try
					{
						result = (new DateTime(2000 + year, month, day).Year != INVALID_VALUE);
					}
					catch
					{
						result = false;
					}
				}
			}
			else
			{
				return false;
			}

			return result;
		}

		internal static bool ValidateBirthDate_YYMMDD(string match, int startIndex)
		{
			int year, month, day;
			return ValidateBirthDate_YYMMDD(match, startIndex, out year, out month, out day);
		}

		internal static bool ValidateBirthDate_YYMMDD(string match, int startIndex, out int year, out int month, out int day)
		{
			month = 0;
			day = 0;

			bool result;

			if (GetValue(match, startIndex, out year) &&
				GetValue(match, startIndex + 2, out month) &&
				GetValue(match, startIndex + 4, out day))
			{
				try
				{
					// Same two-century fallback as DDMMYY: 000229 fails as 1900-02-29 and passes
					// as 2000-02-29.
					result = (new DateTime(1900 + year, month, day).Year != INVALID_VALUE);
				}
				catch
				{
					try
					{
						result = (new DateTime(2000 + year, month, day).Year != INVALID_VALUE);
					}
					catch
					{
						result = false;
					}
				}
			}
			else
			{
				return false;
			}

			return result;
		}

		private static bool GetValue(string match, int startIndex, out int value)
		{
			return GetValue(match, startIndex, 2, out value);
		}

		/// <summary>
		/// Builds the number from length digits, left to right in base ten. For example, "0317"
		/// read from index 2 with length 2 gives 17. Any non-digit returns false, and length 0
		/// returns true with value 0.
		/// </summary>
		private static bool GetValue(string match, int startIndex, int length, out int value)
		{
			value = 0;

			for (int i = startIndex, k = startIndex + length; i != k; i++)
			{
				int val = HelperValidator.GetDigit(match[i]);
				if (val == INVALID_VALUE)
				{
					return false;
				}

				value = value * 10 + val;
			}

			return true;
		}

		internal static bool LuhnCheck(string match)
		{
			return LuhnCheck(match, HelperValidator.IsDefaultSeparator);
		}

		internal static bool LuhnCheck(string match, Func<char, bool> funcSeparatorCheck)
		{
			return LuhnCheck(HelperValidator.GetDigitList(match, funcSeparatorCheck));
		}

		/// <summary>
		/// Reverses the given list in place, so the caller's list is left reversed. Counting from
		/// the rightmost digit, odd positions are added as they are. Even positions are doubled and
		/// the digits of the product summed (7 → 14 → 5), which the switch takes from a table.
		/// Example: [1,8] reverses to [8,1], and 8 + 2 = 10 passes. An empty list sums to 0 and
		/// also passes.
		/// </summary>
		internal static bool LuhnCheck(List<int> numbers)
		{
			if (numbers == null)
			{
				return false;
			}

			numbers.Reverse();

			int plainDigitSum = 0;
			int doubledDigitSum = 0;

			for (int i = 0, k = numbers.Count; i != k; i++)
			{
				if ((i + 1) % 2 == 1)
				{
					plainDigitSum += numbers[i];
				}
				else
				{
					switch (numbers[i])
					{
						case 0: break;
						case 1: doubledDigitSum += 2; break;
						case 2: doubledDigitSum += 4; break;
						case 3: doubledDigitSum += 6; break;
						case 4: doubledDigitSum += 8; break;
						case 5: doubledDigitSum += 1; break;
						case 6: doubledDigitSum += 3; break;
						case 7: doubledDigitSum += 5; break;
						case 8: doubledDigitSum += 7; break;
						case 9: doubledDigitSum += 9; break;
					}
				}
			}

			return (((plainDigitSum + doubledDigitSum) % 10) == 0);
		}

		internal static int GetDigit(char chr)
		{
			switch (chr)
			{
				case '0' : return 0;
				case '1' : return 1;
				case '2' : return 2;
				case '3' : return 3;
				case '4' : return 4;
				case '5' : return 5;
				case '6' : return 6;
				case '7' : return 7;
				case '8' : return 8;
				case '9' : return 9;
				default  : return INVALID_VALUE;
			}
		}

		/// <summary>
		/// Maps 0–18 to their digit sums, so 14 gives 5. 19 goes through 10 to give 1. Anything
		/// else, negatives included, gives INVALID_VALUE.
		/// </summary>
		internal static int Reduce(int value)
		{
			switch (value)
			{
				case 0:  return 0;
				case 1:  return 1;
				case 2:  return 2;
				case 3:  return 3;
				case 4:  return 4;
				case 5:  return 5;
				case 6:  return 6;
				case 7:  return 7;
				case 8:  return 8;
				case 9:  return 9;
				case 10: return 1;
				case 11: return 2;
				case 12: return 3;
				case 13: return 4;
				case 14: return 5;
				case 15: return 6;
				case 16: return 7;
				case 17: return 8;
				case 18: return 9;
				case 19: return Reduce(10);
				default: return INVALID_VALUE;
			}
		}



		internal static bool IsDefaultSeparator(char chr)
		{
			return (chr == '-' || chr == ' ');
		}

		internal static List<int> GetDigitList(string match)
		{
			return GetDigitList(match, HelperValidator.IsDefaultSeparator);
		}

		/// <summary>
		/// Drops every character the predicate marks as a separator and converts the rest to
		/// digits, so "12-3 4" gives [1,2,3,4]. Any other character returns null, and an empty
		/// string returns an empty list.
		/// </summary>
		internal static List<int> GetDigitList(string match, Func<char, bool> funcSeparatorCheck)
		{
			List<int> numbers = new List<int>();
		
			for (int i = 0, k = match.Length; i != k; i++)
			{
				char chr = match[i];
				if (!funcSeparatorCheck(chr))
				{
					int number = HelperValidator.GetDigit(chr);
					if (number == INVALID_VALUE)
					{
						return null;
					}

					numbers.Add(number);
				}
			}

			return numbers;
		}

		internal static bool MatchDigitRange(List<int> digitList, int startIndex, params int[] checkDigits)
		{
			if (digitList.Count >= checkDigits.Length + startIndex)
			{
				for (int i = 0, k = checkDigits.Length; i != k; i++)
				{
					if (digitList[startIndex + i] != checkDigits[i])
					{
						return false;
					}
				}
			}

			return true;
		}

		internal static readonly char[] DEFAULT_SEPARATORS = new[] { '-', ' ' };
		internal static readonly char[] NO_SEPARATORS = new char[0];
		internal static readonly char[] DASH_SEPARATOR = new[] { '-' };

		/// <summary>
		/// Sentinel for a non-digit or an out-of-range value. No parsed digit or digit sum can
		/// equal int.MinValue.
		/// </summary>
		internal const int INVALID_VALUE = int.MinValue;
	}
}
