namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for ExchangeServerVersion.
	/// </summary>
	public enum ExchangeServerVersion : int
	{
		/// <summary>
		/// The values are ordered, so a larger value means a later server version, and -1 means
		/// unknown.
		/// </summary>
		Unknown = -1,
		Exchange_2000 = 0,
		Exchange_2003 = 1,
		Exchange_2007 = 2,
		Exchange_2010 = 3
	}
}
