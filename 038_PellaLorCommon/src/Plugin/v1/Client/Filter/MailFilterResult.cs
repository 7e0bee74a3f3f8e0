using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// The verdict of a mail filter on a mail: the response (spam, whitelist, virus …, NoAction
    /// until the filter decides), the score it adds, the reason, the headers it wants added to the
    /// mail, a retry time, and an optional handler that changes the mail. It is reference counted:
    /// the engine's result cache and the mail transaction hold it as well as the filter run.
    /// </summary>
    public sealed class MailFilterResult : ReferenceCounter, IMailFilterResult
    {
        private uint _score;
        private MailFilterResponseEnum _result = MailFilterResponseEnum.NoAction;
        private string _reason = string.Empty;
        private Guid _reasonFilterGUID = Guid.Empty;
        private ReferenceCountedObjectList<MailHeaderItem> _mailHeaders = new ReferenceCountedObjectList<MailHeaderItem>();
        private DateTime _retryTime = DateTime.MinValue;
        private MailFilterEmailManipulationHandler _emailManipulationHandler;

        public MailFilterResult()
        {
        }

        public uint Score
        {
            get { return _score; }
            set { _score = value; }
        }

        public MailFilterResponseEnum Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }

        public Guid ReasonFilterGUID
        {
            get { return _reasonFilterGUID; }
            set { _reasonFilterGUID = value; }
        }

        public ReferenceCountedObjectList<MailHeaderItem> MailHeaders
        {
            get { return _mailHeaders; }
        }

        public DateTime RetryTime
        {
            get { return _retryTime; }
            set { _retryTime = value; }
        }

        public MailFilterEmailManipulationHandler EmailManipulationHandler
        {
            get { return _emailManipulationHandler; }
            set { _emailManipulationHandler = value; }
        }

        protected override void DisposeReference(bool disposing)
        {
            if (disposing && _mailHeaders != null)
            {
                _mailHeaders.Dispose();
                _mailHeaders = null;
            }

            _emailManipulationHandler = null;
        }
    }
}
