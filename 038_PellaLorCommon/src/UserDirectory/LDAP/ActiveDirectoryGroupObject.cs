namespace PellaLor.Common.UserDirectory.LDAP
{
    using System.DirectoryServices;

    /// <summary>
    /// A group of the directory, found by a search or named in a user's memberOf attribute
    /// </summary>
    public sealed class ActiveDirectoryGroupObject
    {
        private readonly string _name;
        private readonly string _distinguishedName;
        private readonly System.Guid _objectGuid;

        public ActiveDirectoryGroupObject(SearchResult result)
        {
            _name = ResultPropertyHelper.GetString(result.Properties, "name");
            _distinguishedName = ResultPropertyHelper.GetString(result.Properties, "distinguishedName");
            _objectGuid = ResultPropertyHelper.GetObjectGuid(result.Properties, "objectGUID");
        }

        /// <summary>
        /// The group named by its distinguished name, e.g. CN=Domain Admins,CN=Users,DC=example,DC=com:
        /// its name is the value of the first CN
        /// </summary>
        public ActiveDirectoryGroupObject(string distinguishedName)
        {
            _distinguishedName = distinguishedName;
            string firstPart = distinguishedName.Split(',')[0];
            int pos = firstPart.IndexOf('=');
            _name = pos == -1 ? firstPart : firstPart.Substring(pos + 1);
        }

        public string Name
        {
            get { return _name; }
        }

        public string DistinguishedName
        {
            get { return _distinguishedName; }
        }

        /// <summary>
        /// The objectGUID of the group found by a search; Guid.Empty for a group named only by its
        /// distinguished name
        /// </summary>
        public System.Guid ObjectGuid
        {
            get { return _objectGuid; }
        }
    }
}
