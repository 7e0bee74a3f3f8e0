namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// The names the greylisting filter's web dialog gives the numbers of <see cref="CommonPhrases"/>.
    /// </summary>
    public static class CommonPhrasesEnum
    {
        public const int LearnMoreAboutGreyListing = CommonPhrases.LearnMoreAboutGreylisting;
        public const int RecipientListClarification = CommonPhrases.GreylistingRecipientsClarification;
        // and the SMTP edition's hosted product keys page: its update button, its pager's text and the warning
        // that every product key type of a user group is used up
        public const int ButtonUpdate = CommonPhrases.FindUpdates;
        public const int ButtonsControlPageInfoText = CommonPhrases.PAGE;
        public const int DescriptionWarningAllProductKeyLicenceTypesAreOverused = 480;
    }
}
