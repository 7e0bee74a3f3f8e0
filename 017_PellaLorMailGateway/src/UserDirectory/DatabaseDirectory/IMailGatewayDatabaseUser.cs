using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;

namespace PellaLor.MailGateway.UserDirectory.DatabaseDirectory
{
    /// <summary>
    ///     A MailGateway user kept in the database, with its own credentials and addresses.
    /// </summary>
    /// <remarks>
    ///     <see cref="MailGatewayDatabaseUser"/>
    /// </remarks>
    public interface IMailGatewayDatabaseUser : IMailGatewayUser, IEnterpriseDatabaseUser
    {
    }
}
