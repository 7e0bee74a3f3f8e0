using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>
    /// Data container for serializing mail filter user settings.
    /// </summary>
    /// <typeparam name="TFILTERSETTINGS">
    /// The type of the TFILTERSETTINGS.
    /// </typeparam>
    public sealed class MailFilterUserSettingsData<TFILTERSETTINGS> : IMailFilterUserSettingsData
        where TFILTERSETTINGS : IMailFilterUserSettings, new()
    {
        #region Member variables

        private bool _canEdit;
        private IMailFilterUserSettings _settings;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MailFilterUserSettingsData&lt;TFILTERSETTINGS&gt;" /> class.
        /// </summary>
        public MailFilterUserSettingsData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MailFilterUserSettingsData&lt;TFILTERSETTINGS&gt;" /> class.
        /// </summary>
        /// <param name="clone">The dictionary data object to clone.</param>
        private MailFilterUserSettingsData(MailFilterUserSettingsData<TFILTERSETTINGS> clone)
        {
            _canEdit = clone._canEdit;
            // As in the filter settings, the settings are deep-copied; a null _settings makes the
            // clone throw.
            _settings = clone._settings.Clone();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MailFilterUserSettingsData&lt;TFILTERSETTINGS&gt;" /> class.
        /// </summary>
        /// <param name="settings">The mail filter user settings.</param>
        /// <param name="canEdit">true to indicate that these mail filter settings can be edited.</param>
        public MailFilterUserSettingsData(TFILTERSETTINGS settings, bool canEdit)
        {
            _canEdit = canEdit;
            // The settings object is stored by reference, so the caller and this container share
            // it.
            _settings = settings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether these mail filter settings can be edited.
        /// </summary>
        /// <value>
        /// Returns true if these mail filter settings can be edited; otherwise, false.
        /// </value>
        public bool CanEdit
        {
            get { return _canEdit; }
            set { _canEdit = value; }
        }

        /// <summary>
        /// Gets or sets the mail filter user settings.
        /// </summary>
        /// <value>
        /// The mail filter user settings.
        /// </value>
        public IMailFilterUserSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes this instance to JSON format using a specified JSON writer.
        /// </summary>
        /// <param name="writer">The JSON writer to use.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(writer.CreateAttributeSerializer("CanEdit", _canEdit),
                writer.CreateAttributeSerializer("Settings", _settings)
                );
        }

        /// <summary>
        /// Deserializes this instance from JSON format using a specified JSON reader.
        /// </summary>
        /// <param name="reader">The JSON reader to use.</param>
        public void JsonDeserialize(JsonReader reader)
        {
            // A missing CanEdit reads as false, and missing Settings become a new default
            // TFILTERSETTINGS, so Settings is not null after deserialization.
            reader.Deserialize(reader.CreateAttributeDeserializer("CanEdit", v => _canEdit = v, false),
                reader.CreateAttributeDeserializer("Settings", (TFILTERSETTINGS v) => _settings = v, new TFILTERSETTINGS())
                );
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A cloned object.</returns>
        public IMailFilterUserSettingsData Clone()
        {
            return new MailFilterUserSettingsData<TFILTERSETTINGS>(this);
        }

        #endregion
    }
}
