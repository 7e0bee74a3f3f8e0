using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	internal sealed class MontenegroValidator : ISocialSecurityNumberValidator
	{
		/// <summary>
		/// Matches exactly thirteen consecutive digits, with no separators allowed.
		/// </summary>
		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_ME = @"([0-9]{13})";

		/// <summary>
		/// Gets the Validator's precision, i.e. way of judggin whether the number is valid or not.
		/// </summary>
		public ValidationPrecisionEnum ValidationPrecision
		{
			get
			{
				return ValidationPrecisionEnum.Precision_3;
			}
		}

		/// <summary>
		/// Gets the instance of the Validator's Parser.
		/// </summary>
		public IValidatorParser Parser
		{
			get
			{
				// A new parser is built on every read, bound to this validator and to a 13-digit
				// number parser, so callers should not expect the same instance twice.
				return new ValidatorParser( this, new NumberValidatorParser( 13 ) );
			}
		}

		/// <summary>
		/// Gets the Validator's Id.
		/// </summary>
		public Guid ValidatorGuid
		{
			// The id is fixed and must stay unchanged, since it identifies this validator.
			get { return new Guid( "{0B74B5B4-E94B-4434-9E92-2EF4268F5BBF}" ); }
		}

		/// <summary>
		/// Validates the specific Validator logic on the given <paramref name="match"/>.
		/// </summary>
		/// <param name="match"></param>
		/// <returns></returns>
		public bool Validate( string match )
		{
			// No checksum or date check is applied here, so any string handed in is accepted; the
			// 13-digit shape is the only filter, enforced by the regex and the parser.
			return true;
		}

		/// <summary>
		/// Returns the Validator's title in the given language. Example: Czech Passport number.
		/// </summary>
		/// <param name="languageID">The id of the language.</param>
		/// <returns>The validator's title in the given language.</returns>
		public string GetTitle( int languageID )
		{
			// The title is the localized country name for the code "ME".
			return CommonPhrases.GetCountryName( languageID, "ME" );
		}

		/// <summary>
		/// Gets the Icon's css class name.
		/// </summary>
		public string IconCss
		{
			get
			{
				return "site-icon-flag-me";
			}
		}
	}
}
