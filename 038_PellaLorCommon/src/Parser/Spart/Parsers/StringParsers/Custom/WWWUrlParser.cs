using PellaLor.Common.Parser.Spart.Parsers.Composite;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
	/// <summary>
	/// Parser for WWW url.
	/// </summary>
	public sealed class WWWUrlParser : SequenceParser<char, string>
	{
		/// <summary>
		/// Create instance of <see cref="WWWUrlParser"/>
		/// </summary>
		public WWWUrlParser() : base(new CaseInsensitiveStringParser("www."), new ValidUrlAddressParser()) {}

		/// <summary>
		/// Clone the related parser
		/// </summary>
		/// <returns>Cloned parser</returns>
		public override Parser<char,string> Clone()
		{
			return new WWWUrlParser();
		}
	}
}
