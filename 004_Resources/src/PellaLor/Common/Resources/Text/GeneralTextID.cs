namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Numbers of general phrases of <see cref="CommonPhrases"/> under the names the web controls use
    /// (the sortable column headers' image texts).
    /// </summary>
    public static class GeneralTextID
    {
        /// <summary>"Ascending"</summary>
        public const int SortAscending = 185;
        /// <summary>"Descending"</summary>
        public const int SortDescending = 186;
    }
}
