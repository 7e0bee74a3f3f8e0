using System;
using System.Collections.Generic;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.Precise
{
    /// <summary>
    /// Sweden: six digits, an optional space or hyphen, then four digits; the date is checked and
    /// then a Luhn-style check digit.
    /// </summary>
    internal sealed class SwedenValidator : ISocialSecurityNumberValidator
    {
		#region Constants

		private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_SE =
	@"([0-9]{6}[ -]?[0-9]{4})";

		#endregion

		#region Implementation of requisite members

		/// <summary>
		/// Validates a regex social security number match.
		/// </summary>
		/// <param name="match">Match with the social security number regex for this country.</param>
		/// <returns>True if the social security number is valid, otherwise False.</returns>
		public bool Validate( string match )
		{
			// The first six digits must form a valid YYMMDD date, starting at offset 0, before the
			// checksum is even computed.
			if ( HelperValidator.ValidateBirthDate_YYMMDD( match, 0 ) )
			{
				List<int> digits = HelperValidator.GetDigitList( match );

				if ( digits == null )
				{
					return false;
				}

				int digitCount = digits.Count;
				// Any count other than ten digits falls through to false.
				if ( digitCount == 10 )
				{
					int sum = 0;
					// Runs over the nine payload digits only; the tenth is the check digit and is
					// compared afterwards.
					for ( int i = 0; i != digitCount - 1; i++ )
					{
						switch ( i )
						{
							case 0:
							case 2:
							case 4:
							case 6:
							case 8:
								// Even positions are doubled and reduced; for example 7 becomes
								// 14, which reduces to 1+4 = 5, assuming Reduce sums the digits.
								sum += HelperValidator.Reduce( digits[i] * 2 );
								break;
							case 1:
							case 3:
							case 5:
							case 7:
								sum += digits[i];
								break;
						}
					}
					int checkDigit = digits[9];
					int rest = sum % 10;

					// The mod 10 on the right maps a rest of 0 to a check digit of 0, not 10.
					return checkDigit == ( 10 - rest ) % 10;
				}
			}
			return false;
		}

		#endregion

		#region Overrided Members

		public ValidationPrecisionEnum ValidationPrecision
        {
			get { return ValidationPrecisionEnum.Precision_9; }
        }

        /// <summary>
        /// Unique Guid for this validator.
        /// </summary>
        public Guid ValidatorGuid
        {
			get { return new Guid( "{C9B12B0A-FF4D-4C17-B2A8-8287D1D63CB7}" ); }
        }

        /// <summary>
        /// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
        /// </summary>
        public IValidatorParser Parser
        {
			get { return new ValidatorParser(
					this,
					NumberValidatorParser.CreateSequence( 6, 4 ) );
				}
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-se"; } }

		/// <summary>
		/// The title, based on ISO 3166-1 and the support languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; too see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "SE" );
		}
            #endregion
    }
}
