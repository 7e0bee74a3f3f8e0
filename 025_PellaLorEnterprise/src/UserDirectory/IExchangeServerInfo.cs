namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for IExchangeServerInfo.
	/// </summary>
	public interface IExchangeServerInfo
	{
		/// <summary>
		/// Path and Server describe one server, and ServerType marks it as back end or front end.
		/// </summary>
		string Path{get;}
		string Server{get;}
		ExchangeServerType ServerType{get;}
	}
}
