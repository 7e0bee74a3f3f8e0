using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    /// <summary>
    /// Taiwan: one letter followed by nine digits, accepted on the pattern alone.
    /// </summary>
    internal sealed class TaiwanValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        /// <summary>
        /// The letter comes first here, the reverse of Sri Lanka; the parser order below has to
        /// match.
        /// </summary>
        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_TW =
            @"([a-zA-Z][0-9]{9})";

        #endregion

        #region Implementation of requisite members

        /// <summary>
        /// Validates a regex social security number match.
        /// </summary>
        /// <param name="match">Match with the social security number regex for this country.</param>
        /// <returns>True if the social security number is valid, otherwise False.</returns>
        public bool Validate( string match )
        {
            // No check on the letter or the digits; every match of the pattern is reported.
            return true;
        }

        #endregion

		#region Overrided Members

		public ValidationPrecisionEnum ValidationPrecision
		{
			get { return ValidationPrecisionEnum.Precision_3; }
		}

		/// <summary>
		/// Unique Guid for this validator.
		/// </summary>
		public Guid ValidatorGuid
		{
			get { return new Guid( "{C9C1CBF4-6863-4E74-81EF-4AFCF6F53BFC}" ); }
		}

		/// <summary>
		/// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
		/// </summary>
		public IValidatorParser Parser
		{
			// The letter segment is placed before the number segment to mirror the regex.
			get { return new ValidatorParser(
					this,
					new AlphaValidatorParser( 1 ),
					new NumberValidatorParser( 9 ) );
				}
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-tw"; } }

		/// <summary>
		/// The title, based on ISO 3166-1 and the support languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; too see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "TW" );
		}
            #endregion
    }
}
