using System;
using System.Data;

namespace DalveNia.Entities.Sem4
{
    /// <summary>Structure of a row in the Users-table</summary>
    public class Users : DomainBase
    {
        /// <summary>Default configuration. All users will belong to this UserGroup.</summary>
        internal static readonly Guid DefaultUserGroupId = new Guid("{9A7C3EA4-4B1C-4a2a-AA37-0715B65FB8FE}");

        /// <summary>No policy of the user's own: the user follows its group's policies.</summary>
        private static readonly Guid DefaultPolicyGuid = Guid.Empty;

        private static readonly Guid DefaultUserConfigurationPolicyGuid = Guid.Empty;

        /// <summary>
        /// Only username and state come from the reader; the group and both policy guids are
        /// defaults and UniqueId starts empty for later filling.
        /// </summary>
        public Users(IDataRecord myReader) : base()
        {
            UniqueId = Guid.Empty;
            if(!myReader.IsDBNull(0))
            {
                Username = myReader.GetString(0);
            }
            if(!myReader.IsDBNull(1))
            {
                // Parsing through text allows any numeric column type but throws outside 0–255.
                UserState = byte.Parse(myReader.GetValue(1).ToString());
            }

            UserGroupId = DefaultUserGroupId;
            PolicyGuid = DefaultPolicyGuid;
            UserConfigurationPolicyGuid = DefaultUserConfigurationPolicyGuid;
        }

        /// <summary>Gets or sets the unique ID.</summary>
        public Guid UniqueId { get; set; }

        /// <summary>Gets the username.</summary>
        public string Username { get; private set; }

        /// <summary>Gets the state of the user.</summary>
        public byte UserState { get; private set; }

        /// <summary>Gets the Usergroup ID.</summary>
        public Guid UserGroupId { get; private set; }

        /// <summary>Gets the Policy Guid.</summary>
        public Guid PolicyGuid { get; private set; }

        /// <summary>Gets the Language ID.</summary>
        public int LanguageId { get; internal set; }

        /// <summary>Gets the UserConfigurationPolicyGuid.</summary>
        public Guid UserConfigurationPolicyGuid { get; private set; }

        /// <summary>Gets the security type.</summary>
        public int SecurityType { get; private set; }
    }
}
