using System;
using PellaLor.Common.Parser.Spart.Actions;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers
{
	/// <summary>
	/// Base of the parsers: matches tokens from the current position of a scanner. On a match the
	/// scanner stands after the matched tokens and <see cref="Act"/> is raised; on a failure the
	/// scanner is put back where it was.
	/// </summary>
	public abstract class Parser<TToken, TValue>
	{
		/// <summary>
		/// Raised with the matched tokens each time this parser matches, also when the parser
		/// around it fails later.
		/// </summary>
		public event EventHandler<ActionEventArgs<TToken, TValue>> Act;

		/// <summary>
		/// Parses from the current position of the scanner.
		/// </summary>
		/// <param name="scanner">Input</param>
		/// <returns>The match</returns>
		public ParserMatch<TToken, TValue> Parse(IScanner<TToken, TValue> scanner)
		{
			long offset = scanner.Offset;
			ParserMatch<TToken, TValue> match = ParseMain(scanner);
			if (match.Success)
			{
				EventHandler<ActionEventArgs<TToken, TValue>> act = Act;
				if (act != null)
				{
					act(this, new ActionEventArgs<TToken, TValue>(match.Value));
				}
			}
			else
			{
				scanner.Offset = offset;
			}
			return match;
		}

		/// <summary>
		/// The parser's own rule: matches from the current position and leaves the scanner after
		/// the match.
		/// </summary>
		/// <param name="scanner">Input</param>
		/// <returns>The match</returns>
		protected abstract ParserMatch<TToken, TValue> ParseMain(IScanner<TToken, TValue> scanner);
	}
}
