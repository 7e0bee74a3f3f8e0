using System;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    /// <summary>
    /// Represents a single email in the quarantine.  Holds all necesary information to generate a quarantine
    /// message.
    /// </summary>
    [Serializable()]
    public sealed class QuarantinedEmail : FastSerializableObject, IDisposable
    {
        /// <summary>
        /// The unique user ID representing the individual user or account to which
        /// the email was sent.
        /// </summary>
        private Guid _uniqueUserID;
        /// <summary>
        /// The identification of the quarantined email.
        /// </summary>
        private Guid _uniqueMailID;
        /// <summary>
        /// The buffer containing the body of the quarantined email.
        /// </summary>
        private IASCIIStringBuffer _buffer;
        /// <summary>
        /// The subject of the quarantined email.
        /// </summary>
        private String _subject;
        /// <summary>
        /// The extract of the email as it appears in the quarantine.
        /// </summary>
        private String _extract;
        /// <summary>
        /// The displayed envelope "From" of the quarantined email.
        /// </summary>
        private String _from;
        /// <summary>
        /// The displayed envelope "To" of the quarantined email.
        /// </summary>
        private String _to;
        /// <summary>
        /// The timestamp at which the email was quarantined.
        /// </summary>
        private DateTime _createtimeUTC;
        /// <summary>
        /// The compression type of the email body.
        /// </summary>
        private CompressionTypeEnum _compressionType;
        /// <summary>
        /// The length of the original email.
        /// </summary>
        private Int32 _originalLength;

        /// <summary>
        /// This boolean tracks whether the object has already been disposed.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        public QuarantinedEmail()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuarantinedEmail"/> class.
        /// </summary>
        /// <param name="uniqueUserID">The <see cref="Guid"/> identifying the user.</param>
        /// <param name="uniqueMailID">The <see cref="Guid"/> identifying the quarantined email.</param>
        /// <param name="buffer">The email's contents</param>
        /// <param name="subject">The email's Subject.</param>
        /// <param name="extract">The email's Extract.</param>
        /// <param name="from">The email's From address.</param>
        /// <param name="to">The email's To addresses.</param>
        /// <param name="createtime">The time at which the email was quarantined.</param>
        /// <param name="compressionType">The compression type of the email's contents.</param>
        /// <param name="originalLength">The length of the original email.</param>
        public QuarantinedEmail(Guid uniqueUserID, Guid uniqueMailID, IASCIIStringBuffer buffer, String subject, String extract, String from, String to, DateTime createtime, CompressionTypeEnum compressionType, Int32 originalLength)
        {
            _uniqueUserID = uniqueUserID;
            _uniqueMailID = uniqueMailID;
            _buffer = buffer;
            _subject = subject;
            _extract = extract;
            _from = from;
            _to = to;
            _createtimeUTC = createtime;
            _compressionType = compressionType;
            _originalLength = originalLength;
            // Requires a non-null buffer. The record takes its own reference here, and Dispose
            // releases it through _buffer.Dispose.
            _buffer.AddReference();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="QuarantinedEmail"/> class.
        /// </summary>
        ~QuarantinedEmail()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuarantinedEmail"/> class. This constructor is used for
        /// deserializing all fields from transmitted serialization data.
        /// </summary>
        /// <param name="info">The current serialization information context.</param>
        /// <param name="context">The streaming connection.</param>
        public QuarantinedEmail(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        #region FastSerializableObject Overrides

        /// <summary>
        /// Serializes the object into the specified writer.
        /// </summary>
        /// <param name="writer">The writer used to serialize the object.</param>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            // The field order and types here must match DeserializeObjectData exactly. Adding,
            // removing or reordering a field breaks reading records written the other way.
            writer.Write(_uniqueUserID);
            writer.Write(_uniqueMailID);

            writer.Write(_subject);
            writer.Write(_extract);
            writer.Write(_from);
            writer.Write(_to);
            writer.Write(_createtimeUTC);

            // A length prefix is written, then only the first Length bytes of InternalBuffer,
            // since the internal array can be larger than the data it holds.
            writer.Write(_buffer.Length);
            writer.Write(_buffer.InternalBuffer, 0, _buffer.Length);

            // The compression type is written as a single byte, so its enum values must fit in 0
            // to 255. The reader casts that byte back.
            writer.Write((byte)_compressionType);
            writer.Write(_originalLength);
        }

        /// <summary>
        /// Deserializes the object using a reader.
        /// </summary>
        /// <param name="reader">A <see cref="SerializationReader"/> containing an
        /// open serialized stream that will populate this object's contents.</param>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            // A buffer already held by this instance is released before being replaced.
            if (_buffer != null)
            {
                _buffer.Dispose();
                _buffer = null;
            }

            _uniqueUserID = reader.ReadGuid();
            _uniqueMailID = reader.ReadGuid();

            _subject = reader.ReadString();
            _extract = reader.ReadString();
            _from = reader.ReadString();
            _to = reader.ReadString();
            _createtimeUTC = reader.ReadDateTime();

            // The buffer is sized to the stored length before the raw bytes are read straight into
            // InternalBuffer. Length is set afterwards because that direct read does not update
            // it.
            int buflength = reader.ReadInt32();
            _buffer = new ASCIIStringBuffer(buflength);
            reader.Read(_buffer.InternalBuffer, 0, buflength);
            _buffer.Length = buflength;

            // Read in the same order as written: the compression byte comes after the body bytes,
            // and the original length comes last.
            _compressionType = (CompressionTypeEnum)reader.ReadByte();
            _originalLength = reader.ReadInt32();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the OriginalLength for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        /// <value>The OriginalLength value.</value>
        public Int32 OriginalLength
        {
            get { return _originalLength; }
        }

        /// <summary>
        /// Gets the CompressionType for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        /// <value>The CompressionType value.</value>
        public CompressionTypeEnum CompressionType
        {
            get { return _compressionType; }
        }

        /// <summary>
        /// Gets the UniqueUserID for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        public Guid UniqueUserID
        {
            get { return _uniqueUserID; }
        }

        /// <summary>
        /// Gets the UniqueMailID for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        public Guid UniqueMailID
        {
            get { return _uniqueMailID; }
        }

        /// <summary>
        /// Gets the Buffer for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        /// <value>The Buffer value.</value>
        public IASCIIStringBuffer Buffer
        {
            get { return _buffer; }
        }

        /// <summary>
        /// Gets the Subject for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        public String Subject
        {
            get { return _subject; }
        }

        /// <summary>
        /// Gets the Extract for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        public String Extract
        {
            get { return _extract; }
        }

        /// <summary>
        /// Gets the From for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        public String From
        {
            get { return _from; }
        }

        /// <summary>
        /// Gets the To for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        public String To
        {
            get { return _to; }
        }

        /// <summary>
        /// Gets the CreatetimeUTC for the <see cref="QuarantinedEmail"/> instance.
        /// </summary>
        public DateTime CreatetimeUTC
        {
            get { return _createtimeUTC; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">A bool to indicate if managed resources should be disposed.</param>
        /// <remarks>Disposing = true the method has been called directly or indirectly by a user's code.
        /// Disposing = false the method has been called by the runtime from inside the finalizer
        /// and should not reference other objects.</remarks>
        private void Dispose(bool disposing)
        {
            // The _disposed flag makes repeated calls, explicit or from the finalizer, release the
            // buffer only once.
            if (!_disposed)
            {
                _disposed = true;

                // Dispose managed resources.
                if (_buffer != null)
                {
                    _buffer.Dispose();
                    _buffer = null;
                }
                // After the first disposal the finalizer is suppressed so it does not run Dispose
                // again.
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
