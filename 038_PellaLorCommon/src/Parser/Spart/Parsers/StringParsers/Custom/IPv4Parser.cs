using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
	/// <summary>
	/// Parser for an IPv4 address in dotted-decimal form (four numbers of 0 to 255, e.g. 192.168.0.1).
	/// It takes the longest address that stands at the current position.
	/// </summary>
	public sealed class IPv4Parser : Parser<char, string>
	{
		private const int MAX_LENGTH = 15;

		protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner)
		{
			long offset = scanner.Offset;
			int candidateLength = 0;
			while (candidateLength < MAX_LENGTH && !scanner.AtEnd)
			{
				char character = scanner.Peek();
				if (!(character == '.' || (character >= '0' && character <= '9')))
				{
					break;
				}
				scanner.Read();
				candidateLength++;
			}

			string candidate = scanner.Subvalue(offset, candidateLength);
			for (int length = candidateLength; length >= 7; length--)
			{
				if (IsDottedQuad(candidate.Substring(0, length)))
				{
					scanner.Offset = offset + length;
					return ParserMatch<char, string>.CreateSuccess(scanner, offset, length);
				}
			}

			scanner.Offset = offset;
			return ParserMatch<char, string>.CreateFailure(offset);
		}

		private static bool IsDottedQuad(string text)
		{
			string[] parts = text.Split('.');
			if (parts.Length != 4)
			{
				return false;
			}
			foreach (string part in parts)
			{
				if (part.Length == 0 || part.Length > 3)
				{
					return false;
				}
				int value = 0;
				foreach (char digit in part)
				{
					value = value * 10 + (digit - '0');
				}
				if (value > 255)
				{
					return false;
				}
			}
			return true;
		}
	}
}
