#region Imports

using System;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    /// <summary>
    /// The readable content of one quarantined mail: its HTML body, plain body and header text.
    /// </summary>
    [Serializable]
    public sealed class QuarantinedEmailContent
    {
        private readonly string _mailID;
        private readonly string _htmlBody;
        private readonly string _plainBody;
        private readonly string _header;

        public QuarantinedEmailContent(string mailID, string htmlBody, string plainBody, string header)
        {
            _mailID = mailID;
            _htmlBody = htmlBody;
            _plainBody = plainBody;
            _header = header;
        }

        public string MailID
        {
            get { return _mailID; }
        }

        public string HtmlBody
        {
            get { return _htmlBody; }
        }

        public string PlainBody
        {
            get { return _plainBody; }
        }

        public string Header
        {
            get { return _header; }
        }
    }
}
