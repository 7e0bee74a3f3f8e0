namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the Exchange edition's toolbar administration gives the phrase numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhraseConstants
    {
        public const int SaveChangesButton = CommonPhrases.SaveChangesButton;
        public const int RevertToDefaultButton = 194;
        public const int UploadButton = 190;
        public const int ModuleSettings = CommonPhrases.Settings;
        public const int ModuleHelp = CommonPhrases.Help;
        public const int TechnicalProblemOccurred = 482;
        public const int ActionNotAllowedInThisContext = 483;
        public const int ModuleSettingsSaved = 484;
    }
}
