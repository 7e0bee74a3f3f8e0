using PellaLor.Enterprise.Tools;
using System;
using System.Text;

namespace PellaLor.Enterprise.Web.Mail
{
    /// <summary>
    /// Specifies the header types which are available in SfE.
    /// Included headers can be used in "f_headers".
    /// </summary>
    public enum MailHeaderTypeEnum
    {
        // sender list
        FROM,
        REPLY_TO,
        RETURN_PATH,
        RETURN_RECEIPT_TO,
        SENDER,

        // receiver list
        BCC,
        CC,
        CONFIRM_TO,
        RECIPIENT,
        TO,

        // other headers
        DATE,
        ENVELOPE,
        IN_REPLY_TO,
        MESSAGE_ID,

        // identified mail headers which are not deffined
        UNKNOWN
    }

    /// <summary>
    /// Represent a mail header.
    /// </summary>
    public class MailHeader
    {
        private string _name;
        private string _value;
        private MailHeaderTypeEnum _headerType;

        /// <summary>
        /// Initializes a new instance of the MailHeader class.
        /// </summary>
        /// <param name="name">Becomes Name.</param>
        public MailHeader(string name)
        {
            _name = name;
            _headerType = GetHeaderType(name);            
        }

        /// <summary>
        /// Initializes a new instance of the MailHeader class.
        /// </summary>
        /// <param name="name">Becomes Name.</param>
        /// <param name="value">Becomes Value.</param>
        public MailHeader(string name, string value)
            : this(name)
        {
            // Value stays null when only a name is given.
            _value = value;
        }

        /// <summary>
        /// Bytes are decoded as ASCII, so bytes above 127 become '?'.
        /// </summary>
        public MailHeader(byte[] name)
            : this(Encoding.ASCII.GetString(name))
        {}
        public MailHeader(byte[] name, byte[] value)
            : this(Encoding.ASCII.GetString(name), Encoding.ASCII.GetString(value))
        {}


        /// <summary>
        /// Gets the header name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the header value.
        /// </summary>
        public string Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets the header MailHeaderType.
        /// </summary>
        public MailHeaderTypeEnum MailHeaderType
        {
            get { return _headerType; }
        }
        


        /// <summary>
        /// Steps through the enum from 0 and stops at UNKNOWN, so members must stay contiguous from
        /// 0 with UNKNOWN last. A name matches only if it equals a member name, or the member name with
        /// hyphens in place of underscores, ignoring case under the current culture's rules, as
        /// "message_id" and "Message-ID" do. Anything else yields UNKNOWN.
        /// </summary>
        private static MailHeaderTypeEnum GetHeaderType(string name)
        {
            MailHeaderTypeEnum type = 0;
            while (true)
            {
                if (String.Compare(type.ToString(), name, true, System.Globalization.CultureInfo.CurrentCulture) == 0
                    || String.Compare(type.ToString().Replace('_', '-'), name, true, System.Globalization.CultureInfo.CurrentCulture) == 0)
                {
                    return type;
                }
                else if (type == MailHeaderTypeEnum.UNKNOWN)
                {
                    return type;
                }

                type++;
            }
        }
        

    }

}
