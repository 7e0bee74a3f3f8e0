namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the enterprise administration's legacy product update dialog gives the numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhraseEnum
    {
        public const int SAVE_CHANGES = CommonPhrases.SaveChanges;
        public const int CANCEL = CommonPhrases.Cancel;
    }
}
