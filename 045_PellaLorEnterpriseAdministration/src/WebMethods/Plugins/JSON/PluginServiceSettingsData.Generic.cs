using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>
    /// Data container for serializing plugin service settings.
    /// </summary>
    /// <typeparam name="TSERVICESETTINGS">
    /// The type of the TSERVICESETTINGS.
    /// </typeparam>
    public sealed class PluginServiceSettingsData<TSERVICESETTINGS> : IPluginServiceSettingsData
        where TSERVICESETTINGS : IPluginServiceSettings, new()
    {
        #region Member variables

        /// <summary>
        /// _serviceRunning and _serviceStateChangeAllowed are only set by the constructor, the
        /// properties or the clone.
        /// </summary>
        private bool _canEdit;
        private bool _serviceRunning;
        private bool _serviceStateChangeAllowed;
        private IPluginServiceSettings _settings;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginServiceSettingsData&lt;TSERVICESETTINGS&gt;" /> class.
        /// </summary>
        public PluginServiceSettingsData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginServiceSettingsData&lt;TSERVICESETTINGS&gt;" /> class.
        /// </summary>
        /// <param name="clone">The dictionary data object to clone.</param>
        private PluginServiceSettingsData(PluginServiceSettingsData<TSERVICESETTINGS> clone)
        {
            _canEdit = clone._canEdit;
            _serviceRunning = clone._serviceRunning;
            _serviceStateChangeAllowed = clone._serviceStateChangeAllowed;
            // Settings are deep-copied through their own Clone, while the three flags are copied
            // by value; a null _settings makes the clone throw.
            _settings = clone._settings.Clone();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginServiceSettingsData&lt;TSERVICESETTINGS&gt;" /> class.
        /// </summary>
        /// <param name="settings">The plugin service settings.</param>
        /// <param name="canEdit">true to indicate that these mail filter settings can be edited.</param>
        /// <param name="serviceRunning">true to indicate that the plugin service is running; otherwise, false if not running.</param>
        /// <param name="serviceStateChangeAllowed">true to indicate that the service state can be changed; otherwise, false to indicate that the service state cannot be changed.</param>
        public PluginServiceSettingsData(TSERVICESETTINGS settings, bool canEdit, bool serviceRunning, bool serviceStateChangeAllowed)
        {
            _canEdit = canEdit;
            _serviceRunning = serviceRunning;
            _serviceStateChangeAllowed = serviceStateChangeAllowed;
            // The settings object is stored by reference, so the caller and this container share
            // it.
            _settings = settings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the plugin service settings.
        /// </summary>
        /// <value>
        /// The plugin service settings.
        /// </value>
        public IPluginServiceSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether these plugin service settings can be edited.
        /// </summary>
        /// <value>
        /// Returns true if these plugin service settings can be edited; otherwise, false.
        /// </value>
        public bool CanEdit
        {
            get { return _canEdit; }
            set { _canEdit = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the plugin service is running.
        /// </summary>
        /// <value>
        /// Returns true if the plugin service is running; otherwise, false if not running.
        /// </value>
        public bool ServiceRunning
        {
            get { return _serviceRunning; }
            set { _serviceRunning = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the service state change is allowed.
        /// </summary>
        /// <value>
        /// Returns true if the service state change is allowed; otherwise, false if not allowed.
        /// </value>
        public bool ServiceStateChangeAllowed
        {
            get { return _serviceStateChangeAllowed; }
            set { _serviceStateChangeAllowed = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes this instance to JSON format using a specified JSON writer.
        /// </summary>
        /// <param name="writer">The JSON writer to use.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // All four values are written, so the client sees the running state and whether it may
            // change it.
            writer.Serialize(writer.CreateAttributeSerializer("CanEdit", _canEdit),
                writer.CreateAttributeSerializer("ServiceRunning", _serviceRunning),
                writer.CreateAttributeSerializer("ServiceStateChangeAllowed", _serviceStateChangeAllowed),
                writer.CreateAttributeSerializer("Settings", _settings)
                );
        }

        /// <summary>
        /// Deserializes this instance from JSON format using a specified JSON reader.
        /// </summary>
        /// <param name="reader">The JSON reader to use.</param>
        public void JsonDeserialize(JsonReader reader)
        {
            // Only CanEdit and Settings are read back; ServiceRunning and
            // ServiceStateChangeAllowed are not in the attribute list and stay false on an object
            // built by the default constructor.
            reader.Deserialize(reader.CreateAttributeDeserializer("CanEdit", v => _canEdit = v, false),
                reader.CreateAttributeDeserializer("Settings", (TSERVICESETTINGS v) => _settings = v, new TSERVICESETTINGS())
                );
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A cloned object.</returns>
        public IPluginServiceSettingsData Clone()
        {
            return new PluginServiceSettingsData<TSERVICESETTINGS>(this);
        }

        #endregion
    }
}
