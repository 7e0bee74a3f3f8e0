/*
 * Describes a Hungarian number by shape only: a leading 1 or 2, six digits, then four digits.
 * Validate accepts every match, so the parser's layout alone decides acceptance.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	internal sealed class HungaryValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_HU = @"([12][0-9]{6}[ -]?[0-9]{4})";

#endregion

		public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

		public IValidatorParser Parser
		{
			get
			{
				return
					(
						new ValidatorParser
						(
							this,
							new SpecificValidatorParser(1, new[]{'1','2'}, HelperValidator.NO_SEPARATORS), new NumberValidatorParser(6, HelperValidator.DEFAULT_SEPARATORS), new NumberValidatorParser(4)
						)
					);
			}
		}

		public Guid ValidatorGuid { get { return new Guid("{16A73AF1-7F88-4E1A-8213-5AFCDDD80137}"); } }

		public bool Validate(string match)
		{
			return true;
		}

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "HU");
		}

		public string IconCss { get { return "site-icon-flag-hu"; } }

	}
}
