/*
 * Shared Parse logic for segments whose characters are judged by a subclass's CheckCharacter.
 * Parse consumes up to Max matching characters, accepts a count in Min..Max, and on failure
 * restores the scanner to its starting offset. Separators are never allowed inside a segment. One
 * may follow a non-end segment; the end segment instead checks that no further matching character
 * comes next.
 */
using System;
using PellaLor.Common.Parser.Spart.Scanners;
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
	internal abstract class SegmentValidatorParser : ISegmentValidatorParser, IComparable<ISegmentValidatorParser>
	{
		#region Fields (4)
		private readonly int _min;
		private readonly int _max;
		private readonly char[] _separators;
		private bool _isEndParser;
		#endregion Fields

		#region Constructors (1)
		protected SegmentValidatorParser(int min, int max, char[] separators)
		{
			_min = min;
			_max = max;
			_separators = separators;
		}
		#endregion Constructors

		#region Properties (3)
		public int Min { get { return _min; } }
		public int Max { get { return _max; } }
		public bool IsEndParser { set { _isEndParser = value; } }
		#endregion Properties

		#region Methods (4)

		// Public Methods (4) 
		public bool Parse(IScanner<char, string> scanner)
		{
			int charCount = 0;
			long offset = scanner.Offset;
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
				else
				{
					// A shorter run is accepted once at least Min characters have been read; below
					// Min the segment fails. For example, Min 3 on '12x' fails.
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
						// The separator is optional: if none is present, the next segment reads
						// straight on from the next character.
						if (CheckSeparator(scanner.Peek()))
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
						// This keeps the end segment from matching part of a longer run.
						// NumberValidatorParser(9) on '1234567890' reads nine digits, sees '0' and
						// fails. A '-' followed by end of input succeeds, with the '-' consumed.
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

		public abstract bool CheckCharacter(char character);

		public bool CheckSeparator(char character)
		{
			return _separators.Length != 0 && (Array.IndexOf(_separators, character) != -1);
		}

		public int CompareTo(ISegmentValidatorParser other)
		{
			int compare = _min.CompareTo(other.Min);
			if (compare == 0)
			{
				compare = _max.CompareTo(other.Max);
			}
			return compare;
		}
		#endregion Methods
	}
}
