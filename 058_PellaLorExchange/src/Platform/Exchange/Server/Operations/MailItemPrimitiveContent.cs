using System;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations
{
    /// <summary>
    /// The content of a single mail item as the move-to-folder action's administration page shows it: its HTML body,
    /// its plain text body and its headers.
    /// </summary>
    [Serializable]
    public sealed class MailItemPrimitiveContent
    {
        private readonly string _htmlBody;

        private readonly string _plainBody;

        private readonly string _header;

        /// <summary>
        /// Constructs an instance of MailItemPrimitiveContent.
        /// </summary>
        /// <param name="htmlBody">The HTML body, or null when the mail has none.</param>
        /// <param name="plainBody">The plain text body, or null when the mail has none.</param>
        /// <param name="header">All headers of the mail.</param>
        public MailItemPrimitiveContent(string htmlBody, string plainBody, string header)
        {
            _htmlBody = htmlBody;
            _plainBody = plainBody;
            _header = header;
        }

        /// <summary>
        /// Gets the HTML body.
        /// </summary>
        public string HtmlBody
        {
            get { return _htmlBody; }
        }

        /// <summary>
        /// Gets the plain text body.
        /// </summary>
        public string PlainBody
        {
            get { return _plainBody; }
        }

        /// <summary>
        /// Gets the headers.
        /// </summary>
        public string Header
        {
            get { return _header; }
        }
    }
}
