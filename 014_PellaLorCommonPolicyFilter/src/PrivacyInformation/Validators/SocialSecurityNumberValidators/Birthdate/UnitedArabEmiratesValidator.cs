using System;
using System.Collections.Generic;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.Birthdate
{
    /// <summary>
    /// United Arab Emirates: a fixed 784 prefix, 4 digits, 7 digits and 1 digit; a year
    /// plausibility check is then applied.
    /// </summary>
    internal sealed class UnitedArabEmiratesValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        /// <summary>
        /// Literal 784 start; the three gaps between groups may each be a space or a hyphen.
        /// </summary>
        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_AE =
			@"(784[ -]?[0-9]{4}[ -]?[0-9]{7}[ -]?[0-9])";

        #endregion

        #region Implementation of requisite members

        /// <summary>
        /// Validates a regex social security number match.
        /// </summary>
        /// <param name="match">Match with the social security number regex for this country.</param>
        /// <returns>True if the social security number is valid, otherwise False.</returns>
		public bool Validate( string match )
		{
			// Separators are dropped here, so digit index 3 is the first digit after the 784
			// prefix in every spelling.
			List<int> digits = HelperValidator.GetDigitList( match );

			// The two digits after the prefix must be 19 or 20; for example 784-1985-... passes,
			// while 784-2185-... fails.
			if ( digits != null
				 && ( HelperValidator.MatchDigitRange( digits, 3, 1, 9 )
					  || HelperValidator.MatchDigitRange( digits, 3, 2, 0 ) ) )
			{
				return true;
			}
			return false;
		}

		#endregion

		#region Overrided Members

		public ValidationPrecisionEnum ValidationPrecision
        {
			get { return ValidationPrecisionEnum.Precision_5; }
        }

        /// <summary>
        /// Unique Guid for this validator.
        /// </summary>
        public Guid ValidatorGuid
        {
			get { return new Guid( "{5D15B8D0-2E07-425A-8E1F-C55AB5782D54}" ); }
        }

        /// <summary>
        /// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
        /// </summary>
        public IValidatorParser Parser
        {
			// The final single digit takes an empty separator array, so nothing may follow it; the
			// other segments allow default separators.
			get { return new ValidatorParser(
					this,
					new CustomSequenceValidatorParser( new char[] { '7', '8', '4' }, HelperValidator.DEFAULT_SEPARATORS ),
					new NumberValidatorParser( 4, 4, HelperValidator.DEFAULT_SEPARATORS ),
					new NumberValidatorParser( 7, 7, HelperValidator.DEFAULT_SEPARATORS ),
					new NumberValidatorParser( 1, 1, new char[0] ) );
				}
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-ae"; } }

		/// <summary>
		/// The title, based on ISO 3166-1 and the supported languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; to see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "AE" );
		}
            #endregion
    }
}
