/*
 * Models one license record: account flags, a user ID, a login key, a subscription end, a list of
 * product keys and a list of per-key-type license flags, plus extended properties such as user
 * group and customer ID. The nested ProductKeyData class judges each key's status by comparing its
 * validity window with the current UTC time, and LicenseInfo carries the flags for one key type.
 * The outer and nested classes persist through a versioned binary stream. The serialize callback
 * writes the newest layout, and the deserialize callback must read the same fields in the same
 * order, with older versions stopping earlier in the sequence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Security.Permissions;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.License
{
  [Serializable]
  public class LicenseData : Data.Settings
  {
    /// <summary>
    /// Layout number of the newest stream. Raising it needs a new case in
    /// DeserializeObjectDataCallback that reads exactly what SerializeObjectDataCallback writes.
    /// </summary>
    private const int VERSION = 4;

    /// <summary>
    /// Readonly, so the list object is never replaced; deserialization and ClearProductKeys refill
    /// it in place. Only the first entry drives ValidFrom, ValidTo and ExpiresIn.
    /// </summary>
    public readonly List<ProductKeyData> ProductKeys = new List<ProductKeyData>();
    /// <summary>
    /// Per-key-type flags, persisted only from stream version 4 onward; GetLicenseInfo and
    /// IsAnyLicenseTypeDisabled search it.
    /// </summary>
    public readonly List<LicenseInfo> LicenseInfos = new List<LicenseInfo>();
    public string ProductCode;
    public bool IsPro = false;
    public bool IsDowngraded = false;
    public bool IsDisabled = false;
    public ulong UserID = 0UL;
    public string LoginKey = string.Empty;
    public DateTime SubscriptionValidTo = DateTime.MinValue;
    /// <summary>
    /// Holds the user group, failed-login count and customer ID; LicenseDataList filters and looks
    /// up records by the user group and customer ID stored here.
    /// </summary>
    internal readonly ILicenseDataExtendedProperties ExtendedProperties = new LicenseDataExtendedProperties();

    public LicenseData()
    {
    }

    protected LicenseData(SerializationReader reader)
      : base(reader)
    {
    }

    protected LicenseData(SerializationInfo info, StreamingContext context) : base(info, context) {}

    /// <summary>
    /// Copies the scalar fields and extended properties of another record. The product key list
    /// receives the same ProductKeyData instances, not copies, so changing a key through one record
    /// shows through the other. LoginKey and LicenseInfos are not copied and keep their initial
    /// values.
    /// </summary>
    protected LicenseData(LicenseData licenseData)
    {
      ProductCode = licenseData.ProductCode;
      IsPro = licenseData.IsPro;
      IsDowngraded = licenseData.IsDowngraded;
      IsDisabled = licenseData.IsDisabled;
      UserID = licenseData.UserID;
      SubscriptionValidTo = licenseData.SubscriptionValidTo;
      ProductKeys.AddRange(licenseData.ProductKeys);
      ExtendedProperties.UsergroupID = licenseData.ExtendedProperties.UsergroupID;
      ExtendedProperties.FailedLoginCount = licenseData.ExtendedProperties.FailedLoginCount;
      ExtendedProperties.CustomerID = licenseData.ExtendedProperties.CustomerID;
    }

    public Guid UsergroupID
    {
      get { return ExtendedProperties.UsergroupID; }
    }


    /// <summary>
    /// Start of the first product key only, or DateTime.MinValue when there are no keys; later keys
    /// are not considered.
    /// </summary>
    public DateTime ValidFrom
    {
      get {
        var d = DateTime.MinValue;
        if (ProductKeys != null)
        {
          if (ProductKeys.Count != 0)
          {
            d = ProductKeys[0].ValidFrom;
          }
        }
        return d;
      }
    }


    /// <summary>
    /// End of the first product key only, or DateTime.MinValue with no keys; ExpiresIn treats that
    /// MinValue as its no-key marker.
    /// </summary>
    public DateTime ValidTo
    {
      get {
        var d = DateTime.MinValue;
        if (ProductKeys != null)
        {
          if (ProductKeys.Count != 0)
          {
            d = ProductKeys[0].ValidTo;
          }
        }
        return d;
      }
    }


    /// <summary>
    /// Whole days from local now until ValidTo, truncated toward zero by the int cast: 2.9 days
    /// left gives 2, and half a day past the end also gives 0. Returns 0 when there is no product
    /// key.
    /// </summary>
    public int ExpiresIn
    {
      get
      {
        var days = 0;
        if (ValidTo != DateTime.MinValue)
        {
          days = (int) (ValidTo.ToLocalTime() - DateTime.Now).TotalDays;
        }
        return days;
      }
    }

    #region Overrides of Settings

    /// <summary>
    /// Each older layout is a prefix of the newest: version 1 ends after the product keys, 2 adds
    /// LoginKey, 3 adds CustomerID and 4 adds LicenseInfos. Fields absent from an older stream keep
    /// their current values, and a version with no case reads nothing.
    /// </summary>
    public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
    {
      switch (version)
      {
        case 4:
          ProductCode = reader.ReadString(null);
          IsPro = reader.ReadBoolean(false);
          IsDowngraded = reader.ReadBoolean(false);
          IsDisabled = reader.ReadBoolean(false);
          UserID = reader.ReadUInt64(0);
          SubscriptionValidTo = reader.ReadDateTime(DateTime.MinValue);
          ExtendedProperties.UsergroupID = reader.ReadGuid(Guid.Empty);
          ExtendedProperties.FailedLoginCount = reader.ReadUInt32(0);

          // The element count precedes the elements and also sizes the list before filling.
          // Entries that are null or not ProductKeyData are dropped, so the list can end up
          // shorter than the count while the stream is still read through.
          var count = reader.ReadInt32(0);
          ProductKeys.Clear();
          ProductKeys.Capacity = count;
          for (var i = 0; i != count; i++)
          {
            var key = reader.ReadObject(null) as ProductKeyData;
            if (key != null)
            {
              ProductKeys.Add(key);
            }
          }
          LoginKey = reader.ReadString(string.Empty);
          ExtendedProperties.CustomerID = reader.ReadString(string.Empty);

          // Second count-prefixed list, present only in version 4 streams; entries that are not
          // LicenseInfo are skipped the same way.
          count = reader.ReadInt32(0);
          LicenseInfos.Clear();
          LicenseInfos.Capacity = count;
          for (var i = 0; i != count; i++)
          {
            var licenseInfo = reader.ReadObject(null) as LicenseInfo;
            if (licenseInfo != null)
            {
              LicenseInfos.Add(licenseInfo);
            }
          }
          break;
        // Same as version 4 but without the LicenseInfos list, which is left as it was.
        case 3:
          ProductCode = reader.ReadString(null);
          IsPro = reader.ReadBoolean(false);
          IsDowngraded = reader.ReadBoolean(false);
          IsDisabled = reader.ReadBoolean(false);
          UserID = reader.ReadUInt64(0);
          SubscriptionValidTo = reader.ReadDateTime(DateTime.MinValue);
          ExtendedProperties.UsergroupID = reader.ReadGuid(Guid.Empty);
          ExtendedProperties.FailedLoginCount = reader.ReadUInt32(0);

          var count1 = reader.ReadInt32(0);
          ProductKeys.Clear();
          ProductKeys.Capacity = count1;
          for (var i = 0; i != count1; i++)
          {
            var key = reader.ReadObject(null) as ProductKeyData;
            if (key != null)
            {
              ProductKeys.Add(key);
            }
          }
          LoginKey = reader.ReadString(string.Empty);
          ExtendedProperties.CustomerID = reader.ReadString(string.Empty);
          break;
        // Stops after LoginKey; CustomerID and LicenseInfos are left untouched.
        case 2:
          ProductCode = reader.ReadString(null);
          IsPro = reader.ReadBoolean(false);
          IsDowngraded = reader.ReadBoolean(false);
          IsDisabled = reader.ReadBoolean(false);
          UserID = reader.ReadUInt64(0);
          SubscriptionValidTo = reader.ReadDateTime(DateTime.MinValue);
          ExtendedProperties.UsergroupID = reader.ReadGuid(Guid.Empty);
          ExtendedProperties.FailedLoginCount = reader.ReadUInt32(0);

          var count2 = reader.ReadInt32(0);
          ProductKeys.Clear();
          ProductKeys.Capacity = count2;
          for (var i = 0; i != count2; i++)
          {
            var key = reader.ReadObject(null) as ProductKeyData;
            if (key != null)
            {
              ProductKeys.Add(key);
            }
          }
          LoginKey = reader.ReadString(string.Empty);
          break;
        // Oldest layout, ending after the product key list; LoginKey, CustomerID and LicenseInfos
        // are left untouched.
        case 1:
          ProductCode = reader.ReadString(null);
          IsPro = reader.ReadBoolean(false);
          IsDowngraded = reader.ReadBoolean(false);
          IsDisabled = reader.ReadBoolean(false);
          UserID = reader.ReadUInt64(0);
          SubscriptionValidTo = reader.ReadDateTime(DateTime.MinValue);
          ExtendedProperties.UsergroupID = reader.ReadGuid(Guid.Empty);
          ExtendedProperties.FailedLoginCount = reader.ReadUInt32(0);

          var count3 = reader.ReadInt32(0);
          ProductKeys.Clear();
          ProductKeys.Capacity = count3;
          for (var i = 0; i != count3; i++)
          {
            var key = reader.ReadObject(null) as ProductKeyData;
            if (key != null)
            {
              ProductKeys.Add(key);
            }
          }
          break;
      }
    }

    /// <summary>
    /// Writes the version 4 layout. Each list goes out as its count followed by one object per
    /// element, which is what the reader's loops expect.
    /// </summary>
    public override void SerializeObjectDataCallback(SerializationWriter writer)
    {
      writer.Write(ProductCode);
      writer.Write(IsPro);
      writer.Write(IsDowngraded);
      writer.Write(IsDisabled);
      writer.Write(UserID);
      writer.Write(SubscriptionValidTo);
      writer.Write(ExtendedProperties.UsergroupID);
      writer.Write(ExtendedProperties.FailedLoginCount);

      var count = ProductKeys.Count;
      writer.Write(count);
      for (var i = 0; i != count; i++)
      {
        writer.WriteObject(ProductKeys[i]);
      }
      writer.Write(LoginKey);
      writer.Write(ExtendedProperties.CustomerID);

      count = LicenseInfos.Count;
      writer.Write(count);
      for (var i = 0; i != count; i++)
      {
        writer.WriteObject(LicenseInfos[i]);
      }
    }

    /// <summary>
    /// Must match the layout SerializeObjectDataCallback writes.
    /// </summary>
    public override uint Version
    {
      get { return VERSION; }
    }

    #endregion

    #region ProductKeyStatusEnum enum

    /// <summary>
    /// Result of ProductKeyData.Status: Reserved before a key's validity window, InUse inside it,
    /// Expired after it.
    /// </summary>
    public enum ProductKeyStatusEnum
    {
      InUse = 0x01,
      Reserved = 0x02,
      Expired = 0x03
    }

    #endregion

    #region Nested type: ProductKeyData

    /// <summary>
    /// One product key: its type, key string, mailbox allowance, validity window and subscription
    /// length. Its binary and JSON forms carry the same six fields.
    /// </summary>
    [Serializable]
    public sealed class ProductKeyData : Data.Settings, IJSONSerializableObject
    {
      private const int VERSION = 4;

      public LicenseKeyTypeEnum KeyType = LicenseKeyTypeEnum.TRIAL;

      /// <summary>
      /// Default key string for new keys, and the fallback passed to the binary and JSON readers
      /// for this field.
      /// </summary>
      public const string TRIAL_KEY = "11111111-1111-1111-111111111";
      private string _productKey = TRIAL_KEY;
      /// <summary>
      /// Trial defaults. Like TRIAL_KEY, they also serve as fallbacks in both readers.
      /// </summary>
      public const uint TRIAL_MAILBOXCOUNT = 100000;
      public uint Mailboxes = TRIAL_MAILBOXCOUNT;
      private DateTime _validTo = DateTime.MinValue;
      private DateTime _validFrom = DateTime.MinValue;

      public const int TRIAL_SUBSCRIPTIONDAYS = 30;
      public uint SubscriptionDays = TRIAL_SUBSCRIPTIONDAYS;

      public ProductKeyData()
      {
      }

      internal ProductKeyData(SerializationReader reader)
        : base(reader)
      {
      }

      private ProductKeyData(SerializationInfo info, StreamingContext context) : base(info, context) {}

      /// <summary>
      /// Sets five fields; SubscriptionDays keeps its trial default.
      /// </summary>
      public ProductKeyData(LicenseKeyTypeEnum keyType, string productKey, uint mailboxes, DateTime validFrom,
                            DateTime validTo)
      {
        KeyType = keyType;
        ProductKey = productKey;
        Mailboxes = mailboxes;
        ValidFrom = validFrom;
        ValidTo = validTo;
      }

      /// <summary>
      /// InUse, IsReserved and IsExpired each recompute Status against the clock, so two reads can
      /// differ.
      /// </summary>
      public bool InUse
      {
        get { return Status == ProductKeyStatusEnum.InUse; }
      }

      /// <summary>
      /// Tests run in order against UTC now. A key whose ValidFrom, or ValidFrom shifted back 300
      /// seconds, is after now is Reserved. A key whose ValidTo, or ValidTo shifted forward 300
      /// seconds, is before now is Expired. Otherwise the InUse test runs. For example, a ValidFrom
      /// 100 seconds ahead fails the shifted test (now minus 200) but passes the unshifted one, so
      /// the key is Reserved. Values are compared as stored, with no time-zone conversion.
      /// </summary>
      public ProductKeyStatusEnum Status
      {
        get {
          var now = DateTime.UtcNow;

          if (IsDateTimeLarger(ValidFrom, now, -300))
          {
            return ProductKeyStatusEnum.Reserved;
          }
          if (IsDateTimeLess(ValidTo, now, 300))
          {
            return ProductKeyStatusEnum.Expired;
          }
          if (IsDateTimeLess(ValidFrom, now, -300) && IsDateTimeLarger(ValidTo, now, 300))
          {
            return ProductKeyStatusEnum.InUse;
          }
          return ProductKeyStatusEnum.Expired;
        }
      }

      /// <summary>
      /// True when d1 moved by toleranceSeconds, or d1 unmoved, is later than d2; a negative
      /// tolerance moves d1 earlier.
      /// </summary>
      static bool IsDateTimeLarger(DateTime d1, DateTime d2, int toleranceSeconds)
      {
        return d1.AddSeconds(toleranceSeconds) > d2 || d1 > d2;
      }

      /// <summary>
      /// Mirror of IsDateTimeLarger: true when d1 moved by toleranceSeconds, or d1 unmoved, is
      /// earlier than d2.
      /// </summary>
      static bool IsDateTimeLess(DateTime d1, DateTime d2, int toleranceSeconds)
      {
        return d1.AddSeconds(toleranceSeconds) < d2 || d1 < d2;
      }

      public bool IsReserved
      {
        get { return Status == ProductKeyStatusEnum.Reserved; }
      }

      public bool IsExpired
      {
        get { return Status == ProductKeyStatusEnum.Expired; }
      }

      #region Overrides of Settings

      /// <summary>
      /// Reads the six fields in the writer's order and passes the trial defaults as reader
      /// fallbacks. A version with no case leaves the fields unchanged.
      /// </summary>
      public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
      {
        switch (version)
        {
          case 4:
            KeyType = (LicenseKeyTypeEnum) reader.ReadByte((byte) LicenseKeyTypeEnum.TRIAL);
            ProductKey = reader.ReadString(TRIAL_KEY);
            Mailboxes = reader.ReadUInt32(TRIAL_MAILBOXCOUNT);
            ValidTo = reader.ReadDateTime(DateTime.MinValue);
            ValidFrom = reader.ReadDateTime(DateTime.MinValue);
            SubscriptionDays = reader.ReadUInt32(TRIAL_SUBSCRIPTIONDAYS);
            break;
          case 3:
            KeyType = (LicenseKeyTypeEnum) reader.ReadByte((byte) LicenseKeyTypeEnum.TRIAL);
            ProductKey = reader.ReadString(TRIAL_KEY);
            Mailboxes = reader.ReadUInt32(TRIAL_MAILBOXCOUNT);
            ValidTo = reader.ReadDateTime(DateTime.MinValue);
            ValidFrom = reader.ReadDateTime(DateTime.MinValue);
            SubscriptionDays = reader.ReadUInt32(TRIAL_SUBSCRIPTIONDAYS);
            // Version 3 streams carry an extra Guid after SubscriptionDays; it is read only to
            // keep later reads aligned and is not kept.
            reader.ReadGuid(Guid.Empty);
            break;
          case 2:
            KeyType = (LicenseKeyTypeEnum) reader.ReadByte((byte) LicenseKeyTypeEnum.TRIAL);
            ProductKey = reader.ReadString(TRIAL_KEY);
            Mailboxes = reader.ReadUInt32(TRIAL_MAILBOXCOUNT);
            ValidTo = reader.ReadDateTime(DateTime.MinValue);
            ValidFrom = reader.ReadDateTime(DateTime.MinValue);
            SubscriptionDays = reader.ReadUInt32(TRIAL_SUBSCRIPTIONDAYS);
            break;
          case 1:
            KeyType = (LicenseKeyTypeEnum) reader.ReadByte((byte) LicenseKeyTypeEnum.TRIAL);
            ProductKey = reader.ReadString(TRIAL_KEY);
            Mailboxes = reader.ReadUInt32(TRIAL_MAILBOXCOUNT);
            ValidTo = reader.ReadDateTime(DateTime.MinValue);
            ValidFrom = reader.ReadDateTime(DateTime.MinValue);
            SubscriptionDays = reader.ReadUInt32(TRIAL_SUBSCRIPTIONDAYS);
            break;
        }
      }

      public override void SerializeObjectDataCallback(SerializationWriter writer)
      {
        // KeyType is narrowed to a byte; the reader casts it back to the enum.
        writer.Write((byte) KeyType);
        writer.Write(ProductKey);
        writer.Write(Mailboxes);
        writer.Write(ValidTo);
        writer.Write(ValidFrom);
        writer.Write(SubscriptionDays);
      }

      /// <summary>
      /// Writes the same six fields as the binary form, by name, with KeyType as its byte value.
      /// </summary>
      public void JsonSerialize(JsonWriter writer)
      {
        writer.Serialize(
          writer.CreateAttributeSerializer("KeyType", (byte)KeyType, true)
          , writer.CreateAttributeSerializer("ProductKey", ProductKey, true)
          , writer.CreateAttributeSerializer("Mailboxes", Mailboxes, true)
          , writer.CreateAttributeSerializer("ValidTo", ValidTo, true)
          , writer.CreateAttributeSerializer("ValidFrom", ValidFrom, true)
          , writer.CreateAttributeSerializer("SubscriptionDays", SubscriptionDays, true)
          );
      }

      /// <summary>
      /// Each field's fallback matches the binary reader's. The SubscriptionDays default is cast to
      /// uint to match the field's type.
      /// </summary>
      public void JsonDeserialize(JsonReader reader)
      {
        reader.Deserialize(
          reader.CreateAttributeDeserializer("KeyType", value => KeyType = (LicenseKeyTypeEnum)value, (byte)LicenseKeyTypeEnum.TRIAL, true)
          , reader.CreateAttributeDeserializer("ProductKey", value => ProductKey = value, TRIAL_KEY, true)
          , reader.CreateAttributeDeserializer("Mailboxes", value => Mailboxes = value, TRIAL_MAILBOXCOUNT, true)
          , reader.CreateAttributeDeserializer("ValidTo", value => ValidTo = value, DateTime.MinValue, true)
          , reader.CreateAttributeDeserializer("ValidFrom", value => ValidFrom = value, DateTime.MinValue, true)
          , reader.CreateAttributeDeserializer("SubscriptionDays", value => SubscriptionDays = value, (uint)TRIAL_SUBSCRIPTIONDAYS, true)
          );
      }

      public override uint Version
      {
        get { return VERSION; }
      }

      #endregion

      public string ProductKey
      {
        get { return _productKey; }
        set { _productKey = value; }
      }

      public DateTime ValidFrom
      {
        get { return _validFrom; }
        set { _validFrom = value; }
      }

      public DateTime ValidTo
      {
        get { return _validTo; }
        set { _validTo = value; }
      }

      /// <summary>
      /// Computed directly, without the outer class's MinValue check; the int cast truncates toward
      /// zero.
      /// </summary>
      public int ExpiresIn
      {
        get { return (int) (ValidTo.ToLocalTime() - DateTime.Now).TotalDays; }
      }
    }

    #endregion

    /// <summary>
    /// Flags for one license key type, stored in LicenseData.LicenseInfos and written with its own
    /// version 1 layout.
    /// </summary>
    [Serializable]
    public sealed class LicenseInfo : Data.Settings
    {
      private const int VERSION = 1;

      public LicenseKeyTypeEnum LicenseKeyType = LicenseKeyTypeEnum.TRIAL;
      public bool IsPro;
      public bool IsDowngraded;
      public bool IsDisabled;

      public LicenseInfo()
      {
      }

      internal LicenseInfo(SerializationReader reader)
        : base(reader)
      {
      }

      private LicenseInfo(SerializationInfo info, StreamingContext context) : base(info, context) {}

      #region Overrides of Settings

      /// <summary>
      /// Only version 1 exists; any other version leaves the field defaults in place.
      /// </summary>
      public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
      {
        switch (version)
        {
          case 1:
            LicenseKeyType = (LicenseKeyTypeEnum) reader.ReadByte((byte) LicenseKeyTypeEnum.TRIAL);
            IsPro = reader.ReadBoolean(false);
            IsDowngraded = reader.ReadBoolean(false);
            IsDisabled = reader.ReadBoolean(false);
            break;
        }
      }

      public override void SerializeObjectDataCallback(SerializationWriter writer)
      {
        writer.Write((byte) LicenseKeyType);
        writer.Write(IsPro);
        writer.Write(IsDowngraded);
        writer.Write(IsDisabled);
      }

      public override uint Version
      {
        get { return VERSION; }
      }

      #endregion
    }

    /// <summary>
    /// Rebuilds the list in place without keys of the given type and keeps the order of the rest;
    /// in-place is needed because ProductKeys is readonly. Types are compared for exact equality,
    /// so a key whose type also has the trial bit is kept.
    /// </summary>
    public void ClearProductKeys(LicenseKeyTypeEnum type)
    {
      var newKeys = new List<ProductKeyData>();
      foreach (var pkd in ProductKeys)
      {
        if (pkd.KeyType != type)
        {
          newKeys.Add(pkd);
        }
      }
      ProductKeys.Clear();
      ProductKeys.Capacity = newKeys.Count;
      ProductKeys.AddRange(newKeys);
    }

    /// <summary>
    /// Counts exact type matches only; returns 0 for an empty list.
    /// </summary>
    public int ProductKeysCount(LicenseKeyTypeEnum type)
    {
      var count = 0;
      foreach (var pkd in ProductKeys)
      {
        if (pkd.KeyType == type)
        {
          count++;
        }
      }
      return count;
    }

    /// <summary>
    /// Changes only the first key whose type matches exactly. Other keys of that type stay as they
    /// are, and the call does nothing if no key matches.
    /// </summary>
    public void SetValidTo(LicenseKeyTypeEnum type, DateTime validTo)
    {
      foreach (var pkd in ProductKeys)
      {
        if (pkd.KeyType == type)
        {
          pkd.ValidTo = validTo;
          break;
        }
      }
    }

    /// <summary>
    /// False for an empty LicenseInfos list; stops at the first disabled entry.
    /// </summary>
    public bool IsAnyLicenseTypeDisabled
    {
      get
      {
        var isAnyDisabled = false;

        foreach (var info in LicenseInfos)
        {
          if (info.IsDisabled)
          {
            isAnyDisabled = true;
            break;
          }
        }
        
        return isAnyDisabled;
      }
    }

    /// <summary>
    /// Gets the license info for a specific license type. Returns null if
    /// it doesn't exist.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public LicenseInfo GetLicenseInfo(LicenseKeyTypeEnum type)
    {
      LicenseInfo info = null;

      // If several entries share a type, the first one wins.
      foreach (var licenseInfo in LicenseInfos)
      {
        if (licenseInfo.LicenseKeyType == type)
        {
          info = licenseInfo;
          break;
        }
      }

      return info;
    }
  }
}
