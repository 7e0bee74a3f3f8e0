using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>
    /// Data container for serializing plugin service information.
    /// </summary>
    public sealed class PluginServiceInformationData
    {
        #region Member variables

        /// <summary>
        /// This class does not implement IJSONWritableObject, so the writer cannot serialize it
        /// through JsonSerialize like the other containers.
        /// </summary>
        private readonly Guid _pluginServiceGuid;
        private readonly string _title;
        private readonly string _description;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginServiceInformationData" /> class.
        /// </summary>
        /// <param name="pluginServiceInformation">The plugin service information.</param>
        /// <param name="languageID">The language ID.</param>
        internal PluginServiceInformationData(InstallationDetails.PluginServiceInformation pluginServiceInformation, int languageID)
        {
            var informationProvider = pluginServiceInformation.InformationProvider;

            _pluginServiceGuid = informationProvider.PluginServiceGuid;
            // Title and description are resolved once for the given language.
            _title = informationProvider.GetPluginServiceTitle(languageID);
            _description = informationProvider.GetPluginServiceDescription(languageID);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the plugin service Guid.
        /// </summary>
        public Guid PluginServiceGuid
        {
            get { return _pluginServiceGuid; }
        }

        /// <summary>
        /// Gets the item title.
        /// </summary>
        public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Gets the plugin service description.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Gets the default order (priority).
        /// </summary>
        public int DefaultOrder
        {
            // Services have no ordering, so the order is always 0.
            get { return 0; }
        }

        #endregion
    }
}
