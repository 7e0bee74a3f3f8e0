/*
 * Segment parser whose characters must be ASCII letters A–Z or a–z. Counting, separator handling
 * and the end-of-match check come from SegmentValidatorParser, and the constructors set exact or
 * ranged lengths.
 */
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
	internal sealed class AlphaValidatorParser : SegmentValidatorParser
	{
		internal AlphaValidatorParser(int exactCount) : base(exactCount, exactCount, HelperValidator.NO_SEPARATORS) { }
		internal AlphaValidatorParser(int exactCount, char[] separators) : base(exactCount, exactCount, separators) { }
		internal AlphaValidatorParser(int min, int max, char[] separators) : base(min, max, separators) { }
		public override bool CheckCharacter(char character)
		{
            return ValidatorParserCollection.ValidateAlpha(character);
		}

	}
}
