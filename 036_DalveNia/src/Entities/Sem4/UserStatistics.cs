using System;
using System.Data;

namespace DalveNia.Entities.Sem4
{
    /// <summary>Structure of a row in the UserStatistics-table</summary>
    public class UserStatistics : DomainBase
    {
        /// <summary>
        /// Maps columns 0–8 in a fixed order; a null column leaves the property at its default of
        /// 0, null or DateTime.MinValue.
        /// </summary>
        public UserStatistics(IDataRecord myReader) : base()
        {
            if (!myReader.IsDBNull(0))
            {
                Createtime = myReader.GetDateTime(0);
            }
            if (!myReader.IsDBNull(1))
            {
                // The direct casts require the reader to return boxed Int32 values; a long or
                // short from the source throws InvalidCastException.
                Hour = (int)myReader.GetValue(1);
            }
            if (!myReader.IsDBNull(2))
            {
                UniqueId = myReader.GetString(2);
            }
            if (!myReader.IsDBNull(3))
            {
                FilterGuid = myReader.GetString(3);
            }
            if (!myReader.IsDBNull(4))
            {
                Processed = (int)myReader.GetValue(4);
            }
            if (!myReader.IsDBNull(5))
            {
                Blocked = (int)myReader.GetValue(5);
            }
            if (!myReader.IsDBNull(6))
            {
                Ignored = (int)myReader.GetValue(6);
            }
            if (!myReader.IsDBNull(7))
            {
                UserBlocked = (int)myReader.GetValue(7);
            }
            if (!myReader.IsDBNull(8))
            {
                UserUnBlocked = (int)myReader.GetValue(8);
            }
        }

        /// <summary>Gets the Create Time.</summary>
        public DateTime Createtime { get; private set; }

        /// <summary>Gets the Hour When the Filter Blocked a Number of Messages.</summary>
        public int Hour { get; private set; }

        /// <summary>Gets the UniqueId of a Mail.</summary>
        public string UniqueId { get; private set; }

        /// <summary>Gets the FilterGuid that changes the status of the mail.</summary>
        public string FilterGuid { get; private set; }

        /// <summary>Gets Times Processed in This Hours.</summary>
        public int Processed { get; private set; }

        /// <summary>Gets Times Blocked in This Hours.</summary>
        public int Blocked { get; private set; }

        /// <summary>Gets Times Ignored in This Hours.</summary>
        public int Ignored { get; private set; }

        /// <summary>Gets Times User Blocked (in Private List) in This Hours.</summary>
        public int UserBlocked { get; private set; }

        /// <summary>Gets Times User UnBlocked (in Private List) in This Hours.</summary>
        public int UserUnBlocked { get; private set; }

        /// <summary>Gets or sets the UsergroupId.</summary>
        public string UsergroupId { get; set; }

        /// <summary>Gets or sets the PolicyGuid.</summary>
        public string PolicyGuid { get; set; }

        /// <summary>Gets or sets the ProcessingServerId.</summary>
        public string ProcessingServerId { get; set; }
    }
}
