using System;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.Composite
{
	/// <summary>
	/// Matches its parser as often as it matches, from a lower to an upper count.
	/// </summary>
	public class RepetitionParser<TToken, TValue> : Parser<TToken, TValue>
	{
		private readonly Parser<TToken, TValue> _parser;
		private readonly int _lowerBound;
		private readonly int _upperBound;

		/// <summary>
		/// Create instance of <see cref="RepetitionParser{TToken,TValue}"/>
		/// </summary>
		/// <param name="parser">Parser to repeat</param>
		/// <param name="lowerBound">Least number of matches</param>
		/// <param name="upperBound">Most number of matches</param>
		public RepetitionParser(Parser<TToken, TValue> parser, int lowerBound, int upperBound)
		{
			if (parser == null)
			{
				throw new ArgumentNullException("parser");
			}
			if (lowerBound < 0 || upperBound < lowerBound)
			{
				throw new ArgumentOutOfRangeException("upperBound");
			}
			_parser = parser;
			_lowerBound = lowerBound;
			_upperBound = upperBound;
		}

		protected override ParserMatch<TToken, TValue> ParseMain(IScanner<TToken, TValue> scanner)
		{
			long offset = scanner.Offset;
			int count = 0;
			while (count < _upperBound)
			{
				long before = scanner.Offset;
				if (!_parser.Parse(scanner).Success)
				{
					break;
				}
				count++;
				// A match of no tokens would repeat for ever.
				if (scanner.Offset == before)
				{
					break;
				}
			}
			if (count < _lowerBound)
			{
				return ParserMatch<TToken, TValue>.CreateFailure(offset);
			}
			return ParserMatch<TToken, TValue>.CreateSuccess(scanner, offset, (int)(scanner.Offset - offset));
		}
	}
}
