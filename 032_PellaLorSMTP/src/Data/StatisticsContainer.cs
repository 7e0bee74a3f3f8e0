/*
 * Records which filter responses applied to one user's mail under a policy, user group and
 * processing server, bucketed to the hour it was created. Instances are filled either by the full
 * constructor or by DeserializeObjectData, and SerializeObjectData writes the same fields in the
 * same order so the two stay symmetric. CompareTo orders containers field by field, and Compare
 * reuses it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.SMTP.Data
{
    [Serializable]
    public sealed class StatisticsContainer : FastSerializableObject, IStatisticsContainer
    {
        private Guid _uniqueUserID;
        /// <summary>
        /// Left null by the parameterless constructor; it must be set before SerializeObjectData
        /// reads its Count.
        /// </summary>
        private List<IPair<Guid, MailFilterResponseEnum>> _filterResponses;
        private Guid _usergroupID;
        private Guid _processingServerID;
        private Guid _policyGUID;
        private DateTime _createTimestamp;

        public StatisticsContainer()
        {
        }

        public StatisticsContainer(Guid uniqueUserID, List<IPair<Guid,MailFilterResponseEnum>> filterResponses, Guid policyGUID, Guid usergroupID, Guid processingServerID, DateTime createTimestamp)
        {
            _uniqueUserID = uniqueUserID;
            // The caller's list is stored by reference, not copied, so later changes to it show
            // through FilterResponses.
            _filterResponses = filterResponses;
            _usergroupID = usergroupID;
            _policyGUID = policyGUID;
            _processingServerID = processingServerID;
            // Drops minutes, seconds and smaller units, so 14:37:52 becomes 14:00:00 on the same
            // day; the new value has DateTimeKind.Unspecified whatever the input's kind.
            _createTimestamp = new DateTime(createTimestamp.Year, createTimestamp.Month,
                                           createTimestamp.Day, createTimestamp.Hour,
                                           0, 0);
        }

        public StatisticsContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Guid PolicyGUID
        {
            get { return _policyGUID; }
        }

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

        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(_uniqueUserID);
            writer.Write(_policyGUID);
            writer.Write(_usergroupID);
            writer.Write(_processingServerID);
            writer.Write(_createTimestamp);
            // The count precedes the pairs so DeserializeObjectData knows how many to read; fields
            // must be read back in exactly this order.
            writer.Write(_filterResponses.Count);
            foreach (IPair<Guid, MailFilterResponseEnum> pair in _filterResponses)
            {
                writer.Write(pair.First);
                // Each response is stored as one byte, so only values from 0 to 255 survive the
                // round trip.
                writer.Write((byte) pair.Second);
            }
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _uniqueUserID = reader.ReadGuid();
            _policyGUID = reader.ReadGuid();
            _usergroupID = reader.ReadGuid();
            _processingServerID = reader.ReadGuid();
            _createTimestamp = reader.ReadDateTime();
            Int32 responseCount = reader.ReadInt32();
            // A negative count makes the List constructor throw ArgumentOutOfRangeException; a
            // zero count yields an empty list.
            _filterResponses = new List<IPair<Guid, MailFilterResponseEnum>>(responseCount);
            for (Int32 i = 0;
                i != responseCount;
                i++)
            {
                _filterResponses.Add(new Pair<Guid, MailFilterResponseEnum>(reader.ReadGuid(),
                                                                            (MailFilterResponseEnum) reader.ReadByte()));
            }
        }

        public override void RegisterSerializationSurrogate()
        {
            // A throwaway Pair is created only to call its surrogate registration, before the base
            // class registers its own.
            new Pair<Guid, MailFilterResponseEnum>(Guid.Empty, MailFilterResponseEnum.OKMail).RegisterSerializationSurrogate();
            base.RegisterSerializationSurrogate();
        }

        #region IComparer<IStatisticsContainer> Members

        public int Compare(
            IStatisticsContainer x, IStatisticsContainer y)
        {
            // Ignores this instance and delegates to x.CompareTo(y); x must implement
            // IComparable<IStatisticsContainer> or the cast throws InvalidCastException.
            return ((IComparable<IStatisticsContainer>) x).CompareTo(y);
        }

        #endregion

        #region IComparable<IStatisticsContainer> Members

        public int CompareTo(IStatisticsContainer other)
        {
            // Compares by user, then policy, processing server, user group and timestamp, stopping
            // at the first difference; because timestamps are hour-bucketed, two containers with
            // equal IDs created at 09:05 and 09:55 compare as 0.
            Int32 result = _uniqueUserID.CompareTo(other.UniqueUserID);
            if (result == 0)
            {
                result = _policyGUID.CompareTo(other.PolicyGUID);
                if (result == 0)
                {
                    result = _processingServerID.CompareTo(other.ProcessingServerID);
                    if (result == 0)
                    {
                        result = _usergroupID.CompareTo(other.UsergroupID);
                        if (result == 0)
                        {
                            result = _createTimestamp.CompareTo(other.CreateTimestamp);
                        }
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
