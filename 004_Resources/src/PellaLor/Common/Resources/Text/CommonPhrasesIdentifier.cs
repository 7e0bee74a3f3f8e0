namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the Exchange edition's dialogs give the phrase numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhrasesIdentifier
    {
        public const int Button_Save = CommonPhrases.Save;
        public const int Button_Cancel = CommonPhrases.Cancel;
        public const int DataPager_PageInfoLabel = CommonPhrases.PAGE;
    }
}
