using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// A usergroup: its settings, the plugins its users may use and the criteria for membership.
  /// Every change raises <see cref="OnUpdate"/> so the usergroup directory saves its list; between
  /// <see cref="BeginEdit"/> and <see cref="EndEdit"/> the changes are gathered into one update.
  /// </summary>
  [Serializable]
  public sealed class Usergroup : Settings, IUsergroup
  {
    /// <summary>
    /// Raised when a usergroup has been changed
    /// </summary>
    public delegate void OnUsergroupUpdated();

    /// <summary>
    /// Raised when the usergroup has been changed
    /// </summary>
    [field: NonSerialized]
    public event OnUsergroupUpdated OnUpdate;

    #region Private variables
    private Guid _usergroupID = Guid.Empty;
    private string _name = String.Empty;
    private int _defaultLanguageID = 1033;
    private float _statisticalMoneyRatio = 0;
    private string _statisticalCurrencySymbol = String.Empty;
    private string _administrationModuleAddress = String.Empty;
    private int _administrationModulePort = 0;
    private string _systemFromAddress = String.Empty;
    private string _companyName = String.Empty;
    private string _companyContactFullName = String.Empty;
    private string _companyContactEmail = String.Empty;
    private Guid[] _pluginsAllowed = new Guid[0];
    private UserStateEnum _defaultUserState = default(UserStateEnum);
    private IUsergroupCriteria _criteria = null;
    private WildcardList _topDomains = new WildcardList();
    private bool _enableNewPluginsAutomatically = false;
    private IUsergroupExtendedProperties _extendedProperties = new UsergroupExtendedProperties();
    private DateTime _deleteTime = DateTime.MaxValue;
    private TimeZoneTypeEnum _timeZoneType = default(TimeZoneTypeEnum);
    [NonSerialized]
    private int _editLevel = 0;
    [NonSerialized]
    private bool _changedWhileEditing = false;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor; the ID is empty until the usergroup directory assigns one
    /// </summary>
    public Usergroup()
    {
    }

    /// <summary>
    /// FastSerializableObject binary serialization constructor
    /// </summary>
    private Usergroup(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the unique ID of the usergroup
    /// </summary>
    public Guid UsergroupID
    {
      get { return _usergroupID; }
    }

    /// <summary>
    /// Gets or sets the name of the usergroup
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { _name = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the default language ID
    /// </summary>
    public int DefaultLanguageID
    {
      get { return _defaultLanguageID; }
      set { _defaultLanguageID = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the statistical money ratio
    /// </summary>
    public float StatisticalMoneyRatio
    {
      get { return _statisticalMoneyRatio; }
      set { _statisticalMoneyRatio = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the statistical currency symbol
    /// </summary>
    public string StatisticalCurrencySymbol
    {
      get { return _statisticalCurrencySymbol; }
      set { _statisticalCurrencySymbol = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the address of the administration module
    /// </summary>
    public string AdministrationModuleAddress
    {
      get { return _administrationModuleAddress; }
      set { _administrationModuleAddress = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the port of the administration module
    /// </summary>
    public int AdministrationModulePort
    {
      get { return _administrationModulePort; }
      set { _administrationModulePort = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the from: address of emails the system sends
    /// </summary>
    public string SystemFromAddress
    {
      get { return _systemFromAddress; }
      set { _systemFromAddress = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the company name of the usergroup
    /// </summary>
    public string CompanyName
    {
      get { return _companyName; }
      set { _companyName = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the company contact's full name
    /// </summary>
    public string CompanyContactFullName
    {
      get { return _companyContactFullName; }
      set { _companyContactFullName = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the company contact's email
    /// </summary>
    public string CompanyContactEmail
    {
      get { return _companyContactEmail; }
      set { _companyContactEmail = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the plugins that are allowed to be used in this usergroup
    /// </summary>
    public Guid[] PluginsAllowed
    {
      get { return _pluginsAllowed; }
      set { _pluginsAllowed = value; Array.Sort(_pluginsAllowed); Changed(); }
    }

    /// <summary>
    /// Gets or sets the state a new user gets, which determines its email plugins
    /// </summary>
    public UserStateEnum DefaultUserState
    {
      get { return _defaultUserState; }
      set { _defaultUserState = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the criteria that decides whether a new user becomes a member
    /// </summary>
    public IUsergroupCriteria Criteria
    {
      get { return _criteria; }
      set { _criteria = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the domains allowed in a member's email address
    /// </summary>
    public WildcardList TopDomains
    {
      get { return _topDomains; }
      set { _topDomains = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets whether newly released plugins are enabled for all users of the group
    /// </summary>
    public bool EnableNewPluginsAutomatically
    {
      get { return _enableNewPluginsAutomatically; }
      set { _enableNewPluginsAutomatically = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the additional information about the usergroup
    /// </summary>
    public IUsergroupExtendedProperties ExtendedProperties
    {
      get { return _extendedProperties; }
      set { _extendedProperties = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the time when the usergroup is deleted if it has not been touched
    /// </summary>
    public DateTime DeleteTime
    {
      get { return _deleteTime; }
      set { _deleteTime = value; Changed(); }
    }

    /// <summary>
    /// Gets or sets the time zone type
    /// </summary>
    public TimeZoneTypeEnum TimeZoneType
    {
      get { return _timeZoneType; }
      set { _timeZoneType = value; Changed(); }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// A new usergroup (no ID, no name, domains or criteria yet) that starts with the defaults of
    /// the template, e.g. the global usergroup, as the create form shows it
    /// </summary>
    /// <param name="template">The usergroup whose defaults are taken</param>
    public static Usergroup CreateFromTemplate(IUsergroup template)
    {
      Usergroup usergroup = new Usergroup();
      usergroup._defaultLanguageID = template.DefaultLanguageID;
      usergroup._statisticalMoneyRatio = template.StatisticalMoneyRatio;
      usergroup._statisticalCurrencySymbol = template.StatisticalCurrencySymbol;
      usergroup._administrationModuleAddress = template.AdministrationModuleAddress;
      usergroup._administrationModulePort = template.AdministrationModulePort;
      usergroup._systemFromAddress = template.SystemFromAddress;
      usergroup._companyName = template.CompanyName;
      usergroup._companyContactFullName = template.CompanyContactFullName;
      usergroup._companyContactEmail = template.CompanyContactEmail;
      usergroup._pluginsAllowed = (Guid[])template.PluginsAllowed.Clone();
      usergroup._defaultUserState = template.DefaultUserState;
      usergroup._enableNewPluginsAutomatically = template.EnableNewPluginsAutomatically;
      usergroup._timeZoneType = template.TimeZoneType;
      return usergroup;
    }

    /// <summary>
    /// Sets the ID of the usergroup (only the usergroup directory assigns IDs)
    /// </summary>
    /// <param name="usergroupID">The ID</param>
    public void SetUsergroupID(Guid usergroupID)
    {
      _usergroupID = usergroupID;
    }

    /// <summary>
    /// Starts a series of changes that raise one update at <see cref="EndEdit"/>
    /// </summary>
    public void BeginEdit()
    {
      _editLevel++;
    }

    /// <summary>
    /// Ends a series of changes and raises the update if anything changed
    /// </summary>
    public void EndEdit()
    {
      if (_editLevel > 0)
        _editLevel--;
      if (_editLevel == 0 && _changedWhileEditing)
      {
        _changedWhileEditing = false;
        RaiseUpdate();
      }
    }

    /// <summary>
    /// Checks that all the settings are correct
    /// </summary>
    /// <returns>True if all settings are valid, otherwise False</returns>
    public bool Validate()
    {
      return !String.IsNullOrEmpty(_name) && _name.Trim().Length > 0
        && _administrationModulePort >= 0 && _administrationModulePort <= 65535
        && _pluginsAllowed != null && _topDomains != null && _extendedProperties != null;
    }
    #endregion

    #region Private methods
    private void Changed()
    {
      if (_editLevel > 0)
        _changedWhileEditing = true;
      else
        RaiseUpdate();
    }

    private void RaiseUpdate()
    {
      OnUsergroupUpdated handler = OnUpdate;
      if (handler != null)
        handler();
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override void SerializeObjectDataCallback(SerializationWriter writer)
    {
      writer.Write(_usergroupID);
      writer.Write(_name);
      writer.Write(_defaultLanguageID);
      writer.Write((double)_statisticalMoneyRatio);
      writer.Write(_statisticalCurrencySymbol);
      writer.Write(_administrationModuleAddress);
      writer.Write(_administrationModulePort);
      writer.Write(_systemFromAddress);
      writer.Write(_companyName);
      writer.Write(_companyContactFullName);
      writer.Write(_companyContactEmail);
      writer.Write(_pluginsAllowed.Length);
      foreach (Guid pluginID in _pluginsAllowed)
        writer.Write(pluginID);
      writer.Write((int)_defaultUserState);
      writer.WriteObject(_criteria);
      writer.Write(_topDomains.ToArray());
      writer.Write(_enableNewPluginsAutomatically);
      writer.WriteObject(_extendedProperties);
      writer.Write(_deleteTime);
      writer.Write((int)_timeZoneType);
    }

    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
    {
      switch (version)
      {
        case 1:
          {
            _usergroupID = reader.ReadGuid(Guid.Empty);
            _name = reader.ReadString(String.Empty);
            _defaultLanguageID = reader.ReadInt32(1033);
            _statisticalMoneyRatio = (float)reader.ReadDouble(0);
            _statisticalCurrencySymbol = reader.ReadString(String.Empty);
            _administrationModuleAddress = reader.ReadString(String.Empty);
            _administrationModulePort = reader.ReadInt32(0);
            _systemFromAddress = reader.ReadString(String.Empty);
            _companyName = reader.ReadString(String.Empty);
            _companyContactFullName = reader.ReadString(String.Empty);
            _companyContactEmail = reader.ReadString(String.Empty);
            _pluginsAllowed = new Guid[reader.ReadInt32(0)];
            for (int i = 0; i < _pluginsAllowed.Length; i++)
              _pluginsAllowed[i] = reader.ReadGuid(Guid.Empty);
            _defaultUserState = (UserStateEnum)reader.ReadInt32(0);
            _criteria = reader.ReadObject(null) as IUsergroupCriteria;
            _topDomains = new WildcardList();
            _topDomains.AddRange(reader.ReadStringArray(new string[0]));
            _enableNewPluginsAutomatically = reader.ReadBoolean(false);
            _extendedProperties = (reader.ReadObject(null) as IUsergroupExtendedProperties) ?? new UsergroupExtendedProperties();
            _deleteTime = reader.ReadDateTime(DateTime.MaxValue);
            _timeZoneType = (TimeZoneTypeEnum)reader.ReadInt32(0);
            break;
          }
      }
    }

    /// <summary>
    /// Implementation of IFastSerializableObject
    /// </summary>
    public override uint Version { get { return 1; } }
    #endregion
  }
}
