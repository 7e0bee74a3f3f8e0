using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    /// <summary>
    /// Switzerland: four digit groups of 3, 2, 3 and 3 joined by dots, and nothing beyond the
    /// pattern is checked.
    /// </summary>
    internal sealed class SwitzerlandValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        /// <summary>
        /// Dots are required here, unlike the optional space or hyphen used by other countries; the
        /// parser below uses the same dot separator.
        /// </summary>
        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_CH =
            @"([0-9]{3}[.][0-9]{2}[.][0-9]{3}[.][0-9]{3})";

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
			get
			{
				// A local array, so each read of Parser gets its own separator set.
				char[] DOT_SEPARATOR = { '.' };
				return new ValidatorParser(
					this,
					NumberValidatorParser.CreateSequence( DOT_SEPARATOR, 3, 2, 3, 3 ) );
			}
		}

		/// <summary>
		/// Unique Guid for this validator.
		/// </summary>
		public Guid ValidatorGuid
		{
			get { return new Guid( "{2C5BAA1B-39FD-4189-B088-76907807DC00}" ); }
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
           // Always true, so precision stays at the low level Precision_3.
           return true;
        }

		/// <summary>
		/// The title, based on ISO 3166-1 and the supported languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; too see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "CH" );
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-ch"; } }

            #endregion
    }
}
