namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the POP3 connector's web dialogs give the numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhrasesConstants
    {
        public const int ADD_NEW = CommonPhrases.Add;
        public const int BUTTON_SAVE = CommonPhrases.Save;
        public const int BUTTON_CANCEL = CommonPhrases.Cancel;
        public const int BUTTON_DELETE = CommonPhrases.Delete;
        public const int DELETE_ARE_YOU_SURE = CommonPhrases.DeleteAreYouSure;
        public const int HEADER_NAME = CommonPhrases.HeaderName;
    }
}
