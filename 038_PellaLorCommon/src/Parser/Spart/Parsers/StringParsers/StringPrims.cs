namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers
{
	/// <summary>
	/// The primitive parsers of text.
	/// </summary>
	public static class StringPrims
	{
		/// <summary>
		/// A parser of one given character.
		/// </summary>
		/// <param name="character">The character to match</param>
		/// <returns>The parser</returns>
		public static Parser<char, string> Ch(char character)
		{
			return new CharParser(character);
		}
	}
}
