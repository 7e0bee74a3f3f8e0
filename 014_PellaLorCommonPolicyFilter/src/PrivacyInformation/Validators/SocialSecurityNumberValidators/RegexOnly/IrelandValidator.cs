/*
 * Describes an Irish number by shape only: seven digits, a T, and an optional A, with no
 * separators anywhere. Validate accepts every match, so the parser layout alone decides.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	internal sealed class IrelandValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_IE = @"([0-9]{7}[tT][aA]?)";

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
							new NumberValidatorParser(7, HelperValidator.NO_SEPARATORS), new SpecificValidatorParser(1, new[] { 'T', 't' }, HelperValidator.NO_SEPARATORS), new SpecificValidatorParser(0, 1, new[] { 'A', 'a' }, HelperValidator.NO_SEPARATORS)
						)
					);
			}
		}

		public Guid ValidatorGuid { get { return new Guid("{782FCEFF-59EB-4978-AC95-0D97F998191E}"); } }

		public bool Validate(string match)
		{
			return true;
		}

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "IE");
		}

		public string IconCss { get { return "site-icon-flag-ie"; } }

	}
}
