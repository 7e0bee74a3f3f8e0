using PellaLor.Common.Parser.Spart.Parsers.Composite;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers
{
	/// <summary>
	/// The operators that join parsers of text.
	/// </summary>
	public static class StringOps
	{
		/// <summary>
		/// The parsers one after the other.
		/// </summary>
		public static Parser<char, string> Sequence(params Parser<char, string>[] parsers)
		{
			return new SequenceParser<char, string>(parsers);
		}

		/// <summary>
		/// The first of the parsers that matches.
		/// </summary>
		public static Parser<char, string> Choice(params Parser<char, string>[] parsers)
		{
			return new AlternativeParser<char, string>(parsers);
		}

		/// <summary>
		/// The parser repeated any number of times, none included.
		/// </summary>
		public static Parser<char, string> ZeroOrMore(Parser<char, string> parser)
		{
			return new RepetitionParser<char, string>(parser, 0, int.MaxValue);
		}
	}
}
