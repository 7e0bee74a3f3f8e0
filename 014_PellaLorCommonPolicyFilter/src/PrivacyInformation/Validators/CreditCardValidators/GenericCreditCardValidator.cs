/*
 * Accepts any match whose Luhn check passes, with no length or prefix rule in Validate. The 13 to
 * 19 digit range only sizes the parser and appears in the localized title.
 */
using global::System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators {
internal sealed class GenericCreditCardValidator : CreditCardValidatorBase {
	private const int MIN_LENGTH = 13;
	private const int MAX_LENGTH = 19;

	public GenericCreditCardValidator() : base(new global::System.Guid("{9E58CD34-213E-4F2B-9E40-B959B83211E7}"), MIN_LENGTH, MAX_LENGTH, null, "generic.png", "site-icon-creditcard-generic", "Generic " + MIN_LENGTH + "-" + MAX_LENGTH + " cipher credit card", ValidationPrecisionEnum.Precision_5) {
	}

	public override bool Validate(string match) {
		// The raw match string goes straight to LuhnCheck, so the length range and the separator
		// rules of the base class are not applied here.
		return HelperValidator.LuhnCheck(match);
	}

	/// <summary>
	/// Replaces the fixed English title passed to the base with text 13 in the requested language,
	/// formatted with 13 and 19.
	/// </summary>
	public override String GetTitle(int languageID) {
		return String.Format(PrivacyInformationFilterTextResource.GetText(languageID, PrivacyInformationFilterTextResource.TextIDGenericMinMaxCipherCreditCard), MIN_LENGTH, MAX_LENGTH);
	}
}
}
