using System;
using System.Xml;

namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
    ///<summary>
    /// The settings of the response compression, as <see cref="SectionHandler"/> reads them from the
    /// site's configuration section (see <see cref="HttpModule"/>).
    ///</summary>
    public sealed class Settings
    {
        /// <summary>
        /// The level the responses are compressed with; None leaves them uncompressed.
        /// </summary>
        private CompressionLevels _compressionLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class with the defaults.
        /// </summary>
        private Settings()
        {
            _compressionLevel = CompressionLevels.Default;
        }

        /// <summary>
        /// Gets new settings with the defaults: responses are compressed at the deflater's default
        /// level. Each call gives a new instance, so that a section adding to it changes no other.
        /// </summary>
        /// <value>The default settings.</value>
        public static Settings Default
        {
            get { return new Settings(); }
        }

        /// <summary>
        /// Gets the compression level.
        /// </summary>
        /// <value>The compression level.</value>
        public CompressionLevels CompressionLevel
        {
            get { return _compressionLevel; }
        }

        ///<summary>
        /// Adds the settings of a configuration section: its compressionLevel attribute, the name of
        /// a <see cref="CompressionLevels"/> value (case ignored, "none" turns compression off).
        ///</summary>
        ///<param name="node">The section in the configuration file.</param>
        public void AddSettings(XmlNode node)
        {
            if (node == null || node.Attributes == null)
                return;

            XmlAttribute compressionLevel = node.Attributes["compressionLevel"];
            if (compressionLevel != null)
                _compressionLevel = (CompressionLevels)Enum.Parse(typeof(CompressionLevels), compressionLevel.Value, true);
        }
    }
}
