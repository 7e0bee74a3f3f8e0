using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Settings
{
  /// <summary>
  /// One mail filter of a policy in one mail direction: the filter's module GUID, the licence type
  /// the filter needs and the filter's settings in that policy. The position in the policy's list
  /// is the order in which the filters check a mail.
  /// </summary>
  [Serializable]
  public class PolicyMailFilterSettings : FastSerializableObject
  {
    private Guid _mailFilterGuid;

    private MailFilterLicenseTypeRequiredEnum _licenseTypeRequired;

    private IMailFilterSettings _settings;

    public PolicyMailFilterSettings()
    {
    }

    public PolicyMailFilterSettings(Guid mailFilterGuid, MailFilterLicenseTypeRequiredEnum licenseTypeRequired, IMailFilterSettings settings)
    {
      _mailFilterGuid = mailFilterGuid;
      _licenseTypeRequired = licenseTypeRequired;
      _settings = settings;
    }

    public PolicyMailFilterSettings(SerializationReader reader)
      : base(reader)
    {
    }

    protected PolicyMailFilterSettings(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public Guid MailFilterGuid
    {
      get { return _mailFilterGuid; }
      set { _mailFilterGuid = value; }
    }

    public MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
    {
      get { return _licenseTypeRequired; }
      set { _licenseTypeRequired = value; }
    }

    /// <summary>
    /// The filter's settings in this policy; null while the filter runs on its default settings.
    /// </summary>
    public IMailFilterSettings Settings
    {
      get { return _settings; }
      set { _settings = value; }
    }

    public override void SerializeObjectData(SerializationWriter writer)
    {
      writer.Write(_mailFilterGuid);
      writer.Write((int)_licenseTypeRequired);
      // The settings carry their type, so the filter's own settings class reads them back.
      writer.WriteObject(_settings);
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      _mailFilterGuid = reader.ReadGuid();
      _licenseTypeRequired = (MailFilterLicenseTypeRequiredEnum)reader.ReadInt32();
      _settings = reader.ReadObject() as IMailFilterSettings;
    }
  }
}
