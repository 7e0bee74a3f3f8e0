/*
 * Records one statistics entry per user, policy, server, user group, hour and mail direction,
 * together with a list of per-filter responses keyed by Guid. The constructor rounds the timestamp
 * down to the hour, so entries made within the same hour carry equal timestamps.
 * SerializeObjectData writes the fields in a fixed order, with the response list as a count
 * followed by pairs. DeserializeObjectData must read that same order back. CompareTo orders
 * entries by their identifying fields and ignores the response list, and Compare simply delegates
 * to the first argument's CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Datatypes;


namespace PellaLor.Enterprise.Data
{
    [Serializable()]
    public sealed class StatisticsContainer : FastSerializableObject, IStatisticsContainer
    {
        private Guid _uniqueUserID;
        private List<IPair<Guid, MailFilterResponseEnum>> _filterResponses;
        private Guid _usergroupID;
        private Guid _processingServerID;
        private Guid _policyGUID;
        private DateTime _createTimestamp;
        private MailDirectionEnum _mailDirection;

        /// <summary>
        /// Leaves every field at its default, including a null response list, until
        /// DeserializeObjectData runs.
        /// </summary>
        public StatisticsContainer()
        { }

        public StatisticsContainer(Guid uniqueUserID, List<IPair<Guid, MailFilterResponseEnum>> filterResponses,
            MailDirectionEnum mailDirection, Guid policyGUID, Guid usergroupID, Guid processingServerID,
            DateTime createTimestamp)
        {
            _uniqueUserID = uniqueUserID;
            // Stores the caller's list reference, so later changes to that list show up in
            // FilterResponses.
            _filterResponses = filterResponses;
            _usergroupID = usergroupID;
            _policyGUID = policyGUID;
            _processingServerID = processingServerID;
            _mailDirection = mailDirection;

            // Drops minutes, seconds and sub-second parts but keeps Kind. For example,
            // 14:37:52.250 becomes 14:00:00 on the same day.
            _createTimestamp = new DateTime(createTimestamp.Year, createTimestamp.Month, createTimestamp.Day, createTimestamp.Hour, 0, 0, createTimestamp.Kind);
        }

        private StatisticsContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #region IStatisticsContainer Members

        public MailDirectionEnum MailDirection
        {
            get { return _mailDirection; }
        }

        public Guid PolicyGUID
        {
            get { return _policyGUID; }
        }

        #endregion

        #region IUserStatistics Members

        public Guid UniqueUserID
        {
            get { return _uniqueUserID; }
        }

        public List<IPair<Guid, MailFilterResponseEnum>> FilterResponses
        {
            get { return _filterResponses; }
        }

        public Guid UsergroupID
        {
            get { return _usergroupID; }
        }


        public Guid ProcessingServerID
        {
            get { return _processingServerID; }
        }


        public DateTime CreateTimestamp
        {
            get { return _createTimestamp; }
        }

        #endregion

        #region PellaLor.Common.IO.Serialization.FastSerializableObject members Members

        /// <summary>
        /// The field order here differs from declaration order; DeserializeObjectData mirrors it
        /// exactly.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(_uniqueUserID);
            writer.Write(_policyGUID);
            writer.Write(_usergroupID);
            writer.Write(_processingServerID);
            writer.Write(_createTimestamp);

            // Requires a non-null list, so a container made with the parameterless constructor
            // must be deserialized first. The count prefix tells the reader how many pairs follow.
            writer.Write(_filterResponses.Count);
            foreach (IPair<Guid, MailFilterResponseEnum> kv in _filterResponses)
            {
                writer.Write(kv.First);
                // Each response is written as a single byte and cast back from a byte on read, so
                // both sides depend on this width.
                writer.Write((Byte)kv.Second);
            }

            writer.Write((Byte)_mailDirection);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _uniqueUserID = reader.ReadGuid();
            _policyGUID = reader.ReadGuid();
            _usergroupID = reader.ReadGuid();
            _processingServerID = reader.ReadGuid();
            _createTimestamp = reader.ReadDateTime();

            // The count read here sizes the list and bounds the loop, so it must match the number
            // of pairs written.
            int len = reader.ReadInt32();
            _filterResponses = new List<IPair<Guid, MailFilterResponseEnum>>(len);
            for (int pos = 0; pos != len; ++pos)
            {
                _filterResponses.Add(new Pair<Guid, MailFilterResponseEnum>(reader.ReadGuid(), (MailFilterResponseEnum)reader.ReadByte()));
            }

            _mailDirection = (MailDirectionEnum)reader.ReadByte();
        }

        /// <summary>
        /// Registers the Pair type used for list entries before the base registration.
        /// </summary>
        public override void RegisterSerializationSurrogate()
        {
            new Pair<Guid, MailFilterResponseEnum>().RegisterSerializationSurrogate();
            base.RegisterSerializationSurrogate();
        }

        #endregion

        #region IComparer<IStatisticsContainer> Members

        /// <summary>
        /// Ignores its own instance and calls x.CompareTo(y), so x must not be null.
        /// </summary>
        public int Compare(IStatisticsContainer x, IStatisticsContainer y)
        {
            return x.CompareTo(y);
        }

        #endregion

        #region IComparable<IStatisticsContainer> Members

        /// <summary>
        /// Compares fields in this priority: user, policy, processing server, user group,
        /// timestamp, mail direction. The first non-zero result decides. Filter responses never
        /// take part, so two entries that differ only in their responses compare as 0.
        /// </summary>
        public int CompareTo(IStatisticsContainer other)
        {
            int res = _uniqueUserID.CompareTo(other.UniqueUserID);
            if (res != 0) return res;

            res = _policyGUID.CompareTo(other.PolicyGUID);
            if (res != 0) return res;

            res = _processingServerID.CompareTo(other.ProcessingServerID);
            if (res != 0) return res;

            res = _usergroupID.CompareTo(other.UsergroupID);
            if (res != 0) return res;

            res = _createTimestamp.CompareTo(other.CreateTimestamp);
            if (res != 0) return res;

            // Enum comparison orders by the underlying numeric values.
            res = _mailDirection.CompareTo(other.MailDirection);
            if (res != 0) return res;

            return 0;
        }

        #endregion
    }
}
