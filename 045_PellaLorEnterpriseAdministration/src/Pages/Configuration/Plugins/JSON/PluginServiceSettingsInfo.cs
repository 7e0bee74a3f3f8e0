/*
 * Carries a plugin service's GUID and started state over JSON in both directions. When writing, it
 * is built from a PluginServiceInformation and JsonSerialize emits the two attributes. When
 * reading, the public parameterless constructor creates an empty instance and JsonDeserialize
 * fills it through callbacks. Validate then checks the GUID, and the internal getters expose the
 * values.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using static PellaLor.Enterprise.Data.InstallationDetails;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Plugins.JSON
{
    public sealed class PluginServiceSettingsInfo : IJSONSerializableObject
    {
        private Guid _pluginServiceGuid;
        private bool _started;

        /// <summary>
        /// Leaves the GUID at Guid.Empty and Started at false until JsonDeserialize assigns them.
        /// </summary>
        public PluginServiceSettingsInfo()
        {            
        }

        internal PluginServiceSettingsInfo(PluginServiceInformation pluginServiceInfo)
        {
            _pluginServiceGuid = pluginServiceInfo.InformationProvider.PluginServiceGuid;
            _started = pluginServiceInfo.IsStarted;
        }

        internal Guid PluginServiceGuid
        {
            get { return _pluginServiceGuid; }
        }

        internal bool Started
        {
            get { return _started; }
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("PluginServiceGuid", this._pluginServiceGuid),
                writer.CreateAttributeSerializer("Started", this._started)
                );
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // Each attribute reaches its field only through the callback, so the fields keep their
            // current values unless the reader invokes it. Guid.Empty is passed with the GUID
            // attribute, the same value Validate treats as invalid.
            reader.Deserialize(
                reader.CreateAttributeDeserializer<Guid>("PluginServiceGuid", v => {
                                                                                       this._pluginServiceGuid = v;
                }, Guid.Empty, true
                ),
                reader.CreateAttributeDeserializer<bool>("Started", v =>
                                                                        {
                                                                            this._started = v;
                                                                        },
                                                         true, true)
                );
        }

        /// <summary>
        /// Returns false only when the GUID is Guid.Empty. Started is not checked, so true and
        /// false both pass.
        /// </summary>
        internal bool Validate()
        {
            bool result = true;

            if (_pluginServiceGuid == Guid.Empty)
            {
                result = false;
            }

            return result;
        }
    }
}
