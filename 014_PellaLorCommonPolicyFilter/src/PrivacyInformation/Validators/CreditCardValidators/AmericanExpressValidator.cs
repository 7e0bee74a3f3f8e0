/*
 * Accepts exactly 15 digits that start with 34 or 37 and pass the base class's Luhn check, at
 * precision level 8.
 */
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators {
internal sealed class AmericanExpressValidator : CreditCardValidatorBase {
	private const int MIN_LENGTH = 15;
	private const int MAX_LENGTH = 15;

	public AmericanExpressValidator() : base(new global::System.Guid("{DC00E14F-98FD-410E-A347-8D6EF70D3A32}"), MIN_LENGTH, MAX_LENGTH,
		new int[][] { new int[] { 3, 4 }, new int[] { 3, 7 } }, "americanexpress.png", "site-icon-creditcard-americanexpress", "American Express", ValidationPrecisionEnum.Precision_8) {
	}
}
}
