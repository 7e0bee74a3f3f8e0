/*
 * Accepts exactly 16 digits that start with 4 or with 5019 and pass the Luhn check, at precision
 * level 8.
 */
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators {
internal sealed class DankortValidator : CreditCardValidatorBase {
	private const int MIN_LENGTH = 16;
	private const int MAX_LENGTH = 16;

	public DankortValidator() : base(new global::System.Guid("{50DC7BAD-DA05-4DB4-A0F5-9F735332F6EF}"), MIN_LENGTH, MAX_LENGTH,
		new int[][] { new int[] { 4 }, new int[] { 5, 0, 1, 9 } }, "dankort.png", "site-icon-creditcard-dankort", "Dankort", ValidationPrecisionEnum.Precision_8) {
	}
}
}
