/*
 * Segment parser that accepts ASCII digits and ASCII letters. It reuses SegmentValidatorParser for
 * counting, separators and the end-of-match check; the constructors only choose exact or min–max
 * lengths and whether separators may follow.
 */
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
	internal sealed class AlphaNumericValidatorParser : SegmentValidatorParser
	{
		#region Constructors (4)
		/// <summary>
		/// With NO_SEPARATORS, CheckSeparator depends on that list, so no character is skipped
		/// after the segment unless it appears there.
		/// </summary>
		internal AlphaNumericValidatorParser(int exactCount) : base(exactCount, exactCount, HelperValidator.NO_SEPARATORS) { }
		internal AlphaNumericValidatorParser(int exactCount, char[] separators) : base(exactCount, exactCount, separators) { }
		internal AlphaNumericValidatorParser(int min, int max) : base(min, max, HelperValidator.NO_SEPARATORS) { }
		internal AlphaNumericValidatorParser(int min, int max, char[] separators) : base(min, max, separators) { }
		#endregion Constructors

		#region Methods (1)

		// Public Methods (1) 
		public override bool CheckCharacter(char character)
		{
            return ValidatorParserCollection.ValidateNumeric(character) || ValidatorParserCollection.ValidateAlpha(character);
		}
		#endregion Methods
	}
}
