namespace PellaLor.Common.Parser.Spart.Scanners
{
	/// <summary>
	/// Input of the parsers: a sequence of tokens read one at a time, with a position that a parser
	/// moves back when a match fails.
	/// </summary>
	/// <typeparam name="TToken">Type of a token (a character for text)</typeparam>
	/// <typeparam name="TValue">Type of a run of tokens (a string for text)</typeparam>
	public interface IScanner<TToken, TValue>
	{
		/// <summary>
		/// True when no token is left to read.
		/// </summary>
		bool AtEnd { get; }

		/// <summary>
		/// Position of the next token to read.
		/// </summary>
		long Offset { get; set; }

		/// <summary>
		/// Returns the next token without reading it.
		/// </summary>
		/// <returns>The token at <see cref="Offset"/></returns>
		TToken Peek();

		/// <summary>
		/// Reads the next token: moves <see cref="Offset"/> on by one.
		/// </summary>
		void Read();

		/// <summary>
		/// Returns a run of tokens of the input.
		/// </summary>
		/// <param name="offset">Position of the first token</param>
		/// <param name="length">Number of tokens</param>
		/// <returns>The run of tokens</returns>
		TValue Subvalue(long offset, int length);
	}
}
