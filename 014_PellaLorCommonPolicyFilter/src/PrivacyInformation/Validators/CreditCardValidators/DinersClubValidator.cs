/*
 * Checks Diners Club numbers against three separate rule sets, each with its own prefixes and
 * exact length. The base class receives only the 14 to 16 digit range and null prefixes. Those
 * values shape Parser alone, because the overridden Validate never uses them.
 */
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators {
internal sealed class DinersClubValidator : CreditCardValidatorBase {
	/// <summary>
	/// The range spans the shortest and longest rule-set lengths, 14 and 16, so the parser extracts
	/// candidates of every length that Validate can accept.
	/// </summary>
	private const int PARSER_MIN_LENGTH = 14;
	private const int PARSER_MAX_LENGTH = 16;

	private readonly int[][] validPrefixes_CARTE_BLANCHE = {
		new int[] { 3, 0, 0 },
		new int[] { 3, 0, 1 },
		new int[] { 3, 0, 2 },
		new int[] { 3, 0, 3 },
		new int[] { 3, 0, 4 },
		new int[] { 3, 0, 5 }
	};
	private const int MIN_LENGTH_CARTE_BLANCHE = 14;
	private const int MAX_LENGTH_CARTE_BLANCHE = 14;
	private readonly int[][] validPrefixes_INTERNATIONAL = {
		new int[] { 3, 6 },
		new int[] { 3, 8 },
		new int[] { 3, 9 },
		new int[] { 3, 0, 0 },
		new int[] { 3, 0, 1 },
		new int[] { 3, 0, 2 },
		new int[] { 3, 0, 3 },
		new int[] { 3, 0, 4 },
		new int[] { 3, 0, 5 }
	};
	private const int MIN_LENGTH_INTERNATIONAL = 14;
	private const int MAX_LENGTH_INTERNATIONAL = 14;
	private readonly int[][] validPrefixes_USA_AND_CANADA = {
		new int[] { 5, 4 },
		new int[] { 5, 5 }
	};
	private const int MIN_LENGTH_USA_AND_CANADA = 16;
	private const int MAX_LENGTH_USA_AND_CANADA = 16;

	public DinersClubValidator() : base(new global::System.Guid("{05D076C9-5CA4-4DD6-9D0C-5B5B8FB4FCBC}"), PARSER_MIN_LENGTH, PARSER_MAX_LENGTH, null, "diners.png", "site-icon-creditcard-diners", "Diners Club", ValidationPrecisionEnum.Precision_8) {
	}

	public override bool Validate(string match) {
		// The rule sets are tried in order and the first success ends the check. A 16-digit number
		// starting 55 fails the two 14-digit sets on length and passes the third only if its Luhn
		// sum holds.
		return Validate(match, validPrefixes_CARTE_BLANCHE, MIN_LENGTH_CARTE_BLANCHE, MAX_LENGTH_CARTE_BLANCHE) ||
			Validate(match, validPrefixes_INTERNATIONAL, MIN_LENGTH_INTERNATIONAL, MAX_LENGTH_INTERNATIONAL) ||
			Validate(match, validPrefixes_USA_AND_CANADA, MIN_LENGTH_USA_AND_CANADA, MAX_LENGTH_USA_AND_CANADA);
	}
}
}
