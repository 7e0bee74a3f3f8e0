/*
 * Validator for an 11-digit number split into groups of 2, 8 and 1, shown under the AR country
 * name. Any text the parser accepts is reported, since Validate returns true.
 */
using System.Windows.Forms;
using System;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    internal sealed class ArgentinaValidator : ISocialSecurityNumberValidator
    {
        private const String PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_AR = "([0-9]{2}[ -]?[0-9]{8}[ -]?[0-9])";

        #region ISocialSecurityNumberValidator Members
        public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

        /// <summary>
        /// CreateSequence lets a default separator follow the first two segments. Both
        /// '20-12345678-9' and '20123456789' fit when '-' is among those separators, while a
        /// twelfth digit fails the end check.
        /// </summary>
        public IValidatorParser Parser { get { return new ValidatorParser(this, NumberValidatorParser.CreateSequence(2, 8, 1)); } }

        #endregion ISocialSecurityNumberValidator Members

        #region IValidator Members
        public Guid ValidatorGuid { get { return new Guid("{B8D43379-A52E-4101-ABF8-582121AE90E5}"); } }

        public bool Validate(string match)
        {
            return true;
        }

        public string IconCss { get { return "site-icon-flag-ar"; } }

        public string GetTitle(int languageID)
        {
            return CommonPhrases.GetCountryName(languageID, "AR");
        }
        #endregion IValidator Members
    }
}
