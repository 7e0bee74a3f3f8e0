using System;
using System.Data;

namespace DalveNia.Entities.Sem4
{
    /// <summary>Structure of a row in the Notifications-table</summary>
    public class Notifications : DomainBase
    {
        /// <summary>Default configuration. All notifications will belong to this UserGroup.</summary>
        private static readonly Guid DefaultUserGroupId = new Guid("{9A7C3EA4-4B1C-4a2a-AA37-0715B65FB8FE}");

        /// <summary>
        /// Reads email (column 0) and type (column 1); UniqueId starts empty and is filled in later
        /// by PreConnection.Fill.
        /// </summary>
        public Notifications(IDataRecord myReader) : base()
        {
            UniqueId = Guid.Empty;
            if(!myReader.IsDBNull(0))
            {
                EmailAddress = myReader.GetString(0);
            }
            if(!myReader.IsDBNull(1))
            {
                // Parsing through text accepts any numeric column type, but a value outside
                // 0–65535 throws.
                NotificationType = ushort.Parse(myReader.GetValue(1).ToString());
            }

            // Every migrated notification is placed in the default user group.
            UsergroupId = DefaultUserGroupId;
        }

        /// <summary>Gets or sets the unique ID.</summary>
        public Guid UniqueId { get; set; }

        /// <summary>Gets the email address.</summary>
        public string EmailAddress { get; private set; }

        /// <summary>Gets the notification type.</summary>
        public ushort NotificationType { get; private set; }

        /// <summary>Gets the usergroup id.</summary>
        public Guid UsergroupId { get; private set; }
    }
}
