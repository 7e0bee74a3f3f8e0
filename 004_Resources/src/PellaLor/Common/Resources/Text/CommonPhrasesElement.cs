namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Phrase numbers of <see cref="CommonPhrases"/> under the names the Mail Gateway site's advanced page gives them.
    /// </summary>
    public static class CommonPhrasesElement
    {
        public const int Email = CommonPhrases.MESSAGE_COMPANYEMAILADDRESS;
        public const int User = CommonPhrases.USERNAME;
    }
}
