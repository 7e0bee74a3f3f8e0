using System.Net;
using System.Net.Sockets;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
	/// <summary>
	/// Parser for an IPv6 address in its text forms (e.g. 2001:db8::1, ::ffff:192.168.0.1).
	/// It takes the longest address that stands at the current position.
	/// </summary>
	public sealed class IPv6Parser : Parser<char, string>
	{
		private const int MAX_LENGTH = 45;

		protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner)
		{
			long offset = scanner.Offset;
			int candidateLength = 0;
			while (candidateLength < MAX_LENGTH && !scanner.AtEnd)
			{
				char character = scanner.Peek();
				if (!(character == ':' || character == '.' || System.Uri.IsHexDigit(character)))
				{
					break;
				}
				scanner.Read();
				candidateLength++;
			}

			string candidate = scanner.Subvalue(offset, candidateLength);
			for (int length = candidateLength; length >= 2; length--)
			{
				string text = candidate.Substring(0, length);
				IPAddress address;
				if (text.IndexOf(':') != -1 && IPAddress.TryParse(text, out address) && address.AddressFamily == AddressFamily.InterNetworkV6)
				{
					scanner.Offset = offset + length;
					return ParserMatch<char, string>.CreateSuccess(scanner, offset, length);
				}
			}

			scanner.Offset = offset;
			return ParserMatch<char, string>.CreateFailure(offset);
		}
	}
}
