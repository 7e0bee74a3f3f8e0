namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for IExchangeDirectory.
	/// </summary>
	public interface IExchangeDirectory : IModule, IConfigurable
	{
		IExchangeServerInfo[] ExchangeServers{get;}
	}
}
