namespace PellaLor.MailGateway.UserDirectory.DatabaseDirectory
{
    /// <summary>
    ///     Provides user directory settings for the <see cref="MailGatewayDatabaseUserDirectory"/>.
    /// </summary>
    /// <remarks>
    ///     <see cref="MailGatewayDatabaseUserDirectory"/>
    /// </remarks>
    internal sealed class MailGatewayDatabaseUserDirectorySettingsProvider : Enterprise.UserDirectory.DatabaseDirectory.EnterpriseDatabaseUserDirectorySettingsProvider<IMailGatewayDatabaseUser>
    {
        #region Constructor

        #region MailGatewayDatabaseUserDirectorySettingsProvider()
        /// <summary>
        ///     Instantiates a new instance of this class.
        /// </summary>
        internal MailGatewayDatabaseUserDirectorySettingsProvider() { }
        #endregion

        #endregion
    }
}
