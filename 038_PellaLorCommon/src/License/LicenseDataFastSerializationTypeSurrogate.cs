using System;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.License
{
  /// <summary>
  /// Stores and restores the licence data of one edition (T) in the fast serialization: the data
  /// writes itself, and the edition creates its own type when it is read back.
  /// </summary>
  /// <typeparam name="T">The edition's licence data type.</typeparam>
  public abstract class LicenseDataFastSerializationTypeSurrogate<T> : IFastSerializationTypeSurrogate
    where T : LicenseData
  {
    protected LicenseDataFastSerializationTypeSurrogate()
    {
    }

    /// <summary>
    /// Exact type equality, as the other surrogates, so a derived type is not matched.
    /// </summary>
    public bool SupportsType(Type type)
    {
      return (type == typeof(T));
    }

    public void Serialize(SerializationWriter writer, object value)
    {
      if (value.GetType() == typeof(T))
      {
        ((T) value).SerializeObjectData(writer);
      }
      else
      {
        throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", GetType(), value.GetType()));
      }
    }

    public object Deserialize(SerializationReader reader, Type type)
    {
      if (type == typeof(T))
      {
        return DeserializeProductType(reader);
      }
      throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", GetType(), type));
    }

    /// <summary>
    /// Creates the edition's licence data from the reader.
    /// </summary>
    protected abstract T DeserializeProductType(SerializationReader reader);

    /// <summary>
    /// Adds this surrogate to SerializationWriter.TypeSurrogates.
    /// </summary>
    public abstract void RegisterSerializationSurrogate();
  }
}
