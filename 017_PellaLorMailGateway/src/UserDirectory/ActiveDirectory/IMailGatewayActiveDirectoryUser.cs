using PellaLor.Enterprise.UserDirectory.ActiveDirectory;


namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory
{
	/// <summary>
	/// A MailGateway user read from Active Directory.
	/// </summary>
	public interface IMailGatewayActiveDirectoryUser : IMailGatewayUser, IEnterpriseActiveDirectoryUser
	{
	}
}
