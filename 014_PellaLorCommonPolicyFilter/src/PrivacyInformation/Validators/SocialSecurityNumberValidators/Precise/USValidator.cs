using System;
using System.Collections.Generic;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.Precise
{
	/// <summary>
	/// United States - http://en.wikipedia.org/wiki/Social_security_number
	/// 
	/// Nine digits (US-SSN)
	/// 
	/// Regex: ([0-9]{3}[ -]?[0-9]{2}[ -]?[0-9]{4})
	/// Example: 999 99 9999
	/// </summary>
    internal sealed class USValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_US =
            @"([0-9]{3}[ -]?[0-9]{2}[ -]?[0-9]{4})";

        #endregion

		#region Implementation of requisite members

		/// <summary>
		/// Validates a regex social security number match.
		/// </summary>
		/// <param name="match">Match with the social security number regex for this country.</param>
		/// <returns>True if the social security number is valid, otherwise False.</returns>
		public bool Validate( string match )
		{
			List<int> digits = HelperValidator.GetDigitList( match );

			// Rejects a first digit of 9, an area of 666 or 000, a group of 00 and a serial of
			// 0000; indices follow the 3-2-4 layout once separators are removed.
			if ( digits != null && digits.Count == 9
				 && digits[0] != 9
				 && !HelperValidator.MatchDigitRange( digits, 0, 6, 6, 6 )
				 && !HelperValidator.MatchDigitRange( digits, 0, 0, 0, 0 )
				 && !HelperValidator.MatchDigitRange( digits, 3, 0, 0 )
				 && !HelperValidator.MatchDigitRange( digits, 5, 0, 0, 0, 0 ) )
			{
				return true;
			}
			return false;
		}

		#endregion

		#region Overrided Members

		public ValidationPrecisionEnum ValidationPrecision
        {
			get { return ValidationPrecisionEnum.Precision_7; }
        }
      
        /// <summary>
        /// Unique Guid for this validator.
        /// </summary>
        public Guid ValidatorGuid
        {
			get { return new Guid( "{0F0F3369-2EDE-430F-906C-0FA92C760E43}" ); }
        }

        /// <summary>
        /// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
        /// </summary>
        public IValidatorParser Parser
        {
			get { return new ValidatorParser(
					this,
					NumberValidatorParser.CreateSequence( 3, 2, 4 ) );
				}
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-us"; } }

		/// <summary>
		/// The title, based on ISO 3166-1 and the supported languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; too see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "US" );
		}
            #endregion
    }
}
