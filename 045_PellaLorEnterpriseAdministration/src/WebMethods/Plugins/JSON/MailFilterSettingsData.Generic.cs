using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>
    /// Data container for serializing mail filter settings.
    /// </summary>
    /// <typeparam name="TFILTERSETTINGS">
    /// The type of the TFILTERSETTINGS.
    /// </typeparam>
    public sealed class MailFilterSettingsData<TFILTERSETTINGS> : IMailFilterSettingsData
        where TFILTERSETTINGS : IMailFilterSettings, new()
    {
        #region Member variables

        /// <summary>
        /// These fields are mutable and set by properties or by JSON deserialization, unlike the
        /// read-only information containers.
        /// </summary>
        private bool _canEdit;
        private MailFilterLicenseTypeRequiredEnum _licenseTypeRequired;
        private IMailFilterSettings _settings;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MailFilterSettingsData&lt;TFILTERSETTINGS&gt;" /> class.
        /// </summary>
        public MailFilterSettingsData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MailFilterSettingsData&lt;TFILTERSETTINGS&gt;" /> class.
        /// </summary>
        /// <param name="clone">The dictionary data object to clone.</param>
        private MailFilterSettingsData(MailFilterSettingsData<TFILTERSETTINGS> clone)
        {
            _canEdit = clone._canEdit;
            _licenseTypeRequired = clone._licenseTypeRequired;
            // The clone deep-copies the settings through their own Clone so that edits to the copy
            // do not reach the original; it throws when _settings is null, as with an instance
            // made by the default constructor that was never filled.
            _settings = clone._settings.Clone();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MailFilterSettingsData&lt;TFILTERSETTINGS&gt;" /> class.
        /// </summary>
        /// <param name="settings">The mail filter settings.</param>
        /// <param name="canEdit">true to indicate that these mail filter settings can be edited.</param>
        /// <param name="licenseTypeRequired">The license type required used by these setting.</param>
        public MailFilterSettingsData(TFILTERSETTINGS settings, bool canEdit, MailFilterLicenseTypeRequiredEnum licenseTypeRequired)
        {
            _canEdit = canEdit;
            _licenseTypeRequired = licenseTypeRequired;
            // The settings object is stored by reference, not copied, so the caller and this
            // container share it.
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
        /// Gets or sets the license type required.
        /// </summary>
        /// <value>
        /// The license type required.
        /// </value>
        public MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get { return _licenseTypeRequired; }
            set { _licenseTypeRequired = value; }
        }

        /// <summary>
        /// Gets or sets the mail filter settings.
        /// </summary>
        /// <value>
        /// The mail filter settings.
        /// </value>
        public IMailFilterSettings Settings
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
                writer.CreateAttributeSerializer("LicenseTypeRequired", (int)_licenseTypeRequired),
                writer.CreateAttributeSerializer("Settings", _settings)
                );
        }

        /// <summary>
        /// Deserializes this instance from JSON format using a specified JSON reader.
        /// </summary>
        /// <param name="reader">The JSON reader to use.</param>
        public void JsonDeserialize(JsonReader reader)
        {
            // Missing attributes fall back to defaults: CanEdit false, LicenseTypeRequired 1, and
            // a new default settings instance. The settings are read as the concrete
            // TFILTERSETTINGS type, which is why the generic parameter needs new().
            reader.Deserialize(reader.CreateAttributeDeserializer("CanEdit", v => _canEdit = v, false),
                reader.CreateAttributeDeserializer("LicenseTypeRequired", (int v) => _licenseTypeRequired = (MailFilterLicenseTypeRequiredEnum)v, 1),
                reader.CreateAttributeDeserializer("Settings", (TFILTERSETTINGS v) => _settings = v, new TFILTERSETTINGS())
                );
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A cloned object.</returns>
        public IMailFilterSettingsData Clone()
        {
            // The private copy constructor does the copying.
            return new MailFilterSettingsData<TFILTERSETTINGS>(this);
        }

        #endregion
    }
}
