/*
 * Checks Chinese 18-character numbers. An eight-digit YYYYMMDD birth date must follow the first
 * six digits. A weighted sum of the first 17 digits, taken modulo 11, selects the required final
 * character, which is a digit or X. The parser accepts groups of 6, 4, 2, 2 and 3 digits, then one
 * digit or x/X with nothing after it.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.Precise
{
	internal sealed class ChineseValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_CN = @"([0-9]{6}[ .-]?[0-9]{4}[ -]?[0-9]{2}[ -]?[0-9]{2}[ .-]?[0-9]{3}[ .-]?[0-9xX])";

#endregion

		public bool Validate(string match)
		{
			// The date starts at index 6, or at 7 when index 6 holds a non-digit after the first
			// six digits. A match shorter than seven characters makes this indexing throw.
			if (HelperValidator.ValidateBirthDate_YYYYMMDD(match, HelperValidator.GetDigit(match[6]) == HelperValidator.INVALID_VALUE ? 7 : 6))
			{
				List<int> list = HelperValidator.GetDigitList(match);
				if (list != null)
				{
					int length = list.Count;

					switch(length)
					{
						case 17:
						case 18:
						{
							// Weights for digits 0–16 are 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10,
							// 5, 8, 4, 2.
							int checkSum =
							(
								list[0] *  7 + list[ 1] *  9 + list[ 2] * 10 + list[ 3] * 5 +
								list[4] *  8 + list[ 5] *  4 + list[ 6] *  2 + list[ 7] * 1 +
								list[8] *  6 + list[ 9] *  3 + list[10] *  7 + list[11] * 9 +
								list[12] * 10 + list[13] *  5 + list[14] *  8 + list[15] * 4 +
								list[16] *  2
							);
														
							// The expected character is compared with the last character of the
							// raw match, not with an entry of the digit list.
							char lastChar = match[match.Length - 1];

							// Example: a sum of 134 gives 134 mod 11 = 2, so the last character
							// must be X or x. Remainder 0 needs '1', 1 needs '0', and 3 to 10 need
							// '9' down to '2'.
							switch(checkSum % 11)
							{
								case  0: return (lastChar == '1');
								case  1: return (lastChar == '0');
								case  2: return (lastChar == 'X' || lastChar == 'x');
								case  3: return (lastChar == '9');
								case  4: return (lastChar == '8');
								case  5: return (lastChar == '7');
								case  6: return (lastChar == '6');
								case  7: return (lastChar == '5');
								case  8: return (lastChar == '4');
								case  9: return (lastChar == '3');
								case 10: return (lastChar == '2');
							}
						}
						break;
					}
				}
			}

			return false;
		}

		public Guid ValidatorGuid { get { return new Guid("{DB82A7C2-68E5-41AE-B1B1-15B973CB5FAC}"); } }

		public IValidatorParser Parser
		{
			get
			{
				// Dot, dash and space may follow the 6-, 2- and 3-digit groups, and only dash or
				// space may follow the 4-digit and first 2-digit groups.
				char[] dashAlternatives = new[]{'-', '.', ' '};

				return
				(
					new ValidatorParser
					(
						this,
						new NumberValidatorParser(6, dashAlternatives), new NumberValidatorParser(4, HelperValidator.DEFAULT_SEPARATORS), new NumberValidatorParser(2, HelperValidator.DEFAULT_SEPARATORS), new NumberValidatorParser(2, dashAlternatives), new NumberValidatorParser(3, dashAlternatives), new SpecificValidatorParser(1, new [] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'x', 'X' }, HelperValidator.NO_SEPARATORS)
					)
				);
			}
		}

		public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_9; } }

		public string IconCss { get { return "site-icon-flag-cn"; } }

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "CN");
		}

	}
}
