using System;
using System.IO;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// A part that carries a file or another message. It is its own IMailAttachment: each one
    /// handed out holds a reference on the part.
    /// </summary>
    public class Attachment : Entity, IMailAttachment, IAttachmentContainer
    {
        public Attachment(MediaType mediaType, MailHeaderCollection headers, IASCIIStringBuffer body)
            : base(mediaType, headers, body)
        {
        }

        public override EntityTypeEnum EntityType
        {
            get { return EntityTypeEnum.Attachment; }
        }

        /// <summary>
        /// The decoded content. Setting it takes a copy and writes it in the part's
        /// Content-Transfer-Encoding.
        /// </summary>
        public IASCIIStringBuffer Content
        {
            get { return new ASCIIStringBuffer(DecodeBody(), ASCIIStringBuffer.BufferInitializationStrategyEnum.UseExistingBuffer); }
            set { EncodeBody(value.GetBufferCopy()); }
        }

        #region IMailAttachment Members

        public string Name
        {
            get
            {
                MailHeaderItem header = GetHeader(MailHeaderTypeEnum.CONTENT_DISPOSITION);
                string name = header == null ? null : header.GetAttribute("filename");
                if (String.IsNullOrEmpty(name))
                {
                    header = GetHeader(MailHeaderTypeEnum.CONTENT_TYPE);
                    name = header == null ? null : header.GetAttribute("name");
                }
                return String.IsNullOrEmpty(name) ? String.Empty : MailStrategy.DecodeHeaderValue(name);
            }
        }

        public string ContentType
        {
            get { return MediaType.ToString(); }
        }

        public string ContentID
        {
            get
            {
                MailHeaderItem header = GetHeader(MailHeaderTypeEnum.CONTENT_ID);
                return header == null ? null : header.Value.Trim().TrimStart('<').TrimEnd('>');
            }
        }

        public bool IsInline
        {
            get
            {
                MailHeaderItem header = GetHeader(MailHeaderTypeEnum.CONTENT_DISPOSITION);
                return header != null && header.AttributeList.Count != 0 && Functions.StringCompareIgnoreCase(header.AttributeList[0], "inline");
            }
        }

        public Stream GetStream()
        {
            return new MemoryStream(DecodeBody(), false);
        }

        #endregion

        #region IAttachmentContainer Members

        public IMailAttachment[] GetAttachmentInformation()
        {
            AddReference();
            return new IMailAttachment[] { this };
        }

        #endregion

        /// <summary>
        /// True for headers of a file: Content-Disposition attachment, or a file name given.
        /// </summary>
        internal static bool IsFile(MailHeaderCollection headers)
        {
            bool result = false;
            headers.FindHeader(MailHeaderTypeEnum.CONTENT_DISPOSITION, (header) =>
            {
                result = (header.AttributeList.Count != 0 && Functions.StringCompareIgnoreCase(header.AttributeList[0], "attachment"))
                    || header.GetAttribute("filename") != null;
                return true;
            });
            headers.FindHeader(MailHeaderTypeEnum.CONTENT_TYPE, (header) => { result |= header.GetAttribute("name") != null; return true; });
            return result;
        }
    }
}
