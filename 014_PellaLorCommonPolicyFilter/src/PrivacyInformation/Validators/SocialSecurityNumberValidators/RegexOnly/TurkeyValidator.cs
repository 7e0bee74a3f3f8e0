using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    /// <summary>
    /// Turkey: a bare run of thirteen digits, with no separators allowed.
    /// </summary>
    internal sealed class TurkeyValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        /// <summary>
        /// Because there are no separators, any thirteen-digit run in a message will match.
        /// </summary>
        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_TR =
            @"([0-9]{13})";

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
			// A single number segment of thirteen digits mirrors the regex exactly.
			get { return new ValidatorParser(
					this,
					new NumberValidatorParser( 13 ) );
				}
		}

		/// <summary>
		/// Unique Guid for this validator.
		/// </summary>
		public Guid ValidatorGuid
		{
			get { return new Guid( "{19CD1BCF-2224-4001-93A2-7C8FC2DC420A}" ); }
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
           // Always true; every pattern match is accepted at Precision_3.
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
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "TR" );
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-tr"; } }

            #endregion
    }
}
