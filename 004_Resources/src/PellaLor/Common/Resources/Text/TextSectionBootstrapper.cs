namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The start-up step of the text sections (the <see cref="ITextSection"/> classes and the sections their callers
    /// name), which the engines run after their text resource bootstrapper: the sections are read by name from the resource
    /// paths that bootstrapper set when a text is first asked for. Without a text resource bootstrapper before it, it sets
    /// up the common texts.
    /// </summary>
    public sealed class TextSectionBootstrapper : IBootstrapper
    {
        public void RunBootstrapper()
        {
            if (TextResource.AvailableLanguages == null)
            {
                new TextResourceBootstrapper().RunBootstrapper();
            }
        }
    }
}
