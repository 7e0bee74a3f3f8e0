namespace PellaLor.Common.UserDirectory.LDAP
{
    using System.Collections.Generic;

    /// <summary>
    /// The groups a user is a member of
    /// </summary>
    public sealed class ActiveDirectoryGroupObjectCollection : List<ActiveDirectoryGroupObject>
    {
    }
}
