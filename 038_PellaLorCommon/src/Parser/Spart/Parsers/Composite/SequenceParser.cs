using System;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.Composite
{
	/// <summary>
	/// Matches its parsers one after the other; fails when one of them fails.
	/// </summary>
	public class SequenceParser<TToken, TValue> : Parser<TToken, TValue>
	{
		private readonly Parser<TToken, TValue>[] _parsers;

		/// <summary>
		/// Create instance of <see cref="SequenceParser{TToken,TValue}"/>
		/// </summary>
		/// <param name="parsers">Parsers to match in order</param>
		public SequenceParser(params Parser<TToken, TValue>[] parsers)
		{
			if (parsers == null || parsers.Length == 0)
			{
				throw new ArgumentException("A sequence needs at least one parser.", "parsers");
			}
			_parsers = parsers;
		}

		protected override ParserMatch<TToken, TValue> ParseMain(IScanner<TToken, TValue> scanner)
		{
			long offset = scanner.Offset;
			foreach (Parser<TToken, TValue> parser in _parsers)
			{
				if (!parser.Parse(scanner).Success)
				{
					return ParserMatch<TToken, TValue>.CreateFailure(offset);
				}
			}
			return ParserMatch<TToken, TValue>.CreateSuccess(scanner, offset, (int)(scanner.Offset - offset));
		}
	}
}
