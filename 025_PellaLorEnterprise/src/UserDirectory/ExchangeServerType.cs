namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for ExchangeServerType.
	/// </summary>
	public enum ExchangeServerType : byte
	{
		/// <summary>
		/// No explicit values, so BackEnd is 0 and FrontEnd is 1.
		/// </summary>
		BackEnd,
		FrontEnd
	}
}
