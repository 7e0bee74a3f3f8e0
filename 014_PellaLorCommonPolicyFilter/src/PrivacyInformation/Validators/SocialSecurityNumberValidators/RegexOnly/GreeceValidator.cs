/*
 * Describes a Greek number by shape only: one letter followed by six digits. Validate accepts
 * every match, so only the parser decides what is found. Results are reported at Precision_3.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	internal sealed class GreeceValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_GR = @"(.[0-9]{6})";

#endregion

		public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

		public IValidatorParser Parser
		{
			get
			{
				// The first position accepts only Greek letters, upper and lower case plus final
				// sigma. This is narrower than the regex's leading dot, which matches any
				// character.
				return
					(
						new ValidatorParser
						(
							this,
							new SpecificValidatorParser(1, new[]{'Α','α','Β','β','Γ','γ','Δ','δ','Ε','ε','Ζ','ζ','Η','η','Θ','θ','Ι','ι','Κ','κ','Λ','λ','Μ','μ','Ν','ν','Ξ','ξ','Ο','ο','Π','π','Ρ','ρ','Σ','σ','ς','Τ','τ','Υ','υ','Φ','φ','Χ','χ','Ψ','ψ','Ω','ω'}), new NumberValidatorParser(6)
						)
					);
			}
		}

		public Guid ValidatorGuid { get { return new Guid("{72E739D1-937D-4E2F-8DA5-BA972EEA36C1}"); } }

		public bool Validate(string match)
		{
			return true;
		}

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "GR");
		}

		public string IconCss { get { return "site-icon-flag-gr"; } }

	}
}
