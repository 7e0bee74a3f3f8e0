/*
 * An immutable mail header value of name, value and header type, built directly or by copying any
 * ISimpleMailHeader. Equality requires the same header type, then compares only values for most
 * types and adds the name for recipient headers.
 */
using System;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    public struct EventSinkFilterResultMailHeader : ISimpleMailHeader, IEquatable<ISimpleMailHeader>
    {
        public readonly String Name;
        public readonly String Value;
        public readonly MailHeaderTypeEnum MailHeaderType;


        public EventSinkFilterResultMailHeader(String name, String value, MailHeaderTypeEnum mailHeaderType)
        {
            this.Name = name;
            this.Value = value;
            this.MailHeaderType = mailHeaderType;
        }

        /// <summary>
        /// Copies the three properties, so later changes to the source header are not seen here.
        /// </summary>
        public EventSinkFilterResultMailHeader(ISimpleMailHeader header)
        {
            this.Name = header.Name;
            this.Value = header.Value;
            this.MailHeaderType = header.MailHeaderType;
        }

        #region ISimpleMailHeader Members

        String ISimpleMailHeader.Name
        {
            get
            {
                return Name;
            }
        }

        String ISimpleMailHeader.Value
        {
            get
            {
                return Value;
            }
        }

        MailHeaderTypeEnum ISimpleMailHeader.MailHeaderType
        {
            get
            {
                return MailHeaderType;
            }
        }

        #endregion
        #region IEquatable<ISimpleMailHeader> Members
        /// <summary>
        /// Example: two Recipient headers with equal values but names "A" and "B" differ, while two
        /// non-Recipient headers with equal values are equal even if their names differ.
        /// Comparisons use the invariant culture and are case-sensitive.
        /// </summary>
        public Boolean Equals(ISimpleMailHeader other)
        {
            return other != null && this.MailHeaderType == other.MailHeaderType && 
                (this.MailHeaderType != MailHeaderTypeEnum.Recipient ?
                    CompareValues(this.Value, other.Value) : String.Compare(this.Name, other.Name, StringComparison.InvariantCulture) == 0 && CompareValues(this.Value, other.Value));
        }

        /// <summary>
        /// Two nulls are equal; one null and one string are not.
        /// </summary>
        private static Boolean CompareValues(String v1, String v2)
        {
            return (v1 == null && v2 == null) || (v1 != null && v2 != null && String.Compare(v1, v2, StringComparison.InvariantCulture) == 0);
        }

        #endregion
    }
}
