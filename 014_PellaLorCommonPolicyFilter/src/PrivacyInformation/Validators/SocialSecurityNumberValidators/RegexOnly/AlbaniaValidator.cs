/*
 * Validator for a number shaped as nine digits followed by one letter, shown under the AL country
 * name. The parser shape is the whole test, since Validate accepts every match.
 */
using System.Windows.Forms;
using System;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    internal sealed class AlbaniaValidator : ISocialSecurityNumberValidator
    {
        private const String PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_AL = "([0-9]{9}[a-wA-W])";

        #region ISocialSecurityNumberValidator Members
        public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

        public IValidatorParser Parser
        {
            get
            {
                // No separators are allowed. '123456789A' matches, '123456789 A' fails in the
                // letter segment, and '123456789AB' fails because the end segment sees a second
                // letter.
                return new ValidatorParser(this,
                    new NumberValidatorParser(9),
                    new AlphaValidatorParser(1));
            }
        }

        #endregion ISocialSecurityNumberValidator Members

        #region IValidator Members
        /// <summary>
        /// A fresh Guid is built from the same string on each read, so the returned values compare
        /// equal.
        /// </summary>
        public Guid ValidatorGuid { get { return new Guid("{08C815EE-E5CC-4BC9-B00F-AC2449698B1D}"); } }

        public bool Validate(string match)
        {
            return true;
        }

        public string GetTitle(int languageID)
        {
            return CommonPhrases.GetCountryName(languageID, "AL");
        }

        public string IconCss { get { return "site-icon-flag-al"; } }
        #endregion IValidator Members
    }
}
