/*
 * A statistics record holding a creation time, a redirect address and three unsigned 64-bit
 * counters, exposed through plain getters and setters with no validation. SerializeObjectData and
 * DeserializeObjectData write and read the five values in one fixed order. The derived entry types
 * extend this format by calling the base first and then appending their own data. Cloning follows
 * a template: Clone supplies an empty target, CloneInternal copies the fields into it and returns
 * it, and overrides call the base before copying their own fields.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data
{
  /// <summary>
  /// 
  /// </summary>
  [Serializable]
  public class ExtendedSMTPFilteringServiceStatisticsEntryBase : FastSerializableObject, PellaLor.Common.ICloneable<ExtendedSMTPFilteringServiceStatisticsEntryBase>
  {
    /// <summary>
    /// Stored exactly as passed to the constructor or setter; nothing here converts it to UTC.
    /// </summary>
    private DateTime _createTimeUTC;
    private string _redirectAddress;
    /// <summary>
    /// The three counters are unsigned 64-bit values with no bounds checks. They are serialized and
    /// cloned together with the other fields.
    /// </summary>
    private ulong _intelligentRoutingCount;
    private ulong _catchAllCount;
    private ulong _wildcardAddressCount;

    /// <summary>
    /// 
    /// </summary>
    public ExtendedSMTPFilteringServiceStatisticsEntryBase()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="createTime"></param>
    /// <param name="redirectAddress"></param>
    /// <param name="intelligentRoutingCount"></param>
    /// <param name="catchAllCount"></param>
    /// <param name="wildcardAddressCount"></param>
    internal ExtendedSMTPFilteringServiceStatisticsEntryBase(DateTime createTime, string redirectAddress, ulong intelligentRoutingCount, ulong catchAllCount, ulong wildcardAddressCount)
    {
      _createTimeUTC = createTime;
      _redirectAddress = redirectAddress;
      _intelligentRoutingCount = intelligentRoutingCount;
      _catchAllCount = catchAllCount;
      _wildcardAddressCount = wildcardAddressCount;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="reader"></param>
    public ExtendedSMTPFilteringServiceStatisticsEntryBase(SerializationReader reader)
      : base(reader)
    {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    protected ExtendedSMTPFilteringServiceStatisticsEntryBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public override void SerializeObjectData(SerializationWriter writer)
    {
      // The stream layout is a DateTime, a string, then three UInt64 values, in this order.
      // DeserializeObjectData must read the same sequence, and derived types append their own data
      // after it.
      writer.Write(_createTimeUTC);
      writer.Write(_redirectAddress);
      writer.Write(_intelligentRoutingCount);
      writer.Write(_catchAllCount);
      writer.Write(_wildcardAddressCount);
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      // Reads the values back in exactly the order SerializeObjectData wrote them.
      _createTimeUTC = reader.ReadDateTime();
      _redirectAddress = reader.ReadString();
      _intelligentRoutingCount = reader.ReadUInt64();
      _catchAllCount = reader.ReadUInt64();
      _wildcardAddressCount = reader.ReadUInt64();
    }

    /// <summary>
    /// 
    /// </summary>
    public DateTime CreateTimeUTC
    {
      get { return (_createTimeUTC); }
      set { _createTimeUTC = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public string RedirectAddress
    {
      get { return (_redirectAddress); }
      set { _redirectAddress = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public ulong IntelligentRoutingCount
    {
      get { return (_intelligentRoutingCount); }
      set { _intelligentRoutingCount = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public ulong CatchAllCount
    {
      get { return (_catchAllCount); }
      set { _catchAllCount = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public ulong WildcardAddressCount
    {
      get { return (_wildcardAddressCount); }
      set { _wildcardAddressCount = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public virtual ExtendedSMTPFilteringServiceStatisticsEntryBase Clone()
    {
      return (CloneInternal(new ExtendedSMTPFilteringServiceStatisticsEntry()));
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="clone"></param>
    /// <returns></returns>
    protected virtual ExtendedSMTPFilteringServiceStatisticsEntryBase CloneInternal(ExtendedSMTPFilteringServiceStatisticsEntryBase clone)
    {
      // Copies every base field onto the supplied target. The strings are shared by reference,
      // while the time and counters are copied by value, so later changes to this entry's counters
      // do not reach the clone.
      clone._createTimeUTC = _createTimeUTC;
      clone._redirectAddress = _redirectAddress;
      clone._intelligentRoutingCount = _intelligentRoutingCount;
      clone._catchAllCount = _catchAllCount;
      clone._wildcardAddressCount = _wildcardAddressCount;

      // Returns the object it was given, so an override can call this first and then add its own
      // fields to the same instance.
      return (clone);
    }
  }
}
