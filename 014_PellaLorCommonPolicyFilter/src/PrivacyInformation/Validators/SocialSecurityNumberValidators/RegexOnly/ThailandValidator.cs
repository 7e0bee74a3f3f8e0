using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    /// <summary>
    /// Thailand: thirteen digits in groups of 1, 4, 5, 2 and 1, each gap optionally a space or a
    /// hyphen.
    /// </summary>
    internal sealed class ThailandValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        /// <summary>
        /// Group widths must stay in step with the CreateSequence arguments 1, 4, 5, 2, 1 below.
        /// </summary>
        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_TH =
            @"([0-9][ -]?[0-9]{4}[ -]?[0-9]{5}[ -]?[0-9]{2}[ -]?[0-9])";

        #endregion

        #region Implementation of requisite members

        /// <summary>
        /// Validates a regex social security number match.
        /// </summary>
        /// <param name="match">Match with the social security number regex for this country.</param>
        /// <returns>True if the social security number is valid, otherwise False.</returns>
        public bool Validate( string match )
        {
            // Accepts every match; no checksum is applied to the thirteenth digit.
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
			get { return new Guid( "{ED461028-3CC2-4152-8A83-A1871DCD2E90}" ); }
		}

		/// <summary>
		/// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
		/// </summary>
		public IValidatorParser Parser
		{
			get { return new ValidatorParser(
					this,
					NumberValidatorParser.CreateSequence( 1, 4, 5, 2, 1 ) );
				}
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-th"; } }

		/// <summary>
		/// The title, based on ISO 3166-1 and the support languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; too see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "TH" );
		}
            #endregion
    }
}
