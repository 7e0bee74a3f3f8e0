/*
 * Extends a statistic row with a reference to the mail-enabled entity it was grouped under, as
 * created by GroupByMailEnabledEntity. The entity is carried through custom serialization, cloning
 * and IConvertible.ToType, and UniqueID and Name read straight from it. All IConvertible
 * conversions to primitive types throw InvalidCastException.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data
{
    [Serializable]
    public sealed class ExtendedSMTPFilteringStatisticsMailEnabledUserEntry<TUSER>
        : ExtendedSMTPFilteringStatisticsEntryBase, IConvertible where TUSER : IEnterpriseUser
    {
        /// <summary>
        /// Null after the parameterless constructor, and also after deserialization if the stored
        /// object is not an IPluginMailEnabledEntity, because of the as-cast in
        /// DeserializeObjectData.
        /// </summary>
        private IPluginMailEnabledEntity _mailEnabledEntity;


        public ExtendedSMTPFilteringStatisticsMailEnabledUserEntry()
            : base()
        {
        }


        /// <summary>
        /// Internal, so it can be called only from within this assembly, such as by the grouping
        /// code.
        /// </summary>
        internal ExtendedSMTPFilteringStatisticsMailEnabledUserEntry(
            DateTime createTime, IPluginMailEnabledEntity mailEnabledEntity,
            string redirectAddress, ulong intelligentRoutingCount, ulong catchAllCount, ulong wildcardAddressCount)
            : base(createTime, redirectAddress, intelligentRoutingCount, catchAllCount, wildcardAddressCount)
        {
            this._mailEnabledEntity = mailEnabledEntity;
        }


        /// <summary>
        /// The base constructor receives the reader; whether that fills the entity field depends on
        /// the base type calling the overridden DeserializeObjectData.
        /// </summary>
        public ExtendedSMTPFilteringStatisticsMailEnabledUserEntry(SerializationReader reader)
            : base(reader)
        {
        }


        private ExtendedSMTPFilteringStatisticsMailEnabledUserEntry(
            System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }


        /// <summary>
        /// When overridden in a derived class, this method is the authority as to how objects of that type are serialized.
        /// </summary>
        /// <param name="writer">The writer the object data is written to</param>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            // Written after the base fields, so DeserializeObjectData must read the base fields
            // first and then the entity, in the same order.
            writer.WriteObject(this._mailEnabledEntity);
        }


        /// <summary>
        /// When overridden in a derived class, this method is the authority as to how objects of that type are deserialized.
        /// </summary>
        /// <param name="reader">The reader the object data is read from</param>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            this._mailEnabledEntity = reader.ReadObject() as IPluginMailEnabledEntity;
        }


        public IPluginMailEnabledEntity MailEnabledEntity
        {
            get
            {
                return this._mailEnabledEntity;
            }
        }


        /// <summary>
        /// Throws NullReferenceException when no entity is set.
        /// </summary>
        public Guid UniqueID
        {
            get
            {
                return this._mailEnabledEntity.UniqueID;
            }
        }


        public string Name
        {
            get
            {
                return this._mailEnabledEntity.Name;
            }
        }


        /// <summary>
        /// Passes a fresh instance to CloneInternal, so the clone has this exact runtime type
        /// before the fields are copied.
        /// </summary>
        public override ExtendedSMTPFilteringStatisticsEntryBase Clone()
        {
            return (this.CloneInternal(new ExtendedSMTPFilteringStatisticsMailEnabledUserEntry<TUSER>()));
        }


        protected override ExtendedSMTPFilteringStatisticsEntryBase CloneInternal(ExtendedSMTPFilteringStatisticsEntryBase clone)
        {
            // The base fields are copied first. The clone then gets the same entity reference, so
            // the original and the clone share one entity object.
            base.CloneInternal(clone);
            (clone as ExtendedSMTPFilteringStatisticsMailEnabledUserEntry<TUSER>)._mailEnabledEntity = this._mailEnabledEntity;
            return (clone);
        }


        /// <summary>
        /// Returns a TypeCode value representing this type, 
        /// which is used by the IConvertible implementations 
        /// of value types in the System namespace.
        /// </summary>
        /// <returns>
        /// The enumerated constant (TypeCode) that is the type code for this type.
        /// </returns>
        public TypeCode GetTypeCode()
        {
            return (TypeCode.Object);
        }


        /// <summary>
        /// This and every other primitive conversion below always throw, including
        /// ToString(IFormatProvider).
        /// </summary>
        public bool ToBoolean(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public byte ToByte(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public char ToChar(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public decimal ToDecimal(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public double ToDouble(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public short ToInt16(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public int ToInt32(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public long ToInt64(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public sbyte ToSByte(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public float ToSingle(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public string ToString(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        /// <summary>
        /// Conversions succeed only for the types checked below; any other type throws
        /// ArgumentException.
        /// </summary>
        public Object ToType(Type conversionType, IFormatProvider provider)
        {
            // Asking for the entry's own closed generic type returns this same instance.
            if (conversionType == typeof(ExtendedSMTPFilteringStatisticsMailEnabledUserEntry<TUSER>))
            {
                return (this);
            }
            else if (conversionType == typeof(IEnterpriseUser) || conversionType == typeof(TUSER)
                || conversionType == typeof(IPluginMailEnabledEntity) || conversionType == typeof(IPluginUserDirectoryEntity))
            {
                // Returns the wrapped entity, which may be null, for the user, entity and
                // directory-entity interfaces and for TUSER.
                return (this._mailEnabledEntity);
            }

            throw (new ArgumentException("Cannot convert to " + conversionType));
        }


        public ushort ToUInt16(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public uint ToUInt32(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }


        public ulong ToUInt64(IFormatProvider provider)
        {
            throw (new InvalidCastException());
        }
    }
}
