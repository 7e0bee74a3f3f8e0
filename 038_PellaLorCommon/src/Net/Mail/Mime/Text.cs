using System;
using System.Text;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// A text/plain or text/html body part.
    /// </summary>
    public class Text : Entity
    {
        public Text(MediaType mediaType, MailHeaderCollection headers, IASCIIStringBuffer body)
            : base(mediaType, headers, body)
        {
        }

        /// <summary>
        /// The charset of the Content-Type; "us-ascii" when none is given (RFC 2045).
        /// </summary>
        public string Charset
        {
            get
            {
                MailHeaderItem contentType = GetHeader(MailHeaderTypeEnum.CONTENT_TYPE);
                string charset = contentType == null ? null : contentType.GetAttribute("charset");
                return String.IsNullOrEmpty(charset) ? "us-ascii" : charset;
            }
        }

        /// <summary>
        /// The decoded content, with the part's charset set on the buffer. Setting it takes a copy
        /// and writes it in the part's Content-Transfer-Encoding.
        /// </summary>
        public IASCIIStringBuffer Content
        {
            get
            {
                ASCIIStringBuffer content = new ASCIIStringBuffer(DecodeBody(), ASCIIStringBuffer.BufferInitializationStrategyEnum.UseExistingBuffer);
                content.SetCharacterSet(Charset);
                return content;
            }
            set
            {
                EncodeBody(value.GetBufferCopy());
            }
        }

        /// <summary>
        /// The decoded content as text in the part's charset (ISO-8859-1 when the charset is
        /// unknown here).
        /// </summary>
        public string ContentAsString()
        {
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding(Charset);
            }
            catch (ArgumentException)
            {
                encoding = MailHeaderItem.HEADER_ENCODING;
            }
            return encoding.GetString(DecodeBody());
        }
    }
}
