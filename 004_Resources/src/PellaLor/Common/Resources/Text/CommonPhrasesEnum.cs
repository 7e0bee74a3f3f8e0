namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the greylisting filter's web dialog gives the numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhrasesEnum
    {
        public const int LearnMoreAboutGreyListing = CommonPhrases.LearnMoreAboutGreylisting;
        public const int RecipientListClarification = CommonPhrases.GreylistingRecipientsClarification;
    }
}
