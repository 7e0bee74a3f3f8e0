using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.License
{
    /// <summary>
    /// Determines the type of application that logs in to the licence system (its core login). Each
    /// edition derives its own types from this class.
    /// </summary>
    [Serializable]
    public class CoreLoginTypeEnum : ByteEnum
    {
        protected CoreLoginTypeEnum(byte value, string description)
            : base(value, description)
        { }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        protected CoreLoginTypeEnum(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public static explicit operator ushort(CoreLoginTypeEnum type)
        {
            return type.Value;
        }

        /// <summary>
        /// The type of a value (as the system diagnostics' bootstrapper hands its types on); types compare by value.
        /// </summary>
        public static implicit operator CoreLoginTypeEnum(ushort value)
        {
            return new CoreLoginTypeEnum((byte)value, "Resolved:" + value);
        }
    }
}
