/*
 * Configures CreditCardValidatorBase for one card type with a fixed GUID, a length of exactly 16,
 * three digit arrays (6,3,7 through 6,3,9), icon names, a title and a precision level.
 */
using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
	internal sealed class InstaPaymentValidator : CreditCardValidatorBase
	{
		private const int MIN_LENGTH = 16;
		private const int MAX_LENGTH = 16;
		public InstaPaymentValidator()
            : base(new Guid("{DBE4E823-5B25-454A-851C-30480C3E9FC4}"), MIN_LENGTH, MAX_LENGTH, new[] { new[] { 6, 3, 7 }, new[] { 6, 3, 8 }, new[] { 6, 3, 9 } },
					"instapayment.png", "site-icon-creditcard-instapayment", "InstaPayment", ValidationPrecisionEnum.Precision_8)
		{
		}
	}
}
