/*
 * Wraps an optional list of mail headers, copying each incoming header into an
 * EventSinkFilterResultMailHeader struct so the list no longer depends on the source objects. Most
 * construction paths store an empty result as null rather than an empty list; Count and both
 * enumerators treat null as zero headers. ISerializable writes the headers as a count plus name,
 * value and type keys per index, and the private deserialization constructor rebuilds structs from
 * those keys. The IConvertible members only let the object pass through as itself.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    [Serializable()]
    public sealed class EventSinkFilterResultMailHeaderList : ISimpleSerializableObject, ISerializable, IConvertible, IEnumerable<ISimpleMailHeader>
    {
        /// <summary>
        /// Null stands for no headers; the public constructors that take a source and SetObjectData
        /// reset an empty result to null.
        /// </summary>
        private List<ISimpleMailHeader> _modifiedHeaders = null;

        public EventSinkFilterResultMailHeaderList()
        { }

        /// <summary>
        /// Pre-sizes an empty list for count entries; unlike the other constructors, this leaves a
        /// non-null empty list.
        /// </summary>
        private EventSinkFilterResultMailHeaderList(int count)
        {
            _modifiedHeaders = new List<ISimpleMailHeader>(count);
        }

        /// <summary>
        /// Example: a source of three headers yields three struct copies, while an empty source
        /// leaves the field null. The foreach casts each item to ISimpleMailHeader.
        /// </summary>
        public EventSinkFilterResultMailHeaderList(ReferenceCountedObjectList<MailHeaderItem> list)
        {
            int count = list.Count;

            if (count != 0)
            {
                _modifiedHeaders = new List<ISimpleMailHeader>(count);
                foreach (ISimpleMailHeader item in list)
                {
                    _modifiedHeaders.Add(new EventSinkFilterResultMailHeader(item));
                }
            }
            else
            {
                _modifiedHeaders = null;
            }
        }

        public EventSinkFilterResultMailHeaderList(IEnumerator<ISimpleMailHeader> list)
        {
            InitializeFromEnumerator<ISimpleMailHeader>(list);
        }

        public EventSinkFilterResultMailHeaderList(IEnumerator<MailHeaderItem> list)
        {
            InitializeFromEnumerator<MailHeaderItem>(list);
        }

        /// <summary>
        /// Reset is called before reading so the copy starts at the first element even if the
        /// enumerator was already advanced; the enumerator passed in must support Reset.
        /// </summary>
        private void InitializeFromEnumerator<THEADER>(IEnumerator<THEADER> enumerator) where THEADER : ISimpleMailHeader
        {
            _modifiedHeaders = new List<ISimpleMailHeader>();

            enumerator.Reset();
            while (enumerator.MoveNext())
            {
                _modifiedHeaders.Add(new EventSinkFilterResultMailHeader(enumerator.Current));
            }

            // A list that ended up empty is dropped so that null keeps meaning no headers.
            if (_modifiedHeaders.Count == 0)
            {
                _modifiedHeaders = null;
            }
        }

        #region ISerializable Members

        // The special constructor is used to deserialize values. 
        private EventSinkFilterResultMailHeaderList(SerializationInfo info, StreamingContext ctxt)
        {
            SetObjectData(info);
        }

        // Implement this method to serialize data. The method is called  
        // on serialization.
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info);
        }

        /// <summary>
        /// Example: two headers give l = 2, then n0, v0, t0, n1, v1, t1. The type is stored as a
        /// byte, so only enum values 0 to 255 round-trip unchanged.
        /// </summary>
        private void GetObjectData(SerializationInfo info)
        {
            int c = _modifiedHeaders != null ? _modifiedHeaders.Count : 0;
            info.AddValue("l", c);
            for (int i = 0; i != c; ++i)
            {
                ISimpleMailHeader h = _modifiedHeaders[i];
                info.AddValue("n" + i, h.Name);
                info.AddValue("v" + i, h.Value);
                info.AddValue("t" + i, (byte)h.MailHeaderType);
            }
        }

        private void SetObjectData(SerializationInfo info)
        {
            // Cleared first so that a stored count of 0 leaves null, matching the other
            // construction paths.
            _modifiedHeaders = null;

            int c = info.GetInt32("l");
            if (c != 0)
            {
                _modifiedHeaders = new List<ISimpleMailHeader>(c);
                for (int i = 0; i != c; ++i)
                {
                    String n = info.GetString("n" + i);
                    String v = info.GetString("v" + i);
                    MailHeaderTypeEnum t = (MailHeaderTypeEnum)info.GetByte("t" + i);

                    _modifiedHeaders.Add(new EventSinkFilterResultMailHeader(n, v, t));
                }
            }
        }

        #endregion

        #region IConvertible Members

        public TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public byte ToByte(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public char ToChar(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public double ToDouble(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public short ToInt16(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public int ToInt32(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public long ToInt64(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public float ToSingle(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public string ToString(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        /// <summary>
        /// Returns this same instance for any requested type; every primitive conversion above
        /// throws InvalidCastException.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return this;
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        #endregion

        #region ISimpleSerializableObject Members

        public int Count
        {
            get { return this._modifiedHeaders != null ? this._modifiedHeaders.Count : 0; }
        }

        /// <summary>
        /// The bounds checks run only in debug builds; valid indexes run from 0 to Count - 1.
        /// </summary>
        public ISimpleMailHeader this[int index]
        {
            get
            {
                Debug.Assert(index >= 0);
                Debug.Assert(index < this.Count);
                return this._modifiedHeaders[index];
            }
        }

        /// <summary>
        /// When the list is null (no headers) this returns an empty enumerator.
        /// </summary>
        public IEnumerator<ISimpleMailHeader> GetEnumerator()
        {
            return (this._modifiedHeaders ?? new List<ISimpleMailHeader>()).GetEnumerator();
        }

        /// <summary>
        /// Same null handling as the generic enumerator: no headers gives an enumerator over a new
        /// empty list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this._modifiedHeaders ?? new List<ISimpleMailHeader>()).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// The getter returns the stored list itself, which is null when there are no headers. The
        /// setter keeps the given list without copying it, so later changes the caller makes show
        /// through.
        /// </summary>
        public List<ISimpleMailHeader> ModifiedHeaders
        {
            get
            {
                return this._modifiedHeaders;
            }
            set
            {
                this._modifiedHeaders = value;
            }
        }
    }
}
