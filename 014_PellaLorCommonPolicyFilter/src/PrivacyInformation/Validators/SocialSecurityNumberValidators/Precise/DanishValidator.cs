/*
 * Checks Danish ten-digit numbers. The first six characters must be a valid DDMMYY date, with 1900
 * tried before 2000. The ten digits then need a weighted sum divisible by 11, unless a space or
 * dash sits at index 6. The parser expects groups of 6 and 4 digits.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.Precise
{
	internal sealed class DanishValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_DA = @"([0-9]{6}[ -]?[0-9]{4})";

#endregion

		public bool Validate(string match)
		{
			if (HelperValidator.ValidateBirthDate_DDMMYY(match, 0))
			{
				List<int> digitList = HelperValidator.GetDigitList(match);
				if (digitList == null)
				{
					return false;
				}

				int digitCount = digitList.Count;

				if (digitCount == 10)
				{
					int checkSum = 0;

					// Weights by position are 4, 3, 2, 7, 6, 5, 4, 3, 2, 1.
					for (int i = 0; i != digitCount; i++)
					{
						switch (i)
						{
							case 0: checkSum += digitList[i] * 4; break;
							case 1: checkSum += digitList[i] * 3; break;
							case 2: checkSum += digitList[i] * 2; break;
							case 3: checkSum += digitList[i] * 7; break;
							case 4: checkSum += digitList[i] * 6; break;
							case 5: checkSum += digitList[i] * 5; break;
							case 6: checkSum += digitList[i] * 4; break;
							case 7: checkSum += digitList[i] * 3; break;
							case 8: checkSum += digitList[i] * 2; break;
							case 9: checkSum += digitList[i]; break;
						}
					}

					// Example: "0101001234" sums to 30, and 30 mod 11 is 8, so it is rejected.
					// "010100-1234" is accepted through the separator test.
					return (((checkSum % 11) == 0) || HelperValidator.IsDefaultSeparator(match[6]));
				}
			}

			return false;
		}

		public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_9; } }

		public Guid ValidatorGuid { get { return new Guid("{562F107D-FE59-4F3D-A03E-D67749EB4502}"); } }

		public IValidatorParser Parser
		{
			get
			{
				return
					(
						new ValidatorParser
						(
							this,
							NumberValidatorParser.CreateSequence(6, 4)
						)
					);
			}
		}

		public string IconCss { get { return "site-icon-flag-dk"; } }

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "DK");
		}

	}
}
