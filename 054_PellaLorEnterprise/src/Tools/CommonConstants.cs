namespace PellaLor.Enterprise.Tools
{
	/// <summary>
	/// Constants of the mail the tools and filters take apart.
	/// </summary>
	public sealed class CommonConstants
	{
		/// <summary>The line break of mail (RFC 5322).</summary>
		public const string CRLF = "\r\n";

		private CommonConstants()
		{
		}
	}
}
