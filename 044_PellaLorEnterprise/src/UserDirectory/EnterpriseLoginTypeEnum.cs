namespace PellaLor.Enterprise.UserDirectory
{
    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255; Unknown is zero, the default.
    /// </summary>
    public enum EnterpriseLoginTypeEnum : byte
    {
        Unknown = 0x0,
        Username = 0x1,
        UsergroupAndUsername = 0x2,
        DomainAndUsername = 0x3,
        EmailAddress = 0x4,

        /// <summary>
        /// The name 045's login gives <see cref="Username"/>: the login with user name and password alone
        /// </summary>
        UsernameAndPassword = Username,
    }
}
