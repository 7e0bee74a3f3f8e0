/*
 * Configures CreditCardValidatorBase for a 16-character card type with six digit arrays. Five have
 * four digits and one, 4,1,7,5,0,0, has six, so the arrays handed to the base need not share a
 * length.
 */
using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
	internal sealed class VisaElectronValidator : CreditCardValidatorBase
	{
		private const int MIN_LENGTH = 16;
		private const int MAX_LENGTH = 16;
		public VisaElectronValidator()
            : base(new Guid("{67E19A30-A07D-43BF-A26E-33C2CE332E03}"), MIN_LENGTH, MAX_LENGTH, new[] { new[] { 4, 0, 2, 6 }, new[] { 4, 1, 7, 5, 0, 0 },
				new[] { 4, 5, 0, 8 }, new[] { 4, 8, 4, 4 }, new[] { 4, 9, 1, 3 }, new[] { 4, 9, 1, 7 } },
					"visaelectron.png", "site-icon-creditcard-visaelectron", "Visa Electron", ValidationPrecisionEnum.Precision_8)
		{
		}
	}
}
