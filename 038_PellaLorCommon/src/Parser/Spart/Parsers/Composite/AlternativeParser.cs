using System;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.Composite
{
	/// <summary>
	/// Matches the first of its parsers that matches, tried in order.
	/// </summary>
	public class AlternativeParser<TToken, TValue> : Parser<TToken, TValue>
	{
		private readonly Parser<TToken, TValue>[] _parsers;

		/// <summary>
		/// Create instance of <see cref="AlternativeParser{TToken,TValue}"/>
		/// </summary>
		/// <param name="parsers">Parsers to try in order</param>
		public AlternativeParser(params Parser<TToken, TValue>[] parsers)
		{
			if (parsers == null || parsers.Length == 0)
			{
				throw new ArgumentException("A choice needs at least one parser.", "parsers");
			}
			_parsers = parsers;
		}

		protected override ParserMatch<TToken, TValue> ParseMain(IScanner<TToken, TValue> scanner)
		{
			long offset = scanner.Offset;
			foreach (Parser<TToken, TValue> parser in _parsers)
			{
				ParserMatch<TToken, TValue> match = parser.Parse(scanner);
				if (match.Success)
				{
					return match;
				}
			}
			return ParserMatch<TToken, TValue>.CreateFailure(offset);
		}
	}
}
