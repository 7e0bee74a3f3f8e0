/*
 * Describes a validator for a nine-digit number labelled with the BH country name. Its parser
 * finds exactly nine consecutive digits, and Validate then passes the match to
 * HelperValidator.ValidateBirthDate_YYMM, so a candidate must pass both steps to be reported.
 */
using System.Windows.Forms;
using System;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators.Birthdate
{
    internal sealed class BahrainValidator : ISocialSecurityNumberValidator
    {
        private const String PREDEFINED_REGEX_SOCIAL_SECURITY_NUMBER_BH = "([0-9]{9})";

        #region ISocialSecurityNumberValidator Members
        public ValidationPrecisionEnum ValidationPrecision { get { return ValidationPrecisionEnum.Precision_5; } }
        #endregion ISocialSecurityNumberValidator Members


        #region IValidator Members
        public Guid ValidatorGuid { get { return new Guid("{38EB3083-D620-4201-9B69-58CB00A0A427}"); } }

        public bool Validate(string match)
        {
            // The match is the text ParseMain cut from the scanner, and 0 is passed unchanged as
            // the second argument.
            return HelperValidator.ValidateBirthDate_YYMM(match, 0);
        }

        public IValidatorParser Parser
        {
            // A new parser is built on each read. As the only segment it becomes the end parser,
            // so a tenth digit rejects the match.
            get { return new ValidatorParser(this, new NumberValidatorParser(9, 9, HelperValidator.DEFAULT_SEPARATORS)); }
        }

        public string IconCss { get { return "site-icon-flag-bh"; } }

        public string GetTitle(int languageID)
        {
            return CommonPhrases.GetCountryName(languageID, "BH");
        }
        #endregion IValidator Members
    }
}
