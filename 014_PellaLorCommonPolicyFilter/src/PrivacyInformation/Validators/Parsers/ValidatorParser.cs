/*
 * Binds a validator to an ordered chain of segment parsers and matches the whole chain at the
 * scanner's position. Parse first requires the match to start at the beginning of the text or
 * after whitespace or ':'. It then runs each segment in turn; if any segment fails, the scanner
 * returns to the start.
 */
using System;
using PellaLor.Common.Parser.Spart.Scanners;
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
	internal sealed class ValidatorParser : IValidatorParser
	{
		#region Fields (4)

		private readonly IValidator _validator;
		private readonly ISegmentValidatorParser[] _segmentParsers;
		private readonly int _parserCount;
		private readonly int _lastParserIndex;

		#endregion Fields

		#region Constructors (2)

		internal ValidatorParser(IValidator validator, ISegmentValidatorParser segmentParser)
			: this(validator, new[] { segmentParser })
		{
		}

		internal ValidatorParser(IValidator validator, params ISegmentValidatorParser[] segmentParsers)
		{
			_validator = validator;
			_segmentParsers = segmentParsers;
			_parserCount = segmentParsers.Length;
			_lastParserIndex = _parserCount - 1;
			// Flags the final segment so it performs the end-of-match lookahead. An empty segment
			// array makes this index throw.
			_segmentParsers[_parserCount - 1].IsEndParser = true;

		}

		#endregion Constructors

		#region Properties (2)
		public ISegmentValidatorParser[] SegmentValidatorParsers
		{
			get
			{
				return _segmentParsers;
			}
		}
		public IValidator Validator
		{
			get
			{
				return _validator;
			}
		}
		#endregion Properties

		#region Methods (1)

		// Public Methods (1) 
		public bool Parse(IScanner<char, string> scanner)
		{
			long offsetBegin = scanner.Offset;
			// The preceding character is peeked by stepping back and then forward, leaving the
			// offset unchanged. In 'ID:1234' a match may start at '1'; in 'A1234' it may not.
			if (offsetBegin != 0)
			{
				scanner.Offset--;
				char preCharacter = scanner.Peek();
				bool prefixOK = ValidatorParserCollection.CheckPrefixCharacter(preCharacter);
				scanner.Offset++;
				if (!prefixOK)
				{
					return false;
				}
			}
			for (int i = 0; i != _parserCount; i++)
			{
				if (!_segmentParsers[i].Parse(scanner))
				{
					scanner.Offset = offsetBegin;
					return false;
				}
			}
			return true;
		}
        #endregion Methods
        #region IComparable<IValidatorParser> members

        public int CompareTo(IValidatorParser other)
        {
            // Orders chains by their first segments only.
            return _segmentParsers[0].CompareTo(other.SegmentValidatorParsers[0]);
        }
        #endregion

    }
}
