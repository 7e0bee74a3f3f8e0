/*
 * Describes an Icelandic number by shape only: six digits, an optional space or dash in the regex,
 * then four digits. Validate accepts every match, and no date or checksum test is made.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	internal sealed class IcelandValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_IS = @"([0-9]{6}[ -]?[0-9]{4})";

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
							NumberValidatorParser.CreateSequence(6, 4)
						)
					);
			}
		}

		public Guid ValidatorGuid { get { return new Guid("{63A6E3A5-C900-43F9-B773-88B06CDDDEFB}"); } }

		public bool Validate(string match)
		{
			return true;
		}

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "IS");
		}

		/// <summary>
		/// CSS class for the flag icon shown next to matches of this validator.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-is"; } }

	}
}
