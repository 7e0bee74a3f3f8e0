using System;
using System.Collections.Generic;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.Precise
{
    /// <summary>
    /// Ten digits in groups of 3, 3 and 4, verified with a weighted mod 11 check digit.
    /// </summary>
    internal sealed class UnitedKingdomValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_GB =
            @"([0-9]{3}[ -]?[0-9]{3}[ -]?[0-9]{4})";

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

			// Null or any count other than ten digits is rejected.
			if ( digits != null && digits.Count == 10 )
			{
				// Weights run from 10 down to 2 over the first nine digits; for example
				// 1,2,3,4,5,6,7,8,9 gives 10+18+24+28+30+30+28+24+18 = 210.
				int rest = digits[0] * 10
					+ digits[1] * 9
					+ digits[2] * 8
					+ digits[3] * 7
					+ digits[4] * 6
					+ digits[5] * 5
					+ digits[6] * 4
					+ digits[7] * 3
					+ digits[8] * 2;

				// 210 % 11 = 1, so the weight is 10; for that input the number is rejected.
				int weight = 11 - ( rest % 11 );
				switch ( weight )
				{
					// A computed value of 10 cannot be written as a single check digit, so it is
					// invalid.
					case 10:
						return false;
					// A remainder of 0 gives 11, which maps to a check digit of 0.
					case 11:
						weight = 0;
						break;
				}
				int val = digits[9];
				return val == weight;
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
			get { return new Guid( "{117F5F4F-DB1C-4151-9BD3-CB94A8323732}" ); }
        }

        /// <summary>
        /// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
        /// </summary>
        public IValidatorParser Parser
        {
			get { return new ValidatorParser(
					this,
					NumberValidatorParser.CreateSequence( HelperValidator.DEFAULT_SEPARATORS, 3, 3, 4 ) );
				}
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-gb"; } }

		/// <summary>
		/// The title, based on ISO 3166-1 and the supported languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; to see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "GB" );
		}
            #endregion
    }
}
