namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the POP3 connector's mailbox list gives the numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhrasesTexts
    {
        public const int PageText = CommonPhrases.PAGE;
    }
}
