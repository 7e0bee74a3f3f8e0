/*
 * Holds one per-user filter setting read from a data record: user id, filter id and key from
 * columns 0 to 2, and an optional value from column 3.
 */
using System.Data;

namespace DalveNia.Entities.Sem4
{
    /// <summary>
    /// User Filter configuration
    /// </summary>
    public sealed class UserFilterConfiguration : DomainBase
    {
        private string _uniqueUserId;
        private string _filterGuid;
        private string _key;
        private string _value;

        public UserFilterConfiguration(IDataRecord myReader)
            : base()
        {
            _uniqueUserId = myReader.GetString(0);
            _filterGuid = myReader.GetString(1);
            _key = myReader.GetString(2);
            // Column 3 may be DB null; then _value stays null, and that null is what the Value
            // property returns.
            if (!myReader.IsDBNull(3))
            {
                _value = myReader.GetString(3);
            }
        }

        public string UniqueUserID { get { return _uniqueUserId; } }

        public string FilterGuid { get { return _filterGuid; } }

        public string Key { get { return _key; } }

        public string Value { get { return _value; } }
    }
}
