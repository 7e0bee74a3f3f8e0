using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// A MIME entity: its headers and its body as it stands in the mail (still transfer
    /// encoded). A parsed entity is written back byte for byte until something in it changes.
    /// Entities are shared by reference count; the creator holds the first reference.
    /// </summary>
    public abstract class Entity : IReferenceCounter, IComparable<Entity>, IEquatable<Entity>
    {
        internal const string DEFAULT_LINE_BREAK = "\r\n";

        private MailHeaderCollection _headers;
        private MediaType _mediaType;
        private IASCIIStringBuffer _body;
        private string _separator = DEFAULT_LINE_BREAK;
        /// <summary>
        /// The number of headers the entity was parsed with; -1 for a created entity, which
        /// always counts as modified.
        /// </summary>
        private int _parsedHeaderCount = -1;
        private bool _bodyModified;
        private long _references = 1;

        /// <summary>
        /// The entity takes over the caller's reference on body (which may be null).
        /// </summary>
        protected Entity(MediaType mediaType, MailHeaderCollection headers, IASCIIStringBuffer body)
        {
            _mediaType = mediaType;
            _headers = headers ?? new MailHeaderCollection();
            _body = body;
        }

        #region Public interface

        public MailHeaderCollection Headers
        {
            get { return _headers; }
        }

        public MediaType MediaType
        {
            get { return _mediaType; }
        }

        public virtual EntityTypeEnum EntityType
        {
            get
            {
                switch (_mediaType.ToString())
                {
                    case "text/html":
                        return EntityTypeEnum.HtmlText;
                    case "multipart/mixed":
                        return EntityTypeEnum.MultipartMixed;
                    case "multipart/alternative":
                        return EntityTypeEnum.MultipartAlternative;
                    case "multipart/related":
                        return EntityTypeEnum.MultipartRelated;
                    default:
                        return _mediaType.Type == "multipart" ? EntityTypeEnum.Multipart : EntityTypeEnum.PlainText;
                }
            }
        }

        /// <summary>
        /// True when a header was added, removed or created, or the body changed, here or in a
        /// child entity.
        /// </summary>
        public bool Modified
        {
            get
            {
                if (_parsedHeaderCount != _headers.Count)
                {
                    return true;
                }
                for (int i = 0, n = _headers.Count; i != n; i++)
                {
                    if (_headers[i].Modified)
                    {
                        return true;
                    }
                }
                return HasBodyBeenModified(true);
            }
        }

        /// <summary>
        /// True when this entity's body changed; with recursive also when a child entity changed.
        /// </summary>
        public virtual bool HasBodyBeenModified(bool recursive)
        {
            return _bodyModified || _parsedHeaderCount == -1;
        }

        /// <summary>
        /// The value of the first header of that type; the default when there is none.
        /// </summary>
        internal MailHeaderItem GetHeader(MailHeaderTypeEnum type)
        {
            MailHeaderItem result = null;
            _headers.FindHeader(type, (header) => { result = header; return true; });
            return result;
        }

        /// <summary>
        /// The Content-Transfer-Encoding in lower case; "7bit" when none is given.
        /// </summary>
        internal string ContentTransferEncoding
        {
            get
            {
                MailHeaderItem header = GetHeader(MailHeaderTypeEnum.CONTENT_TRANSFER_ENCODING);
                return header == null || header.AttributeList.Count == 0 ? "7bit" : header.AttributeList[0].ToLowerInvariant();
            }
        }

        /// <summary>
        /// Writes the entity in MIME form: headers, the empty line, the body.
        /// </summary>
        public void Write(Stream stream)
        {
            for (int i = 0, n = _headers.Count; i != n; i++)
            {
                _headers[i].Write(stream);
            }
            WriteText(stream, _separator);
            WriteBody(stream);
        }

        /// <summary>
        /// Feeds the headers and the body of this entity and of its children, depth first, into
        /// the transform.
        /// </summary>
        public virtual void AppendDataToSignature(ICryptoTransform cryptoTransform)
        {
            using (MemoryStream headers = new MemoryStream())
            {
                for (int i = 0, n = _headers.Count; i != n; i++)
                {
                    _headers[i].Write(headers);
                }
                cryptoTransform.TransformBlock(headers.GetBuffer(), 0, (int)headers.Length, null, 0);
            }
            if (_body != null && _body.Length != 0)
            {
                cryptoTransform.TransformBlock(_body.InternalBuffer, 0, _body.Length, null, 0);
            }
        }

        /// <summary>
        /// A deep copy with a reference count of its own, in the same modified state.
        /// </summary>
        public Entity Clone()
        {
            Entity clone = (Entity)MemberwiseClone();
            clone._references = 1;
            clone._headers = new MailHeaderCollection(_headers.Count);
            for (int i = 0, n = _headers.Count; i != n; i++)
            {
                clone._headers.Add(_headers[i].Clone());
            }
            clone._body = _body == null ? null : _body.Clone();
            CloneChildren(clone);
            return clone;
        }

        #endregion

        #region Body

        /// <summary>
        /// The body as it stands in the mail (transfer encoded); null when there is none.
        /// </summary>
        internal IASCIIStringBuffer Body
        {
            get { return _body; }
        }

        /// <summary>
        /// Replaces the body by a new one that the entity owns, and marks it modified. A part
        /// that had no empty line after its headers (an empty part of a template) gets one.
        /// </summary>
        protected void SetBody(IASCIIStringBuffer body)
        {
            if (_separator.Length == 0)
            {
                _separator = DEFAULT_LINE_BREAK;
            }
            if (_body != null)
            {
                _body.Dispose();
            }
            _body = body;
            _bodyModified = true;
        }

        /// <summary>
        /// The body with its Content-Transfer-Encoding (base64, quoted-printable) undone.
        /// </summary>
        protected byte[] DecodeBody()
        {
            if (_body == null)
            {
                return new byte[0];
            }
            string body = MailHeaderItem.HEADER_ENCODING.GetString(_body.InternalBuffer, 0, _body.Length);
            switch (ContentTransferEncoding)
            {
                case "base64":
                    return Convert.FromBase64String(StripWhitespace(body));
                case "quoted-printable":
                    return DecodeQuotedPrintable(body);
                default:
                    return _body.GetBufferCopy();
            }
        }

        /// <summary>
        /// Sets the body to the content in the entity's Content-Transfer-Encoding: base64 in lines
        /// of 76 characters, quoted-printable with soft line breaks, else the bytes as they are.
        /// </summary>
        protected void EncodeBody(byte[] content)
        {
            string encoded;
            switch (ContentTransferEncoding)
            {
                case "base64":
                    encoded = Convert.ToBase64String(content, Base64FormattingOptions.InsertLineBreaks) + DEFAULT_LINE_BREAK;
                    break;
                case "quoted-printable":
                    encoded = EncodeQuotedPrintable(content);
                    break;
                default:
                    SetBody(new ASCIIStringBuffer(content));
                    return;
            }
            SetBody(new ASCIIStringBuffer(MailHeaderItem.HEADER_ENCODING.GetBytes(encoded), ASCIIStringBuffer.BufferInitializationStrategyEnum.UseExistingBuffer));
        }

        private static string StripWhitespace(string text)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!Char.IsWhiteSpace(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// RFC 2045 6.7: "=XX" is the byte XX, "=" at a line end is a soft line break; anything
        /// else, a broken "=" escape included, stays as it is.
        /// </summary>
        private static byte[] DecodeQuotedPrintable(string text)
        {
            MemoryStream result = new MemoryStream(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '=')
                {
                    if (i + 1 < text.Length && (text[i + 1] == '\r' || text[i + 1] == '\n'))
                    {
                        i += (text[i + 1] == '\r' && i + 2 < text.Length && text[i + 2] == '\n') ? 2 : 1;
                        continue;
                    }
                    int value;
                    if (i + 2 < text.Length && Int32.TryParse(text.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out value))
                    {
                        result.WriteByte((byte)value);
                        i += 2;
                        continue;
                    }
                }
                result.WriteByte((byte)c);
            }
            return result.ToArray();
        }

        private static string EncodeQuotedPrintable(byte[] content)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(content.Length * 2);
            int lineLength = 0;
            for (int i = 0; i < content.Length; i++)
            {
                byte b = content[i];
                if (b == '\r' && i + 1 < content.Length && content[i + 1] == '\n')
                {
                    builder.Append(DEFAULT_LINE_BREAK);
                    lineLength = 0;
                    i++;
                    continue;
                }
                bool lineEnd = i + 1 == content.Length || content[i + 1] == '\r';
                string encoded = (b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !lineEnd)
                    ? ((char)b).ToString()
                    : "=" + b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture);
                if (lineLength + encoded.Length > 75)
                {
                    builder.Append("=" + DEFAULT_LINE_BREAK);
                    lineLength = 0;
                }
                builder.Append(encoded);
                lineLength += encoded.Length;
            }
            return builder.ToString();
        }

        protected virtual void WriteBody(Stream stream)
        {
            if (_body != null)
            {
                stream.Write(_body.InternalBuffer, 0, _body.Length);
            }
        }

        protected virtual void CloneChildren(Entity clone)
        {
        }

        protected static void WriteText(Stream stream, string text)
        {
            byte[] data = MailHeaderItem.HEADER_ENCODING.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Parses the entity that text holds from start to end (a whole mail or one part of a
        /// multipart). Header lines run up to the first empty line; a line that starts with a
        /// space or tab continues the header before it. An entity without Content-Type is
        /// text/plain (RFC 2045).
        /// </summary>
        internal static Entity Parse(string text, int start, int end)
        {
            MailHeaderCollection headers = new MailHeaderCollection();
            string separator = String.Empty;
            int position = start;
            int headerStart = -1;
            while (position < end)
            {
                int lineEnd = text.IndexOf('\n', position, end - position);
                lineEnd = lineEnd == -1 ? end : lineEnd + 1;
                string line = text.Substring(position, lineEnd - position);

                bool continuation = (line[0] == ' ' || line[0] == '\t') && headerStart != -1;
                if (!continuation && headerStart != -1)
                {
                    headers.Add(new MailHeaderItem(text.Substring(headerStart, position - headerStart)));
                    headerStart = -1;
                }
                if (line == "\r\n" || line == "\n")
                {
                    separator = line;
                    position = lineEnd;
                    break;
                }
                if (!continuation)
                {
                    if (line.IndexOf(':') <= 0)
                    {
                        // Not a header: the body starts here without an empty line.
                        break;
                    }
                    headerStart = position;
                }
                position = lineEnd;
            }
            if (headerStart != -1)
            {
                headers.Add(new MailHeaderItem(text.Substring(headerStart, position - headerStart)));
            }

            MailHeaderItem contentType = null;
            headers.FindHeader(MailHeaderTypeEnum.CONTENT_TYPE, (header) => { contentType = header; return true; });
            MediaType mediaType = new MediaType(contentType == null || contentType.AttributeList.Count == 0 ? "text/plain" : contentType.AttributeList[0]);

            IASCIIStringBuffer body = new ASCIIStringBuffer(MailHeaderItem.HEADER_ENCODING.GetBytes(text.Substring(position, end - position)), ASCIIStringBuffer.BufferInitializationStrategyEnum.UseExistingBuffer);

            Entity entity;
            string boundary = contentType == null ? null : contentType.GetAttribute("boundary");
            if (mediaType.Type == "multipart" && !String.IsNullOrEmpty(boundary))
            {
                Multipart multipart = new Multipart(mediaType, headers, body);
                multipart.Boundary = boundary;
                multipart.ParseParts(text, position, end);
                entity = multipart;
            }
            else if (mediaType.ToString() == "application/ms-tnef")
            {
                entity = new TNEFEntity(mediaType, headers, body);
            }
            else if ((mediaType.ToString() == "text/plain" || mediaType.ToString() == "text/html") && !Attachment.IsFile(headers))
            {
                entity = new Text(mediaType, headers, body);
            }
            else
            {
                entity = new Attachment(mediaType, headers, body);
            }

            entity._separator = separator;
            entity._parsedHeaderCount = headers.Count;
            return entity;
        }

        #endregion

        #region IReferenceCounter Members

        public long ReferenceCount
        {
            get { return Interlocked.Read(ref _references); }
        }

        public long AddReference()
        {
            return Interlocked.Increment(ref _references);
        }

        public long ReleaseReference()
        {
            if (Interlocked.CompareExchange(ref _references, 0, 0) != 0)
            {
                return Interlocked.Decrement(ref _references);
            }
            return 0;
        }

        /// <summary>
        /// Gives back one reference; the last one frees the body, the headers and the children.
        /// </summary>
        public void Dispose()
        {
            if (ReleaseReference() == 0)
            {
                DisposeReference();
            }
        }

        protected virtual void DisposeReference()
        {
            if (_body != null)
            {
                _body.Dispose();
                _body = null;
            }
            for (int i = 0, n = _headers.Count; i != n; i++)
            {
                _headers[i].Dispose();
            }
        }

        #endregion

        #region IComparable<Entity>, IEquatable<Entity> Members

        /// <summary>
        /// 0 when both entities write the same headers, body and children, -1 otherwise (an
        /// equality test, not an order).
        /// </summary>
        public virtual int CompareTo(Entity other)
        {
            if (other == null || other.GetType() != GetType() || _headers.CompareTo(other._headers) != 0)
            {
                return -1;
            }
            if (object.ReferenceEquals(this, other))
            {
                return 0;
            }
            byte[] body = _body == null ? new byte[0] : _body.GetBufferCopy();
            byte[] otherBody = other._body == null ? new byte[0] : other._body.GetBufferCopy();
            return Functions.BlockCompare(body, otherBody) ? 0 : -1;
        }

        public bool Equals(Entity other)
        {
            return CompareTo(other) == 0;
        }

        #endregion
    }
}
