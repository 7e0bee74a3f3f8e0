/*
 * Configures CreditCardValidatorBase for one card type: lengths 16 through 19, a single digit
 * array 6,3,6, an icon file and CSS class, a title and a precision level.
 */
using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
	internal sealed class InterPaymentValidator : CreditCardValidatorBase
	{
		private const int MIN_LENGTH = 16;
		private const int MAX_LENGTH = 19;
		public InterPaymentValidator()
            : base(new Guid("{0C1E2ACB-1DDC-47F7-8460-80F778C1559D}"), MIN_LENGTH, MAX_LENGTH, new[] { new[] { 6, 3, 6 } },
					"interpayment.png", "site-icon-creditcard-interpayment", "InterPayment", ValidationPrecisionEnum.Precision_8)
		{
		}
	}
}
