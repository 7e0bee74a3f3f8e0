/*
 * Segment parser whose allowed characters are an explicit list held in _specificChars. All
 * counting and separator rules come from SegmentValidatorParser, and the constructors set exact or
 * ranged lengths and optional separators.
 */
using System;
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
	internal sealed class SpecificValidatorParser : SegmentValidatorParser
	{
		#region Fields (1)

		private readonly char[] _specificChars;

		#endregion Fields

		#region Constructors (3)

		internal SpecificValidatorParser(int exactCount, char[] specificChars)
			: base(exactCount, exactCount, HelperValidator.NO_SEPARATORS)
		{
			_specificChars = specificChars;
		}

		internal SpecificValidatorParser(int exactCount, char[] specificChars, char[] separators)
			: base(exactCount, exactCount, separators)
		{
			_specificChars = specificChars;
		}

		internal SpecificValidatorParser(int min, int max, char[] specificChars, char[] separators)
			: base(min, max, separators)
		{
			_specificChars = specificChars;
		}

		#endregion Constructors

		#region Methods (1)

		// Public Methods (1) 
		public override bool CheckCharacter(char character)
		{
			// Membership is tested by linear search. An empty list accepts nothing, so the segment
			// then fails whenever Min is above zero.
			return (Array.IndexOf(_specificChars, character) != -1);
		}
		#endregion Methods
	}
}
