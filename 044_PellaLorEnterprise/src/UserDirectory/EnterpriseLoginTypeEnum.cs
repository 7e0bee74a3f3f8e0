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
        /// The name the administration's login gives <see cref="Username"/>: the login with user name and password alone
        /// </summary>
        UsernameAndPassword = Username,
        /// <summary>
        /// The names the Mail Gateway gives the login types: not read yet, one customer usergroup beside the
        /// solution's (the user name alone), several (usergroup and user name), and the default that finds the usergroup
        /// from the user's email address
        /// </summary>
        None = Unknown,
        SingleTenant = Username,
        MultiTenant = UsergroupAndUsername,
        Autodiscover = EmailAddress,
        /// <summary>
        /// The names the Exchange edition gives the login type not read yet and the login with the user name
        /// </summary>
        Undefined = Unknown,
        LoginWithUserName = Username,
    }
}
