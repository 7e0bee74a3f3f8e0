/*
 * Holds quarantined-mail records and a list of them, each able to write itself to and read itself
 * back from a binary stream and to write itself as JSON. Each entry writes its fields in a fixed
 * order that its reader must read back in the same order. An entry's four text fields can be
 * reformatted in place for a browser. The list adds construction straight from a reader and
 * removal of an entry by mail identifier.
 */
using PellaLor.Common.IO.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data
{
    [Serializable]
    public sealed class QuarantinedEmailListEntry :
        FastSerializableObject,
        IJSONWritableObject,
        IJSONWritableObjectWithSurrogate
    {
        /// <summary>
        /// Backing field for MailID, which both the binary and JSON forms write directly.
        /// </summary>
        private Guid _mailID;

        public Guid UniqueUserID;
        public DateTime CreatetimeUTC;
        public string Subject;
        public string Extract;
        public string From;
        public string To;
        public bool NotificationSent;
        public long EntryID;

        public QuarantinedEmailListEntry()
        {
        }

        public QuarantinedEmailListEntry(long entryID, Guid uniqueUserID, Guid mailID, DateTime createtimeUTC,
            string subject, string extract, string from, string to, bool notificationSent)
        {
            EntryID = entryID;
            UniqueUserID = uniqueUserID;
            _mailID = mailID;
            CreatetimeUTC = createtimeUTC;
            Subject = subject;
            Extract = extract;
            From = from;
            To = to;
            NotificationSent = notificationSent;
        }

        /// <summary>
        /// Leaves field recovery to the base class's SerializationInfo handling.
        /// </summary>
        internal QuarantinedEmailListEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// The write order here (user ID, mail ID, time, subject, extract, from, to, flag, entry
        /// ID) must match DeserializeObjectData step for step, or every later field is misread.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(this.UniqueUserID);
            writer.Write(this._mailID);
            writer.Write(this.CreatetimeUTC);
            ((BinaryWriter)writer).Write(this.Subject);
            ((BinaryWriter)writer).Write(this.Extract);
            ((BinaryWriter)writer).Write(this.From);
            ((BinaryWriter)writer).Write(this.To);
            ((BinaryWriter)writer).Write(this.NotificationSent);
            ((BinaryWriter)writer).Write(this.EntryID);
        }

        /// <summary>
        /// Reads the fields in exactly the order SerializeObjectData wrote them, so adding or
        /// moving a field means changing both methods together.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            this.UniqueUserID = reader.ReadGuid();
            this._mailID = reader.ReadGuid();
            this.CreatetimeUTC = reader.ReadDateTime();
            this.Subject = ((BinaryReader)reader).ReadString();
            this.Extract = ((BinaryReader)reader).ReadString();
            this.From = ((BinaryReader)reader).ReadString();
            this.To = ((BinaryReader)reader).ReadString();
            this.NotificationSent = ((BinaryReader)reader).ReadBoolean();
            this.EntryID = ((BinaryReader)reader).ReadInt64();
        }

        /// <summary>
        /// Changes only Subject, From, To and Extract, in place, and returns the same entry so
        /// calls can be chained.
        /// </summary>
        public QuarantinedEmailListEntry EnsureTextFormattingForBrowserDisplay()
        {
            Subject = Common.Functions.EnsureTextFormattingForBrowserDisplay(Subject);
            From = Common.Functions.EnsureTextFormattingForBrowserDisplay(From);
            To = Common.Functions.EnsureTextFormattingForBrowserDisplay(To);
            Extract = Common.Functions.EnsureTextFormattingForBrowserDisplay(Extract);

            return this;
        }

        public Guid MailID
        {
            get
            {
                return _mailID;
            }

            set
            {
                _mailID = value;
            }
        }

        /// <summary>
        /// Every attribute, the boolean flag and the numeric EntryID included, is created with
        /// quote set to true.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("UniqueUserID", UniqueUserID, quote: true),
                writer.CreateAttributeSerializer("MailID", _mailID, quote: true),
                writer.CreateAttributeSerializer("CreatetimeUTC", CreatetimeUTC, quote: true),
                writer.CreateAttributeSerializer("Subject", Subject, quote: true),
                writer.CreateAttributeSerializer("Extract", Extract, quote: true),
                writer.CreateAttributeSerializer("From", From, quote: true),
                writer.CreateAttributeSerializer("To", To, quote: true),
                writer.CreateAttributeSerializer("NotificationSent", NotificationSent, quote: true),
                writer.CreateAttributeSerializer("EntryID", EntryID, quote: true)
            );
        }
    }

    [Serializable]
    public sealed class QuarantinedEmailList :
        FastSerializableList<QuarantinedEmailListEntry>
    {
        public QuarantinedEmailList() { }

        public QuarantinedEmailList(int capacity) : base(capacity) { }

        public QuarantinedEmailList(IEnumerable<QuarantinedEmailListEntry> collection) : base(collection) { }

        /// <summary>
        /// Fills the new list from the reader at once, so the reader must be positioned at a list
        /// written by the matching serializer.
        /// </summary>
        public QuarantinedEmailList(SerializationReader reader)
        {
            this.DeserializeObjectData(reader);
        }

        internal QuarantinedEmailList(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Removes at most one entry, the first whose MailID equals the argument, and does nothing
        /// if none matches. Returning right after RemoveAt keeps the cached count from being used
        /// after the list has shrunk. For example, with mail IDs A, B, B, deleting B removes only
        /// index 1 and leaves A, B.
        /// </summary>
        public void DeleteMail(Guid mailID)
        {
            int count = this.Count;

            for (int i = 0; i != count; i++)
            {
                if (this[i].MailID.Equals(mailID))
                {
                    this.RemoveAt(i);

                    return;
                }
            }
        }
    }
}
