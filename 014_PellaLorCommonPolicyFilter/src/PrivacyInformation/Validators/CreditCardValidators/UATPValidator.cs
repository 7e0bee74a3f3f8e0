/*
 * Configures CreditCardValidatorBase for a card type of exactly 15 characters whose only digit
 * array is the single digit 1, plus an icon, a title and a precision level.
 */
using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
	internal sealed class UATPValidator : CreditCardValidatorBase
	{
		private const int MIN_LENGTH = 15;
		private const int MAX_LENGTH = 15;
		public UATPValidator()
            : base(new Guid("{3E1311CC-76CC-4B41-849D-CCBD40872A90}"), MIN_LENGTH, MAX_LENGTH, new[] { new[] { 1 } },
					"uatp.png", "site-icon-creditcard-uatp", "Universal Air Travel Plan", ValidationPrecisionEnum.Precision_8)
		{
		}
	}
}
