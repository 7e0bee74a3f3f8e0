using System;
using System.IO;
using System.Text;
using System.Linq;
using MimeKit;

namespace PellaLor.Enterprise.Web.Mail
{
    /// <summary>
    /// A mail of the older Enterprise line: an RFC 822 message whose headers, bodies and parts are read and changed by
    /// name (the MIME work is MimeKit's). <see cref="MailObject"/> hands the whole mail to CDO's message, through which
    /// <see cref="Smtp"/> sends it.
    /// </summary>
    public class Mail : IMail
    {
        private MimeMessage _message = new MimeMessage();
        private readonly System.Collections.Generic.List<MimeEntity> _images = new System.Collections.Generic.List<MimeEntity>();
        private bool _autoGenerateTextBody;

        public string FromEmail
        {
            get { return _message.From.Mailboxes.Select(m => m.Address).FirstOrDefault() ?? ""; }
            set { _message.From.Clear(); _message.From.Add(MailboxAddress.Parse(value)); }
        }

        public string ToEmail
        {
            get { return String.Join(";", _message.To.Mailboxes.Select(m => m.Address)); }
            set
            {
                _message.To.Clear();
                foreach (string address in value.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    _message.To.Add(MailboxAddress.Parse(address.Trim()));
                }
            }
        }

        /// <summary>The copy recipients, as the system diagnostics (MailForm) set them: addresses separated by ';' or ','.</summary>
        public string CCEmail
        {
            get { return String.Join(";", _message.Cc.Mailboxes.Select(m => m.Address)); }
            set
            {
                _message.Cc.Clear();
                foreach (string address in value.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    _message.Cc.Add(MailboxAddress.Parse(address.Trim()));
                }
            }
        }

        public string Subject
        {
            get { return _message.Subject ?? ""; }
            set { _message.Subject = value; }
        }

        public string HtmlBody
        {
            get { return _message.HtmlBody ?? ""; }
            set { SetBodies(TextBody, value, true); }
        }

        public string TextBody
        {
            get { return _message.TextBody ?? ""; }
            set { SetBodies(value, _message.HtmlBody, true); }
        }

        public string RFC822
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    _message.WriteTo(stream);
                    return Encoding.ASCII.GetString(stream.ToArray());
                }
            }
            set
            {
                using (MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(value ?? "")))
                {
                    _message = MimeMessage.Load(stream);
                }
                _images.Clear();
            }
        }

        public int BodyPartCount
        {
            get { return _message.BodyParts.Count(); }
        }

        public bool AutoGenerateTextBody
        {
            get { return _autoGenerateTextBody; }
            set { _autoGenerateTextBody = value; }
        }

        /// <summary>The mail as CDO's message (its stream holds the whole mail), as the SMTP sender takes it.</summary>
        public CDO.IMessage MailObject
        {
            get
            {
                CDO.IMessage message = new CDO.MessageClass();
                message.From = FromEmail;
                message.To = ToEmail;
                ADODB.Stream stream = message.GetStream();
                stream.Write(Encoding.ASCII.GetBytes(RFC822));
                return message;
            }
        }

        public void ClearAttachments()
        {
            SetBodies(TextBody, _message.HtmlBody, false);
        }

        public void GetStream(ref ADODB.Stream stream)
        {
            stream = new ADODB.Stream();
            stream.Open(null, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.StreamOpenOptionsEnum.adOpenStreamUnspecified, "", "");
            stream.Type = ADODB.StreamTypeEnum.adTypeBinary;
            stream.Write(Encoding.ASCII.GetBytes(RFC822));
            stream.Position = 0;
        }

        public void ReleaseStream(ref ADODB.Stream stream)
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
        }

        public string GetHeader(string name)
        {
            string value;
            GetHeader(name, out value);
            return value;
        }

        /// <summary>
        /// A header by its name, or by CDO's field names: "urn:schemas:mailheader:&lt;header&gt;", and the message fields of
        /// "urn:schemas:httpmail:" (the addresses, the subject, whether it has attachments).
        /// </summary>
        public bool GetHeader(string name, out string fieldValue)
        {
            string field = HttpMailField(name);
            switch (field)
            {
                case null:
                    fieldValue = _message.Headers[HeaderName(name)];
                    break;
                case "fromemail":
                    fieldValue = _message.From.Mailboxes.Select(m => m.Address).FirstOrDefault();
                    break;
                case "sender":
                    fieldValue = _message.Sender == null ? null : _message.Sender.ToString();
                    break;
                case "subject":
                    fieldValue = _message.Subject;
                    break;
                case "hasattachment":
                    fieldValue = _message.Attachments.Any() ? "1" : "0";
                    break;
                default:
                    fieldValue = _message.Headers[field];
                    break;
            }
            return fieldValue != null;
        }

        /// <summary>Sets a header, by its name or by CDO's "urn:schemas:mailheader:&lt;header&gt;".</summary>
        public void SetHeader(string fieldName, string fieldValue)
        {
            _message.Headers[HeaderName(fieldName)] = fieldValue;
        }

        private static string HeaderName(string name)
        {
            const string mailHeader = "urn:schemas:mailheader:";
            return name.StartsWith(mailHeader, StringComparison.OrdinalIgnoreCase) ? name.Substring(mailHeader.Length) : name;
        }

        /// <summary>The field of an "urn:schemas:httpmail:" name (spelt "shemas" by some callers), else null.</summary>
        private static string HttpMailField(string name)
        {
            foreach (string prefix in new[] { "urn:schemas:httpmail:", "urn:shemas:httpmail:" })
            {
                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return name.Substring(prefix.Length).ToLowerInvariant();
                }
            }
            return null;
        }

        public void BeginUpdate()
        {
        }

        public void CommitUpdate()
        {
        }

        public string AddImage(string path)
        {
            return AddImage(path, MimeKit.Utils.MimeUtils.GenerateMessageId());
        }

        /// <summary>Adds the image as a related part of the HTML body under the content ID given, and returns that ID.</summary>
        public string AddImage(string path, string cid)
        {
            BodyBuilder builder = Builder();
            MimeEntity image = builder.LinkedResources.Add(path);
            image.ContentId = cid;
            _images.Add(image);
            _message.Body = builder.ToMessageBody();
            return cid;
        }

        public bool AddFile(string path, string name, string contentMediaType)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            BodyBuilder builder = Builder();
            builder.Attachments.Add(name, File.ReadAllBytes(path), ContentType.Parse(contentMediaType));
            _message.Body = builder.ToMessageBody();
            return true;
        }

        public string GetBodyPartBase64(int idx)
        {
            MimePart part = _message.BodyParts.OfType<MimePart>().ElementAtOrDefault(idx);
            if (part == null || part.Content == null)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                part.Content.DecodeTo(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public void Dispose()
        {
        }

        /// <summary>The bodies and the attachments and images of the mail, to build its body anew.</summary>
        private BodyBuilder Builder()
        {
            BodyBuilder builder = new BodyBuilder();
            builder.TextBody = _message.TextBody;
            builder.HtmlBody = _message.HtmlBody;
            foreach (MimeEntity attachment in _message.Attachments)
            {
                builder.Attachments.Add(attachment);
            }
            foreach (MimeEntity image in _images)
            {
                builder.LinkedResources.Add(image);
            }
            return builder;
        }

        /// <summary>
        /// The mail with these bodies, its images and, if asked, its attachments; the text body made from the HTML one
        /// if asked.
        /// </summary>
        private void SetBodies(string text, string html, bool keepAttachments)
        {
            BodyBuilder builder = Builder();
            if (!keepAttachments)
            {
                builder.Attachments.Clear();
            }
            builder.TextBody = String.IsNullOrEmpty(text) && _autoGenerateTextBody && html != null ? System.Text.RegularExpressions.Regex.Replace(html, "<[^>]*>", "") : text;
            builder.HtmlBody = html;
            _message.Body = builder.ToMessageBody();
        }
    }
}
