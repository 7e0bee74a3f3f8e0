/*
 * Configures CreditCardValidatorBase for a card type of 13 to 16 characters whose single digit
 * array is just 4, plus an icon file, CSS class, title and precision level.
 */
using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
    internal sealed class VisaValidator : CreditCardValidatorBase
    {
        private const int MIN_LENGTH = 13;
        private const int MAX_LENGTH = 16;
        public VisaValidator()
            : base(new Guid("{3C234F08-DBEA-4B54-A793-381EC7EA16B4}"), MIN_LENGTH, MAX_LENGTH, new[] { new[] { 4 } },
                    "visa.png", "site-icon-creditcard-visa", "Visa", ValidationPrecisionEnum.Precision_8)
        {
        }
    }
}
