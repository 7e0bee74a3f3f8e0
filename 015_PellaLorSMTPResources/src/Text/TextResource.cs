using CommonTextResource = PellaLor.Common.Resources.Text.TextResource;

namespace PellaLor.SMTP.Resources
{
    /// <summary>
    /// The text resource base of the SMTP product line: an instance registers its product's text folders and
    /// languages with the shared text resources (<see cref="CommonTextResource"/>), whose lookups the product's
    /// pages and services make; the folders resolve under the installation path given to the constructor.
    /// It stands beside the text namespace, whose classes derive from it, so that the pages that import the text
    /// namespace with the shared one still find the shared TextResource.
    /// </summary>
    public abstract class TextResource
    {
        private static CommonTextResource.ResourcePathInitializer _resourcePathInitializer;
        private readonly string _installationPath;

        /// <summary>
        /// Sets the installation path under which the registered folders are read.
        /// </summary>
        /// <param name="installationPath">The product's installation path.</param>
        protected TextResource(string installationPath)
        {
            _installationPath = installationPath;
            _resourcePathInitializer = CommonTextResource.Initialize(installationPath);
        }

        /// <summary>
        /// Gets or sets the languages the product's texts are available in (LCIDs); setting them hands them to
        /// the shared text resources, before their first lookup.
        /// </summary>
        protected int[] _availableLanguages
        {
            get { return CommonTextResource.AvailableLanguages; }
            set { _resourcePathInitializer = CommonTextResource.Initialize(_installationPath, value); }
        }

        /// <summary>
        /// Registers a source of texts; sources registered earlier win for the same text.
        /// </summary>
        /// <param name="resourceItem">The folder or assembly resource to read.</param>
        public static void AddResourcePath(CommonTextResource.TextResourceItem resourceItem)
        {
            _resourcePathInitializer.AddResourcePath(resourceItem);
        }
    }
}
