/*
 * Configures CreditCardValidatorBase for a card type exactly 16 characters long. It supplies an
 * identity GUID, a table of four-digit arrays, an icon file and CSS class, a display title and a
 * precision level. All behaviour lives in the base class; this type only supplies data.
 */
using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
	internal sealed class JCBValidator : CreditCardValidatorBase
	{
		private const int MIN_LENGTH = 16;
		private const int MAX_LENGTH = 16;
		public JCBValidator()
            : base(new Guid("{30A05049-3B71-4CF6-84FE-C54A1CAA876D}"), MIN_LENGTH, MAX_LENGTH, new[] { new[] { 3, 5, 2, 8 }, new[] { 3, 5, 2, 9 },
					new[] { 3, 5, 3, 0 }, new[] { 3, 5, 3, 1 }, new[] { 3, 5, 3, 2 }, new[] { 3, 5, 3, 3 }, new[] { 3, 5, 3, 4 },
					new[] { 3, 5, 3, 5 }, new[] { 3, 5, 3, 6 }, new[] { 3, 5, 3, 7 }, new[] { 3, 5, 3, 8 }, new[] { 3, 5, 3, 9 },
					new[] { 3, 5, 4, 0 }, new[] { 3, 5, 4, 1 }, new[] { 3, 5, 4, 2 }, new[] { 3, 5, 4, 3 }, new[] { 3, 5, 4, 4 },
					new[] { 3, 5, 4, 5 }, new[] { 3, 5, 4, 6 }, new[] { 3, 5, 4, 7 }, new[] { 3, 5, 4, 8 }, new[] { 3, 5, 4, 9 },
					new[] { 3, 5, 5, 0 }, new[] { 3, 5, 5, 1 }, new[] { 3, 5, 5, 2 }, new[] { 3, 5, 5, 3 }, new[] { 3, 5, 5, 4 },
					new[] { 3, 5, 5, 5 }, new[] { 3, 5, 5, 6 }, new[] { 3, 5, 5, 7 }, new[] { 3, 5, 5, 8 }, new[] { 3, 5, 5, 9 },
					new[] { 3, 5, 6, 0 }, new[] { 3, 5, 6, 1 }, new[] { 3, 5, 6, 2 }, new[] { 3, 5, 6, 3 }, new[] { 3, 5, 6, 4 },
					new[] { 3, 5, 6, 5 }, new[] { 3, 5, 6, 6 }, new[] { 3, 5, 6, 7 }, new[] { 3, 5, 6, 8 }, new[] { 3, 5, 6, 9 },
					new[] { 3, 5, 7, 0 }, new[] { 3, 5, 7, 1 }, new[] { 3, 5, 7, 2 }, new[] { 3, 5, 7, 3 }, new[] { 3, 5, 7, 4 },
					new[] { 3, 5, 7, 5 }, new[] { 3, 5, 7, 6 }, new[] { 3, 5, 7, 7 }, new[] { 3, 5, 7, 8 }, new[] { 3, 5, 7, 9 },
					new[] { 3, 5, 8, 0 }, new[] { 3, 5, 8, 1 }, new[] { 3, 5, 8, 2 }, new[] { 3, 5, 8, 3 }, new[] { 3, 5, 8, 4 },
					new[] { 3, 5, 8, 5 }, new[] { 3, 5, 8, 6 }, new[] { 3, 5, 8, 7 }, new[] { 3, 5, 8, 8 }, new[] { 3, 5, 8, 9 }
					 },
					"jcb.png", "site-icon-creditcard-jcb", "JCB", ValidationPrecisionEnum.Precision_8)
		{
		}
	}
}
