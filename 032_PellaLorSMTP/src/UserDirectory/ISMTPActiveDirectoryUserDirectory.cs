namespace PellaLor.SMTP.UserDirectory
{
    /// <summary>
    /// The user directory read from the Active Directory, whose users are the mail-enabled entries that the user
    /// groups' criteria select.
    /// </summary>
    public interface ISMTPActiveDirectoryUserDirectory : IUserDirectory
    {
    }
}
