/*
 * Wraps one email message as a parsed MIME entity tree (_root) plus, when built from bytes, the
 * raw message buffer (_eml) it was parsed from. Constructors store or copy the raw bytes through
 * SetEml and then call Initialize, which hands them to MailStrategy.ParseMail to fill _root and,
 * for TNEF mails, _tnefEntity. Header properties read and rewrite headers on the root entity, body
 * and attachment members search the tree with MailStrategy.LocateMimePart, and output members
 * serialize the tree again through _root.Write. Lifetime follows a reference count that starts at
 * 1: Dispose frees the buffer, tree and attachments only once the count drops to zero, while the
 * finalizer frees them directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail.Mime;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.IO.Serialization;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using PellaLor.Common.Algorithms.MurMurHash3;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// Custom serialization goes through SerializeObjectData and DeserializeObjectData, which store
    /// the mail as its raw message bytes and parse them again on load.
    /// </summary>
    [Serializable]
    public class Mail : FastSerializableObject, IMail
    {
        /// <summary>
        /// Null after disposal and in a fresh instance from the protected parameterless
        /// constructor; the header setters and AllHeaders treat a null root as an empty mail.
        /// </summary>
        private Entity _root;
        /// <summary>
        /// Raw message bytes the tree was parsed from; held by this instance (or shared through its
        /// reference count) and disposed in DisposeReference.
        /// </summary>
        private IASCIIStringBuffer _eml;
        /// <summary>
        /// Built lazily by AttachmentCount and then kept; GetAttachment reads it only after calling
        /// AttachmentCount.
        /// </summary>
        private List<IMailAttachment> _attachmentList;
        /// <summary>
        /// Set by MailStrategy.ParseMail or found again in a cloned tree; when non-null, the body,
        /// subject and message-ID members prefer its values.
        /// </summary>
        private TNEFEntity _tnefEntity;

        /// <summary>
        /// Wraps an existing tree without raw bytes, so Eml stays null and Length has to be
        /// computed by writing the tree. The root's own reference count is raised because
        /// DisposeReference will later dispose it.
        /// </summary>
        public Mail(Entity rootEntity)
        {
            _root = rootEntity;

            _root.AddReference();
        }

        /// <summary>
        /// Parses the given bytes; SetEml(byte[]) shows how the array is held.
        /// </summary>
        public Mail(byte[] eml)
        {
            SetEml(eml);

            Initialize();
        }

        /// <summary>
        /// Reads stream.Length bytes into a new buffer before parsing; a stream longer than
        /// Int32.MaxValue makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        public Mail(Stream emlStream)
        {
            SetEml(emlStream);

            Initialize();
        }

        /// <summary>
        /// Shares the caller's buffer: SetEml adds a reference, so the caller may dispose its own
        /// handle afterwards.
        /// </summary>
        public Mail(IASCIIStringBuffer eml)
        {
            SetEml(eml);

            Initialize();
        }

        /// <summary>
        /// Copies another mail by writing it out to a new buffer and parsing that, so the two
        /// instances share neither tree nor buffer.
        /// </summary>
        public Mail(IMail mail)
        {
            SetEml(mail);

            Initialize();
        }

        /// <summary>
        /// Leaves every field unset; Clone uses it and then fills the fields in CloneInternal.
        /// </summary>
        protected Mail() {}
        /// <summary>
        /// Passes serialization state to the base class; the mail content itself is restored
        /// separately in DeserializeObjectData.
        /// </summary>
        protected Mail(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Runs only when Dispose never brought the count to zero, because a successful release
        /// suppresses finalization; Dispose(false) skips the count and frees resources directly.
        /// </summary>
        ~Mail()
        {
            Dispose(false);
        }


        /// <summary>
        /// Starts at 1 for the creating owner; each AddReference needs one matching Dispose before
        /// resources are freed.
        /// </summary>
        private long _references = 1;

        public long ReferenceCount
        {
            get { return _references; }
        }

        public long AddReference()
        {
            return Interlocked.Increment(ref _references);
        }

        /// <summary>
        /// Decrements unless the count is already zero, so extra Dispose calls after the last
        /// release keep returning 0 instead of going negative. Example: after one AddReference the
        /// count is 2; the first Dispose yields 1 and frees nothing, the second yields 0 and frees
        /// everything.
        /// </summary>
        public long ReleaseReference()
        {
            // CompareExchange with identical values reads the count atomically without changing
            // it.
            if (Interlocked.CompareExchange(ref _references, 0, 0) != 0)
            {
                return Interlocked.Decrement(ref _references);
            }
            else
            {
                return 0;
            }
        }


        #region Public interface

        /// <summary>
        /// Exposes the parsed tree inside the assembly; the tree belongs to this mail and is
        /// disposed with it.
        /// </summary>
        [Description("ONLY USE THIS INTERNALLY IN PellaLor.Common")]
        internal Entity RootEntity
        {
            get { return _root; }
        }

        /// <summary>
        /// Delegates to the root entity's change flag; with no root the mail counts as unmodified,
        /// and the setter ignores its value.
        /// </summary>
        public bool Modified
        {
            get
            {
                if (_root == null)
                {
                    return false;
                }
                else
                {
                    return _root.Modified;
                }
            }
            set { }
        }

        /// <summary>
        /// Passes true to the root's check; with no root the result is false.
        /// </summary>
        public bool HasBodyBeenModified
        {
            get
            {
                if (_root == null)
                {
                    return false;
                }
                else
                {
                    return _root.HasBodyBeenModified(true);
                }
            }
        }

        public bool IsTnef
        {
            get
            {
                return _tnefEntity != null;
            }
        }

        public TNEFEntity TNEFEntity
        {
            get { return _tnefEntity; }
        }

        /// <summary>
        /// Takes the first Subject header, decoded through MailStrategy.DecodeHeaderValue; when
        /// none exists it falls back to the TNEF subject, and returns null if that is absent too.
        /// </summary>
        public String Subject
        {
            get
            {
                foreach (MailHeaderItem header in AllHeaders)
                {
                    if (header.MailHeaderType == MailHeaderTypeEnum.SUBJECT)
                    {
                        return MailStrategy.DecodeHeaderValue(header.Value);
                    }
                }

                if (_tnefEntity != null)
                {
                    string subject = _tnefEntity.TNEFSubject;
                    if (subject != null)
                    {
                        return subject;
                    }
                }

                return null;
            }
            // Replaces every Subject header with one holding the value as given, with no encoding
            // here; null only removes them, and a mail without a root ignores the call.
            set
            {
                if (_root != null)
                {
                    _root.Headers.RemoveAll(MailHeaderTypeEnum.SUBJECT);
                    if (value != null)
                    {
                        _root.Headers.Add(new MailHeaderItem("Subject", value));
                    }
                }
            }
        }

        /// <summary>
        /// Parses only the first From header and returns its first mailbox; if that header yields
        /// no mailbox, later From headers are not examined and MailboxData.Empty is returned, as it
        /// is when no From header exists.
        /// </summary>
        public MailStrategy.MailboxData From
        {
            get
            {
                var headers = AllHeaders;
                for (int i = 0, n = headers.Count; i != n; i++)
                {
                    MailHeaderItem header = headers[i];
                    if (header.MailHeaderType == MailHeaderTypeEnum.FROM)
                    {
                        List<MailStrategy.MailboxData> mailboxList = MailStrategy.ExtractMailboxListFromHeader(header.Value);
                        if (mailboxList.Count == 0)
                        {
                            break;
                        }

                        return mailboxList[0];
                    }
                }

                return MailStrategy.MailboxData.Empty;
            }
            // Removes all From headers and, unless the value is MailboxData.Empty, adds one built
            // by EncodeToHeaderValue; ignored without a root.
            set
            {
                if (_root != null)
                {
                    _root.Headers.RemoveAll(MailHeaderTypeEnum.FROM);
                    if (value != MailStrategy.MailboxData.Empty)
                    {
                        _root.Headers.Add(new MailHeaderItem("From", value.EncodeToHeaderValue()));
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the mailboxes of every To header in header order, so two To headers with
        /// two addresses each yield four entries; no To header gives an empty list, never null.
        /// </summary>
        public List<MailStrategy.MailboxData> To
        {
            get
            {
                List<MailStrategy.MailboxData> res = new List<MailStrategy.MailboxData>();

                var headers = AllHeaders;
                for (int i = 0, n = headers.Count; i != n; i++)
                {
                    MailHeaderItem header = headers[i];
                    if (header.MailHeaderType == MailHeaderTypeEnum.TO)
                    {
                        res.AddRange(MailStrategy.ExtractMailboxListFromHeader(header.Value));
                    }
                }

                return res;
            }
            // Collapses the list into one To header: Empty entries are skipped and the rest joined
            // with ", ", so [a, Empty, b] becomes "a, b". If nothing remains, or value is null,
            // the old To headers are still removed and none is added.
            set
            {
                if (_root != null)
                {
                    _root.Headers.RemoveAll(MailHeaderTypeEnum.TO);
                    if (value != null)
                    {
                        StringBuilder recipients = new StringBuilder(80);
                        for (int i = 0, n = value.Count; i != n; i++)
                        {
                            MailStrategy.MailboxData mailbox = value[i];
                            if (mailbox != MailStrategy.MailboxData.Empty)
                            {
                                if (recipients.Length != 0)
                                {
                                    recipients.Append(", ");
                                }
                                recipients.Append(value[i].EncodeToHeaderValue());
                            }
                        }
                        if (recipients.Length != 0)
                        {
                            _root.Headers.Add(new MailHeaderItem("To", recipients.ToString()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same collection rule as To to the Cc headers.
        /// </summary>
        public List<MailStrategy.MailboxData> Cc
        {
            get
            {
                List<MailStrategy.MailboxData> res = new List<MailStrategy.MailboxData>();

                var headers = AllHeaders;
                for (int i = 0; i != headers.Count; i++)
                {
                    IMailHeaderItem header = headers[i];
                    if (header.MailHeaderType == MailHeaderTypeEnum.CC)
                    {
                        res.AddRange(MailStrategy.ExtractMailboxListFromHeader(header.Value));
                    }
                }

                return res;
            }
            // Same joining rule as the To setter, but the header is written under the name "CC".
            set
            {
                if (_root != null)
                {
                    _root.Headers.RemoveAll(MailHeaderTypeEnum.CC);
                    if (value != null)
                    {
                        StringBuilder recipients = new StringBuilder(80);
                        for (int i = 0, n = value.Count; i != n; i++)
                        {
                            MailStrategy.MailboxData mailbox = value[i];
                            if (mailbox != MailStrategy.MailboxData.Empty)
                            {
                                if (recipients.Length != 0)
                                {
                                    recipients.Append(", ");
                                }
                                recipients.Append(value[i].EncodeToHeaderValue());
                            }
                        }
                        if (recipients.Length != 0)
                        {
                            _root.Headers.Add(new MailHeaderItem("CC", recipients.ToString()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cache for MessageID; once filled, header edits made other than through the MessageID
        /// setter are not seen by the getter.
        /// </summary>
        private string _messageID = null;
        /// <summary>
        /// One counter shared by all instances numbers the generated IDs: the first is
        /// &lt;UNKNOWN_MESSAGEID_1&gt;, the next &lt;UNKNOWN_MESSAGEID_2&gt;.
        /// </summary>
        private static uint _unknownMessageIDCounter = 0;

        private static string GenerateUnknownMessageID()
        {
            _unknownMessageIDCounter++;
            return "<UNKNOWN_MESSAGEID_" + _unknownMessageIDCounter.ToString(CultureInfo.InvariantCulture) + ">";
        }

        /// <summary>
        /// Resolves in order: a non-empty Message-ID header, then the TNEF message ID, then a
        /// generated placeholder. The result is cached, so a mail without an ID keeps the same
        /// placeholder on every read.
        /// </summary>
        public string MessageID
        {
            get
            {
                if (_messageID == null)
                {
                    if (_root != null)
                    {
                        // The callback records only a non-empty header value; an empty value
                        // leaves _messageID null so the fallbacks below still apply.
                        _root.Headers.FindHeader(MailHeaderTypeEnum.MESSAGE_ID,
                            (header) => { if (!string.IsNullOrEmpty(header.Value)) _messageID = header.Value; return true; });
                    }
                    if (_messageID == null)
                    {
                        if (_tnefEntity != null)
                        {
                            _messageID = _tnefEntity.MessageID;
                        }
                    }
                    if (_messageID == null)
                    {
                        _messageID = GenerateUnknownMessageID();
                    }
                }
                return _messageID;
            }
            // Updates header and cache together; assigning null removes the header and clears the
            // cache, so the next read resolves again from TNEF or a new placeholder.
            set
            {
                if (_root != null)
                {
                    _root.Headers.RemoveAll(MailHeaderTypeEnum.MESSAGE_ID);
                    if (value != null)
                    {
                        _root.Headers.Add(new MailHeaderItem("Message-ID", value));
                    }
                }
                _messageID = value;
            }
        }

        /// <summary>
        /// long.MinValue marks an unknown length; each SetEml overload sets it to the raw buffer
        /// length.
        /// </summary>
        private long _length = long.MinValue;

        /// <summary>
        /// Returns the cached length unless it is unknown or the tree is modified; then the whole
        /// mail is written into a byte-counting stream and that count is cached. A mail built from
        /// an Entity therefore pays one full serialization on its first read.
        /// </summary>
        public long Length
        {
            get
            {
                if (_length == long.MinValue || Modified)
                {
                    using (Stream stream = new LengthCalculatorStream())
                    {
                        WriteToStream(stream);

                        _length = stream.Length;
                    }
                }
                return _length;
            }
        }

        /// <summary>
        /// Raw bytes as originally supplied; header and body setters change only the tree, so after
        /// edits this differs from the output of GetMailBuffer.
        /// </summary>
        public IASCIIStringBuffer Eml
        {
            get { return _eml; }
        }

        #region Y2k8 email sms

        /// <summary>
        /// returns true if the email is SMIME (encrypted or signed)
        /// </summary>
        public bool IsSMIME
        {
            // Walks every entity depth-first with an explicit stack and returns true at the first
            // match: a multipart/signed Content-Type with a later attribute mentioning
            // application/pkcs7-signature, an application/pkcs7-mime Content-Type, or a name or
            // filename attribute containing .p7m, .p7s, .p7c or .p7z.
            get
            {
                string[] signedFileExtensions = new string[] { ".p7m", ".p7s", ".p7c", ".p7z" };

                Stack<Entity> entityStack = new Stack<Entity>();
                entityStack.Push(_root);
                Entity entity;
                do
                {
                    entity = entityStack.Pop();
                    MailHeaderCollection headers = entity.Headers;
                    foreach (MailHeaderItem mailHeaderItem in headers)
                    {
                        switch (mailHeaderItem.MailHeaderType)
                        {
                            case MailHeaderTypeEnum.CONTENT_TYPE:
                                ReadOnlyCollection<string> attributes = mailHeaderItem.AttributeList;
                                int j, n = attributes.Count;
                                if (n != 0)
                                {
                                    // For a signed multipart the protocol parameter is sought
                                    // among the later attributes, e.g.
                                    // protocol="application/pkcs7-signature"; the test is a
                                    // case-insensitive substring match.
                                    if (Functions.StringCompareIgnoreCase(attributes[0], "multipart/signed"))
                                    {
                                        for (j = 1; j != n; j++)
                                        {
                                            if (Functions.StringContains(attributes[j], "application/pkcs7-signature", true))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                    else if (Functions.StringCompareIgnoreCase(attributes[0], "application/pkcs7-mime"))
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        // Each attribute is split on '='; only exact two-part
                                        // pairs count, so name="smime.p7m" gives [name,
                                        // "smime.p7m"] and matches .p7m by substring, while a
                                        // value holding another '=' splits into three parts and is
                                        // skipped.
                                        for (j = 0; j != n; j++)
                                        {
                                            string[] arr = attributes[j].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                                            if (arr.Length == 2)
                                            {
                                                if (Functions.StringCompareIgnoreCase(arr[0], "name"))
                                                {
                                                    foreach (string extension in signedFileExtensions)
                                                    {
                                                        if (Functions.StringContains(arr[1], extension, true))
                                                        {
                                                            return true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            case MailHeaderTypeEnum.CONTENT_DISPOSITION:
                                attributes = mailHeaderItem.AttributeList;
                                n = attributes.Count;
                                // Only a disposition whose first attribute is
                                // application/octet-stream is inspected; its filename attribute is
                                // then tested the same way as name above.
                                if (n != 0 && Functions.StringCompareIgnoreCase(attributes[0], "application/octet-stream"))
                                {
                                    for (j = 1; j != n; j++)
                                    {
                                        string[] arr = attributes[j].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (arr.Length == 2)
                                        {
                                            if (Functions.StringCompareIgnoreCase(arr[0], "filename"))
                                            {
                                                foreach (string extension in signedFileExtensions)
                                                {
                                                    if (Functions.StringContains(arr[1], extension, true))
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    // Children of multiparts are pushed so nested parts are checked too; any other
                    // entity ends its branch.
                    Multipart multipart = entity as Multipart;
                    if (multipart != null)
                    {
                        foreach (Entity child in multipart.Siblings)
                        {
                            entityStack.Push(child);
                        }
                    }
                }
                while (entityStack.Count != 0);
                // Reached only after every entity in the tree was checked without a match.
                return false;
            }
        }

        #endregion

        #region Body/header access

        /// <summary>
        /// Returns a new empty collection when there is no root, so edits made to that collection
        /// are discarded.
        /// </summary>
        public MailHeaderCollection AllHeaders
        {
            get
            {
                if (_root == null)
                {
                    return new MailHeaderCollection(0);
                }
                return _root.Headers;
            }
        }


        /// <summary>
        /// True when the top-level entity is a Multipart; false for single-part mails and when
        /// there is no root.
        /// </summary>
        public bool IsMultipart
        {
            get
            {
                return _root is Multipart;
            }
        }

        /// <summary>
        /// For TNEF mails only the TNEF text decides; otherwise the result is true when a
        /// plain-text part exists, even if its content is empty.
        /// </summary>
        public bool HasTextBody
        {
            get
            {
                if (_tnefEntity != null)
                {
                    return !string.IsNullOrEmpty(_tnefEntity.TextBody);
                }

                return MailStrategy.LocateMimePart(EntityTypeEnum.PlainText, _root) as Text != null;
            }
        }

        /// <summary>
        /// TNEF text wins: the result is false for null or empty text, yet textBody still receives
        /// that value. A MIME plain-text part returns true whatever its content.
        /// </summary>
        public bool TryGetTextBody(out string textBody)
        {
            if (_tnefEntity != null)
            {
                textBody = _tnefEntity.TextBody;
                return !string.IsNullOrEmpty(textBody);
            }

            Text textBodyPart = MailStrategy.LocateMimePart(EntityTypeEnum.PlainText, _root) as Text;
            if (textBodyPart != null)
            {
                textBody = textBodyPart.ContentAsString();
                return true;
            }
            else
            {
                textBody = null;
                return false;
            }
        }

        /// <summary>
        /// Follows the same rules as TryGetTextBody, applied to the HTML body.
        /// </summary>
        public bool TryGetHtmlBody(out string htmlBody)
        {
            if (_tnefEntity != null)
            {
                htmlBody = _tnefEntity.HtmlBody;
                return !string.IsNullOrEmpty(htmlBody);
            }

            Text htmlBodyPart = MailStrategy.LocateMimePart(EntityTypeEnum.HtmlText, _root) as Text;
            if (htmlBodyPart != null)
            {
                htmlBody = htmlBodyPart.ContentAsString();
                return true;
            }
            else
            {
                htmlBody = null;
                return false;
            }
        }

        /// <summary>
        /// Unlike TryGetTextBody, falls back to the HTML part's content when no plain-text part
        /// exists, so callers may get markup here; null when neither part exists.
        /// </summary>
        public String TextBody
        {
            get
            {
                if (_tnefEntity != null)
                {
                    return _tnefEntity.TextBody;
                }
                Text textBodyPart = MailStrategy.LocateMimePart(EntityTypeEnum.PlainText, _root) as Text;
                if (textBodyPart == null)
                {
                    textBodyPart = MailStrategy.LocateMimePart(EntityTypeEnum.HtmlText, _root) as Text;
                }

                if (textBodyPart != null)
                {
                    return textBodyPart.ContentAsString();
                }

                return null;
            }
            // Writes into the part the getter reads: the plain-text part, or the HTML part when
            // there is none. TNEF content is not touched, and with no matching part the value is
            // dropped.
            set
            {
                Text textBodyPart = MailStrategy.LocateMimePart(EntityTypeEnum.PlainText, _root) as Text;
                if (textBodyPart == null)
                {
                    textBodyPart = MailStrategy.LocateMimePart(EntityTypeEnum.HtmlText, _root) as Text;
                }

                if (textBodyPart != null)
                {
                    // The buffer is built straight from the string, whereas the HtmlBody setter
                    // first applies the part's charset.
                    using (ASCIIStringBuffer buf = new ASCIIStringBuffer(value))
                    {
                        textBodyPart.Content = buf;
                    }
                }
            }
        }



        public bool HasHtmlBody
        {
            get
            {
                if (_tnefEntity != null)
                {
                    return !string.IsNullOrEmpty(_tnefEntity.HtmlBody);
                }

                return MailStrategy.LocateMimePart(EntityTypeEnum.HtmlText, _root) as Text != null;
            }
        }

        public String HtmlBody
        {
            get
            {
                if (_tnefEntity != null)
                {
                    return _tnefEntity.HtmlBody;
                }
                Text htmlBodyPart = MailStrategy.LocateMimePart(EntityTypeEnum.HtmlText, _root) as Text;
                if (htmlBodyPart != null)
                {
                    return htmlBodyPart.ContentAsString();
                }

                return null;
            }
            // Replaces the content of the HTML part only; does nothing when there is none, and
            // TNEF HTML is not touched.
            set
            {
                Text htmlBodyPart = MailStrategy.LocateMimePart(EntityTypeEnum.HtmlText, _root) as Text;
                if (htmlBodyPart != null)
                {
                    using (ASCIIStringBuffer buf = new ASCIIStringBuffer(value.Length))
                    {
                        // The charset is set before Append so the appended text is held under the
                        // charset the part already declares.
                        buf.SetCharacterSet(htmlBodyPart.Charset);
                        buf.Append(value);
                        htmlBodyPart.Content = buf;
                    }
                }
            }
        }

        /// <summary>
        /// Converts the first Date header with MailStrategy.ConvertMailDateTimeToDateTime; a
        /// missing header or a null value yields DateTime.MinValue.
        /// </summary>
        public DateTime Date
        {
            get
            {
                foreach (MailHeaderItem header in AllHeaders)
                {
                    if (header.MailHeaderType == MailHeaderTypeEnum.DATE)
                    {
                        string dt = header.Value;
                        if (dt == null)
                        {
                            break;
                        }
                        return MailStrategy.ConvertMailDateTimeToDateTime(dt);
                    }
                }
                return DateTime.MinValue;
            }
            // Always writes a Date header, as there is no value that clears it, after removing any
            // existing ones; ignored when there is no root.
            set
            {
                if (_root != null)
                {
                    _root.Headers.RemoveAll(MailHeaderTypeEnum.DATE);
                    _root.Headers.Add(new MailHeaderItem("Date", MailStrategy.ConvertDateTimeToMailDateTime(value)));
                }
            }
        }
        #endregion

        #region Attachments
        /// <summary>
        /// On first call builds the list breadth-first, with a LinkedList as the queue: attachment
        /// containers add their GetAttachmentInformation results, nested multiparts are queued, and
        /// any other part is skipped. The list is then kept until disposal, so later additions to
        /// the tree are not reflected in it.
        /// </summary>
        public int AttachmentCount
        {
            get
            {
                if (_attachmentList == null)
                {
                    // A root that is neither a multipart nor an attachment container gets an empty
                    // list.
                    if (_root is Multipart || _root is IAttachmentContainer)
                    {
                        _attachmentList = new List<IMailAttachment>();

                        LinkedList<Entity> nextLevel = new LinkedList<Entity>();
                        nextLevel.AddLast(_root);
                        do
                        {
                            Entity entity = nextLevel.First.Value;

                            IAttachmentContainer attachmentContainer = entity as IAttachmentContainer;
                            if (attachmentContainer != null)
                            {
                                _attachmentList.AddRange(attachmentContainer.GetAttachmentInformation());
                            }
                            else
                            {
                                // Queued entities are the root, when it is not a container, or
                                // siblings that passed the Multipart test, so this cast only meets
                                // multiparts.
                                foreach (Entity sibling in ((Multipart)entity).Siblings)
                                {
                                    attachmentContainer = sibling as IAttachmentContainer;
                                    if (attachmentContainer != null)
                                    {
                                        _attachmentList.AddRange(attachmentContainer.GetAttachmentInformation());
                                    }
                                    else if (sibling is Multipart)
                                    {
                                        nextLevel.AddLast(sibling);
                                    }
                                }
                            }

                            // Drops the entity just processed; its queued children stay behind it,
                            // giving level-by-level order.
                            nextLevel.RemoveFirst();
                        }
                        while (nextLevel.Count != 0);
                    }
                    if (_attachmentList == null)
                    {
                        _attachmentList = new List<IMailAttachment>(0);
                    }
                }

                return _attachmentList.Count;
            }
        }

        /// <summary>
        /// Calling AttachmentCount first makes sure the list is built; an index at or past the
        /// count returns null.
        /// </summary>
        public IMailAttachment GetAttachment(int idx)
        {
            if (idx < AttachmentCount)
            {
                return _attachmentList[idx];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Compares Content-ID with ordinal string equality and returns the first exact match, or
        /// null when there is none or no attachments exist.
        /// </summary>
        public IMailAttachment GetAttachment(String contentID)
        {
            if (AttachmentCount != 0)
            {
                foreach (IMailAttachment attachment in _attachmentList)
                {
                    if (attachment.ContentID == contentID)
                    {
                        return attachment;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Appends a base64 attachment part to the first multipart/mixed part, or to a multipart
        /// root when there is none; for a single-part mail the call does nothing. The stream is
        /// read for stream.Length bytes into a buffer whose local handle is disposed once the part
        /// has been added.
        /// </summary>
        public void AddAttachment(Stream stream, String name, String contentMediaType)
        {
            Multipart multipart = MailStrategy.LocateMimePart(EntityTypeEnum.MultipartMixed, _root) as Multipart;
            if (multipart == null)
            {
                multipart = _root as Multipart;
            }

            if (multipart != null)
            {
                // The name is header-encoded once and reused in both the Content-Type name and the
                // Content-Disposition filename parameters.
                name = MailStrategy.EncodeHeaderValue(name);

                using (IASCIIStringBuffer buffer = new ASCIIStringBuffer(stream, Convert.ToInt32(stream.Length)))
                {
                    MailHeaderCollection headers = new MailHeaderCollection();
                    headers.Add(new MailHeaderItem("Content-Type", contentMediaType + ";name=\"" + name + "\""));
                    headers.Add(new MailHeaderItem("Content-Transfer-Encoding", "base64"));
                    headers.Add(new MailHeaderItem("Content-Disposition", "attachment;filename=\"" + name + "\""));

                    Attachment attachment = new Attachment(new MediaType(contentMediaType), headers, null);
                    attachment.Content = buffer;
                    multipart.Siblings.AddLast(attachment);
                }
            }
        }

        /// <summary>
        /// Wraps the array in a buffer; the IASCIIStringBuffer overload decides placement and the
        /// returned reference.
        /// </summary>
        public string AddRelatedBodyPart(byte[] data, String name, String contentMediaType)
        {
            using (IASCIIStringBuffer buffer = new ASCIIStringBuffer(data))
            {
                return AddRelatedBodyPart(buffer, name, contentMediaType);
            }
        }

        /// <summary>
        /// Reads stream.Length bytes; a stream longer than Int32.MaxValue makes Convert.ToInt32
        /// throw OverflowException.
        /// </summary>
        public string AddRelatedBodyPart(Stream stream, String name, String contentMediaType)
        {
            using (IASCIIStringBuffer buffer = new ASCIIStringBuffer(stream, Convert.ToInt32(stream.Length)))
            {
                return AddRelatedBodyPart(buffer, name, contentMediaType);
            }
        }

        /// <summary>
        /// Adds an inline part, preferring multipart/related, then multipart/mixed, then a
        /// multipart root, and returns null when none exists. The returned "cid:" URL refers to the
        /// part through its new Content-ID, so HTML in the mail can point at it.
        /// </summary>
        public string AddRelatedBodyPart(IASCIIStringBuffer data, String name, String contentMediaType)
        {
            Multipart multipart = MailStrategy.LocateMimePart(EntityTypeEnum.MultipartRelated, _root) as Multipart;
            if (multipart == null)
            {
                multipart = MailStrategy.LocateMimePart(EntityTypeEnum.MultipartMixed, _root) as Multipart;
                if (multipart == null)
                {
                    multipart = _root as Multipart;
                }
            }

            if (multipart == null)
            {
                return null;
            }

            name = MailStrategy.EncodeHeaderValue(name);
            // A GUID plus the machine's network name makes the ID differ per call; the header
            // wraps it in angle brackets, while the returned URL leaves them out.
            string contentId = Functions.GenerateGUID(false) + "@" + EnvironmentEx.NetworkName;

            MailHeaderCollection headers = new MailHeaderCollection();
            headers.Add(new MailHeaderItem("Content-Type", contentMediaType + ";name=\"" + name + "\""));
            headers.Add(new MailHeaderItem("Content-Transfer-Encoding", "base64"));
            headers.Add(new MailHeaderItem("Content-Disposition", "inline;filename=\"" + name + "\""));
            headers.Add(new MailHeaderItem("Content-ID", "<" + contentId + ">"));

            Attachment attachment = new Attachment(new MediaType(contentMediaType), headers, null);
            attachment.Content = data;
            multipart.Siblings.AddLast(attachment);

            return "cid:" + contentId;
        }
        #endregion

        /// <summary>
        /// Serializes the current tree with any edits, rather than copying Eml.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            _root.Write(stream);
        }

        /// <summary>
        /// Presizes the buffer to the last known length plus 150 bytes; Math.Max turns the
        /// long.MinValue marker into 0, giving 150. The caller owns the returned buffer and has to
        /// dispose it.
        /// </summary>
        public IASCIIStringBuffer GetMailBuffer()
        {
            IASCIIStringBuffer buffer = new ASCIIStringBuffer(Convert.ToInt32(Math.Max(_length, 0)) + 150);

            using (Stream stream = buffer.GetStream())
            {
                _root.Write(stream);
            }
            return buffer;
        }

        /// <summary>
        /// Returns a copy so the temporary buffer can be disposed before returning.
        /// </summary>
        public byte[] GetMailBytes()
        {
            using (IASCIIStringBuffer mailBuffer = GetMailBuffer())
            {
                return mailBuffer.GetBufferCopy();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases one reference; resources are freed only when it was the last.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// From the finalizer (disposing false) resources are freed regardless of the count; from
        /// Dispose they are freed only when the count reaches 0, after which finalization is
        /// suppressed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing || ReleaseReference() == 0)
            {
                DisposeReference(disposing);

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Disposes the raw buffer, the tree and each cached attachment, then nulls the fields so a
        /// repeated call does nothing more. The TNEF reference is only cleared, not disposed. An
        /// override that skips the base call leaves these resources undisposed.
        /// </summary>
        protected virtual void DisposeReference(bool disposing)
        {
            if (_eml != null)
            {
                _eml.Dispose();
                _eml = null;
            }
            if (_root != null)
            {
                _root.Dispose();
                _root = null;
            }
            if (_attachmentList != null)
            {
                for (int i = 0, n = _attachmentList.Count; i != n; i++)
                {
                    IMailAttachment attachment = _attachmentList[i];
                    if (attachment != null)
                    {
                        attachment.Dispose();
                    }
                }
                _attachmentList = null;
            }
            _tnefEntity = null;
        }

        #endregion

        #region Initialization
        /// <summary>
        /// Shares the given buffer rather than copying it; AddReference balances this instance's
        /// later Dispose of _eml so the caller's handle stays usable. Any previous buffer is
        /// released first.
        /// </summary>
        protected void SetEml(IASCIIStringBuffer eml)
        {
            if (_eml != null)
            {
                _eml.Dispose();
                _eml = null;
            }

            _eml = eml;
            _length = _eml.Length;
            _eml.AddReference();
        }

        /// <summary>
        /// Copies stream.Length bytes into a buffer held only by this instance.
        /// </summary>
        protected void SetEml(Stream stream)
        {
            if (_eml != null)
            {
                _eml.Dispose();
                _eml = null;
            }
            _eml = new ASCIIStringBuffer(stream, Convert.ToInt32(stream.Length));
            _length = _eml.Length;
        }

        /// <summary>
        /// Makes an independent raw copy of another mail by writing it out; the stream is disposed
        /// before Length is read.
        /// </summary>
        protected void SetEml(IMail mail)
        {
            if (_eml != null)
            {
                _eml.Dispose();
                _eml = null;
            }

            _eml = new ASCIIStringBuffer();
            using (Stream stream = _eml.GetStream())
            {
                mail.WriteToStream(stream);
            }
            _length = _eml.Length;
        }

        /// <summary>
        /// Passes the array with BufferInitializationStrategyEnum.UseExistingBuffer;
        /// DeserializeObjectData also goes through this overload.
        /// </summary>
        protected void SetEml(byte[] eml)
        {
            if (_eml != null)
            {
                _eml.Dispose();
                _eml = null;
            }
            _eml = new ASCIIStringBuffer(eml, ASCIIStringBuffer.BufferInitializationStrategyEnum.UseExistingBuffer);
            _length = _eml.Length;
        }

        /// <summary>
        /// Parse step run after SetEml by the byte-based constructors and DeserializeObjectData;
        /// those callers ignore the returned success flag.
        /// </summary>
        protected virtual bool Initialize()
        {
            return ParseMail();
        }

        /// <summary>
        /// Disposes any previous tree before parsing _eml again, then lets MailStrategy.ParseMail
        /// set both _root and _tnefEntity.
        /// </summary>
        private bool ParseMail()
        {
            if (_root != null)
            {
                _root.Dispose();
                _root = null;
            }

            return MailStrategy.ParseMail(_eml, out _root, out _tnefEntity);
        }
        #endregion

        /// <summary>
        /// Creates an empty instance through the protected constructor and lets CloneInternal copy
        /// the state, so a subclass can override CloneInternal to copy its own fields.
        /// </summary>
        public virtual IMail Clone()
        {
            IMail clone = new Mail();
            CloneInternal(clone);
            return clone;
        }

        /// <summary>
        /// The clone shares the raw buffer through SetEml's added reference and gets its own tree
        /// from _root.Clone(). The TNEF entity is looked up again inside the cloned tree so it does
        /// not point into this mail's tree. The attachment list and Message-ID cache are not
        /// copied; the clone rebuilds them on demand.
        /// </summary>
        protected virtual void CloneInternal(IMail clone)
        {
            // The cast requires the target to be a Mail or a subclass.
            Mail myclone = (Mail)clone;
            if (_eml != null)
            {
                myclone.SetEml(_eml);
            }
            if (_root != null)
            {
                myclone._root = _root.Clone();
                myclone._tnefEntity = MailStrategy.LocateMimePart(EntityTypeEnum.TNEFEntity, myclone._root) as TNEFEntity;
            }
        }

        /// <summary>
        /// The same instance compares as 0 and any mail sorts before null; otherwise the two root
        /// entities decide, and the other mail has to be a Mail.
        /// </summary>
        public int CompareTo(IMail other)
        {
            if (object.ReferenceEquals(this, other))
            {
                return 0;
            }
            if (other == null)
            {
                return -1;
            }
            return _root.CompareTo(((Mail)other)._root);
        }

        /// <summary>
        /// Equal when identical, or when this root exists and equals the other mail's root; a mail
        /// without a root equals only itself.
        /// </summary>
        public bool Equals(IMail other)
        {
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }
            if (other == null)
            {
                return false;
            }
            return _root != null && _root.Equals(((Mail)other)._root);
        }

        /// <summary>
        /// Writes a length prefix followed by the message bytes; DeserializeObjectData reads them
        /// back with ReadInt32 and ReadBytesDirect.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            Stream stream = null;
            IASCIIStringBuffer ascii = null;
            try
            {
                // An unmodified mail with a raw buffer serializes its original raw bytes. AddReference balances the
                // Dispose in the finally block, so the shared Eml buffer survives serialization.
                if (!Modified && Eml != null)
                {
                    ascii = Eml;
                    ascii.AddReference();
                }
                else
                {
                    // Otherwise the mail is written out again. Math.Max guards against the
                    // long.MinValue marker, as in GetMailBuffer.
                    ascii = new ASCIIStringBuffer(Convert.ToInt32(Math.Max(_length, 0)));
                    stream = ascii.GetStream();
                    WriteToStream(stream);
                }

                writer.Write(ascii.Length);
                writer.WriteBytesDirect(ascii.InternalBuffer, 0, ascii.Length);
            }
            finally
            {
                if (ascii != null)
                {
                    ascii.Dispose();
                    ascii = null;
                }
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        /// <summary>
        /// Restores a mail as the byte[] constructor does: the bytes become the raw buffer and are
        /// parsed again.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            int len = reader.ReadInt32();
            SetEml(reader.ReadBytesDirect(len));
            Initialize();
        }

        /// <summary>
        /// Uses MailStrategy.DEFAULT_MAIL_SIGNATURE_ALGORITHM.
        /// </summary>
        public byte[] CreateMailSignature()
        {
            return CreateMailSignature(MailStrategy.DEFAULT_MAIL_SIGNATURE_ALGORITHM);
        }

        /// <summary>
        /// Hashes the parsed tree rather than the raw bytes: the root feeds its data into the
        /// chosen transform through AppendDataToSignature, and the hash is read after a zero-length
        /// final block. Auto picks MurmurHash3 in a 64-bit process and MD5 otherwise, rewriting
        /// signatureType so the second switch reads the hash from the matching type.
        /// </summary>
        public byte[] CreateMailSignature(
            MailStrategy.CreateMailSignatureAlgorithmTypeEnum signatureType)
        {
            ICryptoTransform cryptoAlgorithm = null;
            byte[] internalArray;
            byte[] signature;

            try
            {
                switch (signatureType)
                {
                    case MailStrategy.CreateMailSignatureAlgorithmTypeEnum.MurMurHash3:
                        cryptoAlgorithm = new Murmur3CryptoTransform();
                        break;

                    case MailStrategy.CreateMailSignatureAlgorithmTypeEnum.MD5:
                        cryptoAlgorithm = new MD5CryptoServiceProvider();
                        break;

                    case MailStrategy.CreateMailSignatureAlgorithmTypeEnum.Auto:
                        if (EnvironmentEx.Is64BitMode)
                        {
                            signatureType = MailStrategy.CreateMailSignatureAlgorithmTypeEnum.MurMurHash3;
                            goto case MailStrategy.CreateMailSignatureAlgorithmTypeEnum.MurMurHash3;
                        }
                        else
                        {
                            signatureType = MailStrategy.CreateMailSignatureAlgorithmTypeEnum.MD5;
                            goto case MailStrategy.CreateMailSignatureAlgorithmTypeEnum.MD5;
                        }
                }

                // _eml's buffer serves only as the array argument for the zero-length
                // TransformFinalBlock call that completes the hash.
                internalArray = _eml.InternalBuffer;
                _root.AppendDataToSignature(cryptoAlgorithm);
                cryptoAlgorithm.TransformFinalBlock(internalArray, 0, 0);

                switch (signatureType)
                {
                    case MailStrategy.CreateMailSignatureAlgorithmTypeEnum.MurMurHash3:
                        signature = ((Murmur3CryptoTransform)cryptoAlgorithm).Hash;
                        break;

                    case MailStrategy.CreateMailSignatureAlgorithmTypeEnum.MD5:
                        signature = ((HashAlgorithm)cryptoAlgorithm).Hash;
                        break;

                    default:
                        throw new ArgumentException("Unknown signature type");
                }
            }
            finally
            {
                // The transform is disposed even when hashing throws.
                if (cryptoAlgorithm != null)
                {
                    cryptoAlgorithm.Dispose();
                    cryptoAlgorithm = null;
                }
            }

            return signature;
        }

        /// <summary>
        /// Write-only stream that keeps no data and only counts bytes, so Length can measure the
        /// serialized mail without building it in memory.
        /// </summary>
        private sealed class LengthCalculatorStream : Stream
        {
            private long _position;
            private long _length;

            internal LengthCalculatorStream()
            {
            }

            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override void Flush()
            {
            }

            public override long Length
            {
                get { return _length; }
            }

            public override long Position
            {
                get { return _position; }
                set { _position = value; }
            }

            /// <summary>
            /// Advances the position by count and reports count bytes without touching the buffer.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                _position += count;
                return count;
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                if (origin == SeekOrigin.Begin)
                {
                    _position = offset;
                }
                else if (origin == SeekOrigin.Current)
                {
                    _position += offset;
                }
                else if (origin == SeekOrigin.End)
                {
                    _position = _length - offset;
                }
                return _position;
            }

            public override void SetLength(long value)
            {
                _length = value;
            }

            /// <summary>
            /// Every write extends both position and length by count, so after a full WriteToStream
            /// the length equals the number of bytes written; bytes written after a Seek are still
            /// counted as new ones.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                _position += count;
                _length += count;
            }
        }
    }
}
