/*
 * Validator for a six-digit group followed by three or four digits, shown under the CZ country
 * name. The parser alone decides, since Validate returns true.
 */
using System;
using System.Windows.Forms;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    internal sealed class CzechRepublicValitor : ISocialSecurityNumberValidator
    {
        private const String PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_CZ = "([0-9]{6}[ /-]?[0-9]{3}[0-9]?";

        #region ISocialSecurityNumberValidator Members
        public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

        /// <summary>
        /// The first group may be followed by '-', '/' or ' '. The second, as the end segment,
        /// takes 3 or 4 digits, so '850101/1234' and '850101123' match, but '850101/12345' is
        /// rejected on its fifth digit.
        /// </summary>
        public IValidatorParser Parser { get { return new ValidatorParser(this, new NumberValidatorParser(6, new[] { '-', '/', ' ' }), new NumberValidatorParser(3, 4)); } }

        #endregion ISocialSecurityNumberValidator Members

        #region IValidator Members
        public Guid ValidatorGuid { get { return new Guid("{1FAFC327-EB1F-4BDF-86F3-5DC54B7F9EE2}"); } }

        public bool Validate(string match)
        {
            return true;
        }

        public string GetTitle(int languageID)
        {
            return CommonPhrases.GetCountryName(languageID, "CZ");
        }

        public string IconCss { get { return "site-icon-flag-cz"; } }
        #endregion IValidator Members
    }
}
