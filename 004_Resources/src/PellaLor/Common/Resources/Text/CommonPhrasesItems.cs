namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the trusted sender filter's web dialog gives the numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhrasesItems
    {
        public const int REMOVE = CommonPhrases.Remove;
        public const int REMOVE_TOOLTIP = CommonPhrases.RemoveSelectedEntries;
    }
}
