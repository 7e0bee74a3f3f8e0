namespace PellaLor.Common.UserDirectory.LDAP
{
    using System.DirectoryServices;

    /// <summary>
    /// A user of the directory with the groups of its memberOf attribute
    /// </summary>
    public sealed class ActiveDirectoryUserObject
    {
        private readonly string _logonName;
        private readonly ActiveDirectoryGroupObjectCollection _memberOf = new ActiveDirectoryGroupObjectCollection();

        public ActiveDirectoryUserObject(SearchResult result)
        {
            _logonName = ResultPropertyHelper.GetString(result.Properties, "sAMAccountName");
            foreach (string groupName in ResultPropertyHelper.GetStringArray(result.Properties, "memberOf"))
            {
                _memberOf.Add(new ActiveDirectoryGroupObject(groupName));
            }
        }

        public string LogonName
        {
            get { return _logonName; }
        }

        public ActiveDirectoryGroupObjectCollection MemberOf
        {
            get { return _memberOf; }
        }
    }
}
