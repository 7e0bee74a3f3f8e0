/*
 * Holds the date range, user group, policy, user and mail direction that select a statistics
 * period, and fills them from JSON. The parameterless constructor and JsonDeserialize use the same
 * defaults: the full DateTime range, empty Guids and Inbound direction. After reading, any
 * supplied date is converted to local time. Only UsergroupID can be changed through its property
 * once the object is built.
 */
using System;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Data.Statistics.Presentation.JSON
{
    public sealed class StatisticsPeriodRequestData : IJSONReadableObject, IJSONReadableObjectWithSurrogate
    {
        private DateTime _startDate;
        private DateTime _endDate;
        private Guid _usergroupID;
        private Guid _policyGuid;
        private Guid _uniqueUserID;
        private MailDirectionEnum _mailDirection;

        internal StatisticsPeriodRequestData(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGuid, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            _startDate = startDate;
            _endDate = endDate;
            _uniqueUserID = uniqueUserID;
            _usergroupID = usergroupID;
            _mailDirection = mailDirection;
            _policyGuid = policyGuid;
        }

        /// <summary>
        /// These values match the fallback values in JsonDeserialize, so the MinValue and MaxValue
        /// checks at its end treat an unset date the same way in both paths.
        /// </summary>
        public StatisticsPeriodRequestData()
            : this(DateTime.MinValue, DateTime.MaxValue, Guid.Empty, Guid.Empty, Guid.Empty, MailDirectionEnum.Inbound)
        {
            // intentionally left empty
        }

        internal DateTime StartDate
        {
            get { return _startDate; }
        }

        internal DateTime EndDate
        {
            get { return _endDate; }
        }

        /// <summary>
        /// The only property with a setter, so the group can be replaced after deserialization
        /// while every other field stays as read.
        /// </summary>
        internal Guid UsergroupID
        {
            get { return _usergroupID; }
            set { _usergroupID = value; }
        }
        
        internal Guid PolicyGuid
        {
            get { return _policyGuid; }
        }

        internal Guid UniqueUserID
        {
            get { return _uniqueUserID; }
        }

        internal MailDirectionEnum MailDirection
        {
            get { return _mailDirection; }
        }

        #region Implementation of IJSONReadableObject

        public void JsonDeserialize(JsonReader reader)
        {
            // MailDirection is read as an Int32 with Inbound's integer value as its fallback, then
            // cast to the enum as it is.
            reader.Deserialize(
                reader.CreateAttributeDeserializer("StartDate", v => _startDate = v, DateTime.MinValue, true),
                reader.CreateAttributeDeserializer("EndDate", v => _endDate = v, DateTime.MaxValue, true),
                reader.CreateAttributeDeserializer("UsergroupID", v => _usergroupID = v, Guid.Empty, true),
                reader.CreateAttributeDeserializer("PolicyGuid", v => _policyGuid = v, Guid.Empty, true),
                reader.CreateAttributeDeserializer("UniqueUserID", v => _uniqueUserID = v, Guid.Empty, true),
                reader.CreateAttributeDeserializer("MailDirection", v => _mailDirection = (MailDirectionEnum)v, (Int32)MailDirectionEnum.Inbound, true));

            // Only real dates are converted, so an unset start or end stays exactly MinValue or
            // MaxValue.
            if (_startDate != DateTime.MinValue)
                _startDate = _startDate.ToLocalTime();
            if (_endDate != DateTime.MaxValue)
                _endDate = _endDate.ToLocalTime();
        }

        #endregion
    }
}
