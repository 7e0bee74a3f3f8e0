using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    /// <summary>
    /// Ukraine - http://en.wikipedia.org/wiki/Taxpayer_identification_number
    /// 
    /// First nine digits are a serial number and the last digit is a single check-sum number.
    /// 
    /// Regex: ([0-9]{10})
    /// Example: 1332106267
    /// </summary>
    internal sealed class UkraineValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        /// <summary>
        /// The class summary describes a check digit, but Validate does not compute one; ten digits
        /// are enough.
        /// </summary>
        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_UA =
            @"([0-9]{10})";

        #endregion

		#region Overrided Members

		public ValidationPrecisionEnum ValidationPrecision
		{
			get { return ValidationPrecisionEnum.Precision_3; }
		}

		/// <summary>
		/// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
		/// </summary>
		public IValidatorParser Parser
		{
			// One ten-digit segment with no separator groups.
			get { return new ValidatorParser(
					this,
					new NumberValidatorParser( 10 ) );
				}
		}

		/// <summary>
		/// Unique Guid for this validator.
		/// </summary>
		public Guid ValidatorGuid
		{
			get { return new Guid( "{B45B68BA-E629-4BC0-B770-12A331B75222}" ); }
		}

		#endregion

		#region Implementation of requisite members

		/// <summary>
		/// Validates a regex social security number match.
		/// </summary>
		/// <param name="match">Match with the social security number regex for this country.</param>
		/// <returns>True if the social security number is valid, otherwise False.</returns>
		public bool Validate( string match )
        {
           // Always true, so any ten-digit run in the text is reported.
           return true;
        }

		/// <summary>
		/// The title, based on ISO 3166-1 and the support languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; to see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "UA" );
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-ua"; } }

            #endregion
    }
}
