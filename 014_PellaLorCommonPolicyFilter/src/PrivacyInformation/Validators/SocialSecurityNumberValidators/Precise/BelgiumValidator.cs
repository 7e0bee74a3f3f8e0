/*
 * Checks Belgian eleven-digit numbers. The first six characters must form a valid YYMMDD date. The
 * last two digits must equal 97 minus the first nine digits modulo 97, tried on the nine digits as
 * they stand and again with a leading 2. Either match accepts. The parser splits input into groups
 * of 6, 3 and 2 digits, like the regex.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.Precise
{
	internal sealed class BelgiumValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_BE = @"([0-9]{6}[ -]?[0-9]{3}[ -]?[0-9]{2})";

#endregion

		public bool Validate(string match)
		{
			if (HelperValidator.ValidateBirthDate_YYMMDD(match, 0))
			{
				List<int> list = HelperValidator.GetDigitList(match);
				if ((list != null) && (list.Count == 11))
				{
					// Example: for "850317-123-09", 850317123 mod 97 is 88, and 97 − 88 = 9, so
					// the check digits 09 pass.
					int reqValue = list[9] * 10 + list[10];

					return
						(
							ModulusFunction(GetTotalValue(list, 0)) == reqValue ||
							ModulusFunction(GetTotalValue(list, 2)) == reqValue
						);
				}
			}

			return false;
		}

		public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_9; } }

		public IValidatorParser Parser
		{
			get
			{
				return
					(
						new ValidatorParser
						(
							this,
							NumberValidatorParser.CreateSequence(6, 3, 2)
						)
					);
			}
		}

		public Guid ValidatorGuid { get { return new Guid("{572ED384-2E37-47BC-A83C-4AAD88B0889B}"); } }

		/// <summary>
		/// The result lies in 1..97, so a remainder of 0 requires check digits 97.
		/// </summary>
		private static long ModulusFunction(long value)
		{
			return (97 - (value % 97));
		}

		/// <summary>
		/// Builds a ten-character number from yearAdd and digits 0–8. yearAdd 0 leaves the value
		/// unchanged, and yearAdd 2 adds 2,000,000,000, which a long holds without overflow.
		/// </summary>
		private static long GetTotalValue(List<int> digitList, int yearAdd)
		{
			StringBuilder strBuilder = new StringBuilder(10);

			strBuilder
				.Append(GetCharDigit(yearAdd))
				.Append(GetCharDigit(digitList[0]))
				.Append(GetCharDigit(digitList[1]))
				.Append(GetCharDigit(digitList[2]))
				.Append(GetCharDigit(digitList[3]))
				.Append(GetCharDigit(digitList[4]))
				.Append(GetCharDigit(digitList[5]))
				.Append(GetCharDigit(digitList[6]))
				.Append(GetCharDigit(digitList[7]))
				.Append(GetCharDigit(digitList[8]))
				;

			return long.Parse(strBuilder.ToString());
		}

		private static char GetCharDigit(int digit)
		{
			return (char)('0' + digit);
		}

		public string IconCss { get { return "site-icon-flag-be"; } }

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "BE");
		}

	}
}
