using System;
using System.Windows.Forms.DataVisualization.Charting;

using PellaLor.Common.IO.Serialization;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data
{
#if NET35
    [Serializable]
    public class ExtendedSMTPFilteringStatisticsEntryBase : FastSerializableObject, PellaLor.Common.ICloneable<ExtendedSMTPFilteringStatisticsEntryBase>
#else
    [global::System.Serializable]
    public class ExtendedSMTPFilteringStatisticsEntryBase : FastSerializableObject, PellaLor.Common.ICloneable<ExtendedSMTPFilteringStatisticsEntryBase>
#endif
    {
        private DateTime _createTimeUTC;
        private string _redirectAddress;
        private ulong _intelligentRoutingCount;
        private ulong _catchAllCount;
        private ulong _wildcardAddressCount;

        public ExtendedSMTPFilteringStatisticsEntryBase() : base()
        {
        }

        internal ExtendedSMTPFilteringStatisticsEntryBase(DateTime createTime, string redirectAddress, ulong intelligentRoutingCount, ulong catchAllCount, ulong wildcardAddressCount)
        {
            _createTimeUTC = createTime;
            _redirectAddress = redirectAddress;

            _intelligentRoutingCount = intelligentRoutingCount;
            _catchAllCount = catchAllCount;
            _wildcardAddressCount = wildcardAddressCount;
        }

        public ExtendedSMTPFilteringStatisticsEntryBase(SerializationReader reader) : base(reader)
        {
        }

#if NET35
        protected ExtendedSMTPFilteringStatisticsEntryBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
#else
        protected ExtendedSMTPFilteringStatisticsEntryBase(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
#endif
        {
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(_createTimeUTC);
            writer.Write(_redirectAddress);
            writer.Write(_intelligentRoutingCount);
            writer.Write(_catchAllCount);
            writer.Write(_wildcardAddressCount);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _createTimeUTC = reader.ReadDateTime();
            _redirectAddress = reader.ReadString();
            _intelligentRoutingCount = reader.ReadUInt64();
            _catchAllCount = reader.ReadUInt64();
            _wildcardAddressCount = reader.ReadUInt64();
        }

        public DateTime CreateTimeUTC
        {
            get { return _createTimeUTC; }
            set { _createTimeUTC = value; }
        }

        public string RedirectAddress
        {
            get { return _redirectAddress; }
            set { _redirectAddress = value; }
        }

        public ulong IntelligentRoutingCount
        {
            get { return _intelligentRoutingCount; }
            set { _intelligentRoutingCount = value; }
        }

        public ulong CatchAllCount
        {
            get { return _catchAllCount; }
            set { _catchAllCount = value; }
        }

        public ulong WildcardAddressCount
        {
            get { return _wildcardAddressCount; }
            set { _wildcardAddressCount = value; }
        }

        #region ICloneable<ExtendedSMTPFilteringStatisticsEntryBase> Members

        public virtual ExtendedSMTPFilteringStatisticsEntryBase Clone()
        {
            return CloneInternal(new ExtendedSMTPFilteringStatisticsEntry());
        }

        protected virtual ExtendedSMTPFilteringStatisticsEntryBase CloneInternal(ExtendedSMTPFilteringStatisticsEntryBase clone)
        {
            clone._createTimeUTC = _createTimeUTC;
            clone._redirectAddress = _redirectAddress;
            clone._intelligentRoutingCount = _intelligentRoutingCount;
            clone._catchAllCount = _catchAllCount;
            clone._wildcardAddressCount = _wildcardAddressCount;

            return clone;
        }

        #endregion
    }

#if NET35
    [Serializable]
    public sealed class ExtendedSMTPFilteringStatisticsEntry : ExtendedSMTPFilteringStatisticsEntryBase
#else
    [global::System.Serializable]
    public sealed class ExtendedSMTPFilteringStatisticsEntry : ExtendedSMTPFilteringStatisticsEntryBase
#endif
    {
        private string _originalRecipientAddress;

        public ExtendedSMTPFilteringStatisticsEntry() : base()
        {
        }

        internal ExtendedSMTPFilteringStatisticsEntry(DateTime createTime, string originalRecipientAddress, string redirectAddress, ulong intelligentRoutingCount, ulong catchAllCount, ulong wildcardAddressCount) : base(createTime, redirectAddress, intelligentRoutingCount, catchAllCount, wildcardAddressCount)
        {
            _originalRecipientAddress = originalRecipientAddress;
        }

        public ExtendedSMTPFilteringStatisticsEntry(SerializationReader reader) : base(reader)
        {
        }

#if NET35
        private ExtendedSMTPFilteringStatisticsEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
#else
        private ExtendedSMTPFilteringStatisticsEntry(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
#endif
        {
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            writer.Write(_originalRecipientAddress);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _originalRecipientAddress = reader.ReadString();
        }

        public string OriginalRecipientAddress
        {
            get { return _originalRecipientAddress; }
            set { _originalRecipientAddress = value; }
        }

        #region ICloneable<ExtendedSMTPFilteringStatisticsEntryBase> Members

        public override ExtendedSMTPFilteringStatisticsEntryBase Clone()
        {
            return CloneInternal(new ExtendedSMTPFilteringStatisticsEntry());
        }

        protected override ExtendedSMTPFilteringStatisticsEntryBase CloneInternal(ExtendedSMTPFilteringStatisticsEntryBase clone)
        {
            base.CloneInternal(clone);
            (clone as ExtendedSMTPFilteringStatisticsEntry)._originalRecipientAddress = _originalRecipientAddress;

            return clone;
        }

        #endregion
    }
}
