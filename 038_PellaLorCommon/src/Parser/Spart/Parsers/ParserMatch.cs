namespace PellaLor.Common.Parser.Spart.Parsers
{
	/// <summary>
	/// Result of a parse: whether it matched and which tokens it took.
	/// </summary>
	public sealed class ParserMatch<TToken, TValue>
	{
		private readonly bool _success;
		private readonly long _offset;
		private readonly int _length;
		private readonly TValue _value;

		private ParserMatch(bool success, long offset, int length, TValue value)
		{
			_success = success;
			_offset = offset;
			_length = length;
			_value = value;
		}

		/// <summary>
		/// A match of the tokens of the scanner from offset on.
		/// </summary>
		internal static ParserMatch<TToken, TValue> CreateSuccess(Scanners.IScanner<TToken, TValue> scanner, long offset, int length)
		{
			return new ParserMatch<TToken, TValue>(true, offset, length, scanner.Subvalue(offset, length));
		}

		/// <summary>
		/// No match.
		/// </summary>
		internal static ParserMatch<TToken, TValue> CreateFailure(long offset)
		{
			return new ParserMatch<TToken, TValue>(false, offset, 0, default(TValue));
		}

		/// <summary>
		/// True when the parser matched.
		/// </summary>
		public bool Success
		{
			get { return _success; }
		}

		/// <summary>
		/// Position of the first matched token.
		/// </summary>
		public long Offset
		{
			get { return _offset; }
		}

		/// <summary>
		/// Number of matched tokens.
		/// </summary>
		public int Length
		{
			get { return _length; }
		}

		/// <summary>
		/// The matched tokens.
		/// </summary>
		public TValue Value
		{
			get { return _value; }
		}
	}
}
