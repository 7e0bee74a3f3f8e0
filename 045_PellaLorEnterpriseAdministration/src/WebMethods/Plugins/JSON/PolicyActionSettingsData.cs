using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.PolicyAction;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>Describes a specific instance of policy action settings.</summary>
    /// <typeparam name="TPOLICYACTIONSETTINGS">Actual policy action settings that the settings references.</typeparam>
    public sealed class PolicyActionSettingsData<TPOLICYACTIONSETTINGS> : IPolicyActionSettingsData
        where TPOLICYACTIONSETTINGS : IPolicyActionSettings, new()
    {
        private bool _canEdit;
        /// <summary>
        /// Stored as the interface, so the setter accepts settings of any type, not only
        /// TPOLICYACTIONSETTINGS.
        /// </summary>
        private IPolicyActionSettings _settings;

        /// <summary>Initializes a new instance.</summary>
        public PolicyActionSettingsData() {}

        /// <summary>Initializes a new instance by data from another instance.</summary>
        /// <param name="clone">The instance to copy data from.</param>
        private PolicyActionSettingsData(
            PolicyActionSettingsData<TPOLICYACTIONSETTINGS> clone)
        {
            _canEdit = clone._canEdit;
            // The settings are cloned so the copy can be edited without changing the instance it
            // came from, such as the default held by PluginSettingsSerializationHelper.
            _settings = CloneableHelper.Clone(clone._settings);
        }

        /// <summary>Initializes a new instance with settings.</summary>
        /// <param name="settings">Of which settings this instance contains to be.</param>
        /// <param name="canEdit">Whether these settings can be edited.</param>
        public PolicyActionSettingsData(TPOLICYACTIONSETTINGS settings, bool canEdit)
        {
            _canEdit = canEdit;
            // The settings are stored without copying; Clone is the only path that copies them.
            _settings = settings;
        }

        /// <summary>Gets or sets a value indicating whether these settings can be edited.</summary>
        public bool CanEdit
        {
            get { return _canEdit; }
            set { _canEdit = value; }
        }

        /// <summary>Gets or sets settings.</summary>
        public IPolicyActionSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>Serialize this instance to JSON.</summary>
        /// <param name="writer">The <see cref="JsonWriter"/> to which to serialize to.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("CanEdit", _canEdit, true),
                writer.CreateAttributeSerializer("Settings", _settings, true)
            );
        }

        /// <summary>Deserializes this instance from JSON.</summary>
        /// <param name="reader">The <see cref="JsonReader"/> to deserialize from.</param>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("CanEdit", (value) => _canEdit = value, false, true),
                reader.CreateAttributeDeserializer("Settings", (value) => _settings = value, new TPOLICYACTIONSETTINGS(), true)
            );
        }

        /// <summary>Clones the instance.</summary>
        /// <returns>A cloned instance of this instance.</returns>
        public IPolicyActionSettingsData Clone()
        {
            // Callers get a new wrapper holding cloned settings, so shared defaults are not
            // changed.
            return new PolicyActionSettingsData<TPOLICYACTIONSETTINGS>(this);
        }
    }
}
