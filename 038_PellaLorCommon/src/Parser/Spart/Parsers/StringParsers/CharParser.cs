using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers
{
	/// <summary>
	/// Matches one given character.
	/// </summary>
	public sealed class CharParser : Parser<char, string>
	{
		private readonly char _character;

		/// <summary>
		/// Create instance of <see cref="CharParser"/>
		/// </summary>
		/// <param name="character">The character to match</param>
		public CharParser(char character)
		{
			_character = character;
		}

		protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner)
		{
			long offset = scanner.Offset;
			if (scanner.AtEnd || scanner.Peek() != _character)
			{
				return ParserMatch<char, string>.CreateFailure(offset);
			}
			scanner.Read();
			return ParserMatch<char, string>.CreateSuccess(scanner, offset, 1);
		}
	}
}
