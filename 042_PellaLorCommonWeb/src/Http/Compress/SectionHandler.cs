/*
 * Configuration section handler that merges each section's XML into Settings, starting from the
 * parent level's settings or from Settings.Default at the top level.
 */
using System.Configuration;

namespace PellaLor.Common.Web.Http.Compress
{
	public sealed class SectionHandler : IConfigurationSectionHandler
	{
		object IConfigurationSectionHandler.Create(
			object parent,
			object configContext,
			System.Xml.XmlNode configSection)
		{
			Settings settings;

			if (parent == null)
				settings = Settings.Default;
			else
				settings = (Settings)parent;

			settings.AddSettings(configSection);

			return settings;
		}
	}
}
