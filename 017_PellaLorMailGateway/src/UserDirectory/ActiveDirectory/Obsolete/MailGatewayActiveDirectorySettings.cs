/*
 * Holds the legacy Active Directory user-directory settings: the trusted-domain lookup flag, the
 * organizational units, the cache timeout and the connection credentials. It also converts them to
 * and from the fast serialization stream. SaveToDatastore raises the _encrypted flag around the
 * datastore write, so SerializeObjectDataCallback encrypts the four connection strings.
 * DeserializeObjectDataCallback decrypts them again when the stream says they were stored
 * encrypted. LoadFromDatastore copies fields from the stored instance into this one. The companion
 * surrogate, added by RegisterSerializationSurrogate, routes this type through SerializeObjectData
 * on write; on read it rebuilds the legacy object and wraps it in
 * MailGatewayActiveDirectoryUserDirectorySettings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.MailGateway.Data;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Security;

namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete
{
  /// <summary>
  /// Represents the settings for the ActiveDirectory user directory.
  /// </summary>
  [Serializable]
  [System.Obsolete]
  internal sealed class MailGatewayActiveDirectorySettings : PellaLor.MailGateway.UserDirectory.Obsolete.UserDirectorySettings
  {
    #region Constants & fields

    private const UInt32 VERSION = 3;
    /// <summary>
    /// Passed as the fallback to ReadBoolean when a version 3 stream is read; versions 1 and 2 pass
    /// the same value as a literal false.
    /// </summary>
    internal const Boolean DEFAULT_LOOKUP_TRUSTED_DOMAINS = false;
    private const Int32 DEFAULT_CACHE_TIMEOUT_MINUTES = 30;

    private Boolean _lookupTrustedDomains;
    /// <summary>
    /// Decides whether SerializeObjectDataCallback encrypts the connection strings, and is set only
    /// inside SaveToDatastore; on read, the value stored in the stream decides whether they are
    /// decrypted.
    /// </summary>
    private Boolean _encrypted;
    /// <summary>
    /// Starts empty with zero capacity; every recognised deserialization branch replaces it with a
    /// new list.
    /// </summary>
    private List<ActiveDirectoryUnitInformation> _organizationalUnits = new List<ActiveDirectoryUnitInformation>(0);
    private Int32 _cacheTimeoutMinutes = DEFAULT_CACHE_TIMEOUT_MINUTES;
    private String _server = string.Empty;
    private String _username = string.Empty;
    private String _password = string.Empty;
    private String _domain = string.Empty;

    #endregion

    #region Constructor & destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="MailGatewayActiveDirectorySettings"/> class.
    /// </summary>
    internal MailGatewayActiveDirectorySettings()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MailGatewayActiveDirectorySettings"/> class.
    /// </summary>
    /// <param name="info">Serialized data.</param>
    /// <param name="context">Serialization context.</param>
    private MailGatewayActiveDirectorySettings(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion

    #region ISerializationCallback

    /// <summary>
    /// Reads the settings from a serialization stream.
    /// </summary>
    /// <param name="reader">The data is to read from</param>
    /// <param name="version">The version of the data we are deserializing</param>
    public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, UInt32 version)
    {
      // The version selects the field layout, and each branch must read in the exact order its
      // writer used; an unrecognised version reads nothing and leaves every field at its current
      // value.
      if (version == 1)
      {
        _lookupTrustedDomains = reader.ReadBoolean(false);

        // Version 1 stored each unit as a path string followed by a name string; both are read
        // only to move past them, and no unit is built from them, so _organizationalUnits ends up
        // empty.
        int organizationalUnitsCount = reader.ReadInt32(0);
        _organizationalUnits = new List<ActiveDirectoryUnitInformation>();

        for (int index = 0; (index != organizationalUnitsCount); ++index)
        {
          string unitPath = reader.ReadString(null);
          string unitName = reader.ReadString(null);
        }

        // Version 1 ends here with no credentials, so server, username, password and domain keep
        // their previous values, which are empty strings on a new instance.
        _cacheTimeoutMinutes = reader.ReadInt32(DEFAULT_CACHE_TIMEOUT_MINUTES);
      }
      else if (version == 2)
      {
        _lookupTrustedDomains = reader.ReadBoolean(false);

        int organizationalUnitsCount = reader.ReadInt32(0);
        _organizationalUnits = new List<ActiveDirectoryUnitInformation>();
        for (int index = 0; (index != organizationalUnitsCount); ++index)
        {
          string unitPath = reader.ReadString(null);
          string unitName = reader.ReadString(null);
        }

        _cacheTimeoutMinutes = reader.ReadInt32(DEFAULT_CACHE_TIMEOUT_MINUTES);

        // From version 2 on, one encryption flag comes before the four connection strings and
        // applies to all of them.
        _encrypted = reader.ReadBoolean(false);
        _server = reader.ReadString(string.Empty);
        _username = reader.ReadString(string.Empty);
        _password = reader.ReadString(string.Empty);
        _domain = reader.ReadString(string.Empty);

        // A value is decrypted only when it is non-empty and the flag was set, matching the
        // writer, which leaves null or empty strings unencrypted.
        if (!string.IsNullOrEmpty(_server) && _encrypted)
        {
          _server = Cryptography.PublicKeyDecryptString(_server);
        }

        if (!string.IsNullOrEmpty(_username) && _encrypted)
        {
          _username = Cryptography.PublicKeyDecryptString(_username);
        }

        if (!string.IsNullOrEmpty(_password) && _encrypted)
        {
          _password = Cryptography.PublicKeyDecryptString(_password);
        }

        if (!string.IsNullOrEmpty(_domain) && _encrypted)
        {
          _domain = Cryptography.PublicKeyDecryptString(_domain);
        }
      }
      else if (version == 3)
      {
        // Version 3 matches SerializeObjectDataCallback field for field: flag, unit count, unit
        // objects, cache timeout, encryption flag, then server, username, password and domain.
        _lookupTrustedDomains = reader.ReadBoolean(DEFAULT_LOOKUP_TRUSTED_DOMAINS);

        int organizationalUnitsCount = reader.ReadInt32(0);
        _organizationalUnits = new List<ActiveDirectoryUnitInformation>(organizationalUnitsCount);

        for (int index = 0; (index != organizationalUnitsCount); ++index)
        {
          // Entries that come back null or are not ActiveDirectoryUnitInformation are dropped, so
          // a count of 3 with one null entry yields 2 units; the count still sets how many objects
          // are read, which keeps the stream aligned.
          ActiveDirectoryUnitInformation unit = reader.ReadObject(null) as ActiveDirectoryUnitInformation;

          if (unit != null)
          {
            _organizationalUnits.Add(unit);
          }
        }

        _cacheTimeoutMinutes = reader.ReadInt32(DEFAULT_CACHE_TIMEOUT_MINUTES);

        _encrypted = reader.ReadBoolean(false);

        _server = reader.ReadString(string.Empty);
        _username = reader.ReadString(string.Empty);
        _password = reader.ReadString(string.Empty);
        _domain = reader.ReadString(string.Empty);

        if (!string.IsNullOrEmpty(_server) && _encrypted)
        {
          _server = Cryptography.PublicKeyDecryptString(_server);
        }

        if (!string.IsNullOrEmpty(_username) && _encrypted)
        {
          _username = Cryptography.PublicKeyDecryptString(_username);
        }

        if (!string.IsNullOrEmpty(_password) && _encrypted)
        {
          _password = Cryptography.PublicKeyDecryptString(_password);
        }

        if (!string.IsNullOrEmpty(_domain) && _encrypted)
        {
          _domain = Cryptography.PublicKeyDecryptString(_domain);
        }
      }
    }

    /// <summary>
    /// SerializeObjectDataCallback is responsible for serializing all the datamembers into a serialization stream.
    /// </summary>
    /// <param name="writer">The writer we will write our data to</param>
    public override void SerializeObjectDataCallback(SerializationWriter writer)
    {
      // Always writes the version 3 layout, which is why Version reports 3.
      writer.Write(_lookupTrustedDomains);

      int organizationalUnitsCount = _organizationalUnits.Count;
      writer.Write(organizationalUnitsCount);

      foreach (ActiveDirectoryUnitInformation unit in _organizationalUnits)
      {
        writer.WriteObject(unit);
      }

      writer.Write(_cacheTimeoutMinutes);

      writer.Write(_encrypted);
      // Each string is encrypted only when it is non-empty and _encrypted is set; otherwise it is
      // written unchanged, so a serialization outside SaveToDatastore writes plain text.
      writer.Write((string.IsNullOrEmpty(_server) || !_encrypted) ? _server : Cryptography.PublicKeyEncryptString(_server));
      writer.Write((string.IsNullOrEmpty(_username) || !_encrypted) ? _username : Cryptography.PublicKeyEncryptString(_username));
      writer.Write((string.IsNullOrEmpty(_password) || !_encrypted) ? _password : Cryptography.PublicKeyEncryptString(_password));
      writer.Write((string.IsNullOrEmpty(_domain) || !_encrypted) ? _domain : Cryptography.PublicKeyEncryptString(_domain));
    }

    /// <summary>
    /// Gets the version of the serialized data.
    /// </summary>
    public override UInt32 Version
    {
      // Must equal both the layout SerializeObjectDataCallback writes and the highest version
      // DeserializeObjectDataCallback understands.
      get { return 3; }
    }

    /// <summary>
    /// Loads the activity directory settings from datastore.
    /// </summary>
    internal override void LoadFromDatastore()
    {
      // The as cast yields null when nothing is stored under this key or the stored value is
      // another type; this instance is then left unchanged.
      MailGatewayActiveDirectorySettings result = MailGatewayDataManager.Current.GetConfigurationValue("UserDirectory\\ActivityDirectory", "Settings") as MailGatewayActiveDirectorySettings;

      if (result != null)
      {
        _lookupTrustedDomains = result._lookupTrustedDomains;
        // Assigns the stored list reference, so both objects share one list.
        _organizationalUnits = result._organizationalUnits;
        _cacheTimeoutMinutes = result._cacheTimeoutMinutes;
        _server = result._server;
        _username = result._username;
        _password = result._password;
        _domain = result._domain;
      }
    }

    /// <summary>
    /// Saves the activity directory settings to datastore.
    /// </summary>
    internal override void SaveToDatastore()
    {
      // With the flag on for the store call, any serialization of this object during that call
      // writes the connection strings encrypted; clearing it afterwards makes later serializations
      // write plain values again.
      _encrypted = true;

      MailGatewayDataManager.Current.SetConfigurationValue("UserDirectory\\ActivityDirectory", "Settings", this);

      _encrypted = false;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the cache time out in minutes.
    /// </summary>
    /// <value>The cache time out minutes.</value>
    public Int32 CacheTimeoutMinutes
    {
      get { return _cacheTimeoutMinutes; }
      set { _cacheTimeoutMinutes = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to look up trusted domains.
    /// </summary>
    /// <value>
    /// True if trusted domains look up is enabled otherwise false.
    /// </value>
    public Boolean LookupTrustedDomains
    {
      get { return _lookupTrustedDomains; }
      set { _lookupTrustedDomains = value; }
    }

    /// <summary>
    /// Gets or sets the organizational units.
    /// </summary>
    /// <value>The organizational units.</value>
    public List<ActiveDirectoryUnitInformation> OrganizationalUnits
    {
      // Returns the stored list itself, so callers who edit it change these settings directly.
      get { return _organizationalUnits; }
      set { _organizationalUnits = value; }
    }

    /// <summary>
    /// Gets or sets the server.
    /// </summary>
    /// <value>The server.</value>
    public String Server
    {
      get { return _server; }
      set { _server = value; }
    }

    /// <summary>
    /// Gets or sets the username.
    /// </summary>
    /// <value>The username.</value>
    public String Username
    {
      get { return _username; }
      set { _username = value; }
    }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    /// <value>The password.</value>
    public String Password
    {
      get { return _password; }
      set { _password = value; }
    }

    /// <summary>
    /// Gets or sets the domain.
    /// </summary>
    /// <value>The domain.</value>
    public String Domain
    {
      get { return _domain; }
      set { _domain = value; }
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Registers the serialization surrogate.
    /// </summary>
    public override void RegisterSerializationSurrogate()
    {
      // Adds a new surrogate to the writer's shared TypeSurrogates collection so the fast
      // serializer can handle this type.
      SerializationWriter.TypeSurrogates.Add(new MailGatewayActiveDirectorySettingsFastSerializationTypeSurrogate());
    }

    #endregion
  }

  /// <summary>
  /// Connects the legacy settings type to the fast serializer; on read it hands back the newer
  /// settings type rather than this legacy one.
  /// </summary>
  [System.Obsolete]
  public sealed class MailGatewayActiveDirectorySettingsFastSerializationTypeSurrogate : IFastSerializationTypeSurrogate
  {
    #region Constructors

    public MailGatewayActiveDirectorySettingsFastSerializationTypeSurrogate()
    {
    }

    #endregion

    #region IFastSerializationTypeSurrogate Members

    public Boolean SupportsType(Type type)
    {
      // Matches the exact legacy type only.
      return type == typeof(MailGatewayActiveDirectorySettings);
    }

    public void Serialize(SerializationWriter writer, Object value)
    {
      if (value is MailGatewayActiveDirectorySettings)
      {
        (value as MailGatewayActiveDirectorySettings).SerializeObjectData(writer);
      }
      else
      {
        // Any other value is rejected with a message naming this surrogate and the value's type.
        throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", this.GetType(), value.GetType()));
      }
    }

    public Object Deserialize(SerializationReader reader, Type type)
    {
      if (type == typeof(MailGatewayActiveDirectorySettings))
      {
        // The legacy object is only an intermediate step: it is filled by DeserializeObjectData
        // and passed to the MailGatewayActiveDirectoryUserDirectorySettings constructor, and that
        // new instance is what callers receive.
        MailGatewayActiveDirectorySettings settings = new MailGatewayActiveDirectorySettings();
        settings.DeserializeObjectData(reader);
        return new MailGatewayActiveDirectoryUserDirectorySettings(settings);
      }
      else
      {
        throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", this.GetType(), type));
      }
    }

    /// <summary>
    /// Does nothing; this type is registered through
    /// MailGatewayActiveDirectorySettings.RegisterSerializationSurrogate.
    /// </summary>
    public void RegisterSerializationSurrogate()
    {
    }

    #endregion
  }
}
