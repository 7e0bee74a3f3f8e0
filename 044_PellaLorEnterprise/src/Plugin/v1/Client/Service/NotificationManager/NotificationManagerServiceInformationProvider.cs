using System;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.IO.Serialization;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.Resources.Text;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager
{
    /// <summary>
    /// Contains information regarding the implementation of the notification manager plugin service.
    /// </summary>
    [Serializable]
    public sealed class NotificationManagerServiceInformationProvider : PluginServiceInformationProviderBase
    {
        #region Constructors (4)

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationManagerServiceInformationProvider"/> class.
        /// </summary>
        public NotificationManagerServiceInformationProvider() : base()
        {
            // Does nothing beyond the base constructor; the service GUID and other base state come
            // from the base class defaults.
            ;
        }

        /// <overloads>Initializes a new instance of the <see cref="NotificationManagerServiceInformationProvider"/> class.</overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationManagerServiceInformationProvider"/> class.
        /// </summary>
        /// <param name="pluginServiceGuid">The plugin service GUID.</param>
        internal NotificationManagerServiceInformationProvider(string pluginServiceGuid) : base(pluginServiceGuid)
        {
            // Passes the plugin service GUID straight to the base class, which holds it; this
            // class adds no state of its own.
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationManagerServiceInformationProvider"/> class.
        /// </summary>
        /// <param name="reader">The <see cref="SerializationReader"/> to read the serialized data from.</param>
        public NotificationManagerServiceInformationProvider(SerializationReader reader) : base(reader)
        {
            // Restores state from a SerializationReader through the base class only, so any fields
            // added here would also need reading and writing there.
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationManagerServiceInformationProvider"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
        /// <exception cref="T:System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        private NotificationManagerServiceInformationProvider(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Needed by the Serializable attribute for runtime deserialization; it stays private
            // because only the serializer calls it.
            ;
        }
        #endregion Constructors

        #region Public properties (1)

        /// <summary>
        /// Gets a value indicating whether the plugin service has an admin interface.
        /// </summary>
        public override bool HasAdmin
        {
            // No admin interface is offered for this service, so callers must not expect an admin
            // page for it.
            get { return false; }
        }
        #endregion Public properties

        #region Public methods (3)

        /// <summary>
        /// Creates the default settings.
        /// </summary>
        /// <returns>Returns an instance of the default settings.</returns>
        public override IPluginServiceSettings CreateDefaultSettings()
        {
            // Each call returns a fresh settings object, so callers may change it without touching
            // any shared default.
            return new NotificationManagerSettings();
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns>Returns the title.</returns>
        public override string GetPluginServiceTitle(int languageID)
        {
            // The title and description come from the text section by language, which falls back
            // to the built-in English text.
            return NotificationManagerServiceTextSection.GetText(languageID
                , NotificationManagerServiceTextSection.TextIDModuleFullName);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns>Returns the description.</returns>
        public override string GetPluginServiceDescription(int languageID)
        {
            return NotificationManagerServiceTextSection.GetText(languageID
                , NotificationManagerServiceTextSection.TextIDModuleDescription);
        }
        #endregion Public methods
    }
}
