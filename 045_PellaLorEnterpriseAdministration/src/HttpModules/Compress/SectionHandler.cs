using System.Configuration;
using System.Xml;

namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
    ///<summary>
    /// Custom configuration setting handler.
    ///</summary>
    public sealed class SectionHandler : IConfigurationSectionHandler
	{
        ///<summary>
        /// Parses the configuration section.
        ///</summary>
        ///<param name="parent">Settings in enclosing scope.</param>
        ///<param name="configContext">HttpConfigurationContext.</param>
        ///<param name="configSection">The section in the configuration file.</param>
		///<returns>A merged configuration.</returns>
		///<exception cref="T:System.Configuration.ConfigurationException">
		/// The XML node is not valid.
		///</exception>
		object IConfigurationSectionHandler.Create(object parent, object configContext, XmlNode configSection)
		{
			// At the top level, parent is null and the defaults are used. At nested config levels,
			// the child section is added onto the parent's settings.
			Settings settings;
            if (parent == null) settings = Settings.Default;
            else settings = (Settings)parent;

			//add in the new settings
			settings.AddSettings(configSection);

			// The returned object becomes the parent for sections deeper in the configuration
			// hierarchy.
			return (settings);
		}
	}
}
