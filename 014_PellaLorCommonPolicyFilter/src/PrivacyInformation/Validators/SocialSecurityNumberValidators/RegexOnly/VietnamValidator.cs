using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
	/// <summary>
	/// Viet Nam http://en.wikipedia.org/wiki/Identity_document#Viet_Nam
	/// 
	/// Nine digits (no letters)
	/// 
	/// Regex: ([0-9]{3}[ -]?[0-9]{3}[ -]?[0-9]{3})
	/// Example: 999 999 999
	/// </summary>
    internal sealed class VietnamValidator : ISocialSecurityNumberValidator
    {
        #region Constants

        private const string PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_VN =
            @"([0-9]{3}[ -]?[0-9]{3}[ -]?[0-9]{3})";

        #endregion

        #region Implementation of requisite members

        /// <summary>
        /// Validates a regex social security number match.
        /// </summary>
        /// <param name="match">Match with the social security number regex for this country.</param>
        /// <returns>True if the social security number is valid, otherwise False.</returns>
        public bool Validate( string match )
        {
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
			get { return new Guid( "{48522089-2081-4F20-ACFC-8CA968A1131C}" ); }
		}

		/// <summary>
		/// <see cref="PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers.IValidatorParser.Parser"/>
		/// </summary>
		public IValidatorParser Parser
		{
			get { return new ValidatorParser(
					this,
					NumberValidatorParser.CreateSequence( 3, 3, 3 ) );
				}
		}

		/// <summary>
		/// The (optional) CSS class that based on this country.
		/// </summary>
		public string IconCss { get { return "site-icon-flag-vn"; } }

		/// <summary>
		/// The title, based on ISO 3166-1 and the support languages
		/// 
		/// NOTE: ISO 3166-1 is only the basic guidelines; too see the full list in English: http://en.wikipedia.org/wiki/ISO_3166-1
		/// </summary>
		/// <param name="languageID">Language identifier for the returned name.</param>
		/// <returns>The full name of the current country.</returns>
		public string GetTitle( int languageID )
		{
			return Resources.Text.CommonPhrases.GetCountryName( languageID, "VN" );
		}
            #endregion
    }
}
