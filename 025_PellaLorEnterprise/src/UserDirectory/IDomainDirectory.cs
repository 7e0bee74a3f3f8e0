namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for IDomainDirectory.
	/// </summary>
	public interface IDomainDirectory : IModule, IConfigurable
	{
		string[] Domains{get;}
		/// <summary>
		/// Settable, so it can name a domain chosen by the caller.
		/// </summary>
		string DefaultDomain{get;set;}
	}
}
