#region Imports

using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    /// <summary>
    /// Base of the information providers of the plug-in services. A provider is bound to the GUID
    /// of one service module and serializes it, so the administration can receive it over IPC.
    /// </summary>
    [Serializable]
    public abstract class PluginServiceInformationProviderBase : FastSerializableObject
    {
        #region Private member variables

        private Guid _pluginServiceGuid;

        #endregion

        #region Constructors

        protected PluginServiceInformationProviderBase()
        {
        }

        protected PluginServiceInformationProviderBase(Guid pluginServiceGuid)
        {
            _pluginServiceGuid = pluginServiceGuid;
        }

        protected PluginServiceInformationProviderBase(string pluginServiceGuid)
            : this(new Guid(pluginServiceGuid))
        {
        }

        protected PluginServiceInformationProviderBase(SerializationReader reader)
            : base(reader)
        {
        }

        protected PluginServiceInformationProviderBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Serialization

        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(_pluginServiceGuid);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _pluginServiceGuid = reader.ReadGuid();
        }

        #endregion

        #region Members

        /// <summary>
        /// The module GUID of the plug-in service.
        /// </summary>
        public Guid PluginServiceGuid
        {
            get { return _pluginServiceGuid; }
        }

        public abstract string GetPluginServiceTitle(int languageID);

        public abstract string GetPluginServiceDescription(int languageID);

        /// <summary>
        /// Creates the settings the service starts with.
        /// </summary>
        public abstract IPluginServiceSettings CreateDefaultSettings();

        /// <summary>
        /// True when the service has an administration page.
        /// </summary>
        public virtual bool HasAdmin
        {
            get { return true; }
        }

        /// <summary>
        /// The security types to which the administration shows the service (the default of the
        /// plug-ins' PluginVisibleTo: the solution administration).
        /// </summary>
        public virtual SecurityTypeEnum VisibleTo
        {
            get { return SecurityTypeEnum.SolutionAdministration; }
        }

        /// <summary>
        /// The type of the administration control of the service (a PluginServiceAdministration of the web
        /// administration), or null when there is none; the enterprise administration's older plug-in screens load it from the plug-in's file.
        /// </summary>
        public virtual Type WebAdministration
        {
            get { return null; }
        }

        #endregion
    }
}
