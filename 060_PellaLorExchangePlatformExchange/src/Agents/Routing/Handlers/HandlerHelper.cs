/*
 * Lets Exchange transport agents hand a message to an external filtering engine over IPC and apply
 * the engine's verdict to the MailItem. ProcessMail reads the whole MIME body and asks the engine
 * whether and how to filter it. Depending on the answer it deletes the item, flags it, or rewrites
 * it in place. When recipients get different outcomes, it expands the recipients and stores each
 * content variant and its recipient addresses in the mail properties under indexed X-SEM keys,
 * then defers the item. HandleMailModifications consumes one such group per call: it forks those
 * recipients off unless they are the whole item, then writes that group's MIME or header changes.
 * A content change is either a full MIME replacement or MIME header edits followed by a TNEF
 * rewrite, which can append an internal-mail flag or spam and phishing confidence properties.
 */
namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.Handlers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using Microsoft.Exchange.Data.ContentTypes.Tnef;
    using Microsoft.Exchange.Data.Mime;
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Routing;
    using Microsoft.Exchange.Data.Transport.Smtp;

    using PellaLor.Common;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Net.Mail.Mime;
    using PellaLor.Common.Net.Mail.Mime.Mapi;
    using PellaLor.Common.Platform.IPC.Client;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Reflection;
    using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
    using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
    using PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client;
    using PellaLor.Exchange.Platform.Exchange.Server;
    using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;

    internal static partial class HandlerHelper
    {
        /// <summary>
        /// The three 250 replies are attached to the RecipientExpansionInfo entries that
        /// ProcessMail builds: one for aborted recipients, one for recipients kept unchanged, and
        /// one for recipients whose content was modified.
        /// </summary>
        private static readonly SmtpResponse ABORT_RECIPIENT_SMTP_RESPONSE = new SmtpResponse("250", "2.1.5", new []{"SEM processing ; delivery aborted"});
        private static readonly SmtpResponse CONTENT_MODIFIED_SMTP_RESPONSE = new SmtpResponse("250", "2.1.5", new []{"SEM processing ; mail modified"});
        private static readonly SmtpResponse RECIPIENT_LIST_MODIFIED_SMTP_RESPONSE = new SmtpResponse("250", "2.1.5", new []{"SEM processing ; recipient list modified"});
        internal static readonly SmtpResponse RECIPIENT_DELAY_SMTP_RESPONSE = new SmtpResponse("451", "4.7.1", new []{"Please try again at a later time"});
        /// <summary>
        /// Tag type used, together with the SEM named-property namespace, when WriteTnefHeaders
        /// appends the SEMIsInternalEmail boolean with the value true.
        /// </summary>
        internal const int NAMED_PROPERTY_TAG_BOOL = unchecked((int)0x8000000B);
        internal const int NAMED_PROPERTY_TAG_STRING = unchecked((int)0x8000001F);
        internal const int NAMED_PROPERTY_TAG_INT32 = 3;

        /// <summary>
        /// The first MessageClass property found in any MAPI properties attribute decides the
        /// result: it is true only if StringCompareIgnoreCase matches IPM.Note or IPM.Post. A
        /// stream with no such property yields false. The reader is advanced and not rewound, so a
        /// caller needs a fresh reader to read the stream again.
        /// </summary>
        internal static bool HasCorrectTnefContentType(TnefReader reader)
        {
            while (reader.ReadNextAttribute())
            {
                if (reader.AttributeTag == TnefAttributeTag.MapiProperties)
                {
                    TnefPropertyReader propertyReader = reader.PropertyReader;
                    while (propertyReader.ReadNextProperty())
                    {
                        if (propertyReader.PropertyTag.Id == TnefPropertyId.MessageClass)
                        {
                            string messageClass = propertyReader.ReadValueAsString();
                            return messageClass.StringCompareIgnoreCase("IPM.Note") || messageClass.StringCompareIgnoreCase("IPM.Post");
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When the routing address has no domain part, only the local part is returned, with no
        /// trailing "@". Otherwise the local part, "@" and the domain are joined.
        /// </summary>
        internal static string ToSMTPAddress(this RoutingAddress address)
        {
            string domain = address.DomainPart;
            if (domain == null)
            {
                return address.LocalPart;
            }

            return address.LocalPart + "@" + domain;
        }

        /// <summary>
        /// A hit returns true whatever the stored bytes deserialize to, and a stored value that is
        /// not a byte array reaches Deserialize as null through the "as" cast. A miss sets value to
        /// null and returns false.
        /// </summary>
        internal static bool TryGetSerializableValue<T>(this IDictionary<string, object> dictionary, string key, out T value) where T : class, ISimpleSerializableObject
        {
            object serializedValue;
            if (dictionary.TryGetValue(key, out serializedValue))
            {
                value = (T)SimpleObjectSerializer.Deserialize<T>(serializedValue as byte[]);
                return true;
            }

            value = null;
            return false;
        }

        internal static void AddSerializableValue<T>(this IDictionary<string, object> dictionary, string key, T value) where T : class, ISimpleSerializableObject
        {
            // Removing the key first turns Add into an overwrite, so storing the same key twice
            // replaces the serialized bytes instead of failing on a duplicate key.
            dictionary.Remove(key);
            dictionary.Add(key, value.Serialize());
        }

        /// <summary>
        /// Behaves exactly like AddSerializableValue, which already replaces any existing entry.
        /// </summary>
        internal static void UpdateSerializableValue<T>(this IDictionary<string, object> dictionary, string key, T value) where T : class, ISimpleSerializableObject
        {
            dictionary.AddSerializableValue(key, value);
        }

        /// <summary>
        /// The stored object is cast directly. A value of another type throws InvalidCastException,
        /// and a stored null with a value-type T throws NullReferenceException. A stored null with
        /// a reference-type T returns true with a null value, which is why callers also test the
        /// result for null.
        /// </summary>
        internal static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object storedValue;
            if (dictionary.TryGetValue(key, out storedValue))
            {
                value = (T)storedValue;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Maps the engine's header type to the Exchange MIME HeaderId. Others, Empty and any value
        /// not listed return false with HeaderId.Unknown, which makes WriteTnefHeaders append a new
        /// header by name instead of editing the first existing one.
        /// </summary>
        private static bool TryConvert(MailHeaderTypeEnum headerType, out HeaderId headerID)
        {
            switch (headerType)
            {
                case MailHeaderTypeEnum.From:
                {
                    headerID = HeaderId.From;
                    return true;
                }
                case MailHeaderTypeEnum.Reply_To:
                {
                    headerID = HeaderId.ReplyTo;
                    return true;
                }
                case MailHeaderTypeEnum.Sender:
                {
                    headerID = HeaderId.Sender;
                    return true;
                }
                case MailHeaderTypeEnum.ResentFrom:
                {
                    headerID = HeaderId.ResentFrom;
                    return true;
                }
                case MailHeaderTypeEnum.ResentTo:
                {
                    headerID = HeaderId.ResentTo;
                    return true;
                }
                case MailHeaderTypeEnum.ResentCC:
                {
                    headerID = HeaderId.ResentCc;
                    return true;
                }
                case MailHeaderTypeEnum.Return_Path:
                {
                    headerID = HeaderId.ReturnPath;
                    return true;
                }
                case MailHeaderTypeEnum.Thread_Topic:
                {
                    headerID = HeaderId.ThreadTopic;
                    return true;
                }
                case MailHeaderTypeEnum.To:
                {
                    headerID = HeaderId.To;
                    return true;
                }
                case MailHeaderTypeEnum.Subject:
                {
                    headerID = HeaderId.Subject;
                    return true;
                }
                case MailHeaderTypeEnum.CC:
                {
                    headerID = HeaderId.Cc;
                    return true;
                }
                case MailHeaderTypeEnum.BCC:
                {
                    headerID = HeaderId.Bcc;
                    return true;
                }
                case MailHeaderTypeEnum.Content_class:
                {
                    headerID = HeaderId.ContentClass;
                    return true;
                }
                case MailHeaderTypeEnum.Thread_Index:
                {
                    headerID = HeaderId.ThreadIndex;
                    return true;
                }
                case MailHeaderTypeEnum.Message_ID:
                {
                    headerID = HeaderId.MessageId;
                    return true;
                }
                case MailHeaderTypeEnum.Content_ID:
                {
                    headerID = HeaderId.ContentId;
                    return true;
                }
                case MailHeaderTypeEnum.Content_type:
                {
                    headerID = HeaderId.ContentType;
                    return true;
                }
                case MailHeaderTypeEnum.Content_Location:
                {
                    headerID = HeaderId.ContentLocation;
                    return true;
                }
                case MailHeaderTypeEnum.Content_Transfer_Encoding:
                {
                    headerID = HeaderId.ContentTransferEncoding;
                    return true;
                }
                case MailHeaderTypeEnum.Content_Disposition:
                {
                    headerID = HeaderId.ContentDisposition;
                    return true;
                }
                case MailHeaderTypeEnum.Comments:
                {
                    headerID = HeaderId.Comments;
                    return true;
                }
                case MailHeaderTypeEnum.Keywords:
                {
                    headerID = HeaderId.Keywords;
                    return true;
                }
                case MailHeaderTypeEnum.Newsgroups:
                {
                    headerID = HeaderId.Newsgroups;
                    return true;
                }
                case MailHeaderTypeEnum.Followup_To:
                {
                    headerID = HeaderId.FollowupTo;
                    return true;
                }
                case MailHeaderTypeEnum.Organization:
                {
                    headerID = HeaderId.Organization;
                    return true;
                }
                case MailHeaderTypeEnum.Approved:
                {
                    headerID = HeaderId.Approved;
                    return true;
                }
                case MailHeaderTypeEnum.Importance:
                {
                    headerID = HeaderId.Importance;
                    return true;
                }
                case MailHeaderTypeEnum.Priority:
                {
                    headerID = HeaderId.Priority;
                    return true;
                }
                case MailHeaderTypeEnum.X_Priority:
                {
                    headerID = HeaderId.XPriority;
                    return true;
                }
                case MailHeaderTypeEnum.X_MSMail_Priority:
                {
                    headerID = HeaderId.XMSMailPriority;
                    return true;
                }

                case MailHeaderTypeEnum.Others:
                case MailHeaderTypeEnum.Empty:
                {
                    headerID = HeaderId.Unknown;
                    return false;
                }
            }

            headerID = HeaderId.Unknown;
            return false;
        }

        /// <summary>
        /// With no headers and only the no-SCL flag set, the MIME headers are left alone. The only
        /// change is the two confidence-level properties written into the TNEF part, so a message
        /// without a TNEF part is not changed.
        /// </summary>
        internal static void AddNoSCL(MailItem mailItem)
        {
            WriteTnefHeaders(mailItem, new MailHeaderItem[0], false, true);
        }

        /// <summary>
        /// Follows the same pattern as AddNoSCL but adds only the SEMIsInternalEmail named
        /// property, again only when the message carries a TNEF part.
        /// </summary>
        private static void AddIsInternalFlag(MailItem mailItem)
        {
            WriteTnefHeaders(mailItem, new ISimpleMailHeader[0], true, false);
        }

        /// <summary>
        /// Applies changes in two passes: first to the root MIME part's headers, then as a rewrite
        /// of the TNEF part in which extra properties are appended to each MAPI properties
        /// attribute. The two flags reach the message only through the TNEF pass.
        /// </summary>
        private static void WriteTnefHeaders(MailItem mailItem, IEnumerable<ISimpleMailHeader> headers, bool addIsInternalFlag, bool addNoSCLFlag)
        {
            Dictionary<TnefPropertyId, ISimpleMailHeader> tnefPropertyHeaders = null;

            HeaderList mimeHeaders = mailItem.Message.MimeDocument.RootPart.Headers;
            foreach (ISimpleMailHeader mailHeader in headers)
            {
                HeaderId headerID;
                // For a mapped header type, the first existing header with that id gets the new
                // value. An unmapped type, or a header not yet present, leads to a new header
                // created from the engine's name and appended at the end. For example, a Subject
                // change edits the existing Subject, while a header of type Others is appended
                // even if one with the same name exists.
                Header header = TryConvert(mailHeader.MailHeaderType, out headerID) ? mimeHeaders.FindFirst(headerID) : null;
                if (header == null)
                {
                    header = Header.Create(mailHeader.Name);
                    header.Value = mailHeader.Value;
                    mimeHeaders.AppendChild(header);
                }
                else
                {
                    header.Value = mailHeader.Value;
                }

                TnefPropertyId tnefPropertyId;
                if (TryConvert(mailHeader.MailHeaderType, out tnefPropertyId))
                {
                    if (tnefPropertyHeaders == null)
                    {
                        tnefPropertyHeaders = new Dictionary<TnefPropertyId, ISimpleMailHeader>();
                    }

                    tnefPropertyHeaders.Add(tnefPropertyId, mailHeader);
                }
            }

            // This is null when the message has no TNEF content; then only the MIME header edits
            // above take effect.
            MimePart messageTnefPart = mailItem.Message.TnefPart;

            //headers are present in tnef part
            if (messageTnefPart != null)
            {
                TnefReader reader = null;
                TnefWriter writer = null;
                try
                {
                    // The part is read and rewritten in one pass. The reader takes the content
                    // read stream, and the writer takes the content write stream with the part's
                    // existing transfer encoding, reusing the reader's attachment key and writing
                    // Unicode.
                    reader = new TnefReader(messageTnefPart.GetContentReadStream());
                    writer = new TnefWriter(
                        messageTnefPart.GetContentWriteStream(messageTnefPart.ContentTransferEncoding),
                        reader.AttachmentKey,
                        0,
                        TnefWriterFlags.UseUnicode);

                    while (reader.ReadNextAttribute())
                    {
                        if (reader.AttributeTag == TnefAttributeTag.MapiProperties)
                        {
                            // The original properties are copied first and the flag properties
                            // follow inside the same message-level attribute, so the flags are
                            // added alongside the properties already on the message.
                            writer.StartAttribute(TnefAttributeTag.MapiProperties, TnefAttributeLevel.Message);

                            TnefPropertyReader tnefReader = reader.PropertyReader;

                            writer.WriteAllProperties(tnefReader);

                            if (addIsInternalFlag)
                            {
                                writer.StartProperty(new TnefPropertyTag(NAMED_PROPERTY_TAG_BOOL), EWSMapiPropertyDefinitions.SEMNamespace, "SEMIsInternalEmail");
                                writer.WritePropertyValue(true);
                            }

                            if (addNoSCLFlag)
                            {
                                // Both confidence-level properties are written together, using the
                                // full property tags from MapiPropertyTypeEnum.
                                writer.StartProperty(new TnefPropertyTag(MapiPropertyTypeEnum.PidTagContentFilterSpamConfidenceLevel.FullPropertyValue));
                                writer.WritePropertyValue(-1 /* exchange_scl_allow */);

                                writer.StartProperty(new TnefPropertyTag(MapiPropertyTypeEnum.PidTagContentFilterPhishingConfidenceLevel.FullPropertyValue));
                                writer.WritePropertyValue(1 /* no_phish */);
                            }

                        }
                        else
                        {
                            // Every attribute other than MAPI properties is copied through
                            // unchanged and keeps its position in the stream.
                            writer.WriteAttribute(reader);
                        }
                    }
                }
                finally
                {
                    // Flushing before Close pushes any buffered TNEF output into the part's write
                    // stream. Both objects are closed in finally, so the streams are released even
                    // when reading or writing throws.
                    if (writer != null)
                    {
                        writer.Flush();
                        writer.Close();
                        writer = null;
                    }

                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the item's whole MIME content with the given bytes. The write stream is closed
        /// in finally, so it is released even if Write throws. eml must not be null, because its
        /// Length is read.
        /// </summary>
        internal static void WriteMimeContent(MailItem mailItem, byte[] eml)
        {
            Stream mailStream = null;
            try
            {
                mailStream = mailItem.GetMimeWriteStream();
                mailStream.Write(eml, 0, eml.Length);
            }
            finally
            {
                if (mailStream != null)
                {
                    mailStream.Close();
                    mailStream.Dispose();
                    mailStream = null;
                }
            }
        }

        /// <summary>
        /// Reads the full MIME stream into a buffer sized from the stream length. Convert.ToInt32
        /// throws OverflowException for a stream longer than int.MaxValue bytes. An empty message
        /// gives an empty array, which callers treat as nothing to process.
        /// </summary>
        internal static byte[] GetMimeContent(MailItem mailItem)
        {
            Stream stream = null;
            try
            {
                stream = mailItem.GetMimeReadStream();
                int offset = 0;
                int size = Convert.ToInt32(stream.Length);
                byte[] bytes = new byte[size];
                // Read may return fewer bytes than asked for, so the loop advances offset and
                // shrinks size until the buffer is full. For a 10-byte stream, a first read of 6
                // leaves offset 6 and size 4, and a second read of 4 ends the loop.
                while (size != 0)
                {
                    int readed = stream.Read(bytes, offset, size);
                    if (readed > 0)
                    {
                        offset += readed;
                        size -= readed;
                    }
                }

                return bytes;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        /// <summary>
        /// Consumes the recipient groups that ProcessMail stored in mailProperties, at most one
        /// group per call. It returns true after applying one group, and false when no group
        /// applies, including when the count key is absent.
        /// </summary>
        internal static bool HandleMailModifications<TEVENTSOURCE>(MailItem mailItem, IDictionary<string, object> mailProperties, TEVENTSOURCE source, QueuedMessageEventArgs args) where TEVENTSOURCE : QueuedMessageEventSource
        {
            int recipientCount;

            if (mailProperties.TryGetValue("X-SEM-RECIPIENT-ADDRESS-COUNT", out recipientCount))
            {
                // Groups are tried from the highest index down. For a count of 3, the indexes
                // tried are 2, 1 and 0, and the first group that applies ends the call.
                for (int i = recipientCount - 1; i != -1; i--)
                {
                    string lookup = Conversion.ToStringLookup(i);
                    List<RoutingAddress> recipientAddress;

                    // A group needs a non-empty address list and a non-empty EML index list, plus
                    // either non-empty replacement MIME or a non-empty header list. A group
                    // missing any of these is skipped.
                    if (mailProperties.TryGetValue("X-SEM-RECIPIENT-ADDRESS" + lookup, out recipientAddress) && recipientAddress != null && recipientAddress.Count != 0)
                    {
                        List<int> emlIndex;

                        if (mailProperties.TryGetValue("X-SEM-RECIPIENT-ADDRESS-EML-INDEX" + lookup, out emlIndex) && emlIndex != null && emlIndex.Count != 0)
                        {
                            byte[] eml = null;
                            EventSinkFilterResultMailHeaderList mailHeaders = null;

                            if (mailProperties.TryGetValue("X-SEM-RECIPIENT-EML" + lookup, out eml) && eml != null && eml.Length != 0 || mailProperties.TryGetSerializableValue<EventSinkFilterResultMailHeaderList>("X-SEM-RECIPIENT-EML-MAILHEADERS" + lookup, out mailHeaders) && mailHeaders != null && mailHeaders.Count != 0)
                            {
                                List<EnvelopeRecipient> envelopeRecipientList = new List<EnvelopeRecipient>(recipientAddress.Count);

                                // Collects the item's current envelope recipients whose address
                                // equals one in the group, keeping the item's recipient order. The
                                // break stops each envelope recipient from being added twice. A
                                // group that matches none of the current recipients is skipped and
                                // left in the map.
                                foreach (EnvelopeRecipient envelopeRecipient in mailItem.Recipients)
                                {
                                    foreach (RoutingAddress recipient in recipientAddress)
                                    {
                                        if (envelopeRecipient.Address.Equals(recipient))
                                        {
                                            envelopeRecipientList.Add(envelopeRecipient);
                                            break;
                                        }
                                    }
                                }

                                if (envelopeRecipientList.Count != 0)
                                {
                                    // The internal-flag marker is read before the group's keys are
                                    // removed, because the presence of that key is its only
                                    // signal.
                                    bool addIsInternalFlag = mailProperties.ContainsKey("X-SEM-RECIPIENT-ADD-IS-INTERNAL-FLAG" + lookup);

                                    // Removing the group's keys and writing back the decremented
                                    // count makes a later call start one index lower. With a count
                                    // of 3, handling group 2 stores 2, so the next call starts at
                                    // group 1.
                                    mailProperties.Remove("X-SEM-RECIPIENT-ADDRESS" + lookup);
                                    mailProperties.Remove("X-SEM-RECIPIENT-ADDRESS-EML-INDEX" + lookup);
                                    mailProperties.Remove("X-SEM-RECIPIENT-EML" + lookup);
                                    mailProperties.Remove("X-SEM-RECIPIENT-EML-MAILHEADERS" + lookup);
                                    mailProperties.Remove("X-SEM-RECIPIENT-ADD-IS-INTERNAL-FLAG" + lookup);

                                    mailProperties["X-SEM-RECIPIENT-ADDRESS-COUNT"] = --recipientCount;

                                    // A group that holds every recipient left on the item is not
                                    // forked; its variant is written to the item itself.
                                    if (envelopeRecipientList.Count != mailItem.Recipients.Count)
                                    {
                                        source.Fork(envelopeRecipientList);
                                    }

                                    // Replacement MIME takes precedence over header edits. After a
                                    // full MIME write, the internal flag is added as a separate
                                    // TNEF pass over the new content; in the header case it is
                                    // written in the same pass as the header changes.
                                    if (eml != null)
                                    {
                                        WriteMimeContent(mailItem, eml);

                                        if (addIsInternalFlag)
                                        {
                                            AddIsInternalFlag(mailItem);
                                        }
                                    }
                                    else
                                    {
                                        WriteTnefHeaders(mailItem, mailHeaders, addIsInternalFlag, false);
                                    }

                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Forwards to the current IPC event-sink interaction and returns its greylisting decision
        /// unchanged.
        /// </summary>
        internal static bool ShouldGreylist(string mailTo, MailFilterSenderData senderData)
        {
            return IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkShouldGreylist(mailTo, senderData);
        }

        /// <summary>
        /// Asks the current IPC event-sink interaction for the extended SMTP filtering state and
        /// returns it as is.
        /// </summary>
        internal static ExtendedSMTPFilteringStateEnum GetExtendedSMTPFilteringState()
        {
            return IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkGetExtendedSMTPFilteringState();
        }

        /// <summary>
        /// Returns the IPC event sink's result, with both out values filled by that call.
        /// </summary>
        internal static bool GetRoutingEmailAddress(string emailAddress, MailFilterSenderData senderData, out string routingEmailAddress, out ExtendedSMTPFilteringStateEnum routingType)
        {
            return IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkGetRoutingEmailAddress(emailAddress, senderData, out routingEmailAddress, out routingType);
        }

        /// <summary>
        /// The MIME content is attached to reportEmailData, so the caller's object is changed. An
        /// empty message is not reported at all.
        /// </summary>
        internal static void SmtpAgentReportEmail(MailItem mailItem, EventSinkExtendedSMTPFilteringReportEmailData reportEmailData)
        {
            byte[] mailData = GetMimeContent(mailItem);

            if (mailData != null && mailData.Length != 0)
            {
                reportEmailData.MailData = mailData;

                IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkSmtpAgentReportEmail(reportEmailData);
            }
        }

        /// <summary>
        /// Passes no sender data, so this overload only records session details in the mail
        /// properties.
        /// </summary>
        internal static void SetSmtpExtendedInfo(MailItem mailItem, IDictionary<string, object> mailProperties, SmtpSession smtpSession)
        {
            SetSmtpExtendedInfo(mailItem, mailProperties, smtpSession, null);
        }

        /// <summary>
        /// Only external connections are handled. If sender data is already stored under
        /// X-SEM-EXTERNAL-MAILFILTERSENDERDATA, it is copied into senderData when one was given,
        /// and the stored copy stays as is. Otherwise senderData, or a new object, receives the
        /// session's last external IP, the HELO domain and the parsed MAIL FROM address, and is
        /// then stored.
        /// </summary>
        internal static void SetSmtpExtendedInfo(MailItem mailItem, IDictionary<string, object> mailProperties, SmtpSession smtpSession, MailFilterSenderData senderData)
        {
            if (smtpSession.IsExternalConnection)
            {
                MailFilterSenderData senderDataFromMailProperties;

                if (mailProperties.TryGetSerializableValue<MailFilterSenderData>("X-SEM-EXTERNAL-MAILFILTERSENDERDATA", out senderDataFromMailProperties))
                {
                    if (senderData != null)
                    {
                        senderDataFromMailProperties.CopyTo(senderData);
                    }

                    return;
                }

                if (senderData == null)
                {
                    senderData = new MailFilterSenderData();
                }

                senderData.SenderIPAddress = smtpSession.LastExternalIPAddress;
                senderData.HeloName = smtpSession.HelloDomain;
                // The FROM address string is trimmed, converted by MailStrategy and split into its
                // parts before it is stored as MailFrom.
                senderData.MailFrom = MailStrategy.ConvertToEmailAddress(mailItem.FromAddress.ToString().Trim()).SplitEmailAddress();

                mailProperties.AddSerializableValue("X-SEM-EXTERNAL-MAILFILTERSENDERDATA", senderData);
            }
        }

        /// <summary>
        /// Overwrites any stored sender data with the serialized form of the given object.
        /// </summary>
        internal static void UpdateSmtpExtendedInfo(IDictionary<string, object> mailProperties, MailFilterSenderData senderData)
        {
            mailProperties.UpdateSerializableValue("X-SEM-EXTERNAL-MAILFILTERSENDERDATA", senderData);
        }

        /// <summary>
        /// A new MailFilterSenderData is returned when the key is absent, so a caller with no
        /// recorded sender data gets an empty object rather than an error.
        /// </summary>
        internal static MailFilterSenderData GetSmtpExtendedInfo(IDictionary<string, object> mailProperties)
        {
            MailFilterSenderData senderData;

            if (!mailProperties.TryGetSerializableValue<MailFilterSenderData>("X-SEM-EXTERNAL-MAILFILTERSENDERDATA", out senderData))
            {
                senderData = new MailFilterSenderData();
            }

            return senderData;
        }

        /// <summary>
        /// Runs a message through the filtering engine and applies the result. Recipient indexes in
        /// the result are positions in mailItem.Recipients, while the counts are compared against
        /// recipientList.Count, so the two lists are expected to line up. mailDeleted is set to
        /// true only when every recipient was aborted and the item was deleted.
        /// </summary>
        internal static void ProcessMail<TEVENTSOURCE>(MailItem mailItem, IDictionary<string, object> mailProperties, MailDirectionEnum mailDirection, RecipientList recipientList, TEVENTSOURCE source, QueuedMessageEventArgs args, out bool mailDeleted) where TEVENTSOURCE : QueuedMessageEventSource
        {
            mailDeleted = false;
            uint result;

            Sender sender = new Sender(mailItem.FromAddress.ToSMTPAddress());

            // The engine first decides whether to filter at all, and the result value it returns
            // is passed back into the filter call.
            if (IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkShouldFilterEmail(sender, recipientList, mailDirection, out result))
            {
                MailFilterSenderData senderData = GetSmtpExtendedInfo(mailProperties);

                EventSinkFilterResult eventSinkFilterResult;
                byte[] mailData = GetMimeContent(mailItem);

                // A missing or empty MIME body leaves the item untouched and the filter is not
                // called.
                if (mailData == null || mailData.Length == 0)
                {
                    return;
                }

                if (IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkFilterEmail(result, mailData, senderData, out eventSinkFilterResult))
                {
                    // The original content is not used after filtering, so the variable is cleared
                    // before it is reused for the engine's variants.
                    mailData = null;
                    // Marks the item as filtered; the meaning lies in the entry's presence, and
                    // its value is null.
                    mailProperties.Add("X-SEM-PROCESSED", null);

                    if (eventSinkFilterResult != null)
                    {
                        // Every recipient was aborted, so the whole item is deleted and nothing
                        // else is written.
                        if (eventSinkFilterResult.AbortRecipientIndex.Count == recipientList.Count)
                        {
                            source.Delete();
                            mailDeleted = true;
                            return;
                        }

                        // Every recipient is unmodified, so the content stays as is; internal mail
                        // only gets the SEMIsInternalEmail TNEF flag.
                        if (eventSinkFilterResult.UnmodifiedMailRecipient.Count == recipientList.Count)
                        {
                            if (mailDirection == MailDirectionEnum.Internal)
                            {
                                AddIsInternalFlag(mailItem);
                            }

                            return;
                        }
                        // With no aborts, no unmodified recipients and exactly one variant, that
                        // variant is applied to the whole item in place without recipient
                        // expansion, and its RecipientIndexes are not consulted.
                        if (eventSinkFilterResult.AbortRecipientIndex.Count == 0 && eventSinkFilterResult.UnmodifiedMailRecipient.Count == 0 && eventSinkFilterResult.FilterResult.Count == 1)
                        {
                            bool addIsInternalFlag = mailDirection == MailDirectionEnum.Internal;

                            mailData = eventSinkFilterResult.FilterResult[0].Eml;
                            if (mailData != null)
                            {
                                WriteMimeContent(mailItem, mailData);

                                if (addIsInternalFlag)
                                {
                                    AddIsInternalFlag(mailItem);
                                }
                            }
                            else
                            {
                                WriteTnefHeaders(mailItem, eventSinkFilterResult.FilterResult[0].ModifiedHeaders, addIsInternalFlag, false);
                            }

                            return;
                        }

                        // Mixed outcomes: each recipient is expanded into a new address list with
                        // its own 250 reply. Aborted recipients expand to no addresses, which
                        // drops them, and unmodified recipients expand to themselves.
                        List<RecipientExpansionInfo> recipientResultList = new List<RecipientExpansionInfo>(recipientList.Count);
                        int i, l;

                        for (i = 0, l = eventSinkFilterResult.AbortRecipientIndex.Count; i != l; i++)
                        {
                            EnvelopeRecipient emvRecipient = mailItem.Recipients[eventSinkFilterResult.AbortRecipientIndex[i]];
                            recipientResultList.Add(new RecipientExpansionInfo(emvRecipient, new RoutingAddress[0], ABORT_RECIPIENT_SMTP_RESPONSE));
                        }

                        int j, k;
                        for (j = 0, k = eventSinkFilterResult.UnmodifiedMailRecipient.Count; j != k; j++)
                        {
                            EnvelopeRecipient emvRecipient = mailItem.Recipients[eventSinkFilterResult.UnmodifiedMailRecipient[j]];
                            recipientResultList.Add(new RecipientExpansionInfo(emvRecipient, new[] {emvRecipient.Address}, RECIPIENT_LIST_MODIFIED_SMTP_RESPONSE));
                        }

                        // Each variant f is stored under keys suffixed with
                        // Conversion.ToStringLookup(f). The stored entries are its MIME bytes (or,
                        // when Eml is null, its serialized header list), its recipients'
                        // addresses, an index list holding f once per recipient, and for internal
                        // mail an internal-flag marker. For example, variants for recipients [2,3]
                        // and [4] produce groups 0 and 1 and a count of 2, which
                        // HandleMailModifications then works through from group 1 down.
                        int m = eventSinkFilterResult.FilterResult.Count;
                        if (m != 0)
                        {
                            for (int f = 0; f != m; f++)
                            {
                                string lookup = Conversion.ToStringLookup(f);

                                mailData = eventSinkFilterResult.FilterResult[f].Eml;
                                if (mailData != null)
                                {
                                    mailProperties.Add("X-SEM-RECIPIENT-EML" + lookup, mailData);
                                }
                                else
                                {
                                    mailProperties.AddSerializableValue("X-SEM-RECIPIENT-EML-MAILHEADERS" + lookup, eventSinkFilterResult.FilterResult[f].ModifiedHeaders);
                                }

                                int n = eventSinkFilterResult.FilterResult[f].RecipientIndexes.Count;
                                List<RoutingAddress> emvRecipientList = new List<RoutingAddress>(n);
                                List<int> emlIndex = new List<int>(n);

                                for (int o = 0; o != n; o++)
                                {
                                    EnvelopeRecipient emvRecipient = mailItem.Recipients[eventSinkFilterResult.FilterResult[f].RecipientIndexes[o]];

                                    recipientResultList.Add(new RecipientExpansionInfo(emvRecipient, new[] {emvRecipient.Address}, CONTENT_MODIFIED_SMTP_RESPONSE));

                                    emvRecipientList.Add(emvRecipient.Address);

                                    emlIndex.Add(f);
                                }

                                mailProperties.Add("X-SEM-RECIPIENT-ADDRESS" + lookup, emvRecipientList);
                                mailProperties.Add("X-SEM-RECIPIENT-ADDRESS-EML-INDEX" + lookup, emlIndex);

                                if (mailDirection == MailDirectionEnum.Internal)
                                {
                                    mailProperties.Add("X-SEM-RECIPIENT-ADD-IS-INTERNAL-FLAG" + lookup, null);
                                }
                            }

                            mailProperties.Add("X-SEM-RECIPIENT-ADDRESS-COUNT", m);
                        }

                        // The expansion list covers every aborted, unmodified and modified
                        // recipient collected above. The item's own content is not changed at this
                        // point; the variants wait in mailProperties.
                        source.ExpandRecipients(recipientResultList);

                        // Defer message so mail does not go out while changes are made to internal maps.
                        source.Defer(TimeSpan.Zero);
                    }
                }
            }
        }

        /// <summary>
        /// An unresponsive engine is logged and handed to the unresponsive-exception manager, along
        /// with a check of whether the remote engine is running. Any other exception is logged only
        /// while the engine is running, and nothing is logged otherwise.
        /// </summary>
        internal static void HandleException(Exception ex)
        {
            if (ex is PellaLorUnresponsiveException)
            {
                TransportRegistrationConfiguration.LogData("Service Unresponsive, attempting restart");

                ExchangeIPCUnresponsiveExceptionManager.HandleUnresponsiveException(() => TransportRegistrationConfiguration.IsRemoteEngineRunning);
            }
            else if (TransportRegistrationConfiguration.IsRemoteEngineRunning)
            {
                TransportRegistrationConfiguration.LogData("Exception: " + ex.Message);

                // A failure of the remote logging call is swallowed, so that call cannot add a
                // second exception on top of the one being handled.
                try
                {
                    IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.LogException(ex);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
