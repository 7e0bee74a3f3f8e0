/*
 * Holds one row of mail-filter counters for a period, keyed by timestamp, filter Guid, policy Guid
 * and user group, and carrying a mail direction and license type. The row writes itself to the
 * fast binary serializer in a fixed positional field order and reads itself back in the same
 * order. It writes the same fields as a JSON object. Clone and Concat are the building blocks the
 * list type uses when it groups rows: Clone starts a merged row and Concat adds the counters of
 * further rows into it. Sorting orders rows by timestamp, then by filter Guid.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Data.Statistics
{
    [Serializable]
    public sealed class PeriodStatistics : FastSerializableObject, ICloneable<PeriodStatistics>, IJSONWritableObject, IJSONWritableObjectWithSurrogate, IComparable<PeriodStatistics>
    {
        public DateTime TimeStamp;
        public Guid FilterGUID;
        /// <summary>
        /// The counters are signed because PeriodStatisticsList.Combine subtracts one list from
        /// another, so any counter may hold a negative difference.
        /// </summary>
        public Int64 Processed;
        public Int64 Blocked;
        public Int64 Ignored;
        public Int64 Whitelisted;
        public Int64 Blacklisted;
        public Int64 UserBlocked;
        public Int64 UserUnblocked;
        public Int64 UserWhitelisted;
        public Int64 UserBlacklisted;
        public Guid UsergroupID;
        public Guid PolicyGuid;
        public MailDirectionEnum MailDirection;
        public MailFilterLicenseTypeRequiredEnum LicenseType;

        public PeriodStatistics()
        {
        }

        /// <summary>
        /// The parameter order differs from the field order: filterGUID comes after the nine
        /// counters, followed by policyGuid and then usergroupID. Clone and CreateTotalStatistics
        /// pass arguments in this order, so reordering the parameters would silently swap Guids.
        /// </summary>
        public PeriodStatistics(DateTime timeStamp, Int64 processed, Int64 blocked, Int64 ignored, Int64 whitelisted, Int64 blacklisted, Int64 userBlocked, Int64 userUnblocked, Int64 userWhitelisted, Int64 userBlacklisted, Guid filterGUID, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, MailFilterLicenseTypeRequiredEnum licenseType)
        {
            this.TimeStamp = timeStamp;
            this.FilterGUID = filterGUID;
            this.Processed = processed;
            this.Blocked = blocked;
            this.Ignored = ignored;
            this.Whitelisted = whitelisted;
            this.Blacklisted = blacklisted;
            this.UserBlocked = userBlocked;
            this.UserUnblocked = userUnblocked;
            this.UserWhitelisted = userWhitelisted;
            this.UserBlacklisted = userBlacklisted;
            this.PolicyGuid = policyGuid;
            this.UsergroupID = usergroupID;
            this.MailDirection = mailDirection;
            this.LicenseType = licenseType;
        }

        public PeriodStatistics(SerializationReader reader) : base(reader)
        {
        }

        public PeriodStatistics(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Values are written by position with no names, so this order must match
        /// DeserializeObjectData exactly; adding or moving a field means changing both methods
        /// together. Both enums are narrowed to a single byte, so only values 0 to 255 survive the
        /// round trip.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(this.TimeStamp);
            writer.Write(this.FilterGUID);
            writer.Write(this.Processed);
            writer.Write(this.Blocked);
            writer.Write(this.Ignored);
            writer.Write(this.Whitelisted);
            writer.Write(this.Blacklisted);
            writer.Write(this.UserBlocked);
            writer.Write(this.UserUnblocked);
            writer.Write(this.UserWhitelisted);
            writer.Write(this.UserBlacklisted);
            writer.Write(this.PolicyGuid);
            writer.Write(this.UsergroupID);
            writer.Write((byte)this.MailDirection);
            writer.Write((byte)this.LicenseType);
        }

        /// <summary>
        /// Mirrors SerializeObjectData step for step. Each read consumes the bytes of the next
        /// field, so one read out of place shifts every later value.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            this.TimeStamp = reader.ReadDateTime();
            this.FilterGUID = reader.ReadGuid();
            this.Processed = reader.ReadInt64();
            this.Blocked = reader.ReadInt64();
            this.Ignored = reader.ReadInt64();
            this.Whitelisted = reader.ReadInt64();
            this.Blacklisted = reader.ReadInt64();
            this.UserBlocked = reader.ReadInt64();
            this.UserUnblocked = reader.ReadInt64();
            this.UserWhitelisted = reader.ReadInt64();
            this.UserBlacklisted = reader.ReadInt64();
            this.PolicyGuid = reader.ReadGuid();
            this.UsergroupID = reader.ReadGuid();
            this.MailDirection = (MailDirectionEnum)reader.ReadByte();
            this.LicenseType = (MailFilterLicenseTypeRequiredEnum)reader.ReadByte();
        }

        /// <summary>
        /// True when any of five counters is nonzero, including negative values left by Combine.
        /// The four whitelist and blacklist counters are not checked, so a row holding only those
        /// counts reports false.
        /// </summary>
        public bool HasProcessedNumbers
        {
            get
            {
                return this.Processed != 0 || this.Blocked != 0 || this.Ignored != 0 || this.UserBlocked != 0 || this.UserUnblocked != 0;
            }
        }

        /// <summary>
        /// Both enums are written as their integer values. The filter key is spelled "FilterGuid",
        /// which differs in casing from the field name.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize
            (
                writer.CreateAttributeSerializer("TimeStamp", this.TimeStamp, true),
                writer.CreateAttributeSerializer("FilterGuid", this.FilterGUID, true),
                writer.CreateAttributeSerializer("Processed", this.Processed, true),
                writer.CreateAttributeSerializer("Blocked", this.Blocked, true),
                writer.CreateAttributeSerializer("Ignored", this.Ignored, true),
                writer.CreateAttributeSerializer("Whitelisted", this.Whitelisted, true),
                writer.CreateAttributeSerializer("Blacklisted", this.Blacklisted, true),
                writer.CreateAttributeSerializer("UserBlocked", this.UserBlocked, true),
                writer.CreateAttributeSerializer("UserUnblocked", this.UserUnblocked, true),
                writer.CreateAttributeSerializer("UserWhitelisted", this.UserWhitelisted, true),
                writer.CreateAttributeSerializer("UserBlacklisted", this.UserBlacklisted, true),
                writer.CreateAttributeSerializer("PolicyGuid", this.PolicyGuid, true),
                writer.CreateAttributeSerializer("UsergroupID", this.UsergroupID, true),
                writer.CreateAttributeSerializer("MailDirection", (int)this.MailDirection, true),
                writer.CreateAttributeSerializer("LicenseType", (int)this.LicenseType, true)
            );
        }
        
        /// <summary>
        /// Adds only the nine counters, for example Processed 10 plus 5 gives 15. The timestamp,
        /// the Guids, the direction and the license type of this row stay as they are, so the
        /// caller alone decides which rows belong together.
        /// </summary>
        public void Concat(PeriodStatistics other)
        {
            this.Processed       += other.Processed;
            this.Blocked         += other.Blocked;
            this.Ignored         += other.Ignored;
            this.Whitelisted     += other.Whitelisted;
            this.Blacklisted     += other.Blacklisted;
            this.UserBlocked     += other.UserBlocked;
            this.UserUnblocked   += other.UserUnblocked;
            this.UserWhitelisted += other.UserWhitelisted;
            this.UserBlacklisted += other.UserBlacklisted;
        }

        /// <summary>
        /// Every field is a value type, so the copy shares nothing with this instance and later
        /// Concat or Combine changes to one do not affect the other.
        /// </summary>
        public PeriodStatistics Clone()
        {
            return new PeriodStatistics(TimeStamp, Processed, Blocked, Ignored, Whitelisted, Blacklisted, UserBlocked, UserUnblocked, UserWhitelisted, UserBlacklisted, FilterGUID, PolicyGuid, UsergroupID, MailDirection, LicenseType);
        }

        /// <summary>
        /// Compares the timestamp first and uses the filter Guid only to break ties. Rows that
        /// differ only in user group, policy, direction or license type compare as equal.
        /// </summary>
        public int CompareTo(PeriodStatistics other)
        {
            int result = this.TimeStamp.CompareTo(other.TimeStamp);
            if (result == 0)
            {
                result = this.FilterGUID.CompareTo(other.FilterGUID);
            }
            return result;
        }
    }
}
