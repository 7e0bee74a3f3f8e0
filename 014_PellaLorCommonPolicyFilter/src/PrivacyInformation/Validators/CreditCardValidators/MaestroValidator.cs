/*
 * Configures CreditCardValidatorBase for a card type of 16 to 19 characters. It supplies nine
 * four-digit arrays beginning 5,0 or 5,8 or 6,3 or 6,7, along with icon names, a title and a
 * precision level.
 */
using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
	internal sealed class MaestroValidator : CreditCardValidatorBase
	{
		private const int MIN_LENGTH = 16;
		private const int MAX_LENGTH = 19;
		public MaestroValidator()
            : base(new Guid("{815B748D-3F83-4C76-B391-08E5C10CFAC2}"), MIN_LENGTH, MAX_LENGTH, new[] { new[] { 5, 0, 1, 8 }, new[] { 5, 0, 2, 0 },
					new[] { 5, 0, 3, 8 }, new[] { 5, 8, 9, 3 }, new[] { 6, 3, 0, 4 }, new[] { 6, 7, 5, 9 },
					new[] { 6, 7, 6, 1 }, new[] { 6, 7, 6, 2 }, new[] { 6, 7, 6, 3 }
				}, "maestro.png", "site-icon-creditcard-maestro", "Maestro", ValidationPrecisionEnum.Precision_8)
		{
		}
	}
}
