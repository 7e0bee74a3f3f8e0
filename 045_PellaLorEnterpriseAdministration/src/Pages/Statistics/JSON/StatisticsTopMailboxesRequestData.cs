/*
 * Carries the parameters of a top-mailboxes statistics request: date range, usergroup, policy,
 * mail direction and how many mailboxes to return. It can be filled from JSON or from a query
 * string. Both paths apply the same defaults as the constructor and then move bounded dates to
 * local time. DateTime.MinValue and DateTime.MaxValue mark an open range end and are left
 * unchanged. The usergroup is the only settable value, so the web method can substitute the
 * caller's group after reading.
 */
namespace PellaLor.Enterprise.Administration.Pages.Statistics.JSON {
    using System;
    using PellaLor.Common;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.IO.Serialization.QueryString;
    using PellaLor.Common.IO.Serialization.Web;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Administration.WebMethods;

    public sealed class StatisticsTopMailboxesRequestData : IWebReadableObject, IJSONReadableObject, IJSONReadableObjectWithSurrogate, IQueryStringReadableObject {
        /// <summary>
        /// Number of mailboxes returned when the request gives none.
        /// </summary>
        private const int DEFAULT_MAILBOX_COUNT = 10;

        private DateTime _startDate;
        private DateTime _endDate;
        private Guid _usergroupID;
        private Guid _policyGuid;
        private MailDirectionEnum _mailDirection;
        private Int32 _mailboxCount;

        public StatisticsTopMailboxesRequestData() {
            this._startDate = DateTime.MinValue;
            this._endDate = DateTime.MaxValue;
            this._usergroupID = Guid.Empty;
            this._policyGuid = Guid.Empty;
            this._mailDirection = MailDirectionEnum.Incoming;
            this._mailboxCount = DEFAULT_MAILBOX_COUNT;
        }

        internal Guid PolicyGuid {
            get {
                return this._policyGuid;
            }
        }
        
        internal Int32 MailboxCount {
            get {
                return this._mailboxCount;
            }
        }

        internal DateTime StartDate {
            get {
                return this._startDate;
            }
        }

        internal DateTime EndDate {
            get {
                return this._endDate;
            }
        }

        internal Guid UsergroupID {
            get {
                return this._usergroupID;
            }

            set {
                this._usergroupID = value;
            }
        }

        internal MailDirectionEnum MailDirection {
            get {
                return this._mailDirection;
            }
        }

        /// <summary>
        /// Not stored: each read asks EnterpriseSecurityManager for the current user's time zone.
        /// </summary>
        internal TimeZoneEx UserTimeZone {
            get {
                return EnterpriseSecurityManager.GetUserTimeZone();
            }
        }

        #region IJSONReadableObject Members

        /// <summary>
        /// Each attribute is read with a fallback equal to the constructor default. MailDirection
        /// arrives as an integer and is cast to the enum as is.
        /// </summary>
        public void JsonDeserialize(JsonReader reader) {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("StartDate", delegate (DateTime v) { _startDate = v; }, DateTime.MinValue, true),
                reader.CreateAttributeDeserializer("EndDate", delegate(DateTime v) { _endDate = v; }, DateTime.MaxValue, true),
                reader.CreateAttributeDeserializer("UsergroupID", delegate(Guid v) { _usergroupID = v; }, default(Guid), true),
                reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { this._policyGuid = v; }, default(Guid), true),
                reader.CreateAttributeDeserializer("MailDirection", delegate(Int32 v) { _mailDirection = (MailDirectionEnum)v; }, (Int32)MailDirectionEnum.Incoming, true),
                reader.CreateAttributeDeserializer("MailboxCount", delegate(Int32 v) { _mailboxCount = v; }, DEFAULT_MAILBOX_COUNT, true));
            // ToLocalTime treats an Unspecified or UTC value as UTC and leaves a Local one
            // unchanged; on a server at UTC+2, a parsed 08:00 UTC becomes 10:00 local. The
            // sentinels are skipped so that open range ends stay exactly MinValue and MaxValue.
            if (this._startDate != DateTime.MinValue) {
                this._startDate = this._startDate.ToLocalTime();
            }
            if (this._endDate != DateTime.MaxValue) {
                this._endDate = this._endDate.ToLocalTime();
            }
        }

        #endregion

        #region IQueryStringReadableObject Members

        public void QueryStringDeserialize(QueryStringReader reader) {
            this._startDate = reader.ReadDateTime("StartDate", DateTime.MinValue);
            this._endDate = reader.ReadDateTime("EndDate", DateTime.MaxValue);
            this._usergroupID = reader.ReadGuid("UsergroupID", Guid.Empty);
            this._policyGuid = reader.ReadGuid("PolicyGuid", Guid.Empty);
            this._mailDirection = (MailDirectionEnum)reader.ReadInt32("MailDirection", (Int32)MailDirectionEnum.Incoming);
            this._mailboxCount = reader.ReadInt32("MailboxCount", DEFAULT_MAILBOX_COUNT);
            // This is the same local-time conversion as in JsonDeserialize. Both paths must stay
            // in step so that the two request formats yield equal ranges.
            if (this._startDate != DateTime.MinValue) {
                this._startDate = this._startDate.ToLocalTime();
            }
            if (this._endDate != DateTime.MaxValue) {
                this._endDate = this._endDate.ToLocalTime();
            }
        }

        #endregion

        /// <summary>
        /// Performs the same WebObjectSerializer call that the statistics web method makes inline;
        /// the serializer decides which of the two formats it reads.
        /// </summary>
        public static StatisticsTopMailboxesRequestData Create(EnterpriseWebMethodContext handlerContext) {
            return WebObjectSerializer
                        .Deserialize<StatisticsTopMailboxesRequestData>(handlerContext.Request, true);
        }
    }
}
