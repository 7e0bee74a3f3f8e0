/*
 * Describes a Bosnia and Herzegovina number by shape only. Validate accepts every match, so only
 * the digit grouping decides. The parser splits input into groups of 7, 2, 3 and 1 digits,
 * mirroring the regex, whose gaps may each hold a space or dash.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	internal sealed class BosniaHerzegovinaValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_BA = @"([0-9]{7}[ -]?[0-9]{2}[ -]?[0-9]{3}[ -]?[0-9])";

#endregion

		/// <summary>
		/// No date or checksum test is made, and any string returns true.
		/// </summary>
		public bool Validate(string match)
		{
			return true;
		}

		public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

		public Guid ValidatorGuid { get { return new Guid("{7199E85E-5FDD-40A4-8B58-5CEA839BED4E}"); } }

		public IValidatorParser Parser
		{
			get
			{
				return
					(
						new ValidatorParser
						(
							this,
							NumberValidatorParser.CreateSequence(7, 2, 3, 1)
						)
					);
			}
		}

		public string IconCss { get { return "site-icon-flag-ba"; } }

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "BA");
		}

	}
}
