using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    /// <summary>
    /// Accepts every match of the pattern, so a hit rests on the regex and the parser alone: nine
    /// digits followed by one letter.
    /// </summary>
    internal sealed class SriLankaValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        /// <summary>
        /// Nine digits then one letter of either case; the parser below must describe the same
        /// shape, nine digits with no separators and then one letter.
        /// </summary>
        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_LK =
            @"([0-9]{9}[a-zA-Z])";

        #endregion

        #region Implementation of requisite members

        /// <summary>
        /// Validates a regex social security number match.
        /// </summary>
        /// <param name="match">Match with the social security number regex for this country.</param>
        /// <returns>True if the social security number is valid, otherwise False.</returns>
        public bool Validate( string match )
        {
           // No check digit or date test is applied here, so any string the pattern matched counts
           // as valid.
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
            get { return new Guid( "{95F071B7-9183-41BF-8A0C-E7CF61F754FD}" ); }
        }

        /// <summary>
        /// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
        /// </summary>
        public IValidatorParser Parser
        {
			// A new parser is built on each read; its segment order must follow the regex, digits
			// first and the letter last.
			get { return new ValidatorParser(
					this,
					new NumberValidatorParser(9, HelperValidator.NO_SEPARATORS),
					new AlphaValidatorParser(1));
				}
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-lk"; } }

		/// <summary>
		/// The title, based on ISO 3166-1 and the support languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; too see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "LK" );
		}
            #endregion
    }
}
