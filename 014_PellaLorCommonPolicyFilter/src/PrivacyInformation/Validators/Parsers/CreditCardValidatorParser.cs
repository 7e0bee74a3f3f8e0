/*
 * Reads one run of ASCII digits for a card number, letting '-' or ' ' appear between digits as
 * long as only one kind of separator is used. Parse counts only digits, stops at Max, and succeeds
 * when the count lies in Min..Max; any failure puts the scanner back where it started. When set as
 * the end parser, it also rejects a run followed by another digit, either directly or after one
 * '-'.
 */
using System;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
	internal sealed class CreditCardValidatorParser : ISegmentValidatorParser
	{
		#region Fields (3)

		private readonly int _min;
		private readonly int _max;
		private bool _isEndParser;

		#endregion Fields

		#region Constructors (1)

		public CreditCardValidatorParser(int min, int max)
		{
			_min = min;
			_max = max;
		}

		#endregion Constructors

		#region Properties (3)

		public int Min { get { return _min; } }
		public int Max { get { return _max; } }
		public bool IsEndParser { set { _isEndParser = value; } }

		#endregion Properties

		#region Methods (4)

		// Public Methods (3) 
		public bool Parse(IScanner<char, string> scanner)
		{
			int charCount = 0;
			long offset = scanner.Offset;
			char separatorChar = (char)0;
			while (!scanner.AtEnd)
			{
				char peek = scanner.Peek();
				if (CheckCharacter(peek))
				{
					scanner.Read();
					if (++charCount == _max)
					{
						break;
					}
				}
				else if (CheckSeparator(peek))
				{
					// A second, different separator ends the number. For example, with '4111
					// 1111-1111' and Min 13, the loop stops at '-' having read 8 digits, so Parse
					// fails.
					if (separatorChar != 0 && separatorChar != peek)
					{
						break;
					}
					separatorChar = peek;
					scanner.Read();
				}
				else
				{
					if (charCount >= _min)
					{
						break;
					}
					scanner.Offset = offset;
					return false;
				}
			}
			if (_min <= charCount && charCount <= _max)
			{
				if (!scanner.AtEnd)
				{
					if (!_isEndParser)
					{
						// A non-end parser consumes one trailing '-' so the next segment starts on
						// its first digit.
						if (scanner.Peek() == '-')
						{
							scanner.Read();
						}
					}
					else if (!scanner.AtEnd)
					{
						long preOffset = scanner.Offset;
						char nextCharacter = scanner.Peek();
						if (nextCharacter == '-')
						{
							scanner.Read();
							if (!scanner.AtEnd)
							{
								nextCharacter = scanner.Peek();
							}
							else
							{
								return true;
							}
						}
						// With Max 16, a 17-digit run reaches Max, finds the seventeenth digit
						// here and is rejected rather than cut short.
						if (CheckCharacter(nextCharacter))
						{
							scanner.Offset = offset;
							return false;
						}
						scanner.Offset = preOffset;
					}
				}
				return true;
			}
			scanner.Offset = offset;
			return false;
		}

		public bool CheckCharacter(char character)
		{
            return ValidatorParserCollection.ValidateNumeric(character);
		}

		public bool CheckSeparator(char character)
		{
			return (character == '-' || character == ' ');
		}
		#endregion Methods

        #region IComparable<ISegmentValidatorParser> members
        public int CompareTo(ISegmentValidatorParser other)
        {
            int compare = _min.CompareTo(other.Min);
            if (compare == 0)
            {
                compare = _max.CompareTo(other.Max);
            }
            return compare;
        }
        #endregion
    }
}
