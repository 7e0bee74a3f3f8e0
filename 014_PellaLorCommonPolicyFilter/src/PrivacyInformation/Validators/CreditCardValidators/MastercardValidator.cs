/*
 * Configures CreditCardValidatorBase for two card types that share one rule set: lengths 16 to 19
 * and the two-digit arrays 5,1 through 5,5. MastercardValidator holds that rule set.
 * EurocardValidator derives from it and changes only the identity GUID, icons and title.
 */
using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
	internal class MastercardValidator : CreditCardValidatorBase
	{
		private const int MIN_LENGTH = 16;
		private const int MAX_LENGTH = 19;
		public MastercardValidator()
            : this(new Guid("{BBD95D33-50B8-4B60-B409-5FCE51BB21A3}"), "mastercard.png", "site-icon-creditcard-mastercard", "Mastercard")
		{
		}

		/// <summary>
		/// This constructor is protected so derived types reuse the lengths and digit arrays
		/// exactly as given here, while supplying their own GUID, icon file, CSS class and title.
		/// </summary>
		protected MastercardValidator(Guid validatorGuid, string iconFilename, string iconCss, string title)
			: base(validatorGuid, MIN_LENGTH, MAX_LENGTH, new[] { new[] { 5, 1 }, new[] { 5, 2 }, new[] { 5, 3 }, new[] { 5, 4 }, new[] { 5, 5 } },
					iconFilename, iconCss, title, ValidationPrecisionEnum.Precision_8)
		{
		}
	}

	internal sealed class EurocardValidator : MastercardValidator
	{
		public EurocardValidator()
            : base(new Guid("{4232566A-014D-49A3-AAC2-621B09276AA6}"), "eurocard.png", "site-icon-creditcard-eurocard", "Eurocard")
		{
		}
	}
}
