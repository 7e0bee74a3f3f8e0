#region Imports

using System;
using System.Web;
using PellaLor.Common.Datatypes;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    /// <summary>
    /// One entry of a user's quarantine list: the mail's ID, subject, sender, the time it was
    /// quarantined (UTC) and whether the user may release it (Unknown when not decided).
    /// </summary>
    [Serializable]
    public sealed class QuarantinedEmailInfo
    {
        private readonly string _mailID;
        private readonly string _subject;
        private readonly string _from;
        private readonly DateTime _received;
        private readonly TriState _unlockAllowed;

        public QuarantinedEmailInfo(string mailID, string subject, string from, DateTime received, TriState unlockAllowed)
        {
            _mailID = mailID;
            _subject = subject;
            _from = from;
            _received = received;
            _unlockAllowed = unlockAllowed;
        }

        public string MailID
        {
            get { return _mailID; }
        }

        public string Subject
        {
            get { return _subject; }
        }

        public string From
        {
            get { return _from; }
        }

        public DateTime Received
        {
            get { return _received; }
        }

        public TriState UnlockAllowed
        {
            get { return _unlockAllowed; }
        }

        /// <summary>
        /// A copy whose subject and sender are HTML encoded, so a browser shows them as text.
        /// </summary>
        public QuarantinedEmailInfo EnsureTextFormattingForBrowserDisplay()
        {
            return new QuarantinedEmailInfo(_mailID, HttpUtility.HtmlEncode(_subject ?? String.Empty),
                HttpUtility.HtmlEncode(_from ?? String.Empty), _received, _unlockAllowed);
        }
    }
}
