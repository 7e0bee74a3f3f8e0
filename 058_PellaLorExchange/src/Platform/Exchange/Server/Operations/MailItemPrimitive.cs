using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations
{
    /// <summary>
    /// This object contains the main information for a single mail item.
    /// </summary>
    [Serializable]
    public sealed class MailItemPrimitive : FastSerializableObject, IComparable, IComparable<MailItemPrimitive>
    {
        private string _identifier;

        private string _subject;

        private string _from;

        private DateTime _received;

        private bool _hasAttachments;

        /// <summary>
        /// Constructs an instance of MailItemPrimitive.
        /// </summary>
        public MailItemPrimitive() { }

        /// <summary>
        /// Constructs an instance of MailItemPrimitive.
        /// </summary>
        /// <param name="identifier">The mail item identifier.</param>
        /// <param name="subject">The mail subject.</param>
        /// <param name="from">The 'from' part.</param>
        /// <param name="received">The received date, given in local time.</param>
        /// <param name="hasAttachments">A boolean value indicating whether or not the
        /// mail item has any attachments.</param>
        public MailItemPrimitive( string identifier, string subject, string from, DateTime received, bool hasAttachments )
        {
            _identifier = identifier;
            // Only the subject goes through MailStrategy.DecodeHeaderValue. The identifier and
            // sender are stored as given. Deserialization restores the already decoded subject
            // without decoding it again.
            _subject = MailStrategy.DecodeHeaderValue( subject );
            _from = from;
            _received = received;
            _hasAttachments = hasAttachments;
        }

        #region FastSerializableObject Members

        /// <summary>
        /// The serializer finds this constructor by its parameter signature, so it may stay private
        /// but must keep these parameters.
        /// </summary>
        private MailItemPrimitive( SerializationInfo info, StreamingContext context ) : base( info, context ) { }

        /// <summary>
        /// Saves the state of this instance using the specified writer.
        /// </summary>
        /// <param name="writer">The writer to write state with.</param>
        /// <remarks>No call-back methods are handled here.</remarks>
        public override void SerializeObjectData( SerializationWriter writer )
        {   writer.Write( _identifier );
            // The write order must match the read order in DeserializeObjectData exactly.
            // Reordering, adding or removing a field makes data written by the old order
            // unreadable.
            writer.Write( _subject );
            writer.Write( _from );
            writer.Write( _received );
            writer.Write( _hasAttachments );
        }

        /// <summary>
        /// Deserializes using the specified reader.
        /// </summary>
        /// <param name="reader">The reader to read state from.</param>
        /// <remarks>Note that events and other non-serializable members are no
        /// touched here, since they have not been serialized.</remarks>
        public override void DeserializeObjectData( SerializationReader reader )
        {   _identifier = reader.ReadString();
            _subject = reader.ReadString();
            _from = reader.ReadString();
            _received = reader.ReadDateTime();
            _hasAttachments = reader.ReadBoolean();
        }
        #endregion
        #region Public Members

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Identifier { get { return _identifier; } }
        
        /// <summary>
        /// Gets the subject.
        /// </summary>
        public string Subject { get { return _subject; } }
        
        /// <summary>
        /// Gets the 'from' part.
        /// </summary>
        public string From { get { return _from; } }

        /// <summary>
        /// Gets the date received, given in local time.
        /// </summary>
        public DateTime Received { get { return _received; } }
        
        /// <summary>
        /// Gets a boolean value indicating whether or not the mail item
        /// has any attachments.
        /// </summary>
        public bool HasAttachments { get { return _hasAttachments; } }
        #endregion
        #region IComparable<MailItemPrimitive> Members

        /// <summary>
        /// Implements IComparable using the <see cref="MailItemPrimitive"/> variant
        /// of the IComparable interface. Returns -1 if obj is not a
        /// <see cref="MailItemPrimitive"/>.
        /// </summary>
        public int CompareTo( Object obj )
        {   MailItemPrimitive other = obj as MailItemPrimitive;
            // Null or any object that is not a MailItemPrimitive makes this instance compare as
            // less. Such objects therefore sort after mail items.
            if ( other == null )
            {   return -1;
            }

            // The typed overload orders only by received time, so items received at 10:00 and
            // 10:05 compare as -1. Two distinct items with equal times compare as 0, and List.Sort
            // keeps no fixed order between them. DateTime comparison uses ticks alone and ignores
            // Kind, so all values are expected to be in local time.
            return this.CompareTo( other );
        }

        /// <summary>
        /// Implements IComparable&lt;<see cref="MailItemPrimitive"/>&gt; by comparing
        /// on the received date time.
        /// </summary>
        /// <param name="other">The other instance which this instance should be
        /// compared with.</param>
        /// <returns>0 if the instances are equal; -1 if this instance is considered
        /// less than other; 1 otherwise.</returns>
        public int CompareTo( MailItemPrimitive other )
        {   if ( !object.ReferenceEquals( this, other ) )
            {   return _received.CompareTo( other._received );
            }

            return 0;
        }
        #endregion
    }
}
