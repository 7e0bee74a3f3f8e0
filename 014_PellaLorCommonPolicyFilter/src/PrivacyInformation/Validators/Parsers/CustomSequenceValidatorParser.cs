/*
 * Matches one fixed character sequence exactly, character by character, so Min and Max both equal
 * its length. A mismatch, or input that ends early, restores the scanner and fails. After a full
 * match, a non-end parser skips one separator from its own list. Unlike SegmentValidatorParser,
 * the end parser does no lookahead for a following character.
 */
using System;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
	internal sealed class CustomSequenceValidatorParser : ISegmentValidatorParser
	{
		#region Fields (4)

		private readonly char[] _separators;
		private readonly char[] _charSequence;
		private readonly int _charSequenceCount;
		private bool _isEndParser;

		#endregion Fields

		#region Constructors (1)

		public CustomSequenceValidatorParser(char[] charSequence, char[] separators)
		{
			_charSequence = charSequence;
			_separators = separators;
			_charSequenceCount = charSequence.Length;
		}

		#endregion Constructors

		#region Properties (3)

		public int Min { get { return _charSequenceCount; } }
		public int Max { get { return _charSequenceCount; } }
		public bool IsEndParser { set { _isEndParser = value; } }

		#endregion Properties

		#region Methods (3)

		// Public Methods (3) 
		public bool Parse(IScanner<char, string> scanner)
		{
			int charCount = 0;
			long offset = scanner.Offset;
			// If the input ends partway through the sequence, the loop exits and Parse restores
			// the offset and returns false.
			while (!scanner.AtEnd)
			{
				char peek = scanner.Peek();
				// charCount doubles as the index of the next expected character in _charSequence.
				if (_charSequence[charCount] == peek)
				{
					scanner.Read();
					if (++charCount == _charSequenceCount)
					{
						break;
					}
				}
				else
				{
					scanner.Offset = offset;
					return false;
				}
			}
			if (charCount < _charSequenceCount)
			{
				scanner.Offset = offset;
				return false;
			}
			if (!_isEndParser && !scanner.AtEnd && CheckSeparator(scanner.Peek()))
			{
				scanner.Read();
			}
			return true;
		}

		/// <summary>
		/// Only the first character is tested, so a sequence starting with one digit accepts just
		/// that digit. ValidatorParserCollection therefore treats it as neither numeric nor alpha
		/// and files it in all three groups.
		/// </summary>
		public bool CheckCharacter(char character)
		{
			return _charSequence[0] == character;
		}

		public bool CheckSeparator(char character)
		{
			return (_separators.Length != 0 && (Array.IndexOf(_separators, character) != -1));
		}
		#endregion Methods
        #region IComparable<ISegmentValidatorParser> members

        /// <summary>
        /// Compares only this parser's length against the other parser's Min.
        /// </summary>
        public int CompareTo(ISegmentValidatorParser other)
        {
            return (_charSequenceCount.CompareTo(other.Min));
        }
        #endregion
    }
}
