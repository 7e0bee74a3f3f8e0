using System;

namespace PellaLor.Common.Parser.Spart.Scanners
{
	/// <summary>
	/// Scanner over the characters of a string.
	/// </summary>
	public sealed class StringScanner : IScanner<char, string>
	{
		private readonly string _input;
		private long _offset;

		/// <summary>
		/// Create instance of <see cref="StringScanner"/> at the start of the text
		/// </summary>
		/// <param name="input">Text to scan</param>
		public StringScanner(string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			_input = input;
			_offset = 0;
		}

		public bool AtEnd
		{
			get { return _offset >= _input.Length; }
		}

		public long Offset
		{
			get { return _offset; }
			set
			{
				if (value < 0 || value > _input.Length)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				_offset = value;
			}
		}

		public char Peek()
		{
			if (AtEnd)
			{
				throw new InvalidOperationException("The scanner is at the end of its input.");
			}
			return _input[(int)_offset];
		}

		public void Read()
		{
			if (AtEnd)
			{
				throw new InvalidOperationException("The scanner is at the end of its input.");
			}
			_offset++;
		}

		public string Subvalue(long offset, int length)
		{
			return _input.Substring((int)offset, length);
		}
	}
}
