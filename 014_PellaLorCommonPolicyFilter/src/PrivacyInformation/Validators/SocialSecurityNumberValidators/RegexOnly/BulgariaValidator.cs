/*
 * Validator for a 10-digit number grouped as 6, 3 and 1 digits, shown under the BG country name.
 * Matching is done entirely by the parser, because Validate accepts everything.
 */
using System;
using System.Windows.Forms;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    internal sealed class BulgariaValidator : ISocialSecurityNumberValidator
    {
        private const String PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_BG = "([0-9]{6}[ -]?[0-9]{3}[ -]?[0-9]{1})";

        #region ISocialSecurityNumberValidator Members
        public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

        /// <summary>
        /// Each segment reads exactly its count. '850101 123 4' and '8501011234' both match when '
        /// ' is a default separator, while '850101 12 34' fails in the second segment, which reads
        /// only two digits.
        /// </summary>
        public IValidatorParser Parser { get { return new ValidatorParser(this, NumberValidatorParser.CreateSequence(6, 3, 1)); } }

        #endregion ISocialSecurityNumberValidator Members

        #region IValidator Members
        public Guid ValidatorGuid { get { return new Guid("{7CE8CC65-A8E7-49A6-8DBA-5CE38BE975C2}"); } }

        public bool Validate(string match)
        {
            return true;
        }

        public string GetTitle(int languageID)
        {
            return CommonPhrases.GetCountryName(languageID, "BG");
        }

        public string IconCss { get { return "site-icon-flag-bg"; } }
        #endregion IValidator Members
    }
}
