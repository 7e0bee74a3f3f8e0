/*
 * Describes a Canadian number by shape only: three groups of three digits, in the regex and in the
 * parser. Validate accepts every match, and the result is reported at Precision_3, as for the
 * other shape-only validators here.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	internal sealed class CanadaValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_CA = @"([0-9]{3}[ -]?[0-9]{3}[ -]?[0-9]{3})";

#endregion

		/// <summary>
		/// No checksum is computed, so any input passes.
		/// </summary>
		public bool Validate(string match)
		{
			return true;
		}

		public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

		public Guid ValidatorGuid { get { return new Guid("{1CECC413-531B-4C21-9EBA-99C195D95DCC}"); } }

		public IValidatorParser Parser
		{
			get
			{
				return
					(
						new ValidatorParser
						(
							this, NumberValidatorParser.CreateSequence(3, 3, 3)
						)
					);
			}
		}

		public string IconCss { get { return "site-icon-flag-ca"; } }

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "CA");
		}

	}
}
