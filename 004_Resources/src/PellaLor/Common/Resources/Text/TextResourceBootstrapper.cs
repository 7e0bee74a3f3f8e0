namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Sets up the text resources of a program that has only the common texts: the installation
    /// path and the common text folder. Runs before anything that reads a text.
    /// </summary>
    public sealed class TextResourceBootstrapper : IBootstrapper
    {
        public TextResourceBootstrapper()
        {
        }

        public void RunBootstrapper()
        {
            TextResource.Initialize(Configuration.InstallationPath)
                .AddResourcePath("App\\Resources\\Common\\Text", TextResource.TextResourceItem.TextResourceTypeEnum.Base);
        }
    }
}
