/*
 * Validator for an 11-digit number shown under the EE country name. Any run the parser accepts is
 * reported, since Validate always returns true.
 */
using System;
using System.Windows.Forms;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.RegexOnly
{
    internal sealed class EstoniaValidator : ISocialSecurityNumberValidator
    {
        private const String PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_EE = "([0-9]{11})";

        #region ISocialSecurityNumberValidator Members
        public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_3; } }

        public IValidatorParser Parser
        {
            get
            {
                // Min and Max are both 11 and this single segment is the end parser, so only a run
                // of exactly 11 digits matches, possibly followed by '-' and a non-digit. The
                // separator list is consulted only by non-end segments.
                return new ValidatorParser(this, new NumberValidatorParser(11, 11, HelperValidator.DEFAULT_SEPARATORS));
            }
        }

        #endregion ISocialSecurityNumberValidator Members

        #region IValidator Members
        public Guid ValidatorGuid { get { return new Guid("{DA13DF99-712C-4290-8B5A-BF630B65B95D}"); } }

        public bool Validate(string match)
        {
            return true;
        }

        public string GetTitle(int languageID)
        {
            return CommonPhrases.GetCountryName(languageID, "EE");
        }

        public string IconCss { get { return "site-icon-flag-ee"; } }
        #endregion IValidator Members
    }
}
