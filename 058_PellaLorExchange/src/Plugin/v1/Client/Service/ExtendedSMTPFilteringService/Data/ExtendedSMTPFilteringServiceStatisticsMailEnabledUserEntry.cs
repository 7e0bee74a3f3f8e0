/*
 * A statistics record bound to a mail-enabled directory entity, on top of the base entry's time,
 * redirect address and counters. The entity is written after the base fields as an object and read
 * back with a type test, and clones share the same entity instance. UniqueID and Name forward to
 * that entity. The IConvertible implementation lets ToType turn the record into itself, or into
 * the entity for four directory interfaces, while the primitive conversions throw.
 */
using System;

using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.Enterprise.UserDirectory;

using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data
{
  /// <summary>
  /// 
  /// </summary>
  [Serializable]
  public sealed class ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry : ExtendedSMTPFilteringServiceStatisticsEntryBase, IConvertible
  {
    /// <summary>
    /// Assigned only by the internal constructor, deserialization and cloning, because
    /// MailEnabledEntity has no setter.
    /// </summary>
    private IPluginMailEnabledEntity _mailEnabledEntity;

    /// <summary>
    /// 
    /// </summary>
    public ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="createTime"></param>
    /// <param name="mailEnabledEntity"></param>
    /// <param name="redirectAddress"></param>
    /// <param name="intelligentRoutingCount"></param>
    /// <param name="catchAllCount"></param>
    /// <param name="wildcardAddressCount"></param>
    internal ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry(DateTime createTime, IPluginMailEnabledEntity mailEnabledEntity, string redirectAddress, ulong intelligentRoutingCount, ulong catchAllCount, ulong wildcardAddressCount)
      : base(createTime, redirectAddress, intelligentRoutingCount, catchAllCount, wildcardAddressCount)
    {
      // The entity reference is kept as passed. Null is accepted, but it makes UniqueID and Name
      // throw.
      _mailEnabledEntity = mailEnabledEntity;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="reader"></param>
    public ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry(SerializationReader reader)
      : base(reader)
    {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    private ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public override void SerializeObjectData(SerializationWriter writer)
    {
      base.SerializeObjectData(writer);
      // Written with WriteObject after the base fields, because the value is an interface-typed
      // object rather than a primitive.
      writer.WriteObject(_mailEnabledEntity);
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      base.DeserializeObjectData(reader);
      // The 'as' cast yields null instead of throwing when the stored object does not implement
      // IPluginMailEnabledEntity.
      _mailEnabledEntity = reader.ReadObject() as IPluginMailEnabledEntity;
    }

    /// <summary>
    /// 
    /// </summary>
    public IPluginMailEnabledEntity MailEnabledEntity
    {
      get { return (_mailEnabledEntity); }
    }

    /// <summary>
    /// 
    /// </summary>
    public Guid UniqueID
    {
      // Forwards to the entity, so it throws NullReferenceException when no entity is set, for
      // example after the parameterless constructor.
      get { return (_mailEnabledEntity.UniqueID); }
    }

    /// <summary>
    /// 
    /// </summary>
    public string Name
    {
      // Forwards to the entity in the same way as UniqueID and has the same null behaviour.
      get { return (_mailEnabledEntity.Name); }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override ExtendedSMTPFilteringServiceStatisticsEntryBase Clone()
    {
      // The empty target has this exact type so that the cast in CloneInternal succeeds.
      return (CloneInternal(new ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry()));
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="clone"></param>
    /// <returns></returns>
    protected override ExtendedSMTPFilteringServiceStatisticsEntryBase CloneInternal(ExtendedSMTPFilteringServiceStatisticsEntryBase clone)
    {
      base.CloneInternal(clone);

      (clone as ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry)._mailEnabledEntity = _mailEnabledEntity;

      // The clone refers to the same entity object as this entry; the entity itself is not copied.
      return (clone);
    }

    #region IConvertible Members

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public TypeCode GetTypeCode()
    {
      // TypeCode.Object marks the value as non-primitive, which leaves ToType as the only
      // conversion that returns something.
      return (TypeCode.Object);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public bool ToBoolean(IFormatProvider provider)
    {
      // This and every other primitive conversion in this region throws InvalidCastException.
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public byte ToByte(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public char ToChar(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public DateTime ToDateTime(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public decimal ToDecimal(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public double ToDouble(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public short ToInt16(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public int ToInt32(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public long ToInt64(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public sbyte ToSByte(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public float ToSingle(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public string ToString(IFormatProvider provider)
    {
      // Even the provider overload of ToString throws here. It is a separate method from the
      // parameterless ToString.
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public object ToType(Type conversionType, IFormatProvider provider)
    {
      // Types are compared exactly. A request for ExtendedSMTPFilteringServiceStatisticsEntryBase
      // or object matches none of these checks and ends in the ArgumentException below.
      if (conversionType == typeof(ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry))
      {
        return (this);
      }
      if (conversionType == typeof(IEnterpriseUser) ||
        conversionType == typeof(IExchangeUser) ||
        conversionType == typeof(IPluginMailEnabledEntity) ||
        conversionType == typeof(IPluginUserDirectoryEntity))
      {
        // The same entity object is returned for each of the four interfaces, with no cast here,
        // so the caller receives null if no entity is set.
        return (_mailEnabledEntity);
      }
      // Unsupported targets raise an ArgumentException naming the requested type, unlike the
      // primitive conversions, which raise InvalidCastException.
      throw new ArgumentException("Cannot convert to " + conversionType);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public ushort ToUInt16(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public uint ToUInt32(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public ulong ToUInt64(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }

    #endregion
  }
}
