namespace PellaLor.Common.UserDirectory.LDAP
{
    using System;

    /// <summary>
    /// A unit of the directory (a domain or an organizational unit): its ADsPath without the
    /// "LDAP://" prefix, its name and its object classes
    /// </summary>
    [Serializable]
    public sealed class ActiveDirectoryUnitInformation
    {
        private readonly string _adsPath;
        private readonly string _name;
        private readonly string[] _objectClasses;

        public ActiveDirectoryUnitInformation(string adsPath, string name, string[] objectClasses)
        {
            _adsPath = adsPath;
            _name = name;
            _objectClasses = objectClasses;
        }

        /// <summary>
        /// The path to bind to, after "LDAP://"
        /// </summary>
        public string AdsPath
        {
            get { return _adsPath; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string[] ObjectClass
        {
            get { return _objectClasses; }
        }

        /// <summary>
        /// A copy with its own array of object classes
        /// </summary>
        public ActiveDirectoryUnitInformation Clone()
        {
            return new ActiveDirectoryUnitInformation(_adsPath, _name, _objectClasses == null ? null : (string[])_objectClasses.Clone());
        }
    }
}
