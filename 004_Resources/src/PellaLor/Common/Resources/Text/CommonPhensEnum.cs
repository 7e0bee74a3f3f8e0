namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the filters' web dialogs give the numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhensEnum
    {
        public const int Add = CommonPhrases.Add;
        public const int Help = CommonPhrases.Help;
        public const int Recipients = CommonPhrases.Recipients;
        public const int InformationAboutOtherSmartTagActions = CommonPhrases.EntryActionsInformation;
        public const int HelpHtmlText = CommonPhrases.ChangesTakeEffectWhenSaved;
    }
}
