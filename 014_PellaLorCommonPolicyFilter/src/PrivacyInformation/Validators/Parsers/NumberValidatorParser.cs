/*
 * Segment parser for ASCII digits, plus a factory that builds a chain of exact-length digit
 * segments for ValidatorParser.
 */
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
	internal sealed class NumberValidatorParser : SegmentValidatorParser
	{
		#region Constructors (4)
		/// <summary>
		/// Uses HelperValidator.DEFAULT_SEPARATORS between segments.
		/// </summary>
		internal static ISegmentValidatorParser[] CreateSequence(params int[] exactCount)
		{
			return CreateSequence(HelperValidator.DEFAULT_SEPARATORS, exactCount);
		}
		internal static ISegmentValidatorParser[] CreateSequence(char[] separators, params int[] exactCount)
		{
			ISegmentValidatorParser[] segmentValidators = new ISegmentValidatorParser[exactCount.Length];
			for (int i = 0; i != exactCount.Length; i++)
			{
				// Every segment except the last may be followed by a separator; the last gets
				// none, and ValidatorParser marks it as the end parser. CreateSequence(2, 8, 1)
				// yields three segments of exactly 2, 8 and 1 digits. If '-' is among the
				// separators, that matches both '20-12345678-9' and '20123456789'.
				segmentValidators[i] = (i != exactCount.Length - 1)
					? new NumberValidatorParser(exactCount[i], separators)
					: new NumberValidatorParser(exactCount[i], HelperValidator.NO_SEPARATORS);
			}
			return segmentValidators;
		}
		internal NumberValidatorParser(int exactCount) : base(exactCount, exactCount, HelperValidator.NO_SEPARATORS) { }
		internal NumberValidatorParser(int exactCount, char[] separators) : base(exactCount, exactCount, separators) { }
		internal NumberValidatorParser(int min, int max) : base(min, max, HelperValidator.NO_SEPARATORS) { }
		internal NumberValidatorParser(int min, int max, char[] separators) : base(min, max, separators) { }
		#endregion Constructors

		#region Methods (1)
		// Public Methods (1) 
        public override bool CheckCharacter(char character)
        {
            return ValidatorParserCollection.ValidateNumeric(character);
        }
		#endregion Methods
	}
}
