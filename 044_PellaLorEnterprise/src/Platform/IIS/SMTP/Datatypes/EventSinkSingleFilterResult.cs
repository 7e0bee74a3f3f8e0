/*
 * Holds what one filter decided for a message: an abort flag, a replacement EML, modified headers,
 * a mailbox root and a move target path, a mark-as-read choice, a junk email move stamp with its
 * defined flag, and an SCL header switch. Serialization goes through FastSerializableObject:
 * SerializeObjectData writes the fields in a fixed order to a SerializationWriter, and
 * DeserializeObjectData must read them back in exactly that order. The EML is guarded by a
 * presence flag. The headers are flattened into a count plus name, value and type per entry, and
 * are rebuilt as an EventSinkFilterResultMailHeaderList only when that count is not zero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    [Serializable()]
    public sealed class EventSinkSingleFilterResult : FastSerializableObject
    {
        private const Boolean DEFAULT_ABORT_DELIVERY = false;

        private Boolean _abortDelivery = DEFAULT_ABORT_DELIVERY;
        private EventSinkFilterResultMailHeaderList _modifiedHeaders = null;
        private Byte[] _eml = null;
        private String _mailboxRootPath = null;
        /// <summary>
        /// DoNotCare is the default and the only MarkAsRead value that lets Unmodified read true.
        /// </summary>
        private TriState _markAsRead = TriState.DoNotCare;
        private String _moveMailToPath = null;
        /// <summary>
        /// Int32.MinValue is the default stamp; whether the stamp applies is carried separately by
        /// _junkEmailMoveStampDefined, and both are serialized.
        /// </summary>
        private Int32 _junkEmailMoveStamp = Int32.MinValue;
        private Boolean _junkEmailMoveStampDefined = false;
        private Boolean _addSCLHeaders = false;

        public EventSinkSingleFilterResult()
        { }

		#region ISerializable Members

        /// <summary>
        /// The body is empty; deserialization is handed to the base class constructor.
        /// </summary>
        private EventSinkSingleFilterResult(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }

        /// <summary>
        /// The write order is a contract with DeserializeObjectData: the SCL flag, stamp, stamp
        /// flag, abort flag, root path, the TriState written as Int32 and the move path, then the
        /// EML flag and bytes, then the headers. Adding or reordering a write without the matching
        /// read shifts every field that follows.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(this._addSCLHeaders);
            writer.Write(this._junkEmailMoveStamp);
            writer.Write(this._junkEmailMoveStampDefined);
            writer.Write(this._abortDelivery);
            writer.Write(this._mailboxRootPath);
            writer.Write((Int32)this._markAsRead);
            writer.Write(this._moveMailToPath);
            
            // The presence flag goes first so that a null EML can be written and read back as
            // null.
            writer.Write(this._eml != null);
            if (this._eml != null)
            {
                writer.Write(this._eml);
            }

            // write header stuff
            Int32 c = this._modifiedHeaders != null ? this._modifiedHeaders.Count : 0;
            writer.Write(c);
            for (Int32 i = 0; i != c; ++i)
            {
                ISimpleMailHeader h = this._modifiedHeaders[i];
                writer.Write(h.Name);
                writer.Write(h.Value);
                writer.Write((Byte)h.MailHeaderType);
            }
        }
        
        public override void DeserializeObjectData(SerializationReader reader)
        {
            this._addSCLHeaders = reader.ReadBoolean();
            this._junkEmailMoveStamp = reader.ReadInt32();
            this._junkEmailMoveStampDefined = reader.ReadBoolean();
            this._abortDelivery = reader.ReadBoolean();
            this._mailboxRootPath = reader.ReadString();
            this._markAsRead = (TriState)reader.ReadInt32();
            this._moveMailToPath = reader.ReadString();

            // When the flag is false, _eml is not assigned and keeps its current value, which on a
            // freshly constructed object is the null default.
            if (reader.ReadBoolean())
            {
                this._eml = reader.ReadByteArray();
            }

            // read header stuff
            Int32 c = reader.ReadInt32();
            // Example: a stored count of 2 rebuilds two headers inside a new list wrapper, while a
            // count of 0 sets the field to null so HeadersHasBeenModified reads false.
            if (c != 0)
            {
                List<ISimpleMailHeader> list = new List<ISimpleMailHeader>(c);
                for (Int32 i = 0; i != c; ++i)
                {
                    String n = reader.ReadString();
                    String v = reader.ReadString();
                    MailHeaderTypeEnum t = (MailHeaderTypeEnum) reader.ReadByte();

                    list.Add(new EventSinkFilterResultMailHeader(n, v, t));
                }

                this._modifiedHeaders = new EventSinkFilterResultMailHeaderList();
                this._modifiedHeaders.ModifiedHeaders = list;
            }
            else
            {
                this._modifiedHeaders = null;
            }
        }

        #endregion
       
        public String MailboxRootPath
        {
            get
            {
                return this._mailboxRootPath;
            }

            set
            {
                this._mailboxRootPath = value;
            }
        }

        public Boolean AbortDelivery
        {
            get
            {
                return this._abortDelivery;
            }

            set
            {
                this._abortDelivery = value;
            }
        }

        /// <summary>
        /// True only when headers, EML and move path are all untouched and MarkAsRead is still
        /// at its default DoNotCare state; any other MarkAsRead value counts as modified.
        /// </summary>
        public Boolean Unmodified
        {
            get
            {
                // AbortDelivery, MailboxRootPath, the junk email stamp and AddSCLHeaders play no
                // part here, so a result that only aborts delivery still reads as unmodified.
                return !this.HeadersHasBeenModified &&
                    this._eml == null &&
                    this._moveMailToPath == null &&
                    this._markAsRead == TriState.DoNotCare;
            }
        }


        public Byte[] Eml
        {
            get
            {
                return this._eml;
            }


            set
            {
                this._eml = value;
            }
        }


        public Boolean HeadersHasBeenModified
        {
            get
	        {
                // A non-null wrapper holding no headers also counts as unmodified.
                return this._modifiedHeaders != null && this._modifiedHeaders.Count != 0;
	        }
        }

        public EventSinkFilterResultMailHeaderList ModifiedHeaders
        {
            get
            {
                return this._modifiedHeaders;
            }


            // Stored as given without copying; assigning an empty list keeps
            // HeadersHasBeenModified false.
            set
            {
                this._modifiedHeaders = value;
            }
        }

        public TriState MarkAsRead
        {
            get
            {
                return this._markAsRead;
            }
            set
            {
                this._markAsRead = value;
            }
        }
        
        public String MoveMailToPath
        {
            get
            {
                return this._moveMailToPath;
            }
            set
            {
                this._moveMailToPath = value;
            }
        }

        

        public Int32 JunkEmailMoveStamp
        {
            get
            {
                return this._junkEmailMoveStamp;
            }
            set
            {
                this._junkEmailMoveStamp = value;
            }
        }

        public Boolean JunkEmailMoveStampDefined
        {
            get
            {
                return this._junkEmailMoveStampDefined;
            }
            set
            {
                this._junkEmailMoveStampDefined = value;
            }
        }

        public Boolean AddSCLHeaders
        {
            get
            {
                return this._addSCLHeaders;
            }
            set
            {
                this._addSCLHeaders = value;
            }
        }
    }
}
