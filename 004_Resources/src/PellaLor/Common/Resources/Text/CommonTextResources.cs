namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The common phrases (CommonPhrases) under the names the SMTP edition's filter dialog gives them.
    /// </summary>
    public static class CommonTextResources
    {
        public const int AdministrationModalDialogTitleConfigureFilter = 26;
        public const int ButtonSave = CommonPhrases.Save;
        public const int ButtonCancel = CommonPhrases.Cancel;
        public const int ButtonDelete = CommonPhrases.Delete;
    }

    /// <summary>
    /// The common phrases (CommonPhrases) under the names the SMTP edition's filter list gives them: its change
    /// button and the mark of a filter that runs on a trial licence.
    /// </summary>
    public static class WebPhraseTypeEnum
    {
        public const int BTN_Change = 225;
        public const int SMTPPlugin_TrialMode = 481;
    }

    /// <summary>
    /// The common phrases (CommonPhrases) under the names the SMTP edition's cluster server and contact dialogs give
    /// their buttons.
    /// </summary>
    public static class PhraseId
    {
        public const int Save = CommonPhrases.Save;
        public const int Cancel = CommonPhrases.Cancel;
    }
}
