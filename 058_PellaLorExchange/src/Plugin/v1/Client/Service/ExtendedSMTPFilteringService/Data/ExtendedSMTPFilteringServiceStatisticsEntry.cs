/*
 * A statistics record that extends the base entry's creation time, redirect address and three
 * counters with an original recipient address. The address is written after the base fields in the
 * writer/reader format and copied onto clones. Both paths call the base implementation first, so
 * the base fields and this one keep a fixed order.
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
  public sealed class ExtendedSMTPFilteringServiceStatisticsEntry : ExtendedSMTPFilteringServiceStatisticsEntryBase
  {
    /// <summary>
    /// Left null by the parameterless constructor until deserialization, cloning or the setter
    /// assigns it.
    /// </summary>
    private string _originalRecipientAddress;

    /// <summary>
    /// 
    /// </summary>
    public ExtendedSMTPFilteringServiceStatisticsEntry()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="createTime"></param>
    /// <param name="originalRecipientAddress"></param>
    /// <param name="redirectAddress"></param>
    /// <param name="intelligentRoutingCount"></param>
    /// <param name="catchAllCount"></param>
    /// <param name="wildcardAddressCount"></param>
    internal ExtendedSMTPFilteringServiceStatisticsEntry(DateTime createTime, string originalRecipientAddress, string redirectAddress, ulong intelligentRoutingCount, ulong catchAllCount, ulong wildcardAddressCount)
      : base(createTime, redirectAddress, intelligentRoutingCount, catchAllCount, wildcardAddressCount)
    {
      _originalRecipientAddress = originalRecipientAddress;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="reader"></param>
    public ExtendedSMTPFilteringServiceStatisticsEntry(SerializationReader reader)
      : base(reader)
    {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    private ExtendedSMTPFilteringServiceStatisticsEntry(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public override void SerializeObjectData(SerializationWriter writer)
    {
      base.SerializeObjectData(writer);
      // Written after all the base fields. DeserializeObjectData reads it back in the same last
      // position, so changing the order on either side would misread the stream.
      writer.Write(_originalRecipientAddress);
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      base.DeserializeObjectData(reader);
      // Read only after the base has consumed its five values, which matches the write order.
      _originalRecipientAddress = reader.ReadString();
    }

    /// <summary>
    /// 
    /// </summary>
    public string OriginalRecipientAddress
    {
      get { return (_originalRecipientAddress); }
      set { _originalRecipientAddress = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override ExtendedSMTPFilteringServiceStatisticsEntryBase Clone()
    {
      // An empty instance of this exact type is created so that the cast in CloneInternal
      // succeeds.
      return (CloneInternal(new ExtendedSMTPFilteringServiceStatisticsEntry()));
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="clone"></param>
    /// <returns></returns>
    protected override ExtendedSMTPFilteringServiceStatisticsEntryBase CloneInternal(ExtendedSMTPFilteringServiceStatisticsEntryBase clone)
    {
      // The base copies the shared fields onto the clone before the address is added.
      base.CloneInternal(clone);

      (clone as ExtendedSMTPFilteringServiceStatisticsEntry)._originalRecipientAddress = _originalRecipientAddress;

      return (clone);
    }
  }
}
