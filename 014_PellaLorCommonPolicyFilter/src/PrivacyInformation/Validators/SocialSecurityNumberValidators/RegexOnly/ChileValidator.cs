/*
 * Describes a Chilean number by shape only: two digits, two or three digits, three digits, then a
 * final digit or K. Validate accepts every match, so acceptance rests on the parser layout.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	internal sealed class ChileValidator : ISocialSecurityNumberValidator
	{

#region Regex

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_CL = @"([0-9]{2}[ .-]?[0-9]{2,3}[ .-]?[0-9]{3}[ .-]?[kK0-9])";

#endregion

		public bool Validate(string match)
		{
			return true;
		}

		public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

		public Guid ValidatorGuid { get { return new Guid("{A6BA12BB-D394-4B6D-BF44-487B67C08E6E}"); } }

		public IValidatorParser Parser
		{
			get
			{
				// Dash, dot or space may follow each numeric group, matching the regex's optional
				// [ .-] gaps.
				char[] dashAlternatives = new[] { '-', '.', ' ' };

				return
					(
						new ValidatorParser
						(
							this,
							new NumberValidatorParser(2, dashAlternatives), new NumberValidatorParser(2, 3, dashAlternatives), new NumberValidatorParser(3, dashAlternatives), new SpecificValidatorParser(1, new[] {'K','k','0','1','2','3','4','5','6','7','8','9' })
						)
					);
			}
		}

		public string IconCss { get { return "site-icon-flag-cl"; } }

		public string GetTitle(int languageID)
		{
			return CommonPhrases.GetCountryName(languageID, "CL");
		}

	}
}
